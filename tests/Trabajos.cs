// Each job of the app through the scene, as a user drives it, with the backend stand-in started here.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Tests share static state (the scene, Console, environment variables and cultures), so they run
/// one at a time. xUnit builds a new instance for each test, and its constructor resets that state.
/// </summary>
public class Trabajos : IDisposable
{
	readonly StringWriter salida = new StringWriter();
	WebApplication servidor;

	public Trabajos()
	{
		// Clears settings that a previous test may have set.
		foreach (var v in new[] { "GPS", "PING_HOST", "CAMARA", "SERVIDOR" }) Environment.SetEnvironmentVariable(v, null);
		// Each test gets a new empty folder for coupons and downloaded videos.
		Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", Directory.CreateTempSubdirectory().FullName);
		CultureInfo.CurrentUICulture = CultureInfo.InvariantCulture;
		// Everything the scene prints goes into salida for the checks.
		Console.SetOut(salida);
	}

	public void Dispose() => (servidor as IDisposable)?.Dispose();

	void ConServidor()
	{
		// Port 0 takes a free port. Its address, read back from Urls, becomes SERVIDOR, and the
		// scene is rebuilt so the scripts pick it up.
		servidor = Servidor.Crear("http://127.0.0.1:0");
		servidor.StartAsync().Wait();
		Environment.SetEnvironmentVariable("SERVIDOR", servidor.Urls.First() + "/");
		Escena.Construir();
	}

	/// <summary>
	/// Includes hidden objects, unlike Activo.
	/// </summary>
	static T S<T>() where T : Object => (T)Object.FindObjectOfType(typeof(T));
	static void Hacer(params string[] lineas) { foreach (var l in lineas) Escena.Ejecutar(l); }
	/// <summary>
	/// Returns false for a hidden object, just as for a missing one.
	/// </summary>
	static bool Activo(string nombre) => GameObject.Find(nombre) != null;
	/// <summary>
	/// Returns the newest map request, and throws if none was printed.
	/// </summary>
	string Mapa() => salida.ToString().Split('\n').Last(l => l.StartsWith("staticmap"));

	[Fact]
	public void ElIdiomaDelSistemaEligeLosTextos()
	{
		// pt-BR's English name begins with "Portuguese", which gives Portuguese texts; fr-FR gives
		// French, for which the English text is expected.
		CultureInfo.CurrentUICulture = new CultureInfo("pt-BR");
		Escena.Construir();
		Assert.Equal("Ative o GPS, por favor", S<Splash2>().LabelGPS.text);
		CultureInfo.CurrentUICulture = new CultureInfo("fr-FR");
		Escena.Construir();
		Assert.Equal("Please turn on the GPS", S<Splash2>().LabelGPS.text);
	}

	[Fact]
	public void SinRedNiGpsLosPanelesAvisan()
	{
		// A PING_HOST that is not an IP address makes every ping fail, and without GPS the
		// location service is off.
		Environment.SetEnvironmentVariable("PING_HOST", "off");
		Escena.Construir();
		Assert.True(Activo("ContenidoConexion") && Activo("ContenidoGPS"));
		Environment.SetEnvironmentVariable("PING_HOST", null);
		// With both turned back on, one command's frames let the scripts notice.
		Environment.SetEnvironmentVariable("GPS", "37.888,-4.779");
		Hacer("# red y GPS encendidos");
		Assert.False(Activo("ContenidoConexion") || Activo("ContenidoGPS"));
		Assert.Equal("Turning on GPS...", S<Splash2>().LabelGPS.text);
	}

	[Fact]
	public void LosBotonesDelSplash()
	{
		Escena.Construir();
		Hacer("Splash mostrarAyuda");
		Assert.True(Activo("PanelAyuda") && !Activo("ContenidoSplash"));
		Hacer("Splash ocultarAyuda");
		Assert.True(!Activo("PanelAyuda") && Activo("ContenidoSplash"));
		Hacer("Splash modoFoto");
		Assert.True(S<MainAplicacion2>().camaraActiva && Activo("PanelFoto") && !Activo("PanelSplash"));
		// abrirCatalogo opens the backend base URL, which is the default here because no server is
		// running.
		Hacer("Splash modoSplash", "Splash abrirCatalogo");
		Assert.False(S<MainAplicacion2>().camaraActiva);
		Assert.Contains("OpenURL http://127.0.0.1:8080/\n", salida.ToString());
	}

	[Fact]
	public void UnaPestanaMuestraSuContenido()
	{
		Escena.Construir();
		// The click goes through the Geo button to cambiaModo.
		Hacer("Geo OnClick");
		Assert.True(Activo("ContenidoMarkers") && !Activo("ContenidoInfo") && !Activo("ContenidoPremio"));
	}

