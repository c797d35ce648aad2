// Stand-in for the Unity engine (Unity can't be had here): only what src/ calls, with the frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using BigGustave;

namespace UnityEngine
{
	// The scene and its frames: Start, Update of active objects, coroutines, then pending Destroys.
	internal static class Motor
	{
		public static List<GameObject> objetos = new List<GameObject>();
		public static List<Coroutine> corrutinas = new List<Coroutine>();
		internal static List<Object> destruir = new List<Object>();
		public static int cuadro;
		static DateTime inicio = DateTime.Now, proximo;
		public static float tiempo => (float)(DateTime.Now - inicio).TotalSeconds;

		public static void Reiniciar() { objetos.Clear(); corrutinas.Clear(); destruir.Clear(); cuadro = 0; inicio = DateTime.Now; Input.location = new LocationService(); RenderTexture.active = null; }

		public static void Cuadro()
		{
			cuadro++;
			var ahora = DateTime.Now;
			if (proximo > ahora) Thread.Sleep(proximo - ahora);
			proximo = (proximo > ahora ? proximo : ahora).AddSeconds(1 / 60.0);
			// Only each object's own active flag counts, so children of a hidden parent still run,
			// unlike Unity; Awake and OnEnable are never called.
			var scripts = objetos.Where(g => g.activeSelf).SelectMany(g => g.componentes.OfType<MonoBehaviour>()).ToList();
			foreach (var s in scripts.Where(s => !s.iniciado)) { s.iniciado = true; Llamar(s, "Start"); }
			foreach (var s in scripts) Llamar(s, "Update");
			foreach (var c in corrutinas.ToList()) if (c.Lista()) c.Avanzar();
			corrutinas.RemoveAll(c => c.hecha);
			foreach (var o in destruir) { o.destruido = true; if (o is GameObject g) { g.transform.parent = null; objetos.Remove(g); } }
			destruir.Clear();
		}

		// Like Unity, an exception is logged and the frame goes on.
		static void Llamar(MonoBehaviour s, string metodo)
		{
			try { s.GetType().GetMethod(metodo, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)?.Invoke(s, null); }
			catch (TargetInvocationException e) { Debug.Log(e.InnerException); }
		}
	}

	public class Object
	{
		public string name;
		internal bool destruido;
		public static implicit operator bool(Object o) => o != null && !o.destruido;
		public static void Destroy(Object o) => Motor.destruir.Add(o);
		/// <summary>
		/// Includes components of inactive objects, which Unity's FindObjectOfType skips.
		/// </summary>
		public static Object FindObjectOfType(Type t) => Motor.objetos.SelectMany(g => g.componentes).FirstOrDefault(t.IsInstanceOfType);
	}

	public class GameObject : Object
	{
		bool activo = true;
		public Transform transform;
		internal List<Component> componentes = new List<Component>();
		public GameObject(string nombre = "New Game Object") { name = nombre; transform = (Transform)AddComponent(typeof(Transform)); Motor.objetos.Add(this); }
		public bool activeSelf => activo;
		/// <summary>
		/// Prints each change of state, which Unity does not.
		/// </summary>
		public void SetActive(bool v) { if (v != activo) Console.WriteLine(name + (v ? " shown" : " hidden")); activo = v; }
		public T GetComponent<T>() where T : class => componentes.OfType<T>().FirstOrDefault();
		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type t) { var c = (Component)Activator.CreateInstance(t); c.gameObject = this; c.name = name; componentes.Add(c); return c; }
		/// <summary>
		/// Matches only the exact name and the object's own active flag; Unity also takes '/' paths
		/// and skips children of hidden parents.
		/// </summary>
		public static GameObject Find(string n) => Motor.objetos.FirstOrDefault(g => g.activo && g.name == n);

		/// <summary>
		/// A message that no component takes is skipped silently; Unity by default logs an error
		/// for it.
		/// </summary>
		public void SendMessage(string metodo, object arg = null)
		{
			foreach (var c in componentes.ToList())
			{
				var m = c.GetType().GetMethod(metodo, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				m?.Invoke(c, m.GetParameters().Length == 0 ? null : new[] { arg });
			}
		}
	}

	public class Component : Object
	{
		public GameObject gameObject;
		public Transform transform => gameObject.transform;
		public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();
	}

	public class Transform : Component, IEnumerable
	{
		Transform padre;
		List<Transform> hijos = new List<Transform>();
		public Vector3 localPosition;
		public Transform parent { get => padre; set { padre?.hijos.Remove(this); padre = value; value?.hijos.Add(this); } }
		public int childCount => hijos.Count;
		public Transform GetChild(int i) => hijos[i];
		public IEnumerator GetEnumerator() => hijos.ToList().GetEnumerator();
	}

