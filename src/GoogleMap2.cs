using UnityEngine;
using System.Collections;
using System.Linq;

/// <summary>
/// Asks the static map service for the map of the product's places and shows it on the product screen.
/// </summary>
public class GoogleMap2 : MonoBehaviour
{
	public enum MapType { RoadMap, Satellite, Terrain, Hybrid }
	public Producto2 refProducto;
	public string url;
	public int zoom = 15;
	public MapType mapType;
	public GoogleMapMarker[] markers = new GoogleMapMarker[0];
	public GoogleMapPath[] paths = new GoogleMapPath[0];
	// -1 centres the map on the device.
	public int poiToCenter = -1;

	public void cargarMapa(){
		StartCoroutine(descargarMapa());
	}

	private IEnumerator descargarMapa(){
		float lat=Input.location.lastData.latitude;
		float lon=Input.location.lastData.longitude;
		if(poiToCenter>-1){
			lat=markers[poiToCenter].latitude;
			lon=markers[poiToCenter].longitude;
		}
		// scrollMap gathers the drags: x is latitude, y longitude.
		WWW www=new WWW(url+"staticmap?center="+(lat+refProducto.scrollMap.x)+","+(lon+refProducto.scrollMap.y)+"&zoom="+zoom+"&size=512x512&maptype="+mapType.ToString().ToLower()+"&markers="+string.Join("|",markers.Select(m=>m.latitude+","+m.longitude)));
		yield return www;
		refProducto.texMapa=www.texture;
		refProducto.texImagenMapaNGUI.mainTexture=refProducto.texMapa;
		refProducto.mapaCargado=true;
	}
}

public class GoogleMapMarker
{
	public float latitude;
	public float longitude;
}

public class GoogleMapPath
{
}