	[Fact]
	public void TestJSONImprimeLaMuestra()
	{
		Escena.Construir();
		// These lines are printed during Construir's first frames.
		Assert.Contains("nombreproducto Jamon serrano\ncategorias['tid'][0]: 4\nimagen_64['value'][0]: imagen\n", salida.ToString());
	}

	[Fact]
	public void LosEjemplosCarganSuProducto()
	{
		ConServidor();
		var p = S<Producto2>();
		Hacer("Splash mostrarEjemplo1");
		Assert.Equal(("Aceite de oliva", "Aceite de oliva virgen extra de la sierra.", "4"), (p.NombreProducto, p.DescripcionInfo.text, p.CategoriaProducto));
		Assert.Equal(new[] { 2, 1, 2, 2 }, new[] { p.numImagenes, p.numVideos, p.numExtras, p.numPois });
		// The second image is 4 pixels wide, and the first image is the one on show.
		Assert.Equal((4, p.imageArray[0].image), (p.imageArray[1].image.width, p.texDescargadaNGUI.mainTexture));
		Assert.Equal(("Tienda", 37.891f), (p.mapMarkersArray[1].tooltip, S<GoogleMap2>().markers[1].latitude));
		var preguntas = p.ContenidoRespuestasEncuestas.transform;
		Assert.True(preguntas.childCount == 2 && preguntas.GetChild(0).gameObject.activeSelf && !preguntas.GetChild(1).gameObject.activeSelf);
		Assert.True(Activo("Panel") && !Activo("Spinner"));
		Hacer("Splash mostrarEjemplo2");
		// Example 2 has no body, one image and no survey, and loading it removed example 1's
		// questions.
		Assert.Equal(("Queso curado", "", 1, 0), (p.NombreProducto, p.Descripcion, p.numImagenes, preguntas.childCount));
		Hacer("Splash modoSplash");
		// An unknown id is loaded directly; the failure must hide the spinner and leave the splash
		// screen on show.
		p.Spinner.SetActive(true);
		var webcam = S<Webcam2>();
		webcam.StartCoroutine(webcam.metodoObtenerDatosMarcador("999"));
		Hacer("# producto desconocido");
		Assert.True(Activo("PanelSplash") && !Activo("Spinner"));
		Assert.Equal("Product not found", webcam.UILabeltextoBarra.text);
	}

	[Fact]
	public void LaFotoBuscaSuProducto()
	{
		ConServidor();
		// CAMARA is the picture the camera sees: foto289.png finds Queso curado, and fotonada.png
		// finds nothing.
		Environment.SetEnvironmentVariable("CAMARA", Path.Combine(AppContext.BaseDirectory, "foto289.png"));
		Hacer("Splash modoFoto", "TakePicture HacerFoto");
		Assert.Equal("Queso curado", S<Producto2>().UILabeletiquetaNombre.text);
		Assert.True(Activo("Panel"));
		Environment.SetEnvironmentVariable("CAMARA", Path.Combine(AppContext.BaseDirectory, "fotonada.png"));
		Hacer("Splash modoFoto", "TakePicture HacerFoto");
		Assert.Equal("Product not found", S<Webcam2>().UILabeltextoBarra.text);
		Assert.True(Activo("PanelFoto") && !S<Webcam2>().estadoBuscadoImagen);
	}

	[Fact]
	public void UnVideoYUnEnlaceDelProducto()
	{
		ConServidor();
		// currentVideo=0 plays a local copy of the video under persistentDataPath, and across both
		// extra choices exactly one OpenURL line is expected.
		Hacer("Splash mostrarEjemplo1", "Producto currentVideo=0", "Producto currentExtra=1", "Producto currentExtra=0");
		var video = Path.Combine(Application.persistentDataPath, "aceite.mp4");
		Assert.Contains("PlayFullScreenMovie " + video + "\n", salida.ToString());
		Assert.True(File.Exists(video));
		Assert.Equal(new[] { "OpenURL https://example.com/recetas" }, salida.ToString().Split('\n').Where(l => l.StartsWith("OpenURL")));
	}

	[Fact]
	public void LaEncuestaEnviaPreguntasYRespuestas()
	{
		ConServidor();
		// Answers are indexes and are sent as index + 1 (1 gives Valor1=2, 0 gives Valor2=1); the
		// last answer sends the survey and closes its tab.
		Hacer("Splash mostrarEjemplo1", "Encuesta OnClick", "Producto currentRespuesta=1", "Producto currentRespuesta=0");
		Assert.Contains("encuesta id=271&Encuesta1=¿Le gusta el aceite?&Valor1=2&Encuesta2=¿Lo compraría otra vez?&Valor2=1\n", salida.ToString());
		Assert.True(Activo("ContenidoInfo") && !Activo("ContenidoEncuentas") && !Activo("Encuesta"));
		// A second pass sends a new survey with its own values.
		Hacer("Splash mostrarEjemplo1", "Encuesta OnClick", "Producto currentRespuesta=0", "Producto currentRespuesta=0");
		Assert.Equal("encuesta id=271&Encuesta1=¿Le gusta el aceite?&Valor1=1&Encuesta2=¿Lo compraría otra vez?&Valor2=1", salida.ToString().Split('\n').Last(l => l.StartsWith("encuesta ")));
	}

