/*
 * Drives the product screen frame by frame while the app's screen mode is Producto. It shows or
 * hides buttons and panels from public flags that other components set. Index fields written by
 * the UI (image, prize, video, extra, map marker, survey answer) are compared with a private
 * "Central" copy, and a difference is treated as a new selection to act on. Geo mode switches
 * between a downloaded map and a live camera view. A one-finger drag either scrolls a list or pans
 * the map through Mercator pixel conversions. Public event methods change zoom, map type, guidance
 * and prize state, and reload the map only once mapaCargado is true.
 */
using UnityEngine;
using System;
using System.Collections;
using System.IO;

public class Producto2 : MonoBehaviour
{
	public MainAplicacion2 refMainAPlicacion;
	public DownloadandPlay2 refDownloadandPlay;
	public GoogleMap2 refGoogleMap;
	public Webcam2 refWebcam;
	public GeoLocation2 refGeoLocation;
	public cInterfaz refcInterfaz;
	
	public Texture2D texDescargada;
	public Texture2D texMapa;
	public Texture2D texMapaOriginal;
	public Texture2D texPremioCentral;
	public Texture2D texNula;
	public Texture2D texVideos;
	public Texture2D texExtras;
	public Texture2D texOfertaMin;
	public Texture2D texGeos;
	public Texture2D texGeosColor;
	
	public string Descripcion = string.Empty;
	public string NombreProducto;
	public string CategoriaProducto;
	public int numImagenes;
	public int numVideos;
	public int numPois;
	public int numExtras;
	public int numPremios;
	public estadoProducto modoProducto;
	public GUIContent[] imageArray;
	public int currentImage;
	public int currentImageCentral;
	public GUIContent[] videoArray;
	/// <summary>
	/// -1 means no pending selection, so an equal "Central" copy keeps Update idle until a caller
	/// writes a valid index into videoArray.
	/// </summary>
	public int currentVideo=-1;
	private int currentVideoCentral=-1;
	public GUIContent[] extraArray;
	public int currentExtra=-1;
	private int currentExtraCentral=-1;
	public GUIContent[] mapMarkersArray;
	public int currentMarker=-1;
	/// <summary>
	/// Marker selections follow the same pattern as videos: Update acts when currentMarker differs,
	/// then resets both to -1.
	/// </summary>
	public int currentMarkerCentral=-1;
	public GUIContent[] premioArray;
	/// <summary>
	/// Starts equal to currentPremioCentral, so the prize view is refreshed only when the index
	/// changes.
	/// </summary>
	public int currentPremio=0;
	private int currentPremioCentral=0;
	public GUIContent[] encuestaArray;
	public int currentRespuesta=-1;
	public int currentPregunta=0;
	private GUIContent[] botonesArray;
	/// <summary>
	/// scrollMap accumulates map panning from drags in Geo mode and is reset to zero when a marker
	/// is chosen or dondeEstoy runs.
	/// </summary>
	public Vector2 scrollPosition = Vector2.zero;
	public Vector2 scrollMap = Vector2.zero;
	public string situacion = string.Empty;
	public string distancia = string.Empty;
	public int MarcadorMapa = -1;
	
	public GUISkin customSkin;
	
	public bool mapaCargado = false;
	private float altutaImagenCentral=0;
	private float altutaGeoCentral=0;
	private int tipoMapa = 0;
	private Vector2 startPoint = Vector2.zero;
	private float lati = 0;
	private float longi = 0;
	private float lastlat=0;
	private float lastlon=0;
	private Transform GPSPlane = null;
	private const float MAX_DIFFERENCE = 10.0f;
	private int touchZoom=0;
	public bool hayOferta = false;
	public bool reproducirVideoAuto = false;
	public bool hayPremio = false;
	public bool ofrecePremio = false;
	public bool hayPremiosAcumulados = false;
	public bool quiereCanjearPremio = false;
	public bool hayEncuesta = false;
	public bool haContestadoEncuesta = false;
	public bool modoGeo = false;
	public bool muestraInfo = false;
	public bool hayTelefono = false;
	public string telefono = string.Empty;
	public GameObject planoDeCamara;
	public GameObject planoDeGeo;
	public GameObject planoDeCamaraBack;
	