	public class MonoBehaviour : Component
	{
		internal bool iniciado;
		/// <summary>
		/// The coroutine belongs to no object here: it keeps running when its object is hidden or
		/// destroyed, whereas Unity stops it.
		/// </summary>
		public Coroutine StartCoroutine(IEnumerator rutina) { var c = new Coroutine { rutina = rutina }; Motor.corrutinas.Add(c); c.Avanzar(); return c; }
		public static void print(object mensaje) => Console.WriteLine(mensaje);
	}

	// Waits on what it last yielded: a frame for null or a number, a time, a WWW or another coroutine.
	public class Coroutine
	{
		internal IEnumerator rutina;
		internal bool hecha;
		object espera;
		int cuadro;
		float hasta;
		internal bool Lista() => Motor.cuadro > cuadro && espera switch { WaitForSeconds _ => Motor.tiempo >= hasta, WWW w => w.isDone, Coroutine c => c.hecha, _ => true };
		internal void Avanzar()
		{
			cuadro = Motor.cuadro;
			try { hecha = !rutina.MoveNext(); }
			catch (Exception e) { hecha = true; Debug.Log(e); }
			espera = hecha ? null : rutina.Current;
			if (espera is WaitForSeconds w) hasta = Motor.tiempo + w.segundos;
		}
	}

	public class WaitForSeconds { internal float segundos; public WaitForSeconds(float s) { segundos = s; } }

	public class WWW
	{
		static HttpClient cliente = new HttpClient();
		Task tarea;
		public byte[] bytes;
		public string error;
		public WWW(string url, WWWForm form = null) { tarea = Pedir(url, form); }
		async Task Pedir(string url, WWWForm form)
		{
			try
			{
				var r = form == null ? await cliente.GetAsync(url) : await cliente.PostAsync(url, form.contenido);
				bytes = await r.Content.ReadAsByteArrayAsync();
				if (!r.IsSuccessStatusCode) error = (int)r.StatusCode + " " + r.ReasonPhrase;
			}
			catch (Exception e) { error = e.Message; }
		}
		public bool isDone => tarea.IsCompleted;
		public string text => Encoding.UTF8.GetString(bytes ?? new byte[0]);
		public Texture2D texture { get { var t = new Texture2D(2, 2); t.LoadImage(bytes); return t; } }
	}

	public class WWWForm
	{
		internal MultipartFormDataContent contenido = new MultipartFormDataContent();
		public void AddBinaryData(string campo, byte[] datos, string archivo, string tipo) => contenido.Add(new ByteArrayContent(datos) { Headers = { { "Content-Type", tipo } } }, campo, archivo);
	}

	public class Texture : Object
	{
		public int width, height;
		internal Pixel[] pixels;
		// Draws a PNG scaled to this texture's size.
		internal void Dibujar(Png png)
		{
			for (int y = 0; y < height; y++) for (int x = 0; x < width; x++) pixels[y * width + x] = png.GetPixel(x * png.Width / width, y * png.Height / height);
		}
	}

	public class RenderTexture : Texture
	{
		public static RenderTexture active;
		public RenderTexture(int w, int h, int depth) { width = w; height = h; pixels = new Pixel[w * h]; }
	}

	public class Texture2D : Texture
	{
		public Texture2D(int w, int h, TextureFormat formato = TextureFormat.RGBA32, bool mipmap = true) { width = w; height = h; pixels = new Pixel[w * h]; }
		public void ReadPixels(Rect r, int dx, int dy)
		{
			var o = RenderTexture.active;
			for (int y = 0; y < (int)r.height; y++) for (int x = 0; x < (int)r.width; x++) pixels[(dy + y) * width + dx + x] = o.pixels[((int)r.y + y) * o.width + (int)r.x + x];
		}
		/// <summary>
		/// Does nothing here, because the pixels are used as written; Unity uploads them at this
		/// point.
		/// </summary>
		public void Apply() { }
		// With alpha: without it BigGustave 1.0.6 writes a broken palette for 17 to 256 colours.
		public byte[] EncodeToPNG()
		{
			var b = PngBuilder.Create(width, height, true);
			for (int y = 0; y < height; y++) for (int x = 0; x < width; x++) b.SetPixel(pixels[y * width + x], x, y);
			return b.Save();
		}
		/// <summary>
		/// Reads PNG only and always returns true; Unity also reads JPG and returns false on data
		/// it cannot decode.
		/// </summary>
		public bool LoadImage(byte[] datos)
		{
			var png = Png.Open(datos);
			width = png.Width; height = png.Height; pixels = new Pixel[width * height];
			Dibujar(png);
			return true;
		}
	}

