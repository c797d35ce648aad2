using UnityEngine;
using System.Collections;
using System.IO;

/// <summary>
/// Downloads a video into the app's folder and plays it full screen.
/// </summary>
public class DownloadandPlay2 : MonoBehaviour
{
	public IEnumerator PlayVideo(string url){
		WWW www=new WWW(url);
		yield return www;
		if(www.error!=null){
			Debug.Log("PlayVideo "+url+": "+www.error);
			yield break;
		}
		string archivo=Path.Combine(Application.persistentDataPath,Path.GetFileName(url));
		File.WriteAllBytes(archivo,www.bytes);
		Handheld.PlayFullScreenMovie(archivo,Color.black,FullScreenMovieControlMode.Full,FullScreenMovieScalingMode.AspectFit);
	}
}