	/// <summary>
	/// Origin of the projected coordinate space: LonToX(0) and LatToY(0) both return this value,
	/// and LonToX(180) returns twice it.
	/// </summary>
	private static float GOOGLEOFFSET = 268435456.0f;
	private static float GOOGLEOFFSET_RADIUS = GOOGLEOFFSET/Mathf.PI;
	private static float MATHPI_180 = Mathf.PI/180f;
	/// <summary>
	/// Precomputed so LonToX is one multiply-add: radius times degrees-to-radians.
	/// </summary>
	private static float preLonToX1 = GOOGLEOFFSET_RADIUS * MATHPI_180;
	
	public UILabel DescripcionInfo;
	public UILabel UILabelImagenCentral;
	public UISprite SpriteImagenCentral;
	public UILabel UILabeletiquetaNombre;
	public UITexture texDescargadaNGUI;
	public UITexture texImagenCentralNGUI;
	public UITexture texImagenMapaNGUI;
	public UITexture texPremioCentralNGUI;
	public UILabel UILabelPremioCentral;
	public GameObject ContenidoInfo;
	public GameObject ContenidoExtras;
	public GameObject ContenidoVideo;
	public GameObject ContenidoImagen;
	public GameObject ContenidoPremio;
	public GameObject ContenidoMarkers;
	public GameObject ContenidoEncuentas;
	private string strRespuestasEncuesta=string.Empty;
	private string strPregutaEncuesta=string.Empty;
	public GameObject ContenidoRespuestasEncuestas;
	public GameObject ContenidoMapaCentral;
	public GameObject ContenidoPremioCentral;
	public GameObject PanelBajo;
	public UILabel etiquetaLugar;
	public UILabel etiquetaPoi;
	public UILabel etiquetaDistancia;
	public GameObject ContenedorInfoPoi;
	public GameObject btnOferta;
	public GameObject btnPremio;
	public GameObject btnInfo;
	public GameObject btnEncuesta;
	public GameObject btnExtras;
	public GameObject PanelRegalo;
	public GameObject PanelRegaloSigueIntentando;
	public GameObject PanelCanjearCupon;
	public GameObject PanelCanjearPregunta;
	public GameObject Panel;
	public GameObject btnTelefono;
	public GameObject ContenidoGridBotones;
	public UIScrollBar laScrollBar;
	public GameObject Spinner;
	
	private Camera camUI;

	void Start ()
	{
	
	}
	
