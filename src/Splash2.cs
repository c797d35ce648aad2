/*
 * Runs the splash screen. On start it picks the UI language and begins a connectivity ping. Each
 * frame it updates the GPS label and shows or hides the no-connection and no-GPS notices,
 * restarting the ping after a failed attempt. Its public handlers switch the shared
 * MainAplicacion2 into photo or splash mode, toggle the help panel, open the catalogue URL, and
 * load either of two example products after resetting product state through TakePicture2.
 */
using UnityEngine;
using System.Collections;

public class Splash2 : MonoBehaviour
{
		public MainAplicacion2 refMainAPlicacion;
		private string estadoGps;
	
		public GameObject ContenidoConexion;
		public GameObject ContenidoGPS;
		public UILabel LabelGPS;
		public GameObject PanelAyuda;
		public GameObject ContenidoSplash;
		public GameObject BtnVolver;
		public bool hayInternet = false;
		
		private bool usingSensor;
		/// <summary>
		/// Counts down the ping polling budget. 0 means the last attempt failed or ran out, which
		/// makes Update start a new ping.
		/// </summary>
		private int pingtry=500;
		void Start ()
		{
				refMainAPlicacion.modoPantalla = estadoPantalla.Splash;
		// Only English, Spanish and Portuguese are mapped; any other system language falls back to
		// English.
		switch(Application.systemLanguage){
		case SystemLanguage.English:
			Localization.instance.currentLanguage = SystemLanguage.English.ToString();
			break;
		case SystemLanguage.Spanish: 
			Localization.instance.currentLanguage = SystemLanguage.Spanish.ToString();
			break;
		case SystemLanguage.Portuguese: 
			Localization.instance.currentLanguage = SystemLanguage.Portuguese.ToString();

			break;
		default:
			Localization.instance.currentLanguage = SystemLanguage.English.ToString();

			break;
		}

				// GPS counts as available only when location is enabled by the user and the
				// service reports Running.
				usingSensor = Input.location.isEnabledByUser && Input.location.status == LocationServiceStatus.Running;	
				StartCoroutine(PingGoogle());
		}
	
		void Update ()
		{
			usingSensor = Input.location.isEnabledByUser && Input.location.status == LocationServiceStatus.Running;

			if(Input.location.isEnabledByUser){
				LabelGPS.text=Localization.Localize("activandoGps");
			}else{
				LabelGPS.text=Localization.Localize("activeGps");
			}
	
			// Retries only after a failed attempt has set pingtry to 0, so only one ping runs at a
			// time.
			if ((!hayInternet)&&(pingtry==0)) {
		 		StartCoroutine(PingGoogle());
			}

			if (hayInternet) {
					ContenidoConexion.SetActive (false);
			} else {
					ContenidoConexion.SetActive (true);
			}
			if (usingSensor) {
					ContenidoGPS.SetActive (false);
			} else {
					ContenidoGPS.SetActive (true);
			}
		}
	
	
		private IEnumerator PingGoogle ()
		{
			print("PingGoogle");	
			// Each yield of a number waits one frame, so one attempt polls for at most 500 frames.
			pingtry=500;
			Ping googPing = new Ping ("8.8.8.8");
				while (!googPing.isDone && pingtry>0 && googPing.time<0) {
						pingtry--;
						yield return 0.1f;
				}
				Debug.Log ("ping time: " + googPing.time);
				// Connectivity is marked only by a positive round-trip time and is never set back
				// to false here. A time of -1 sets pingtry to 0 so Update retries.
				if (googPing.time > 0) {
						hayInternet = true;
				}
				if (googPing.time == -1) {
						pingtry=0;
				}
		}

		public void modoFoto(){
			refMainAPlicacion.modoAyuda=false;
			refMainAPlicacion.modoPantalla = estadoPantalla.Foto;
		    // Switching to photo mode releases unused assets and forces a garbage collection.
		    Resources.UnloadUnusedAssets ();
		    System.GC.Collect ();
		}

		public void modoSplash(){
			refMainAPlicacion.modoAyuda=false;
			refMainAPlicacion.modoPantalla = estadoPantalla.Splash;		
		}
		
		public void abrirCatalogo(){
			Application.OpenURL(refMainAPlicacion.webServiceDatosUrl);		
		}
		
		public void mostrarAyuda(){
			ContenidoSplash.SetActive(false);
			PanelAyuda.SetActive(true);
			refMainAPlicacion.modoAyuda=true;
			refMainAPlicacion.arrancaVideoPrimeraVez=true;
		}
		
		public void ocultarAyuda(){
			ContenidoSplash.SetActive(true);
			PanelAyuda.SetActive(false);			
			refMainAPlicacion.modoAyuda=false;
		}
		
		public void mostrarEjemplo1(){
			// Shows the spinner and resets product state before fetching data for a fixed marker
			// id, so old content is not shown while the fetch runs.
			refMainAPlicacion.refProducto.Spinner.SetActive(true);			
			refMainAPlicacion.arrancaVideoPrimeraVez=false;
			refMainAPlicacion.refTakePicture.iniciaEstado();
			StartCoroutine(refMainAPlicacion.refWebcam.metodoObtenerDatosMarcador("271"));			
		}
		
		public void mostrarEjemplo2(){
			refMainAPlicacion.refProducto.Spinner.SetActive(true);
			refMainAPlicacion.arrancaVideoPrimeraVez=false;
			refMainAPlicacion.refTakePicture.iniciaEstado();
			StartCoroutine(refMainAPlicacion.refWebcam.metodoObtenerDatosMarcador("289"));	
		}
		
		public void mostrarVideoEjemplo(){
			Handheld.PlayFullScreenMovie("videotuto.mp4", Color.black, FullScreenMovieControlMode.Full,FullScreenMovieScalingMode.AspectFit);  
		}
}