	[Fact]
	public void UnPremioSeGanaSeListaYSeCanjea()
	{
		ConServidor();
		var p = S<Producto2>();
		Hacer("Splash mostrarEjemplo1");
		// The first load of example 1 only offers the prize; after NoHaEncontradoRegalo, the same
		// product loads as won.
		Assert.True(Activo("PanelRegaloSigueIntentando") && !Activo("PanelRegalo"));
		Hacer("Producto NoHaEncontradoRegalo", "Splash mostrarEjemplo1");
		Assert.True(Activo("PanelRegalo") && !Activo("PanelRegaloSigueIntentando"));
		var cupon = Path.Combine(Application.persistentDataPath, "premios", "CUPON271.png");
		// The prize is found, then listed on the Premio tab.
		Hacer("Producto HaEncontradoRegalo", "Premio OnClick");
		Assert.Equal((1, cupon, "CUPON271"), (p.numPremios, p.premioArray[0].text, p.ContenidoPremio.transform.GetChild(0).gameObject.name));
		Assert.True(Activo("Premio") && Activo("ContenidoPremio") && !Activo("PanelRegalo"));
		Hacer("Producto preguntacanjearRegalo");
		Assert.True(Activo("PanelCanjearPregunta"));
		// Redeeming deletes the file, empties the list and its children, and returns to the info
		// tab.
		Hacer("Producto quiereCanjearRegalo");
		Assert.Equal((false, 0, 0), (File.Exists(cupon), p.numPremios, p.ContenidoPremio.transform.childCount));
		Assert.True(!Activo("Premio") && Activo("ContenidoInfo"));
	}

	[Fact]
	public void ElMapaSigueLosBotonesYElDedo()
	{
		Environment.SetEnvironmentVariable("GPS", "37.888,-4.779");
		ConServidor();
		Hacer("Splash mostrarEjemplo1");
		// The map is centred on the GPS position at zoom 15, with both places as markers.
		Assert.Equal("staticmap center=37.888,-4.779&zoom=15&size=512x512&maptype=roadmap&markers=37.8882,-4.7794|37.891,-4.775", Mapa());
		Assert.Equal(512, S<Producto2>().texImagenMapaNGUI.mainTexture.width);
		// Choosing place 1 centres the map on it and shows the place's name.
		Hacer("Geo OnClick", "Producto currentMarker=1");
		Assert.StartsWith("staticmap center=37.891,-4.775&", Mapa());
		Assert.Equal("Tienda", S<Producto2>().etiquetaLugar.text);
		// One zoom step gives 16, and the map type switches from roadmap to satellite.
		Hacer("Producto mapaZoomIn", "Producto CambiarTipoMapa");
		Assert.Contains("&zoom=16&size=512x512&maptype=satellite&", Mapa());
		Hacer("Producto dondeEstoy");
		Assert.StartsWith("staticmap center=37.888,-4.779&", Mapa());
		// A drag of (40, -20) moves the centre by +0.00043° latitude and +0.0008585° longitude, to
		// 37.88843,-4.7781415.
		Hacer("toque 40 -20");
		Assert.StartsWith("staticmap center=37.88843,-4.7781415&", Mapa());
	}

	[Fact]
	public void LaGuiaMideLaDistanciaAlLugar()
	{
		Environment.SetEnvironmentVariable("GPS", "37.888,-4.779");
		ConServidor();
		Hacer("Splash mostrarEjemplo1", "Geo OnClick", "Producto guiame");
		// Without a chosen place, guiame only asks for one.
		Assert.Equal("Pick a place first", S<Producto2>().etiquetaLugar.text);
		Hacer("Producto currentMarker=0", "Producto guiame");
		var lugares = S<GeoLocation2>().transform;
		// One child is made per place; place 0 lies west (negative x) and north (positive z) of
		// the user.
		Assert.True(lugares.childCount == 2 && lugares.GetChild(0).localPosition.x < 0 && lugares.GetChild(0).localPosition.z > 0);
		Assert.True(S<MainAplicacion2>().camaraActiva);
		// Place 0 is 0.0002° north (about 22 m) and 0.0004° west (about 35 m at this latitude) of
		// the user, which makes about 41 m in all.
		Assert.Equal("41 m", S<Producto2>().etiquetaDistancia.text);
		Hacer("Producto guiame");
		// A second guiame stops guiding: the places are removed and the camera turns off.
		Assert.Equal((0, false), (lugares.childCount, S<MainAplicacion2>().camaraActiva));
	}
}
