// Stand-in for the app's backend (the real server can't be had): products, photo search, survey, static map, files.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;
using BigGustave;

public static class Servidor
{
	static readonly string datos = Path.Combine(AppContext.BaseDirectory, "datos");

	static void Main(string[] args) => Crear(args.Length > 0 ? args[0] : "http://127.0.0.1:8080/").Run();

	public static WebApplication Crear(string url)
	{
		var builder = WebApplication.CreateBuilder();
		builder.WebHost.UseUrls(url);
		builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
		var app = builder.Build();
		var peticiones = new ConcurrentDictionary<string, int>();
		app.MapGet("node/{id}", (string id) =>
		{
			var archivo = Path.Combine(datos, id + ".json");
			if (!File.Exists(archivo)) return Results.NotFound();
			var nodo = JsonNode.Parse(File.ReadAllText(archivo));
			var premio = nodo["field_item_premio"]?["und"]?[0];
			int n = peticiones.AddOrUpdate(id, 1, (_, c) => c + 1);
			if (premio != null) premio["premiado"] = n % int.Parse((string)premio["cada"]) == 0 ? "1" : "0";
			return Results.Text(nodo.ToJsonString(), "application/json");
		});
		// The reference picture closest to the photo, or nothing when none is close enough.
		app.MapPost("buscar", async (HttpRequest peticion) =>
		{
			var foto = Gris(Png.Open((await peticion.ReadFormAsync()).Files["imagen"].OpenReadStream()));
			var mejor = Directory.GetFiles(datos, "*.png").Select(f => (id: Path.GetFileNameWithoutExtension(f), d: foto.Zip(Gris(Png.Open(File.ReadAllBytes(f))), (a, b) => Math.Abs(a - b)).Average())).MinBy(x => x.d);
			return mejor.d < 40 ? mejor.id : "";
		});
		app.MapGet("encuesta", (HttpRequest peticion) => { Imprimir("encuesta", peticion); return "ok"; });
		// A plain picture of the asked size, one colour per map type: a map renderer is not rebuilt.
		app.MapGet("staticmap", (HttpRequest peticion, string size, string maptype) =>
		{
			Imprimir("staticmap", peticion);
			var lado = size.Split('x').Select(int.Parse).ToArray();
			var color = maptype switch { "satellite" => new Pixel(40, 70, 40), "terrain" => new Pixel(200, 180, 140), "hybrid" => new Pixel(90, 90, 60), _ => new Pixel(240, 238, 230) };
			var png = PngBuilder.Create(lado[0], lado[1], false);
			for (int y = 0; y < lado[1]; y++) for (int x = 0; x < lado[0]; x++) png.SetPixel(color, x, y);
			return Results.Bytes(png.Save(), "image/png");
		});
		app.MapGet("sites/default/files/{name}", (string name) =>
		{
			var archivo = Path.Combine(datos, "files", name);
			return File.Exists(archivo) ? Results.Bytes(File.ReadAllBytes(archivo), "application/octet-stream") : Results.NotFound();
		});
		return app;
	}

	static void Imprimir(string ruta, HttpRequest peticion) => Console.WriteLine(ruta + " " + Uri.UnescapeDataString(peticion.QueryString.Value.TrimStart('?')));

	// Mean gray of each cell of a 16x16 grid over the picture.
	static double[] Gris(Png png)
	{
		var suma = new double[256];
		var cuenta = new int[256];
		for (int y = 0; y < png.Height; y++)
			for (int x = 0; x < png.Width; x++)
			{
				var p = png.GetPixel(x, y);
				int i = y * 16 / png.Height * 16 + x * 16 / png.Width;
				suma[i] += (p.R + p.G + p.B) / 3.0;
				cuenta[i]++;
			}
		return suma.Select((s, i) => s / Math.Max(1, cuenta[i])).ToArray();
	}
}