	void Update ()
	{
		// Looked up every frame; the clearFlags writes further down need a Camera component on
		// this same object.
		camUI = GetComponent<Camera>();		
		
		switch(refMainAPlicacion.modoPantalla){
		case estadoPantalla.Producto:
				
			// Pins the panel horizontally at x = 0 while the product screen is shown.
			if(Panel.transform.localPosition.x!=0){
				Panel.transform.localPosition=new Vector3(0,Panel.transform.localPosition.y,Panel.transform.localPosition.z);
			}
			// One-shot request: the flag is cleared first, then the info button's own OnClick
			// handler runs through SendMessage.
			if(muestraInfo){
				muestraInfo=false;
				btnInfo.SendMessage("OnClick");

				refcInterfaz.recalcular=true;
		
				NGUITools.AddWidgetCollider(DescripcionInfo.transform.gameObject);// lo he tenido que poner para hacer una refrescadita	
			}
	
			if(hayTelefono){
				btnTelefono.SetActive(true);
			}else{
				btnTelefono.SetActive(false);
			}
	
			if(hayOferta){
				btnOferta.SetActive(true);
			}else{
				btnOferta.SetActive(false);
			}
			
			// With no prizes left, the accumulated flag is forced off so the prize button is
			// hidden just below.
			if(numPremios==0){
				hayPremiosAcumulados=false;
			}	
	
			if(hayPremiosAcumulados){
				btnPremio.SetActive(true);
			}else{
				btnPremio.SetActive(false);
			}
	
			// A found prize takes precedence over the "keep trying" panel. These panels are only
			// switched on here; HaEncontradoRegalo and NoHaEncontradoRegalo switch them off.
			if(hayPremio){
				PanelRegalo.SetActive(true);
			}else if(ofrecePremio){
				PanelRegaloSigueIntentando.SetActive(true);
			}	
			
			// While quiereCanjearPremio is true (set by preguntacanjearRegalo, cleared by the
			// redeem or cancel handlers), the confirmation panel replaces the coupon panel.
			if(!quiereCanjearPremio){
				PanelCanjearCupon.SetActive(true);
				PanelCanjearPregunta.SetActive(false);
			}else{
				PanelCanjearCupon.SetActive(false);
				PanelCanjearPregunta.SetActive(true);
			}
	
			// An open prize view with no prizes to show falls back to the info tab.
			if(modoProducto == estadoProducto.Premio && !hayPremiosAcumulados){
				ContenidoPremioCentral.SetActive(false);
				ContenidoPremio.SetActive(false);			
				btnInfo.SendMessage("OnClick");
			}		
			
			
			if(hayEncuesta){
				btnEncuesta.SetActive(true);
			}else{
				btnEncuesta.SetActive(false);
			}			
	
			if(currentImage!=currentImageCentral){
				
					currentImageCentral=currentImage;
				
			}				
	
			// currentPremio must be a valid index into premioArray; the image and tooltip of that
			// entry fill the central prize view.
			if(currentPremio!=currentPremioCentral){
				
					currentPremioCentral=currentPremio;
					texPremioCentralNGUI.mainTexture=premioArray[currentPremio].image;
					UILabelPremioCentral.text = premioArray[currentPremio].tooltip;
					
			}	
				
			
			
			// Plays the video whose tooltip holds what PlayVideo expects. Both indices then go
			// back to -1, so choosing the same video again still counts as a change.
			if(currentVideo!=currentVideoCentral){
				
				StartCoroutine(refDownloadandPlay.PlayVideo(videoArray[currentVideo].tooltip));
				currentVideo = -1;
				currentVideoCentral=currentVideo;
			}	
			
			if(currentExtra!=currentExtraCentral){
				// Only tooltips containing a scheme separator are opened. The index is reset
				// either way.
				if(extraArray[currentExtra].tooltip.Contains("://")){
					Application.OpenURL(extraArray[currentExtra].tooltip);
				}
				currentExtra = -1;
				currentExtraCentral=currentExtra;
			}
			
			// A chosen marker becomes the POI to centre. The map reloads only in map view, not
			// camera view, and only after the first load.
			if(currentMarker!=currentMarkerCentral){
				refGoogleMap.poiToCenter = currentMarker;
				situacion = mapMarkersArray[currentMarker].tooltip;
				MarcadorMapa=currentMarker;
				scrollMap = Vector2.zero;
				if(!modoGeo){	
					if(mapaCargado){
						refGoogleMap.cargarMapa();
					}
				}
				currentMarker = -1;
				currentMarkerCentral=currentMarker;
			}	
			
			// One-shot autoplay of the first video; videoArray needs at least one entry when the
			// flag is set.
			if(reproducirVideoAuto){
				StartCoroutine(refDownloadandPlay.PlayVideo(videoArray[0].tooltip));
				reproducirVideoAuto=false;
			}
			
			
	
			
			// currentRespuesta is the zero-based option chosen for the visible question. The
			// children of ContenidoRespuestasEncuestas are assumed to be in the same order as
			// encuestaArray. For example, answering question 0 with option 2 hides child 0 and
			// appends "&Encuesta1=<question tooltip>&Valor1=3", so questions and values are
			// numbered from 1.
			if(currentRespuesta!=-1){
				
					ContenidoRespuestasEncuestas.transform.GetChild(currentPregunta).gameObject.SetActive(false);
					strPregutaEncuesta=encuestaArray[currentPregunta].tooltip;
					currentPregunta++;
					strRespuestasEncuesta=strRespuestasEncuesta+"&Encuesta"+currentPregunta+"="+strPregutaEncuesta+"&Valor"+currentPregunta+"="+(currentRespuesta+1);
					currentRespuesta=-1;
					// After the last question, the collected string is uploaded once, then cleared, and
					// the view returns to info.
					if(currentPregunta<encuestaArray.Length){
						ContenidoRespuestasEncuestas.transform.GetChild(currentPregunta).gameObject.SetActive(true);
					}else{
						hayEncuesta=false;
						modoProducto=estadoProducto.Informacion;
						StartCoroutine(refWebcam.metodoSubirEncuentas(refWebcam.idImagen,strRespuestasEncuesta));
						strRespuestasEncuesta=string.Empty;
					    btnInfo.SendMessage("OnClick");
						
					}
					print("strRespuestasEncuesta: "+strRespuestasEncuesta);
			}
					
					
					
			
			// Depth-only clearing lets the camera feed plane behind the UI show through. Outside
			// Geo the camera clears to a solid colour.
			if(modoProducto == estadoProducto.Geo){
			
				camUI.clearFlags = CameraClearFlags.Depth;
				
				etiquetaLugar.text = situacion;
				etiquetaPoi.text = MarcadorMapa.ToString();
				etiquetaDistancia.text = distancia;
				
				// In camera mode the map and lower panel are hidden and the camera is started. The
				// camera plane's texture is copied onto the geo plane every frame.
				if(modoGeo){
					ContenidoMapaCentral.SetActive(false);
					PanelBajo.SetActive(false);
					refMainAPlicacion.MiembroSearch.SetActive(false);
					if(!refMainAPlicacion.camaraActiva){
						refMainAPlicacion.activarCamara();		
					}
					
					planoDeGeo.GetComponent<Renderer>().material.mainTexture = planoDeCamara.GetComponent<Renderer>().material.mainTexture;
				}else{
					ContenidoMapaCentral.SetActive(true);
					PanelBajo.SetActive(true);
					refMainAPlicacion.MiembroSearch.SetActive(true);
					if(refMainAPlicacion.camaraActiva){
						refMainAPlicacion.desactivarCamara();
					}
				}
				
				// POI details are shown only while a POI is centred (poiToCenter above -1).
				if(refGoogleMap.poiToCenter>-1){
					ContenedorInfoPoi.SetActive(true);
			    }else{
					ContenedorInfoPoi.SetActive(false);
				}
			
			}else{
				// Leaving the Geo view also leaves camera mode.
				modoGeo=false;
				PanelBajo.SetActive(false);
				camUI.clearFlags = CameraClearFlags.SolidColor;	
			}
			
			// Only single-finger gestures are handled; with two or more touches nothing here runs.
			if (Input.touchCount == 1) {
						// Get Input for axis
						Touch touch = Input.touches [0];
						switch (modoProducto) {
						case estadoProducto.Videos:
						case estadoProducto.Extras:
						case estadoProducto.Premio:
								
								if (touch.phase == TouchPhase.Moved) {
										// Scrolls only when the content overflows (bar size under
										// 0.9). A 100-pixel drag adds 0.5 to the scrollbar value.
										if (laScrollBar.barSize < 0.9f) {			
												laScrollBar.value += (touch.deltaPosition.y / 200f);
										}
								}
								break;
						case estadoProducto.Geo:
								// Move camera
								if (touch.phase == TouchPhase.Moved) {
										// Pixel deltas are rounded to integers because the shift
										// below needs int operands.
										int x = Convert.ToInt32 (touch.deltaPosition.x);
										int y = Convert.ToInt32 (touch.deltaPosition.y);
										// Starting from 0 turns the pixel delta into a degree
										// offset near the origin. At zoom 21 one pixel is one
										// projected unit; at zoom 15 it is 64 units. The latitude
										// result is added to x and the longitude result to y, as
										// written.
										longi = adjustLonByPixels (longi, x, refGoogleMap.zoom);
										lati = adjustLatByPixels (lati, y, refGoogleMap.zoom);
										scrollMap.y += longi;
										scrollMap.x += lati;
										
										lastlon = longi; 
										lastlat = lati;
										
										// Cleared so each Moved event converts a fresh delta
										// rather than adding to the last one.
										longi=lati=0;
								} else if (touch.phase == TouchPhase.Ended) {
										// The map is reloaded once, when the finger lifts, instead
										// of on every Moved event.
										if (!modoGeo && mapaCargado) {
												refGoogleMap.cargarMapa ();
										}
								}
								break;
						}
			
			}
			
			break;
		}
	}
	
