using UnityEngine;

/// <summary>
/// Guidance: places the product's places around the device, in metres east (x) and north (z),
/// and tells the distance to the picked one.
/// </summary>
public class GeoLocation2 : MonoBehaviour
{
	public GoogleMap2 refGoogleMap;
	public Producto2 refProducto;
	public bool poisCreados = false;

	void Update ()
	{
		if(poisCreados && refGoogleMap.poiToCenter>-1){
			refProducto.distancia=Mathf.Round(posicion(refGoogleMap.markers[refGoogleMap.poiToCenter]).magnitude)+" m";
		}
	}

	public void creaPrefabdePois(){
		foreach(GoogleMapMarker marker in refGoogleMap.markers){
			NGUITools.AddChild(gameObject).transform.localPosition=posicion(marker);
		}
		poisCreados=true;
	}

	public void destruyePrefabdePois(){
		foreach(Transform poi in transform){
			Destroy(poi.gameObject);
		}
		poisCreados=false;
	}

	private Vector3 posicion(GoogleMapMarker marker){
		LocationInfo gps=Input.location.lastData;
		float metrosGrado=6371000f*Mathf.Deg2Rad;
		return new Vector3((marker.longitude-gps.longitude)*metrosGrado*Mathf.Cos(gps.latitude*Mathf.Deg2Rad),0,(marker.latitude-gps.latitude)*metrosGrado);
	}
}
