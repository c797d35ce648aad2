// Replacement for the NGUI widgets, NGUITools and Localization that src/ uses (NGUI can't be had here).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public class UIWidget : MonoBehaviour { }
public class UISprite : UIWidget { }
public class UITexture : UIWidget { public Texture mainTexture; }
public class UIScrollBar : MonoBehaviour { public float barSize = 1f, value; }

public class UILabel : UIWidget
{
	string texto;
	public string text { get => texto; set { if (value != texto) Console.WriteLine(name + ": " + value); texto = value; } }
}

// Lays its children out in a column on the Update after repositionNow is set.
public class UIGrid : MonoBehaviour
{
	public bool repositionNow;
	public float cellHeight = 200f;
	void Update()
	{
		if (!repositionNow) return;
		repositionNow = false;
		int i = 0;
		foreach (Transform hijo in transform) hijo.localPosition = new Vector3(0, -cellHeight * i++, 0);
	}
}

// On a click it sends functionName to target with the button's own GameObject.
public class UIButtonMessage : MonoBehaviour
{
	public GameObject target;
	public string functionName;
	void OnClick() => (target ?? gameObject).SendMessage(functionName, gameObject);
}

public static class NGUITools
{
	public static GameObject AddChild(GameObject padre) { var g = new GameObject(); g.transform.parent = padre.transform; return g; }
	public static void AddWidgetCollider(GameObject g) { }
}

// Texts of Resources/<language>.txt beside the program, as "key = value" lines.
public class Localization
{
	public static Localization instance = new Localization();
	Dictionary<string, string> textos = new Dictionary<string, string>();
	string idioma;
	public string currentLanguage
	{
		get => idioma;
		set { idioma = value; textos = File.ReadLines(Path.Combine(AppContext.BaseDirectory, "Resources", value + ".txt")).Select(l => l.Split('=', 2)).Where(p => p.Length == 2).ToDictionary(p => p[0].Trim(), p => p[1].Trim()); }
	}
	public static string Localize(string clave) => instance.textos.TryGetValue(clave, out var t) ? t : clave;
}
