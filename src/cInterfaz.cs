using UnityEngine;
using System;

/// <summary>
/// Product tabs. Each tab button sends itself and is named after the estadoProducto it opens.
/// </summary>
public class cInterfaz : MonoBehaviour
{
	public Producto2 refProducto;
	public bool recalcular = false;

	void Update ()
	{
		if(recalcular){
			// Same order as estadoProducto.
			GameObject[] contenidos={refProducto.ContenidoInfo,refProducto.ContenidoImagen,refProducto.ContenidoVideo,refProducto.ContenidoExtras,refProducto.ContenidoMarkers,refProducto.ContenidoPremio,refProducto.ContenidoEncuentas};
			for(int i=0;i<contenidos.Length;i++){
				contenidos[i].SetActive(i==(int)refProducto.modoProducto);
			}
			recalcular=false;
		}
	}

	public void cambiaModo(GameObject boton){
		refProducto.modoProducto=(estadoProducto)Enum.Parse(typeof(estadoProducto),boton.name);
		recalcular=true;
	}
}
