/*
 * Parses a fixed sample JSON document with MiniJSON and prints its title, the first category id
 * and the first image value to the console at start-up.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;

public class TestJSON : MonoBehaviour {

	// Use this for initialization
	void Start () {
		testJson();
	}
	
	// Update is called once per frame
	void Update () {
	}
	
	/// <summary>
	/// Nested fields are objects keyed by "und" whose value is a list of dictionaries; only the
	/// first element is read. Any cast or key lookup throws if the shape differs.
	/// </summary>
	private void testJson(){
		string jsonEjemplo="{\"vid\":\"20\",\"uid\":\"1\",\"title\":\"Jamon serrano\",\"log\":\"\",\"status\":\"1\",\"comment\":\"0\",\"promote\":\"0\",\"sticky\":\"0\",\"nid\":\"20\",\"type\":\"item\",\"language\":\"und\",\"created\":\"1371465579\",\"changed\":\"1371465579\",\"tnid\":\"0\",\"translate\":\"0\",\"revision_timestamp\":\"1371465579\",\"revision_uid\":\"1\",\"body\":[],\"field_item_categoria\":{\"und\":[{\"tid\":\"4\"}]},\"field_item_imagen\":{\"und\":[{\"fid\":\"18\",\"alt\":\"\",\"title\":\"\",\"width\":\"220\",\"height\":\"142\",\"uid\":\"1\",\"filename\":\"jamon.jpg\",\"uri\":\"public://jamon.jpg\",\"filemime\":\"image/jpeg\",\"filesize\":\"17279\",\"status\":\"1\",\"timestamp\":\"1371465579\"}]},\"field_item_imagen_64\":{\"und\":[{\"value\":\"imagen\"}]},\"name\":\"sistema\",\"picture\":\"0\",\"data\":\"b:0;\",\"path\":\"http://pruebas.example/visualsearch/node/20\"}";		
		// Json.Deserialize returns object, so the result is cast to a dictionary, which becomes
		// null if the top level is not a JSON object.
		Dictionary<string, object> parsedHash = Json.Deserialize(jsonEjemplo) as Dictionary<string, object>;
		print("nombreproducto "+parsedHash["title"]);
		
		IDictionary categorias= (IDictionary)parsedHash["field_item_categoria"];
		IList array_tids = (IList)categorias["und"];
		print("categorias['tid'][0]: "+((IDictionary)array_tids[0])["tid"]);
		
		IDictionary imagen_64= (IDictionary)parsedHash["field_item_imagen_64"];
		IList array_value = (IList)imagen_64["und"];
		print("imagen_64['value'][0]: "+((IDictionary)array_value[0])["value"]);
	}
}
