// Stand-in for the Vuforia camera: the device is not rebuilt; its picture is the PNG of the setting CAMARA.
using System;
using System.Collections.Generic;
using System.IO;
using BigGustave;
using UnityEngine;

namespace Vuforia
{
	public interface ITrackerEventHandler { void OnInitialized(); void OnTrackablesUpdated(); }

	public class VuforiaBehaviour : MonoBehaviour
	{
		public RenderTexture texCam;
		List<ITrackerEventHandler> manejadores = new List<ITrackerEventHandler>();
		string ruta;
		Png foto;
		public void RegisterTrackerEventHandler(ITrackerEventHandler h) { manejadores.Add(h); h.OnInitialized(); }
		void Update()
		{
			if (!CameraDevice.Instance.activa) return;
			var camara = Environment.GetEnvironmentVariable("CAMARA");
			if (camara != null && camara != ruta) foto = Png.Open(File.ReadAllBytes(ruta = camara));
			if (camara != null) texCam.Dibujar(foto);
			foreach (var h in manejadores) h.OnTrackablesUpdated();
		}
	}

	public class CameraDevice
	{
		public enum FocusMode { FOCUS_MODE_NORMAL, FOCUS_MODE_CONTINUOUSAUTO }
		public static CameraDevice Instance = new CameraDevice();
		internal bool activa;
		Image.PIXEL_FORMAT formato;
		public bool Start() => activa = true;
		public bool Stop() => !(activa = false);
		public bool SetFrameFormat(Image.PIXEL_FORMAT f, bool activar) { formato = f; return true; }
		public bool SetFocusMode(FocusMode modo) => true;
		/// <summary>
		/// Returns an image with no pixels and zero sizes, whereas Vuforia's holds the camera
		/// frame.
		/// </summary>
		public Image GetCameraImage(Image.PIXEL_FORMAT f) => activa && f == formato ? new Image() : null;
	}

	public class Image
	{
		public enum PIXEL_FORMAT { UNKNOWN_FORMAT, RGB565, RGB888, GRAYSCALE, RGBA8888 }
		public int Width, Height, BufferWidth, BufferHeight, Stride;
	}
}