	public class Renderer : Component { public Material material = new Material(); }
	public class Material { public Texture mainTexture; }
	public class Camera : Component { public CameraClearFlags clearFlags; }
	public class GUISkin { }
	public class GUIContent { public string text, tooltip; public Texture image; }

	public static class Application
	{
		/// <summary>
		/// Taken from the UI culture's English name, so "Portuguese (Brazil)" gives Portuguese and
		/// any other first word gives Unknown; Unity asks the device.
		/// </summary>
		public static SystemLanguage systemLanguage => Enum.TryParse(CultureInfo.CurrentUICulture.EnglishName.Split(' ')[0], out SystemLanguage l) ? l : SystemLanguage.Unknown;
		/// <summary>
		/// Only prints the URL, where Unity opens it.
		/// </summary>
		public static void OpenURL(string url) => Console.WriteLine("OpenURL " + url);
		public static string persistentDataPath => Directory.CreateDirectory(Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH") ?? Path.Combine(Path.GetTempPath(), "Escena")).FullName;
	}

	public static class Input
	{
		public static LocationService location = new LocationService();
		/// <summary>
		/// Set by the caller here; Unity's touches come from the device and are read-only.
		/// </summary>
		public static Touch[] touches = new Touch[0];
		public static int touchCount => touches.Length;
	}

	// The GPS device is not rebuilt: the setting GPS="lat,lon" is the position, and without it location is off.
	public class LocationService
	{
		bool arrancado;
		static string gps => Environment.GetEnvironmentVariable("GPS");
		public void Start() => arrancado = true;
		public bool isEnabledByUser => gps != null;
		/// <summary>
		/// Goes to Running at once, without Unity's Initializing step.
		/// </summary>
		public LocationServiceStatus status => arrancado && isEnabledByUser ? LocationServiceStatus.Running : LocationServiceStatus.Stopped;
		public LocationInfo lastData { get { var p = (gps ?? "0,0").Split(','); return new LocationInfo { latitude = float.Parse(p[0], CultureInfo.InvariantCulture), longitude = float.Parse(p[1], CultureInfo.InvariantCulture) }; } }
	}
	public struct LocationInfo { public float latitude, longitude; }
	public struct Touch { public TouchPhase phase; public Vector2 deltaPosition; }

	// A real ICMP echo, always to PING_HOST (default 127.0.0.1); what is no IP address fails at once.
	public class Ping
	{
		Task<System.Net.NetworkInformation.PingReply> eco;
		public Ping(string address)
		{
			if (IPAddress.TryParse(Environment.GetEnvironmentVariable("PING_HOST") ?? "127.0.0.1", out var ip)) eco = new System.Net.NetworkInformation.Ping().SendPingAsync(ip, 1000);
		}
		public bool isDone => eco == null || eco.IsCompleted;
		public int time => eco != null && eco.IsCompletedSuccessfully && eco.Result.Status == System.Net.NetworkInformation.IPStatus.Success ? (int)Math.Max(1, eco.Result.RoundtripTime) : -1;
	}

	public static class Handheld
	{
		public static void PlayFullScreenMovie(string archivo, Color color, FullScreenMovieControlMode control, FullScreenMovieScalingMode escala) => Console.WriteLine("PlayFullScreenMovie " + archivo);
	}

	public static class Debug { public static void Log(object mensaje) => Console.WriteLine(mensaje); }
	public static class Resources { public static void UnloadUnusedAssets() { } }

	public static class Mathf
	{
		public const float PI = (float)Math.PI, Deg2Rad = PI / 180f;
		public static float Round(float f) => (float)Math.Round(f);
		public static float Log(float f) => (float)Math.Log(f);
		public static float Sin(float f) => (float)Math.Sin(f);
		public static float Cos(float f) => (float)Math.Cos(f);
		public static float Atan(float f) => (float)Math.Atan(f);
		public static float Exp(float f) => (float)Math.Exp(f);
	}

	public struct Vector2 { public float x, y; public Vector2(float x, float y) { this.x = x; this.y = y; } public static Vector2 zero => new Vector2(); }
	public struct Vector3
	{
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
	}
	public struct Rect { public float x, y, width, height; public Rect(float x, float y, float w, float h) { this.x = x; this.y = y; width = w; height = h; } }
	public struct Color { public float r, g, b, a; public static Color black => new Color { a = 1 }; }

	public enum SystemLanguage { English, Spanish, Portuguese, French, German, Italian, Unknown }
	public enum LocationServiceStatus { Stopped, Initializing, Running, Failed }
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
	public enum CameraClearFlags { Skybox, SolidColor, Depth, Nothing }
	public enum TextureFormat { RGB24, RGBA32 }
	public enum FullScreenMovieControlMode { Full, Minimal, CancelOnInput, Hidden }
	public enum FullScreenMovieScalingMode { None, AspectFit, AspectFill, Fill }
}
