using Cymemex.Comon.XMLLibrary;
using System.Windows.Automation.Peers;

namespace Cymemex.Common.ResourceLibrary
{
	/// <summary>
	/// Info que debe recibir el evento ImportConfigEvent
	/// </summary>
	public class ImportInfo
	{
		//fileFromSCL, fileFromIID, IEDsFromIID...
        public string ConfigPath { get; set; }
        //constants.ImportMode
        public string IEDProfile { get; set; }
        //metodos de trabajo indicado por el usuario en las opciones de la utilidad
        public string ImportType { get; set; }
        //Tipo de System.xml.xmldocument que es el objeto que se modifica cuando se importa.
        //puede ser DataImport, PhysicalData, DataUnit
        public string ImportSubType { get; set; }
        /// <summary>
        /// Unlike ExportInfo, the string properties here start null, not empty, and the object
        /// properties also start null.
        /// </summary>
        public string CIDsourceFile { get; set; }
        public object relatedSCL { get; set; }
        //datos que nos pasan para importar, es una copia del SCL => se hace con deep copy
        public object dataImport { get; set; }
		/// <summary>
		/// Left unset, this holds the enum's zero value.
		/// </summary>
		public Constants.fileType importingFileExtension { get; set; }
		public string cymemexNSPrefixCID { get; set; }
        public object dataUnit { get; set; }
		/// <summary>
		/// Defaults to true, matching ExportInfo.
		/// </summary>
		public bool ShowResultWindow = true;
	}
}