	private System.Collections.IEnumerator abrirUrl(string url){
		Application.OpenURL(url);
		yield return new WaitForSeconds(0.2f);		
	}
	
	private System.Collections.IEnumerator abrirMapa(){
		// Yields one frame at a time until the map has loaded, then finishes.
		while(!mapaCargado){
			yield return null;
		}
		
	}
	/// <summary>
	/// Spherical Mercator forward projection, rounded to whole units. Latitude 0 gives
	/// GOOGLEOFFSET, and northern latitudes give smaller Y values.
	/// </summary>
	private float LatToY(float lat)
	{
		return Mathf.Round(GOOGLEOFFSET-GOOGLEOFFSET_RADIUS * Mathf.Log((1 + Mathf.Sin(lat * MATHPI_180))/(1-Mathf.Sin(lat * MATHPI_180))) / 2);
	}
	private float LonToX(float lon)
	{
		return Mathf.Round(GOOGLEOFFSET + preLonToX1 * lon);
	}
	/// <summary>
	/// Inverse of LonToX; the input is rounded first so round trips land on whole units.
	/// </summary>
	private float XToLon(float x)
	{
		return (Mathf.Round(x) - GOOGLEOFFSET) / GOOGLEOFFSET_RADIUS*180/Mathf.PI;
	}
	/// <summary>
	/// Inverse of LatToY through 2·atan(exp(...)), returning degrees.
	/// </summary>
	private float YToLat(float y)
	{
		return (Mathf.PI/2 - 2*Mathf.Atan(Mathf.Exp((Mathf.Round(y) - GOOGLEOFFSET) /GOOGLEOFFSET_RADIUS)))*180/Mathf.PI;
	}
	/// <summary>
	/// Projects the coordinate, shifts it by delta·2^(21−zoom) units, and projects it back. At zoom
	/// 19, a delta of 10 pixels moves 40 units.
	/// </summary>
	private float adjustLonByPixels(float lon, int delta, int zoom)
	{
		return XToLon(LonToX(lon) + (delta<<(21-zoom)));
	}
	private float adjustLatByPixels(float lat, int delta, int zoom)
	{
		return YToLat(LatToY(lat) + (delta<<(21-zoom)));
	}

