/*
 * Loads products from the backend into Producto2. uploadPng posts the photo to "buscar" and takes
 * the reply as a node id. metodoObtenerDatosMarcador then fetches "node/<id>", keeps the parsed
 * JSON in nodo for und, fills the product fields, downloads images and a won coupon, and switches
 * to the product screen. HayPremiosAcumulados rebuilds the coupon list from the PNG files in the
 * premios folder at the end of each successful load.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MiniJSON;

/// <summary>
/// Talks to the backend: finds the product of a photo, loads a product into Producto2, sends the
/// survey and lists the stored prize coupons.
/// </summary>
public class Webcam2 : MonoBehaviour
{
	public MainAplicacion2 refMainAPlicacion;
	public Producto2 refProducto;
	public GoogleMap2 refGoogleMap;
	public bool estadoBuscadoImagen = false;
	public UILabel UILabeltextoBarra;
	public string idImagen = string.Empty;
	private Dictionary<string, object> nodo;

	private string carpetaPremios{
		get{ return Path.Combine(Application.persistentDataPath,"premios"); }
	}

	private string urlArchivo(string archivo){
		// Backend files live under <base>sites/default/files/, so "aceite.mp4" becomes
		// <base>sites/default/files/aceite.mp4.
		return refMainAPlicacion.webServiceDatosUrl+"sites/default/files/"+archivo;
	}

	// A field is {"und":[{...}, ...]}; an empty or missing field gives no entries.
	private IList und(string campo){
		object valor;
		IDictionary d=nodo.TryGetValue(campo,out valor)?valor as IDictionary:null;
		return d!=null?(IList)d["und"]:new object[0];
	}

	private static string valor(object entrada,string clave){
		// The value is cast, not converted, so it must be a JSON string.
		return (string)((IDictionary)entrada)[clave];
	}

	private GUIContent[] entradas(string campo,Func<object,GUIContent> crear){
		return und(campo).Cast<object>().Select(crear).ToArray();
	}

	public IEnumerator uploadPng(Texture2D texture){
		WWWForm form=new WWWForm();
		form.AddBinaryData("imagen",texture.EncodeToPNG(),"foto.png","image/png");
		WWW www=new WWW(refMainAPlicacion.webServiceDatosUrl+"buscar",form);
		yield return www;
		// The flag is cleared on any reply; an error or an empty body shows the not-found text and
		// loads nothing.
		estadoBuscadoImagen=false;
		if(www.error==null && www.text!=string.Empty){
			StartCoroutine(metodoObtenerDatosMarcador(www.text));
		}else{
			UILabeltextoBarra.text=Localization.Localize("strtextoBarraNoEncontrado");
		}
	}

	public IEnumerator metodoObtenerDatosMarcador(string id){
		Producto2 p=refProducto;
		idImagen=id;
		// Old questions go before the request, so they are gone even if the load fails, while the
		// other product fields keep their previous values.
		foreach(Transform pregunta in p.ContenidoRespuestasEncuestas.transform){
			Destroy(pregunta.gameObject);
		}
		WWW www=new WWW(refMainAPlicacion.webServiceDatosUrl+"node/"+id);
		yield return www;
		if(www.error!=null){
			p.Spinner.SetActive(false);
			UILabeltextoBarra.text=Localization.Localize("strtextoBarraNoEncontrado");
			yield break;
		}
		nodo=Json.Deserialize(www.text) as Dictionary<string,object>;
		p.NombreProducto=(string)nodo["title"];
		p.UILabeletiquetaNombre.text=p.NombreProducto;
		IList lista=und("body");
		p.Descripcion=lista.Count>0?valor(lista[0],"value"):string.Empty;
		p.DescripcionInfo.text=p.Descripcion;
		lista=und("field_item_categoria");
		if(lista.Count>0){
			p.CategoriaProducto=valor(lista[0],"tid");
		}
		p.imageArray=entradas("field_item_imagen",e=>new GUIContent{text=valor(e,"filename")});
		// Images download one after another, each waiting at least one frame, and fill each
		// entry's image; with no images the previous texture stays on show.
		foreach(GUIContent imagen in p.imageArray){
			WWW descarga=new WWW(urlArchivo(imagen.text));
			yield return descarga;
			imagen.image=descarga.texture;
		}
		p.numImagenes=p.imageArray.Length;
		if(p.numImagenes>0){
			p.texDescargadaNGUI.mainTexture=p.imageArray[0].image;
		}
		// Videos keep their download URL in tooltip, while extras and places use their value for
		// both text and tooltip.
		p.videoArray=entradas("field_item_video",e=>new GUIContent{text=valor(e,"filename"),tooltip=urlArchivo(valor(e,"filename"))});
		p.numVideos=p.videoArray.Length;
		p.extraArray=entradas("field_item_extra",e=>new GUIContent{text=valor(e,"value"),tooltip=valor(e,"value")});
		p.numExtras=p.extraArray.Length;
		p.mapMarkersArray=entradas("field_item_poi",e=>new GUIContent{text=valor(e,"value"),tooltip=valor(e,"value")});
		// Markers are built from the same entries as mapMarkersArray, so index i is the same place
		// in both; lat and lon are strings parsed with the current culture.
		refGoogleMap.markers=und("field_item_poi").Cast<object>().Select(e=>new GoogleMapMarker{latitude=float.Parse(valor(e,"lat")),longitude=float.Parse(valor(e,"lon"))}).ToArray();
		p.numPois=p.mapMarkersArray.Length;
		// The tooltip goes into the survey's URL.
		p.encuestaArray=entradas("field_item_encuesta",e=>new GUIContent{text=valor(e,"value"),tooltip=Uri.EscapeDataString(valor(e,"value"))});
		p.hayEncuesta=p.encuestaArray.Length>0;
		// One child is made per question, named by its text, and only the first is active.
		for(int i=0;i<p.encuestaArray.Length;i++){
			GameObject pregunta=NGUITools.AddChild(p.ContenidoRespuestasEncuestas);
			pregunta.name=p.encuestaArray[i].text;
			pregunta.SetActive(i==0);
		}
		lista=und("field_item_telefono");
		p.hayTelefono=lista.Count>0;
		if(p.hayTelefono){
			p.telefono=valor(lista[0],"value");
		}
		p.hayOferta=und("field_item_oferta").Count>0;
		// A won coupon is kept as premios/<coupon>.png until it is redeemed.
		lista=und("field_item_premio");
		if(lista.Count>0){
			// premiado "1" saves the coupon as premios/<value>.png (for example CUPON271.png),
			// replacing any coupon of that name; other values only offer the prize.
			if(valor(lista[0],"premiado")=="1"){
				WWW cupon=new WWW(urlArchivo(valor(lista[0],"filename")));
				yield return cupon;
				Directory.CreateDirectory(carpetaPremios);
				File.WriteAllBytes(Path.Combine(carpetaPremios,valor(lista[0],"value")+".png"),cupon.bytes);
				p.hayPremio=true;
			}else{
				p.ofrecePremio=true;
			}
		}
		// Only the first product after the help plays its video by itself.
		if(refMainAPlicacion.arrancaVideoPrimeraVez){
			p.reproducirVideoAuto=p.numVideos>0;
			refMainAPlicacion.arrancaVideoPrimeraVez=false;
		}
		// The screen switches only after every download; MainAplicacion2 shows the product panel
		// on its next Update.
		p.Spinner.SetActive(false);
		p.muestraInfo=true;
		refMainAPlicacion.modoPantalla=estadoPantalla.Producto;
		// Its first step runs at once and it never yields before it ends, so the list is rebuilt
		// before this line returns.
		StartCoroutine(HayPremiosAcumulados());
		if(p.numPois>0){
			refGoogleMap.cargarMapa();
		}
	}

	public IEnumerator metodoSubirEncuentas(string id,string respuestas){
		// respuestas follows the id as given (it starts with "&"), and the reply is not read.
		WWW www=new WWW(refMainAPlicacion.webServiceDatosUrl+"encuesta?id="+id+respuestas);
		yield return www;
	}

	// Rebuilds the coupon list from the stored coupons.
	public IEnumerator HayPremiosAcumulados(){
		Producto2 p=refProducto;
		// No folder means no coupons; every *.png in the folder counts as one.
		string[] archivos=Directory.Exists(carpetaPremios)?Directory.GetFiles(carpetaPremios,"*.png"):new string[0];
		foreach(Transform cupon in p.ContenidoPremio.transform){
			Destroy(cupon.gameObject);
		}
		p.premioArray=new GUIContent[archivos.Length];
		for(int i=0;i<archivos.Length;i++){
			// LoadImage resizes the texture, so 2×2 is only a starting size.
			Texture2D imagen=new Texture2D(2,2);
			imagen.LoadImage(File.ReadAllBytes(archivos[i]));
			// text keeps the full path and tooltip the coupon name (premios/CUPON271.png gives
			// CUPON271), and that name also names the coupon's child object.
			p.premioArray[i]=new GUIContent{text=archivos[i],image=imagen,tooltip=Path.GetFileNameWithoutExtension(archivos[i])};
			NGUITools.AddChild(p.ContenidoPremio).name=p.premioArray[i].tooltip;
		}
		p.numPremios=archivos.Length;
		p.hayPremiosAcumulados=p.numPremios>0;
		// Asks the grid to lay out its buttons again, since coupons may have been added or
		// removed.
		p.ContenidoGridBotones.GetComponent<UIGrid>().repositionNow=true;
		yield break;
	}
}
