// The example: builds the scene as the Unity scene would, runs its frames and reads what a user does.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Vuforia;
using Object = UnityEngine.Object;

public static class Escena
{
	/// <summary>
	/// Objects are named after the type with trailing 2s trimmed (Splash2 gives "Splash");
	/// cInterfaz goes on "Interfaz" and VuforiaBehaviour on "ARCamera".
	/// </summary>
	static readonly Type[] scripts = { typeof(MainAplicacion2), typeof(Splash2), typeof(TakePicture2), typeof(Producto2), typeof(Webcam2), typeof(GoogleMap2), typeof(GeoLocation2), typeof(DownloadandPlay2), typeof(cInterfaz), typeof(TestJSON), typeof(VuforiaBehaviour) };

	static void Main()
	{
		Construir();
		string linea;
		// A failing line prints itself with the error message, and the loop goes on to the next
		// line.
		while ((linea = Console.ReadLine()) != null)
		{
			try { Ejecutar(linea); }
			catch (Exception e) { Console.WriteLine(linea + ": " + e.Message); }
		}
	}

	/// <summary>
	/// Unlike GameObject.Find, this also sees hidden objects, so fields with the same name share
	/// one object.
	/// </summary>
	static GameObject Objeto(string nombre) => Motor.objetos.FirstOrDefault(g => g.name == nombre) ?? new GameObject(nombre);

	// A fresh scene, then its first frames.
	public static void Construir()
	{
		// This makes float.Parse, here and in the scripts, read "37.888" with a dot on any
		// machine.
		CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
		Motor.Reiniciar();
		foreach (var t in scripts) new GameObject(t == typeof(cInterfaz) ? "Interfaz" : t == typeof(VuforiaBehaviour) ? "ARCamera" : t.Name.TrimEnd('2')).AddComponent(t);
		GameObject.Find("Producto").AddComponent<Camera>();
		// Each button forwards its click to cambiaModo on Interfaz, so the command "Geo OnClick"
		// clicks one tab.
		foreach (var modo in Enum.GetNames(typeof(estadoProducto)))
		{
			var boton = new GameObject(modo).AddComponent<UIButtonMessage>();
			boton.target = GameObject.Find("Interfaz");
			boton.functionName = "cambiaModo";
		}
		var producto = GameObject.Find("Producto").GetComponent<Producto2>();
		// These are wired by hand because the field names differ from the button names, which the
		// reflection step below would not match.
		producto.btnInfo = GameObject.Find("Informacion");
		producto.btnPremio = GameObject.Find("Premio");
		producto.btnEncuesta = GameObject.Find("Encuesta");
		producto.btnExtras = GameObject.Find("Extras");
		// Fills each script's public fields that are still null: a script type gets that script's
		// instance, a GameObject gets the object named like the field, and a Component gets a new
		// one on that object (Webcam2.UILabeltextoBarra gets a UILabel on "UILabeltextoBarra").
		// Strings and value types are skipped.
		foreach (var s in scripts.Select(t => Object.FindObjectOfType(t)))
			foreach (var f in s.GetType().GetFields().Where(f => f.GetValue(s) == null))
			{
				if (scripts.Contains(f.FieldType)) f.SetValue(s, Object.FindObjectOfType(f.FieldType));
				else if (f.FieldType == typeof(GameObject)) f.SetValue(s, Objeto(f.Name));
				else if (typeof(Component).IsAssignableFrom(f.FieldType)) f.SetValue(s, Objeto(f.Name).AddComponent(f.FieldType));
			}
		producto.ContenidoGridBotones.AddComponent<UIGrid>();
		// One texture is shared by the camera plane, TakePicture2 and VuforiaBehaviour, which
		// draws the CAMARA picture into it.
		var texCam = new RenderTexture(64, 48, 24);
		producto.planoDeCamara.AddComponent<Renderer>().material.mainTexture = texCam;
		producto.planoDeGeo.AddComponent<Renderer>();
		GameObject.Find("TakePicture").GetComponent<TakePicture2>().texCam = texCam;
		GameObject.Find("ARCamera").GetComponent<VuforiaBehaviour>().texCam = texCam;
		// The base must end in '/', because scripts append "buscar" or "node/<id>" to it.
		var servidor = Environment.GetEnvironmentVariable("SERVIDOR") ?? "http://127.0.0.1:8080/";
		GameObject.Find("MainAplicacion").GetComponent<MainAplicacion2>().webServiceDatosUrl = servidor;
		GameObject.Find("GoogleMap").GetComponent<GoogleMap2>().url = servidor;
		// This must come after every Find above, since Find skips hidden objects.
		foreach (var nombre in new[] { "PanelAyuda", "PanelRegalo", "PanelRegaloSigueIntentando", "Spinner" }) GameObject.Find(nombre).SetActive(false);
		Correr();
	}

	// One line of what a user does, then frames until no coroutine is left or 5 s have passed.
	public static void Ejecutar(string linea)
	{
		var p = linea.Trim().Split(' ', 3);
		if (p[0] == "toque")
		{
			// A drag takes two frames: first a Moved touch with the delta ("toque 40 -20" gives
			// 40, -20), then an Ended touch.
			Input.touches = new[] { new Touch { phase = TouchPhase.Moved, deltaPosition = new Vector2(float.Parse(p[1]), float.Parse(p[2])) } };
			Motor.Cuadro();
			Input.touches = new[] { new Touch { phase = TouchPhase.Ended } };
			Motor.Cuadro();
			Input.touches = new Touch[0];
		}
		else if (p.Length > 1 && !p[0].StartsWith("#"))
		{
			var objeto = GameObject.Find(p[0]);
			var campo = p[1].Split('=', 2);
			// Without '=', the word is a message to every component, with the rest of the line as
			// its argument. With '=', it sets a public field of the first script, converted to the
			// field's type ("currentExtra=1" sets 1). A hidden object is not found, and the line
			// throws.
			if (campo.Length == 1) objeto.SendMessage(p[1], p.Length > 2 ? p[2] : null);
			else
			{
				var script = objeto.GetComponent<MonoBehaviour>();
				var f = script.GetType().GetField(campo[0]);
				f.SetValue(script, Convert.ChangeType(campo[1], f.FieldType));
			}
		}
		Correr();
	}

	static void Correr()
	{
		// At least one frame always runs, and the 5 s are wall-clock time, because tiempo follows
		// DateTime.Now.
		var fin = Motor.tiempo + 5;
		do Motor.Cuadro(); while (Motor.corrutinas.Count > 0 && Motor.tiempo < fin);
		Motor.Cuadro(); // the scripts' Update shows what the last coroutine left
	}
}