	//////EVENTOS
	public void mapaZoomIn(){
		
		// Each map event leaves camera mode and removes the POI prefabs before changing map
		// settings. Zoom is not bounded here.
		modoGeo=false;
		
		if(refGeoLocation.poisCreados){
			refGeoLocation.destruyePrefabdePois();
		}
		refGoogleMap.zoom++;
		if(mapaCargado){
			refGoogleMap.cargarMapa();
		}
		print("mapaZoomIn");
	}
	
	public void mapaZoomOut(){
		
		modoGeo=false;
		
		if(refGeoLocation.poisCreados){
			refGeoLocation.destruyePrefabdePois();
		}
		refGoogleMap.zoom--;
		if(mapaCargado){
			refGoogleMap.cargarMapa();
		}
	}
	
	public void dondeEstoy(){
		
		modoGeo=false;
		
		if(refGeoLocation.poisCreados){
			refGeoLocation.destruyePrefabdePois();
		}
		// -1 means no POI to centre, so the next reload centres on the user's position. The scroll
		// offset is cleared as well.
		refGoogleMap.poiToCenter=-1;
		scrollMap = Vector2.zero;
		if(mapaCargado){
			refGoogleMap.cargarMapa();
		}
	}
		
	public void CambiarTipoMapa(){
		
		modoGeo=false;
		
		if(refGeoLocation.poisCreados){
			refGeoLocation.destruyePrefabdePois();
		}
		// Alternates tipoMapa between 0 and 1 and casts the value to GoogleMap2.MapType.
		if(tipoMapa<1){
			tipoMapa++;
		}else{
			tipoMapa = 0;
		}
		refGoogleMap.mapType=(GoogleMap2.MapType)tipoMapa;
		if(mapaCargado){
			refGoogleMap.cargarMapa();
		}
	}	
	
