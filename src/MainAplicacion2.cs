/*
 * Keeps the shared screen state and applies it. When modoPantalla changes, the next Update shows
 * only that screen's panel and starts the Vuforia camera for Foto, stopping it for the other
 * screens. Webcam2 sets modoPantalla when a product has loaded.
 */
using UnityEngine;
using Vuforia;

public enum estadoPantalla { Splash, Foto, Producto }
public enum estadoProducto { Informacion, Imagenes, Videos, Extras, Geo, Premio, Encuesta }

/// <summary>
/// Shared app state. Shows the panel of the current screen and runs the camera only in Foto.
/// </summary>
public class MainAplicacion2 : MonoBehaviour
{
	public estadoPantalla modoPantalla;
	public bool modoAyuda = false;
	public bool arrancaVideoPrimeraVez = false;
	public bool camaraActiva = false;
	public string webServiceDatosUrl;
	public Producto2 refProducto;
	public TakePicture2 refTakePicture;
	public Webcam2 refWebcam;
	public GameObject MiembroSearch;
	public GameObject PanelSplash;
	public GameObject PanelFoto;
	/// <summary>
	/// -1 matches no screen, so the first Update always applies the current one, even Splash (0).
	/// </summary>
	private int modoAnterior = -1;

	void Start ()
	{
		Input.location.Start();
	}

	void Update ()
	{
		if((int)modoPantalla!=modoAnterior){
			modoAnterior=(int)modoPantalla;
			PanelSplash.SetActive(modoPantalla==estadoPantalla.Splash);
			PanelFoto.SetActive(modoPantalla==estadoPantalla.Foto);
			refProducto.Panel.SetActive(modoPantalla==estadoPantalla.Producto);
			if(modoPantalla==estadoPantalla.Foto){
				activarCamara();
			}else{
				desactivarCamara();
			}
		}
	}

	public void activarCamara(){
		CameraDevice.Instance.Start();
		camaraActiva=true;
	}

	public void desactivarCamara(){
		CameraDevice.Instance.Stop();
		camaraActiva=false;
	}
}
