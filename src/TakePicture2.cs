/*
 * Hooks into Vuforia's tracker events. On the first trackables update it sets the RGB888 camera
 * frame format and continuous autofocus. Captures read the render texture texCam into a new
 * Texture2D and hand it to refWebcam for upload. iniciaEstado clears the product and map state
 * held by Producto2 and GoogleMap2 before a new search or example load.
 */
using UnityEngine;
using Vuforia;

public class TakePicture2 : MonoBehaviour, ITrackerEventHandler
{
    #region PRIVATE_MEMBER_VARIABLES

    /// <summary>
    /// Makes the format and focus setup in OnTrackablesUpdated run once.
    /// </summary>
    public bool m_RegisteredFormat = false;
   
    /// <summary>
    /// When true, the camera image details are logged once an image is available, and the flag then
    /// clears itself.
    /// </summary>
    private bool m_LogInfo = false;  
    #endregion // PRIVATE_MEMBER_VARIABLES
	
	public Webcam2 refWebcam;
	public MainAplicacion2 refMainAPlicacion;
	public Producto2 refProducto;
	public GoogleMap2 refGoogleMap;
    #region PUBLIC_MEMBER_VARIABLES
	public RenderTexture texCam;
	
	private Image.PIXEL_FORMAT m_PixelFormat = Image.PIXEL_FORMAT.RGB888;
	
	
    #endregion // PUBLIC_MEMBER_VARIABLES

    #region MONOBEHAVIOUR_METHODS

    /// <summary>
    /// Register the tracker event handler handler for camera capture
    /// </summary>
    void Start()
    {
        // Registration is skipped if no VuforiaBehaviour exists in the scene.
        VuforiaBehaviour vuforia = (VuforiaBehaviour)FindObjectOfType(typeof(VuforiaBehaviour));
        if (vuforia)
        {
            vuforia.RegisterTrackerEventHandler(this);
        }
    }

    void Awake()
    {
    }

		public void OnInitialized()
		{
		}
    

    /// <summary>
    /// Update is called every frame
    /// </summary>
    public void OnTrackablesUpdated()
    {
        if (!m_RegisteredFormat)
        {
            CameraDevice.Instance.SetFrameFormat(m_PixelFormat, true);
            CameraDevice.Instance.SetFocusMode(CameraDevice.FocusMode.FOCUS_MODE_CONTINUOUSAUTO);
            m_RegisteredFormat = true;
        }

        if (m_LogInfo)
        {
            Image image = CameraDevice.Instance.GetCameraImage(m_PixelFormat);

            if (image == null)
            {
                Debug.Log(m_PixelFormat + " image is not available yet");
            }
            else {
                string logInfo = m_PixelFormat + " image: \n";
                logInfo += "  size: " + image.Width + "x" + image.Height + "\n";
                logInfo += "  bufferSize: " + image.BufferWidth + "x" + image.BufferHeight + "\n";
                logInfo += "  stride: " + image.Stride;
                Debug.Log(logInfo);

                // Cleared only after a successful read, so logging retries on each update until an
                // image exists.
                m_LogInfo = false;	
            }
        }
    }

    
    private void TakeScreenshot() {
		  // ReadPixels copies from RenderTexture.active, so texCam must be made active first.
		  RenderTexture.active = texCam;
	

			  // Convert the texture to Texture.
			  Texture2D texture = new Texture2D(texCam.width, texCam.height, TextureFormat.RGB24, false);
			  
			  // Read screen contents into the texture (actually into the render texture)
			  texture.ReadPixels(new Rect(0,0, texCam.width, texCam.height),0,0);
			  // Apply uploads the read pixels so the texture holds them before the upload
			  // coroutine uses it.
			  texture.Apply();
			  
			StartCoroutine(refWebcam.uploadPng(texture));
    }
	
	
	private void HacerFoto(){	
		print("foto");
		// Marks the search as running before the capture, then resets product state so an earlier
		// result does not remain on screen.
		refWebcam.estadoBuscadoImagen=true;
		
		TakeScreenshot();
		
		refWebcam.UILabeltextoBarra.text = Localization.Localize("strtextoBarraBuscando");
		iniciaEstado();
		
	}
	
	public void iniciaEstado(){
		// Every content list becomes empty and every count zero, matching the state
		// Producto2.Update expects before new data arrives.
		refProducto.imageArray = new GUIContent[0];
		refProducto.videoArray = new GUIContent[0];
		refProducto.mapMarkersArray = new GUIContent[0];
		refProducto.extraArray = new GUIContent[0];
		refProducto.premioArray = new GUIContent[0];
		refProducto.encuestaArray = new GUIContent[0];
		refProducto.numImagenes = 0;
		refProducto.numExtras=0;
		refProducto.numPois=0;
		refProducto.numVideos=0;
		refProducto.numPremios=0;
		refProducto.mapaCargado=false;
		refProducto.hayEncuesta=false;
		refProducto.MarcadorMapa=-1;	
		// The map texture goes back to the original, and the map returns to road type with no POI,
		// markers or paths.
		refProducto.texMapa = refProducto.texMapaOriginal;
		refGoogleMap.poiToCenter = -1;
		refGoogleMap.paths = new GoogleMapPath[0];
		refGoogleMap.markers = new GoogleMapMarker[0];
		refGoogleMap.mapType=GoogleMap2.MapType.RoadMap;		
		refProducto.modoProducto = estadoProducto.Informacion;
		refProducto.texImagenCentralNGUI.mainTexture=refProducto.texNula;//espera
		refProducto.UILabelImagenCentral.text="";	
		refProducto.texImagenCentralNGUI.mainTexture=refProducto.texNula;//espera	
		refProducto.hayTelefono=false;
		refProducto.telefono=string.Empty;
		refProducto.currentPregunta=0;
		refProducto.currentImage = 0;
		refProducto.reproducirVideoAuto = false;
	}
    #endregion // MONOBEHAVIOUR_METHODS
	
    #region PRIVATE_METHODS

    #endregion // PRIVATE_METHODS
	
	
	void Update(){
	}
}