	public void guiame(){
		
		// Guidance toggles camera mode only with a POI centred. POI prefabs are created or
		// destroyed according to whether they exist, not according to modoGeo. Without a POI, a
		// localized prompt is shown in situacion instead.
		if(refGoogleMap.poiToCenter>-1){
			modoGeo=!modoGeo;
			ContenedorInfoPoi.SetActive(true);
			if(!refGeoLocation.poisCreados){
				refGeoLocation.creaPrefabdePois();
			}else{
				refGeoLocation.destruyePrefabdePois();
			}
		}else{
			situacion=Localization.Localize("strPoiSelect");
			ContenedorInfoPoi.SetActive(false);
		}
		
		
	}
	
	public void HaEncontradoRegalo(){
		modoGeo=false;
		hayPremio=false;
		ofrecePremio=false;
		
		PanelRegalo.SetActive(false);
		// Clears the local prize list and its grid children, then asks refWebcam to reload the
		// accumulated prizes. Destroy is deferred by Unity, so removing children inside the
		// foreach is allowed.
		premioArray = new GUIContent[0];
		numPremios=0;
		ContenidoGridBotones.transform.GetComponent<UIGrid>().repositionNow = true;				
		foreach (Transform child in ContenidoPremio.transform) {
            MonoBehaviour.Destroy(child.gameObject);
        }

		StartCoroutine(refWebcam.HayPremiosAcumulados());
	}

	public void NoHaEncontradoRegalo(){
		modoGeo=false;
		ofrecePremio=false;
		PanelRegaloSigueIntentando.SetActive(false);	
	}
		
	public void preguntacanjearRegalo(){
		quiereCanjearPremio=true;	
	} 
	
	public void quiereCanjearRegalo(){
		// The selected prize's text holds a file path; that file is deleted before the list is
		// rebuilt from refWebcam.
		File.Delete(premioArray[currentPremioCentral].text);
		premioArray = new GUIContent[0];
		numPremios=0;
		foreach (Transform child in ContenidoPremio.transform) {
            MonoBehaviour.Destroy(child.gameObject);
        }			
		
		StartCoroutine(refWebcam.HayPremiosAcumulados());
		quiereCanjearPremio=false;
		// Both indices are set to 0 together so Update does not treat the reset as a new prize
		// selection.
		currentPremioCentral=0;
		currentPremio=0;
	}
	
	public void noQuiereCanjearRegalo(){
		quiereCanjearPremio=false;
	}
}
