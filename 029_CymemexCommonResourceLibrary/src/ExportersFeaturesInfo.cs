using Cymemex.Comon.XMLLibrary;
using System.Windows.Automation.Peers;

namespace Cymemex.Common.ResourceLibrary
{
	/// <summary>
	/// Info que debe recibir el evento ExportIEDEvent
	/// </summary>
	public class ExportInfo
	{
		/// <summary>
		/// UnIED defaults to null, the strings to empty and ShowResultWindow to true. An ExportInfo
		/// left unset therefore asks for a result window.
		/// </summary>
		public object UnIED;
		public string RutaDest = "";
		public string FormatoExport = "";
		public string Template = ""; //Este parámetro solo se usa si Formato=Format_Ucas
		public bool ShowResultWindow = true;
		public string TypeInfo = "";
	}

	public class ExportInfoData
	{
		public bool finished;
		public bool success;
		public bool showResult;
		public string fileType = "";
	}

	//Info que retorna cuando se comunica con ViewCore con EndOperationEvent
	public class ResultOpInfo
	{
		/// <summary>
		/// All flags default to false and the strings to empty, so a result left unset reads as a
		/// failure.
		/// </summary>
		public bool success;
		public bool append;
		public string msg = "";
		public string fileType = "";
		public string TypeInfo = "";
	}
}
