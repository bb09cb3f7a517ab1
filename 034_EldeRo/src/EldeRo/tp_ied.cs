using System.Linq;
using Cymemex.Common.ICFDataManager.Models;

namespace EldeRo {
public class tp_ied {
	// 	0 significa que es un archivo de template
	// n > 0 signifca que es un IED
	public int nivel;

	public string Template_path_abs; // template path
	public IED ied;
	public string dataSource;
	public string path_listado_destino; // destino del fichero a crear a través de este template

	public string Informe {
		get { return informe; }
		set { informe = value; }
	}

	private string informe = "";

	public bool? IsSelected;

	// es false al principio, cada vez que se genera por completo un documento para esta entrada se cambia el valor
	public xbool generado_documento;

	public tp_ied(int nivel, string CurrentTemplate, IED ied, string path_Ids, bool? IsSelected, string dataSource) {
		this.nivel = nivel;
		// path with configuration to load from archive
		Template_path_abs = CurrentTemplate;
		this.ied = ied;
		path_listado_destino = path_Ids;
		this.IsSelected = IsSelected;
		this.dataSource = dataSource;
	}

	public override string ToString() {
		// Needs at least three backslash-separated segments in path_listado_destino, or indexing
		// throws; the third segment is shown after the IED description.
		string[] camiones = path_listado_destino.Split("\\".ToArray());
		return ied.GenericDesc + "\\" + camiones[2];
	}
}
}
