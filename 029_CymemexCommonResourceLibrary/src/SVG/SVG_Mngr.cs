namespace Cymemex.Common.ResourceLibrary.SVG
{
	using Microsoft.Win32;
	using System;
	using System.Windows;
	using System.IO;
	using System.Xml;
	using Xceed.Wpf.Toolkit;
	using System.Collections.Generic;
	using Cymemex.Common.CentralError;
	using System.Xml.Linq;
	using System.Linq;
	using System.Globalization;
	using System.Windows.Media;
	using System.Collections;
	using System.Text;

	/// <summary>
	/// Clase que administra la lectura y salvado de páginas o catalogos, parseandolos o creandolos en formato SVG
	/// </summary>
	public static class SVG_Mngr
	{
		#region vars
		/// <summary>
		/// string utilizados a la hora de decodificar el fichero
		/// </summary>
		private static string strSepDefs = "defs";
		/// <summary>
		/// string utilizados a la hora de decodificar el fichero
		/// </summary>
		private static string strSepGroup = "g";
		/// <summary>
		/// string utilizados a la hora de decodificar el fichero
		/// </summary>
		private static string strSepSvg = "svg";

		/// <summary>
		/// string utilizados a la hora de filtrar el fichero
		/// </summary>
		private static string fileDlgFilter = "SVG File (*.SVG)|*.svg";

		/// <summary>
		/// string utilizados a la hora de crear un archivo
		/// </summary>
		private static string docHeader = @"<?xml version=""1.0"" encoding=""UTF-8"" standalone=""yes""?>";
		/// <summary>
		/// string utilizados a la hora de crear un archivo
		/// </summary>
		private static string docOpenSVGString = @"<svg viewBox=""" + TAG_POSX + 
										  @" " + TAG_POSY +  
										  @" " + TAG_VIEWX +  
										  @" " + TAG_VIEWY + "\""+ 
										  @" xmlns:xlink=""http://www.w3.org/1999/xlink"">";

		/// <summary>
		/// string utilizados a la hora de crear un archivo
		/// </summary>
		private static string docCloseSVGString = @"</svg>";

		/// <summary>
		/// tags que indican las posiciones del viewBox
		/// </summary>
		public const string TAG_VIEWX = "$VX#";
		/// <summary>
		/// tags que indican las posiciones del viewBox
		/// </summary>
		public const string TAG_VIEWY = "$VY#";
		/// <summary>
		/// tags que indican las posiciones del viewBox
		/// </summary>
		public const string TAG_SIZX = "$SX#";
		/// <summary>
		/// tags que indican las posiciones del viewBox
		/// </summary>
		public const string TAG_SIZY = "$SY#";
		/// <summary>
		/// tags que indican las posiciones del viewBox
		/// </summary>
		public const string TAG_POSX = "$PX#";
		/// <summary>
		/// tags que indican las posiciones del viewBox
		/// </summary>
		public const string TAG_POSY = "$PY#";
		#endregion

		#region funciones llamadas desde CELL
		/// <summary>
		/// Selecciona ficheros SVG
		/// </summary>
		/// <param name="multiFile">Indica si se permiten múltiples ficheros</param>
		/// <param name="FileNames">Nombres de los ficheros seleccionados</param>
		/// <returns></returns>
		public static bool SelectSVGFilenames(bool multiFile, out string[] FileNames)
		{
			OpenFileDialog OpenFileDlg;
			Nullable<bool> result;

			OpenFileDlg = new OpenFileDialog();
			OpenFileDlg.Filter = fileDlgFilter;

			if(multiFile)
				OpenFileDlg.Multiselect = true;

			result = OpenFileDlg.ShowDialog();
			if(result == true)
            {
                try
                {
					// FileNames holds a single name when multiselect is off.
					FileNames = OpenFileDlg.FileNames;
					return true;
				}
				catch (Exception ex)
			    {
				    Xceed.Wpf.Toolkit.MessageBox.Show(Application.Current.MainWindow,ex.Message, "Error!");
				}
			}

			FileNames = null;
			return false;
		}

		/// <summary>
		/// Lee un fichero de catalogo y carga sus elementos los convierte a AnyFigure y los añade a un Catalogo
		/// </summary>
		/// <param name="filesName">Nombre del fichero</param>
		/// <param name="Cat">Catalogo</param>
		/// <returns></returns>
		public static bool LoadSVGFile2Catalog(string filesName, Catalog Cat)
		{
			// This overload always treats the file as SVG, with svg as the element name to read.
			if (LoadSVGFile2Catalog(filesName, Cat, true))
				return true;
			return false;
		}

		/// <summary>
		/// Lee un fichero de catalogo y carga sus elementos los convierte a AnyFigure y los añade a un Catalogo
		/// </summary>
		/// <param name="CatalogoFileName">Nombre del catalogo</param>
		/// <param name="Cat">Catalogo</param>
		/// <param name="flgSVG"></param>
		public static bool LoadSVGFile2Catalog(string CatalogoFileName, Catalog Cat, bool flgSVG)
		{
			XmlReader tr = null;

			string backColor = "";
			string strSep;

			// SVG catalogues are split on svg elements and other catalogues on g elements.
			if (flgSVG)
				strSep = strSepSvg;
			else
				strSep = strSepGroup;

			// Parseamos las "llaves"
			if (!ParseCatalogHeader(CatalogoFileName, flgSVG, out tr))
				return false;

			ReadSVGFileSection(tr, Cat, CatalogoFileName, strSep, out backColor, null);
			// The reader is closed here only on the normal path through this method.
			if (tr != null)
				tr.Close();
			return true;
		}

		/// <summary>
		/// Lee de un AnyFigure y lo guarda como fichero svg
		/// </summary>
		/// <param name="filesName">Nombre del fichero</param>
		/// <param name="af">figura</param>
		/// <returns></returns>
		public static bool SaveAnyFig2SVGFile(string filesName, AnyFigure af)
		{
			try
			{
				using (StreamWriter swFile = new StreamWriter(File.Open(filesName, FileMode.Create, FileAccess.Write, FileShare.ReadWrite)))
				{
					swFile.WriteLine(docHeader);

					String s = docOpenSVGString;
					// The numbers use the invariant culture, so the viewBox is always written with
					// a dot as decimal separator.
					s = s.Replace(TAG_POSX, af.ViewBoxPos.X.ToString(CultureInfo.InvariantCulture));
					s = s.Replace(TAG_POSY, af.ViewBoxPos.Y.ToString(CultureInfo.InvariantCulture));
					s = s.Replace(TAG_VIEWX, af.ViewBoxSize.Width.ToString(CultureInfo.InvariantCulture));
					s = s.Replace(TAG_VIEWY, af.ViewBoxSize.Height.ToString(CultureInfo.InvariantCulture));

					swFile.WriteLine(s);

					// Only image components are written; every other kind is skipped by
					// SaveFigureDefinition2File.
					foreach (AnyFigureComponent child in af.ListaComponentes)
						SaveFigureDefinition2File(swFile, child);

					swFile.WriteLine(docCloseSVGString);
					swFile.Close();
				}
			}
			catch (Exception ex)
			{
				CentralConsoleAndErrorManager.AddErrorDeveloper(
					CentralConsoleAndErrorManager.ErrorType.ERROR,
					CentralConsoleAndErrorManager.ErrorDetails.XML_VALIDATION_FAIL,
					"File: " + filesName + " Error: " + ex.Message,
					null);
				return false;
			}

			return true;
		}

        /// <summary>
        /// Salva en el stream apuntado por el XML de un fichero los datos correspondientes
        /// </summary>
        /// <param name="swFile">StreamWriter al file</param>
        /// <param name="child">Figura que contiene los datos para guardar</param>
		private static void SaveFigureDefinition2File(StreamWriter swFile, AnyFigureComponent child)
		{
			if (child is Comp_Rectangulo) // igual al elipse, array de puntos guardados
				return;
			if (child is Comp_Elipse) // igual al rectangulo, array de puntos guardados
				return;
			if(child is Comp_Linea) // P1P2
				return;
			if (child is Comp_Path) // int (flecha o no flecha) + array de puntos guardados
				return;
			if (child is Comp_Texto) // String y puntos
				return;
			if (child is Comp_Image) // ruta, puntos & size
				SaveSVGImage(swFile, child as Comp_Image);
		}

		/// <summary>
		/// Guarda una imagen
		/// </summary>
		/// <param name="swFile"></param>
		/// <param name="img"></param>
		private static void SaveSVGImage(StreamWriter swFile, Comp_Image img)
		{
			// The source is written unescaped, so a quote or ampersand in it would break the XML.
			String s = "\t<image x=\"" + img.Position.X.ToString(CultureInfo.InvariantCulture) + "\" y=\"" + img.Position.Y.ToString(CultureInfo.InvariantCulture) + "\" width=\"" +
				img.ImgSize.Width.ToString(CultureInfo.InvariantCulture) + "\" height=\"" + img.ImgSize.Height.ToString(CultureInfo.InvariantCulture) + "\" xlink:href=\"" + img.Source + "\"" + "/>";
			swFile.WriteLine(s);
		}


		/// <summary>
		/// Actualiza las imagenes mencionadas en un SVG modificandolo
		/// </summary>
		/// <param name="filesName"></param>
		/// <param name="dict"></param>
		public static void UpdateSVGFile(string filesName, Dictionary<string, string> dict)
		{
			if (dict == null)
				return;
			if (dict.Count == 0)
				return;

			// hay que actualizar el fichero que acabamos de leer
			try
			{
				string strSVG = string.Empty;

				// filesName is appended to the temp images folder without a separator, so it must
				// be a name relative to that folder.
				using (StreamReader sr = new StreamReader(File.Open(GlobalVariables.IToolTempImagesFolderPath + filesName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
				{
					strSVG = sr.ReadToEnd();
					sr.Close();
				}

				// This is a plain text replace over the whole file, not an XML edit, so a key also
				// matches anywhere else it appears in the text. Entries are applied in dictionary
				// order, and each one sees the output of the ones before it.
				foreach (var item in dict)
					strSVG = strSVG.Replace(item.Key, item.Value);

				// FileMode.Create truncates the file before it is written, so if the write fails
				// partway through, the file is left incomplete.
				StreamWriter sw = new StreamWriter(File.Open(GlobalVariables.IToolTempImagesFolderPath + filesName, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite));

				sw.Write(strSVG);
				sw.Close();
			}
			catch (Exception ex)
			{
				CentralConsoleAndErrorManager.AddErrorDeveloper(
					CentralConsoleAndErrorManager.ErrorType.ERROR,
					CentralConsoleAndErrorManager.ErrorDetails.XML_VALIDATION_FAIL,
					"File: " + filesName + " Error: " + ex.Message,
					null);
			}

		}

		/// <summary>
		/// Lee un fichero SVG y lo añade como un sub-elemento de un AnyFigure
		/// </summary>
		/// <param name="filesName"></param>
		/// <param name="directory"> set this in case the SVG is in other folder instead of ToolTempFolder </param>
		/// <returns></returns>
		public static AnyFigure LoadSVGFile2AnyFig(string filesName, string directory = null)
		{
			Dictionary<string, string> dictConver = new Dictionary<string, string>(); // copia para la conversión de imagenes & cagadas

			XmlReader tr = null;

			// diccionario de conversión
			string backColor = "";
			string strSep;
			AnyFigure af = null;
			strSep = strSepSvg;

			// rompemos el fichero de página para ir parseando los "WordTokens"
			// Parseamos las "llaves"
			if (!ParseFileHeader(filesName, out tr, directory))
				return null;

			try
			{
				af = ReadSVGFileSection(tr, filesName, strSep, out backColor, dictConver);
				if (af != null)
				{
					// This ClassID marks the figure as coming from an SVG file; its ID is the file
					// name passed in, not a path.
					af.ClassID = "SVGFILE";   // neceasrio para que backGround image sepa cual es
					af.ID = filesName;
				}
			}
			catch (Exception exc)
			{
				CentralConsoleAndErrorManager.AddError(
					CentralConsoleAndErrorManager.ErrorType.ERROR,
					CentralConsoleAndErrorManager.ErrorDetails.XML_VALIDATION_FAIL,
					"Error reading SVG File " + exc.Message,
					null);
			}

			if (tr != null)
				tr.Close();

			// hay que actualizar el fichero que acabamos de leer
			if (string.IsNullOrEmpty(directory))
				UpdateSVGFile(filesName, dictConver); // reemplaza las imagenes con el fichero convertido

			return af;
		}
		#endregion


		#region generic Functions

		/// <summary>
		/// Parsea la cabecera del fichero SVG
		/// </summary>
		/// <param name="fileRef">referencia al fichero, incluido path</param>
		/// <param name="tr"></param>
		/// <param name="directory"></param>
		/// <returns></returns>
		public static bool ParseFileHeader(string fileRef, out System.Xml.XmlReader tr, string directory = null)
		{
			tr = null;
			XmlReaderSettings xset;
			XmlParserContext context;

			ParseCommonHeader(out xset, out context);

			if (string.IsNullOrEmpty(directory))
				directory = GlobalVariables.IToolTempImagesFolderPath;

			try
			{
				tr = XmlReader.Create(directory + fileRef, xset, context);
			}
			catch
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Parsea la cabecera de un catalogo SVG o GRP
		/// </summary>
		/// <param name="CatalogoFileName"></param>
		/// <param name="flgSVG">Si es true, se asume que el fichero es SVG, en caso contrario se asume que es GRP</param>
		/// <param name="tr"></param>
		/// <returns></returns>
		public static bool ParseCatalogHeader(string CatalogoFileName, bool flgSVG, out XmlReader tr)
		{
			tr = null;

			XmlReaderSettings xset;
			XmlParserContext context;
			ParseCommonHeader(out xset, out context);

			try
			{
				// If the given file cannot be opened, the user is asked to pick one instead;
				// cancelling returns false.
				tr = XmlReader.Create(CatalogoFileName, xset, context);
			}
			catch
			{
				string[] files;
				if (flgSVG)
				{ 
					if (!SelectSVGFilenames(false, out files))
						return false;
				}
				else
				{
					if (!Catalog_Mngr.SelectCatalogFilenames(false, out files))
						return false;
				}
				// When the dialog succeeds, only the first selected file is used.
				CatalogoFileName = files[0];
				tr = XmlReader.Create(CatalogoFileName, xset, context);
			}

			return true;
		}

		/// <summary>
		/// Parsea la cabecera de un fichero SVG
		/// </summary>
		/// <param name="xset"></param>
		/// <param name="context"></param>
		public static void ParseCommonHeader(out XmlReaderSettings xset, out XmlParserContext context)
		{
			xset = null;
			context = null;

			// Lee la cabecera
			XmlNamespaceManager nsmgr = new XmlNamespaceManager(new NameTable());
			// The xlink prefix is bound for the parser so attributes using it, such as xlink:href,
			// can be read without a declaration error.
			nsmgr.AddNamespace("xlink", "http://www.w3.org/2001/XMLSchema-instance");

			context = new XmlParserContext(null, nsmgr, null, XmlSpace.None);
			xset = new XmlReaderSettings();
			xset.ConformanceLevel = ConformanceLevel.Document;
			xset.IgnoreComments = true;
			xset.IgnoreWhitespace = true;
			// Declared DTDs are neither processed nor fetched, since the resolver is null.
			xset.DtdProcessing = DtdProcessing.Ignore;
			xset.XmlResolver = null;    // ignore DTD
		}

		/// <summary>
		/// Parsea la cabecera del fichero SVG
		/// </summary>
		/// <param name="PageFileName">nombre del fichero con el que se rellena la página si es que coincide con Pagina_XXXX.svg</param>
		/// <param name="tr">XMLReader usado para parsear el fichero</param>
		/// <param name="PageWidth">tamaño de la página en el eje x</param>
		/// <param name="PageHeight">tamaño de la página en el eje Y</param>
		/// <param name="screenType">Tipo de pantalla</param>
		/// <returns></returns>
		public static bool ParsePageHeader(string PageFileName, out System.Xml.XmlReader tr, out double PageWidth, out double PageHeight, out string screenType)
		{
			tr = null;
			// These are the default page dimensions used when the header gives none.
			PageWidth = Constants.DefPageWidth;
			PageHeight = Constants.DefPageHeight;
			screenType = HMIConstants.pageSubtypeList[HMIConstants.DefIdxPageSubtypeList];

			// Lee la cabecera
			XmlNamespaceManager nsmgr = new XmlNamespaceManager(new NameTable());
			nsmgr.AddNamespace("xlink", "http://www.w3.org/2001/XMLSchema-instance");

			XmlParserContext context = new XmlParserContext(null, nsmgr, null, XmlSpace.None);

			XmlReaderSettings xset = new XmlReaderSettings();
			// Fragment conformance lets page files hold several top-level elements.
			xset.ConformanceLevel = ConformanceLevel.Fragment;
			try
			{
				tr = XmlReader.Create(PageFileName, xset, context);
			}
			catch
			{
				string[] files;
				if (!SelectSVGFilenames(false, out files))
					return false;

				PageFileName = files[0];
				tr = XmlReader.Create(PageFileName, xset, context);
			}
			// Parseamos las "llaves"

			return ReadSVGHeaderSection(tr, out PageWidth, out PageHeight, out screenType);
		}

		/// <summary>
		/// Parsea de un fichero la cabecera hasta encontrar el elemento svg o el final de defs
		/// Lee directamente los parámetros estando en un Stream abiero apuntado por tr
		/// </summary>
		/// <param name="tr"></param>
		/// <param name="width">ancho de la página (parámetro de salida)</param>
		/// <param name="height">alto de la página (parámetro de salida)</param>
		/// <param name="pgLevel">Tipo de página (parámetro de salida)</param>
		/// <returns></returns>
		private static bool ReadSVGHeaderSection(XmlReader tr, out double width, out double height, out string pgLevel)
		{
			string pageLevel = HMIConstants.pageSubtypeList[HMIConstants.DefIdxPageSubtypeList];

			// valores por defecto si los parámetros no se encuentran o hay algo mal hecho
			width = Constants.DefPageWidth;
			height = Constants.DefPageHeight;
			pgLevel = pageLevel;

			try
			{
				while (tr.Read())
				{
					// break
					if (tr.NodeType == XmlNodeType.EndElement && tr.Name == strSepDefs)
						break;

					// parsea element tokens
					if (tr.NodeType == XmlNodeType.Element && tr.Name == strSepSvg)
					{
						try
						{
							// Any height or width that fails to parse falls back to its own
							// default without affecting the other value.
							if (!CYMEMEX_HMI_Parse.GetDouble(CYMEMEX_HMI_Parse.GetVal(tr, "height"), ref height))
								height = Constants.DefPageHeight;
							if (!CYMEMEX_HMI_Parse.GetDouble(CYMEMEX_HMI_Parse.GetVal(tr, "width"), ref width))
								width = Constants.DefPageWidth;
						}
						catch
						{
							// se quedan con los valores por defecto
						}
						return true;
					}
				}
				pgLevel = pageLevel;
			}
			catch
			{
				CentralConsoleAndErrorManager.AddError(
					CentralConsoleAndErrorManager.ErrorType.ERROR,
					CentralConsoleAndErrorManager.ErrorDetails.XML_VALIDATION_FAIL,
					"Error reading SVG File", null);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Para catalogo , lee directamente la parte del catalogo 'strSepNodes'  y escribe en la lista 'Cat' 
		/// </summary>
		/// <param name="tr"></param>
		/// <param name="Cat"></param>
		/// <param name="PageFileName"></param>
		/// <param name="strSepNodes"></param>
		/// <param name="backColor"></param>
		/// <param name="dictConver"> </param>
		public static void ReadSVGFileSection(XmlReader tr, Catalog Cat, string PageFileName, string strSepNodes, out string backColor, Dictionary<string, string> dictConver)
		{
			bool flgEnd = true;
			backColor = "";
			while (flgEnd)
			{
				string catName;
				// A read error logs the file name and ends the loop; the catalogue keeps whatever
				// elements were added before the error.
				try{
					tr.Read();
				}
				catch (Exception ex)
				{
					CentralConsoleAndErrorManager.AddErrorDeveloper(
						CentralConsoleAndErrorManager.ErrorType.ERROR,
						CentralConsoleAndErrorManager.ErrorDetails.XML_VALIDATION_FAIL,
						"File: " + PageFileName + " Error: " + ex.Message,
						null);

					flgEnd = false;
					continue;
				}

				if (tr.ReadState == ReadState.EndOfFile || tr.ReadState == ReadState.Closed ||
					tr.ReadState == ReadState.Error)
				{
					flgEnd = false;
				}
				else
				{
					// break
					if (tr.NodeType == XmlNodeType.EndElement && tr.Name == strSepDefs)
						break;

					// parsea element tokens
					if (tr.NodeType == XmlNodeType.Element && tr.Name == strSepNodes) // "g"
					{
						AnyFigure afig = ReadElementFileSection(tr, ref PageFileName, out backColor, out catName, dictConver, strSepNodes);

						if (afig != null)
							Cat.AddElement2Catalog(catName, "0", afig);
					}
				}
			}
		}

		/// <summary>
		/// Para paginas , lee directamente la parte de la página 'strSepNodes'  y devuelve el AnyFigure correspondiente 
		/// </summary>
		/// <param name="tr"></param>
		/// <param name="PageFileName"></param>
		/// <param name="strSepNodes"></param>
		/// <param name="backColor"></param>
		/// <param name="dictConver"> </param>
		/// <returns></returns>
		public static AnyFigure ReadSVGFileSection(
			XmlReader tr,
			string PageFileName,
			string strSepNodes,
			out string backColor,
			Dictionary<string, string> dictConver)
		{
			bool flgEnd = true;
			backColor = "";

			while (flgEnd)
			{
				string catName;

				try
				{
					tr.Read();
				}
				catch (Exception ex)
				{
					CentralConsoleAndErrorManager.AddErrorDeveloper(
						CentralConsoleAndErrorManager.ErrorType.ERROR,
						CentralConsoleAndErrorManager.ErrorDetails.XML_VALIDATION_FAIL,
						"File: " + PageFileName + " Error: " + ex.Message,
						null);

					flgEnd = false;
					continue;
				}

				if (tr.ReadState == ReadState.EndOfFile ||
					tr.ReadState == ReadState.Closed ||
					tr.ReadState == ReadState.Error)
				{
					flgEnd = false;
				}
				else
				{
					// break
					if (tr.NodeType == XmlNodeType.EndElement && tr.Name == strSepDefs)
						break;

					// parsea element tokens
					if (tr.NodeType == XmlNodeType.Element && tr.Name == strSepNodes) // "g"
					{
						AnyFigure afig = ReadElementFileSection(tr, ref PageFileName, out backColor, out catName, dictConver, strSepNodes);

						// Only the first matching element that yields a figure is returned; the
						// rest of the file is not read.
						if (afig != null)
							return afig;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Lee directamente los parámetros estando en un Stream abiero apuntado por tr
		/// </summary>
		/// <param name="tr">Stream abierto apuntado por el sistema XML</param>
		/// <param name="PageFileName">Nombre del fichero que se leerá</param>
		/// <param name="backColor">Salida con el color de fondo</param>
		/// <param name="Clase">Salida con el nombre de la clase del AnyFigure</param>
		/// <param name="dictConver">Diccionario donde añadir objetos para editar (salvar)</param>
		/// <param name="strSep">null de forma predeterminada</param>
		/// <returns></returns>
		private static AnyFigure ReadElementFileSection(
			XmlReader tr, 
			ref string PageFileName,
			out string backColor,
			out string Clase,
			Dictionary<string, string> dictConver,
			string strSep = null)
		{
			// cosas que parsear
			double width, height, posX, posY, roundX, roundY, borderWidth;
			Brush fillBrush, borderBrush;

			// inicializadaciones
			backColor = "";
			borderBrush = fillBrush = null;
			roundY = roundX = borderWidth = height = width = posX = posY = 0;

			// nombre del objeto, podría ser también tr.Name
			Clase = tr.GetAttribute("class");
			// ID ...
			string id = tr.GetAttribute("id");
			string viewBox = tr.GetAttribute("viewBox");
			string page_height = tr.GetAttribute("height");
			string page_width = tr.GetAttribute("width");
			string visibilitystring = tr.GetAttribute("visibility");

			#region Ajustes de nombres

			// When class or id is missing, the file name after the last backslash is used; a name
			// with no backslash gives LastIndexOf -1 and so the whole string.
			if (string.IsNullOrEmpty(Clase))
			{
				int i = PageFileName.LastIndexOf(@"\");
				Clase = PageFileName.Substring(i + 1);
			}
			if (string.IsNullOrEmpty(id))
			{
				int i = PageFileName.LastIndexOf(@"\");
				id = PageFileName.Substring(i + 1);
			}

			// si es el background
			if (Clase == Constants.TagColorFondo)
			{
				// For the background group only the fill of its first rect is kept, and no figure
				// is returned, so the caller adds nothing for it.
				while (tr.Read())
				{
					if (tr.NodeType == XmlNodeType.EndElement)
						break;

					// backgroundcolor
					if (tr.Name == "rect")   // "rect"
					{
						backColor = tr.GetAttribute("fill");
						break;
					}
				}
				return null;
			}
			#endregion

			var af = new AnyFigure(Clase, id);

			try
			{
				while (tr.Read())
				{
					// si es el marcador de fin de elemento para
					// el objeto de svg, sale del bucle
					if (tr.NodeType == XmlNodeType.EndElement)
					{
						if (!string.IsNullOrEmpty(strSep))
						{
							if (tr.Name == strSep)  // fin de la descripción del objeto
								break;
						}
						continue;
					}

					// parsea element tokens
					switch (tr.Name)
					{
						case "rect":
							if (ParseRect(tr, out posX, out posY, out width, out height, out roundX, out roundY, out fillBrush, out borderWidth, out borderBrush))
								af.AddConstructorRect(borderBrush, borderWidth,
									new Point(posX, posY), new Size(width, height),
									new Size(roundX, roundY), fillBrush);
							break;
						case "line":
							Point positionIni, positionFin;

							if (ParseLine(tr, out positionIni, out positionFin, out borderWidth, out borderBrush))
								af.AddConstructorLine(borderBrush, borderWidth, positionIni, positionFin);
							break;

						case "circle":
							double cx = 0, cy = 0, radio = 0, circleBorderWidth = 0;

							// The out arguments are passed in the order cy, radio, cx, which
							// differs from the parameter order of ParseCircle. The values
							// therefore land in differently named locals, and they are used
							// exactly as they stand in the call below.
							if (ParseCircle(tr, out cy, out radio, out cx, out fillBrush, out circleBorderWidth, out borderBrush))
								af.AddConstructorElipse(borderBrush, circleBorderWidth,
									fillBrush, new Point(cy, radio), cx, cx);
							break;

						case "ellipse":
							double cxEllipse = 0, cyEllipse = 0, rx = 0, ry = 0, ellipseBorderWidth = 0;

							if (ParseElipse(tr, out cxEllipse, out cyEllipse, out rx, out ry, out fillBrush, out ellipseBorderWidth, out borderBrush))
								af.AddConstructorElipse(borderBrush, ellipseBorderWidth,
									fillBrush, new Point(cxEllipse, cyEllipse), rx, ry);
							break;

						case "text":
							double xTxt = 0, yTxt = 0, tamFont = 11, angRotDeg = 0;
							bool flgBold, flgItalic, flgUnderline;
							string texto = "", strfontFam = "Arial";

							if (ParseText(tr, out texto, out strfontFam, out tamFont, out xTxt, out yTxt, out fillBrush, out borderBrush, out flgBold, out flgItalic, out flgUnderline, out angRotDeg))
								af.AddConstructorText(	borderBrush, 
														fillBrush, 
														texto, 
														strfontFam, 
														tamFont, 
														flgBold, 
														flgItalic, 
														flgUnderline, 
														new Point(xTxt, yTxt), 
														-angRotDeg);
							break;

						case "path":
							string data;

							if (ParsePath(tr, out data, out fillBrush,out borderWidth, out borderBrush))
								af.AddConstructorPath(borderBrush, borderWidth, data, fillBrush);
							break;

						case "polygon":
							PointCollection listPoints;
							string newPathPoly = "";

							if (ParsePolygon(tr, out listPoints, out fillBrush, out borderWidth, out borderBrush))
							{
								// The first point is appended again so the converted path ends
								// where it began. ParsePolygon only returns true after parsing a
								// non-empty points string.
								Point temp = listPoints[0];
								Point firstPoint = new Point(temp.X, temp.Y);
								listPoints.Add(firstPoint);

								newPathPoly = CYMEMEX_HMI_Misc.EncodePath2String(CYMEMEX_HMI_Misc.ConvertPoly2Path(listPoints));
								af.AddConstructorPath(borderBrush, borderWidth, newPathPoly, fillBrush);
							}
							break;

						case "polyline":
							string newPathLine = "";

							if (ParsePolyline(tr, out listPoints, out borderWidth, out borderBrush, out fillBrush))
							{
								newPathLine = CYMEMEX_HMI_Misc.EncodePath2String(CYMEMEX_HMI_Misc.ConvertPoly2Path(listPoints));

								af.AddConstructorPath(borderBrush, borderWidth, newPathLine, fillBrush);
							}
							break;

						case "image":

							if (ParseImage(tr, out positionIni, out Size sizImagen, out string sourceImagen))
							{
								// si es la imagen de fondo necesitamos una copia con información relativa al path del objeto
								string sourceImagenorigin = sourceImagen; // usada en el caso > 125%
								af.AddConstructorImage(positionIni, sizImagen, ref sourceImagen);

								if (dictConver != null)
								{
									// AddConstructorImage can rewrite sourceImagen through its ref
									// parameter. Only when it changes is the pair recorded, so
									// UpdateSVGFile can later replace the old reference text
									// inside the file.
									if (string.Compare(sourceImagenorigin, sourceImagen) != 0)
									{
										// Data URIs are never recorded. A source that appears more
										// than once is recorded only the first time, since Add
										// would throw on a duplicate key.
										if (!(sourceImagenorigin.ToLower().StartsWith("data")) && !(dictConver.ContainsKey(sourceImagenorigin)))
											dictConver.Add(sourceImagenorigin, sourceImagen);
									}
								}
							}
							break;
						case "g":
							break;
					}
				}
			}
			catch (Exception ex)
			{
				CentralConsoleAndErrorManager.AddErrorDeveloper(
					CentralConsoleAndErrorManager.ErrorType.ERROR,
					CentralConsoleAndErrorManager.ErrorDetails.EXCEPTION,
					"ReadElementFileSection: <" + ex.Message + ">",
					null);
			}

			// se añade el ViewBox
			Point posViewBox = new Point();
			Size sizeViewBox = new Size();
			if (CYMEMEX_HMI_Parse.GetViewBox(viewBox, ref posViewBox, ref sizeViewBox))
				af.SetViewBoxParam(posViewBox, sizeViewBox);

			// page sizeWidth - valores READ, en tiempo de ejecución se recalculan
			double page_width_double = 0;
			double page_height_double = 0;
			// The read size is set only when both width and height parse; otherwise neither is
			// set.
			if (CYMEMEX_HMI_Parse.GetDouble(page_width, ref page_width_double) && CYMEMEX_HMI_Parse.GetDouble(page_height, ref page_height_double))
				af.SetReadSize(page_width_double, page_height_double);

			// visibilidad
			if (!string.IsNullOrEmpty(visibilitystring))
				af.Visibility = bool.TryParse(visibilitystring, out bool flgVisible) ? flgVisible :
					!(string.Compare(visibilitystring, "hidden", true) == 0 || string.Compare(visibilitystring, "collapse", true) == 0);

			return af;
		}

		/// <summary>
		/// Parsea un objeto rectangulo y actualiza las variables de salida 
		/// </summary>
		/// <param name="tr"></param>
		/// <param name="posX"></param>
		/// <param name="posY"></param>
		/// <param name="width"></param>
		/// <param name="height"></param>
		/// <param name="roundX"></param>
		/// <param name="roundY"></param>
		/// <param name="fillBrush"></param>
		/// <param name="borderWidth"></param>
		/// <param name="borderBrush"></param>
		public static bool ParseRect(System.Xml.XmlReader tr, out double posX, out double posY, 
			out double width, out double height, out double roundX, out double roundY, 
			out System.Windows.Media.Brush fillBrush, out double borderWidth, out System.Windows.Media.Brush borderBrush)
		{
			string borderColorString = Constants.TagNoColor;
			string fillColorString = Constants.TagNoColor;
			borderBrush = fillBrush = null;

			roundY = roundX = borderWidth = height = width = posX = posY = 0;
			if (!CYMEMEX_HMI_Parse.GetDouble(CYMEMEX_HMI_Parse.GetVal(tr, "x"), ref posX))
				posX = 0;

			if (!CYMEMEX_HMI_Parse.GetDouble(CYMEMEX_HMI_Parse.GetVal(tr, "y"), ref posY))
				posY = 0;

			if (!CYMEMEX_HMI_Parse.GetDouble(CYMEMEX_HMI_Parse.GetVal(tr, "height"), ref height))
			{
				CentralConsoleAndErrorManager.AddError(
					CentralConsoleAndErrorManager.ErrorType.WARNING,
					CentralConsoleAndErrorManager.ErrorDetails.ERROR_ARGUMENT,
					"ParseRect: error at height", null);
				return false;
			}

			if (!CYMEMEX_HMI_Parse.GetDouble(CYMEMEX_HMI_Parse.GetVal(tr, "width"), ref width))
			{
				CentralConsoleAndErrorManager.AddError(
					CentralConsoleAndErrorManager.ErrorType.WARNING,
					CentralConsoleAndErrorManager.ErrorDetails.ERROR_ARGUMENT,
					"ParseRect: error at width", null);
				return false;
			}
			if (!CYMEMEX_HMI_Parse.GetDouble(CYMEMEX_HMI_Parse.GetVal(tr, "stroke-width"), ref borderWidth))
				borderWidth = 1;

			if (!CYMEMEX_HMI_Parse.GetDouble(CYMEMEX_HMI_Parse.GetVal(tr, "rx"), ref roundX))
				roundX = 0;

			if (!CYMEMEX_HMI_Parse.GetDouble(CYMEMEX_HMI_Parse.GetVal(tr, "ry"), ref roundY))
				roundY = 0;

			// StrokeColor
			try
			{
				fillColorString = tr.GetAttribute("fill");
				fillBrush = CYMEMEX_HMI_Converters.GetBrushFromString(fillColorString);
			}
			catch
			{
			}

			// Border color
			// StrokeColor
			try
			{
				borderColorString = tr.GetAttribute("stroke");
				borderBrush = CYMEMEX_HMI_Converters.GetBrushFromString(borderColorString);
			}
			catch
			{
			}

			// podría salir del fill o del stroke
			// ahora va a salir del style ==> ¿es válido?
			ParseStyle(tr, ref fillBrush, ref borderBrush, ref borderWidth);

			// transform
			string svgTransform = tr.GetAttribute("transform");
			if (!string.IsNullOrEmpty(svgTransform))
			{
				double xTrans = 0;
				double yTrans = 0;

				double widthScale = 1;
				double heightScale = 1;
				double angRotDeg = 0;
				MatrixTransform xform = new MatrixTransform(1, 0, 0, 1, 0, 0);

				// extraemos posX, posY, width, height, angRotDeg, xform
				CYMEMEX_HMI.GetMatrixTransform(svgTransform, ref xTrans, ref yTrans, ref widthScale, ref heightScale, ref angRotDeg, ref xform);
				CYMEMEX_HMI.GetTranslateTransform(svgTransform, ref xTrans, ref yTrans);
				CYMEMEX_HMI.GetScaleFromTransform(svgTransform, ref widthScale, ref heightScale);

				// Scale is applied before the translation: with x=10, scale 2 and translate 5,
				// posX becomes 25. A negative scale also flips the corner, so width is subtracted
				// afterwards to keep posX at the left edge.
				posX = (widthScale * posX) + xTrans;
				posY = (heightScale * posY) + yTrans;

				// Sizes are made positive with Abs; the sign of the scale is handled only through
				// the corner shift below.
				if (widthScale != 1)
				{
					width = Math.Abs(width * widthScale);
					roundX = Math.Abs(roundX * widthScale);
				}
				if (heightScale != 1)
				{
					height = Math.Abs(height * heightScale);
					roundY = Math.Abs(roundY * heightScale);
				}
				if (widthScale <0 )
					posX = posX - width;
				if (heightScale<0)
					posY = posY - height;

				// Rotation is not applied to the rectangle; it is only logged.
				if (angRotDeg != 0)
				{
					CentralConsoleAndErrorManager.AddErrorDeveloper(
						CentralConsoleAndErrorManager.ErrorType.ERROR,
						CentralConsoleAndErrorManager.ErrorDetails.ERROR_ARGUMENT,
						"ParseRect - there are unhandled values at transform <" + svgTransform + ">",
						null);
				}
			}

			return true;
		}

		/// <summary>
		/// Parsea una línea
		/// </summary>
		/// <param name="tr"></param>
		/// <param name="positionIni"></param>
		/// <param name="positionFin"></param>
		/// <param name="strokeWidth"></param>
		/// <param name="borderBrush"></param>
		public static bool ParseLine(
			System.Xml.XmlReader tr,
			out System.Windows.Point positionIni,
			out System.Windows.Point positionFin,
			out double strokeWidth,
			out System.Windows.Media.Brush borderBrush)
		{
			string borderColorString = "";
			double x = 0, y = 0;

			positionIni = new Point();
			positionFin = new Point();
			borderBrush = null;
			strokeWidth = 0;

			if (!CYMEMEX_HMI_Parse.GetDouble(CYMEMEX_HMI_Parse.GetVal(tr, "x1"), ref x))
				x = 0;

			if (!CYMEMEX_HMI_Parse.GetDouble(CYMEMEX_HMI_Parse.GetVal(tr, "y1"), ref y))
				y = 0;

			positionIni = new Point(x, y);

			if (!CYMEMEX_HMI_Parse.GetDouble(CYMEMEX_HMI_Parse.GetVal(tr, "x2"), ref x))
				x = 0;

			if (!CYMEMEX_HMI_Parse.GetDouble(CYMEMEX_HMI_Parse.GetVal(tr, "y2"), ref y))
				y = 0;

			positionFin = new Point(x, y);

			if (!CYMEMEX_HMI_Parse.GetDouble(CYMEMEX_HMI_Parse.GetVal(tr, "stroke-width"), ref strokeWidth))
				strokeWidth = 1;

			// border
			try
			{
				borderColorString = tr.GetAttribute("stroke");
			}
			catch
			{
			}
			//
			if (string.IsNullOrEmpty(borderColorString))
			{
				// A line with no stroke gets a gray colour and width 1, because otherwise it would
				// not be visible.
				borderColorString = "#C0C0C0"; // Una línea siempre tiene un color
				strokeWidth = 1;
			}
			borderBrush = CYMEMEX_HMI_Converters.GetBrushFromString(borderColorString);

			// podría salir del fill o del stroke
			// ahora va a salir del style ==> ¿es válido?
			Brush aColor = System.Windows.Media.Brushes.Aquamarine; // a fake color
			ParseStyle(tr, ref aColor, ref borderBrush, ref strokeWidth);

			// transform
			string svgTransform = tr.GetAttribute("transform");
			if (!string.IsNullOrEmpty(svgTransform))
			{
				double xTrans = 0;
				double yTrans = 0;
				double widthScale = 1;
				double heightScale = 1;
				double angRotDeg = 0;
				MatrixTransform xform = new MatrixTransform();

				// extraemos posX, posY, width, height, angRotDeg, xform
				CYMEMEX_HMI.GetMatrixTransform(svgTransform, ref xTrans, ref yTrans, ref widthScale, ref heightScale, ref angRotDeg, ref xform);
				CYMEMEX_HMI.GetTranslateTransform(svgTransform, ref xTrans, ref yTrans);
				CYMEMEX_HMI.GetScaleFromTransform(svgTransform, ref widthScale, ref heightScale);

				positionIni.X = (widthScale * positionIni.X) + xTrans;
				positionIni.Y = (heightScale * positionIni.Y) + yTrans;

				positionFin.X = (widthScale * positionFin.X) + xTrans;
				positionFin.Y = (heightScale * positionFin.Y) + yTrans;

				if (angRotDeg != 0)
				{
					CentralConsoleAndErrorManager.AddErrorDeveloper(
						CentralConsoleAndErrorManager.ErrorType.ERROR,
						CentralConsoleAndErrorManager.ErrorDetails.ERROR_ARGUMENT,
						"ParseLine - there are unhandled values at transform <" + svgTransform + ">",
						null);
				}
			}

			return true;
		}

		/// <summary>
		/// Parsea un circulo
		/// </summary>
		/// <param name="tr"></param>
		/// <param name="cx"></param>
		/// <param name="cy"></param>
		/// <param name="radio"></param>
		/// <param name="fillBrush"></param>
		/// <param name="borderSize"></param>
		/// <param name="borderBrush"></param>
		public static bool ParseCircle(
			System.Xml.XmlReader tr,
			out double cx,
			out double cy,
			out double radio,
			out System.Windows.Media.Brush fillBrush,
			out double borderSize,
			out System.Windows.Media.Brush borderBrush)
		{
			string borderColorString = "";
			string fillColorString = "";

			cx = cy = radio = borderSize = 0;
			borderBrush = fillBrush = null;

			if (!CYMEMEX_HMI_Parse.GetDouble(CYMEMEX_HMI_Parse.GetVal(tr, "cx"), ref cx))
				cx = 0;

			if (!CYMEMEX_HMI_Parse.GetDouble(CYMEMEX_HMI_Parse.GetVal(tr, "cy"), ref cy))
				cy = 0;

			if (!CYMEMEX_HMI_Parse.GetDouble(CYMEMEX_HMI_Parse.GetVal(tr, "r"), ref radio))
				radio = 0;

			if (radio <= 0)
			{
				CentralConsoleAndErrorManager.AddError(
					CentralConsoleAndErrorManager.ErrorType.WARNING,
					CentralConsoleAndErrorManager.ErrorDetails.ERROR_ARGUMENT,
					"ParseCircle: radio canot be <=0", null);
				return false;
			}

			// border
			try
			{
				borderColorString = tr.GetAttribute("stroke");
				borderBrush = CYMEMEX_HMI_Converters.GetBrushFromString(borderColorString);

				if (!CYMEMEX_HMI_Parse.GetDouble(CYMEMEX_HMI_Parse.GetVal(tr, "stroke-width"), ref borderSize))
					borderSize = 1;
			}
			catch
			{

			}

			// fill
			try
			{
				fillColorString = tr.GetAttribute("fill");
				fillBrush = CYMEMEX_HMI_Converters.GetBrushFromString(fillColorString);
			}
			catch
			{
			}
			ParseStyle(tr, ref fillBrush, ref borderBrush, ref borderSize);

			// transform
			string svgTransform = tr.GetAttribute("transform");
			if (!string.IsNullOrEmpty(svgTransform))
			{
				double xTrans = 0;
				double yTrans = 0;
				double widthScale = 1;
				double heightScale = 1;
				double angRotDeg = 0;
				MatrixTransform xform = new MatrixTransform();

				// extraemos posX, posY, width, height, angRotDeg, xform
				CYMEMEX_HMI.GetMatrixTransform(svgTransform, ref xTrans, ref yTrans, ref widthScale, ref heightScale, ref angRotDeg, ref xform);
				CYMEMEX_HMI.GetTranslateTransform(svgTransform, ref xTrans, ref yTrans);
				CYMEMEX_HMI.GetScaleFromTransform(svgTransform, ref widthScale, ref heightScale);

				cx = (widthScale * cx) + xTrans;
				cy = (heightScale * cy) + yTrans;
				// A radius can only follow a uniform scale. With unequal scales the radius is left
				// unscaled and the case is logged.
				if (widthScale == heightScale)
					radio = Math.Abs(radio * widthScale);
				else if ((widthScale != 1) || (heightScale != 1) || (angRotDeg != 0))
				{
					CentralConsoleAndErrorManager.AddErrorDeveloper(
						CentralConsoleAndErrorManager.ErrorType.ERROR,
						CentralConsoleAndErrorManager.ErrorDetails.ERROR_ARGUMENT,
						"ParseCircle - there are unhandled values at transform <" + svgTransform + ">",
						null);
				}
			}
			return true;
		}

		/// <summary>
		/// Parsea un Elipse
		/// </summary>
		/// <param name="tr"></param>
		/// <param name="cx"></param>
		/// <param name="cy"></param>
		/// <param name="rx"></param>
		/// <param name="ry"></param>
		/// <param name="fillBrush"></param>
		/// <param name="borderSize"></param>
		/// <param name="borderBrush"></param>
		public static bool ParseElipse(
			System.Xml.XmlReader tr,
			out double cx,
			out double cy,
			out double rx,
			out double ry,
			out System.Windows.Media.Brush fillBrush,
			out double borderSize,
			out System.Windows.Media.Brush borderBrush)
		{
			string borderColorString = "";
			string fillColorString = "";

			cx = cy = rx = ry = borderSize = 0;
			borderBrush = fillBrush = null;

			if (!CYMEMEX_HMI_Parse.GetDouble(CYMEMEX_HMI_Parse.GetVal(tr, "cx"), ref cx))
				cx = 0;

			if (!CYMEMEX_HMI_Parse.GetDouble(CYMEMEX_HMI_Parse.GetVal(tr, "cy"), ref cy))
				cy = 0;

			if (!CYMEMEX_HMI_Parse.GetDouble(CYMEMEX_HMI_Parse.GetVal(tr, "rx"), ref rx))
			{
				CentralConsoleAndErrorManager.AddError(
					CentralConsoleAndErrorManager.ErrorType.WARNING,
					CentralConsoleAndErrorManager.ErrorDetails.ERROR_ARGUMENT,
					"ParseElipse: error at rx", null);
				return false;
			}

			if (!CYMEMEX_HMI_Parse.GetDouble(CYMEMEX_HMI_Parse.GetVal(tr, "ry"), ref ry))
			{
				CentralConsoleAndErrorManager.AddError(
					CentralConsoleAndErrorManager.ErrorType.WARNING,
					CentralConsoleAndErrorManager.ErrorDetails.ERROR_ARGUMENT,
					"ParseElipse: error at ry", null);
				return false;
			}
			// border
			try
			{
				borderColorString = tr.GetAttribute("stroke");
				borderBrush = CYMEMEX_HMI_Converters.GetBrushFromString(borderColorString);

				if (!CYMEMEX_HMI_Parse.GetDouble(CYMEMEX_HMI_Parse.GetVal(tr, "stroke-width"), ref borderSize))
					borderSize = 1;
			}
			catch
			{

			}

			// fill
			try
			{
				fillColorString = tr.GetAttribute("fill");
				fillBrush = CYMEMEX_HMI_Converters.GetBrushFromString(fillColorString);
			}
			catch
			{
			}

			ParseStyle(tr, ref fillBrush, ref borderBrush, ref borderSize);

			// transform
			string svgTransform = tr.GetAttribute("transform");
			if (!string.IsNullOrEmpty(svgTransform))
			{
				double xTrans = 0;
				double yTrans = 0;
				double widthScale = 1;
				double heightScale = 1;
				double angRotDeg = 0;
				MatrixTransform xform = new MatrixTransform();

				// extraemos posX, posY, width, height, angRotDeg, xform
				CYMEMEX_HMI.GetMatrixTransform(svgTransform, ref xTrans, ref yTrans, ref widthScale, ref heightScale, ref angRotDeg, ref xform);
				CYMEMEX_HMI.GetTranslateTransform(svgTransform, ref xTrans, ref yTrans);
				CYMEMEX_HMI.GetScaleFromTransform(svgTransform, ref widthScale, ref heightScale);

				cx = (widthScale * cx) + xTrans;
				cy = (heightScale * cy) + yTrans;

				if (widthScale != 1)
					rx = Math.Abs(rx * widthScale);
				if (heightScale != 1)
					ry = Math.Abs(ry * heightScale);

				if (angRotDeg != 0)
				{
					CentralConsoleAndErrorManager.AddErrorDeveloper(
						CentralConsoleAndErrorManager.ErrorType.ERROR,
						CentralConsoleAndErrorManager.ErrorDetails.ERROR_ARGUMENT,
						"ParseElipse - there are unhandled values at transform <" + svgTransform + ">",
						null);
				}
			}
			return true;
		}

		/// <summary>
		/// Parsea un elemento texto
		/// </summary>
		/// <param name="tr"></param>
		/// <param name="texto"></param>
		/// <param name="strfontFam"></param>
		/// <param name="fontSize"></param>
		/// <param name="tx"></param>
		/// <param name="ty"></param>
		/// <param name="fillBrush"></param>
		/// <param name="borderBrush"></param>
		/// <param name="flgBold"></param>
		/// <param name="flgItalic"></param>
		/// <param name="flgUnderline"></param>
		/// <param name="angRotDeg"></param>
		public static bool ParseText(
			System.Xml.XmlReader tr,
			out string texto,
			out string strfontFam,
			out double fontSize,
			out double tx,
			out double ty,
			out System.Windows.Media.Brush fillBrush,
			out System.Windows.Media.Brush borderBrush,
			out bool flgBold,
			out bool flgItalic,
			out bool flgUnderline,
			out double angRotDeg)
		{
			string borderColorString = "";
			string fillColorString = "";
			string fontSizeString = "";
			string fontStretchString = "";
			string fontStyleString = "";
			string fontWeightString = "";
			string textdecorationString = "";
			string transformString = "";

			angRotDeg = 0;
			texto = "__";
			borderBrush = fillBrush = null;
			strfontFam = "Arial";
			fontSize = 11;
			tx = ty = 0;
			if (!CYMEMEX_HMI_Parse.GetDouble(CYMEMEX_HMI_Parse.GetVal(tr, "x"), ref tx))
				tx = 0;

			if (!CYMEMEX_HMI_Parse.GetDouble(CYMEMEX_HMI_Parse.GetVal(tr, "y"), ref ty))
				ty = 0;

			try
			{
				transformString = tr.GetAttribute("transform");
				fillColorString = tr.GetAttribute("fill");
				borderColorString = tr.GetAttribute("stroke");
				strfontFam = tr.GetAttribute("font-family");
				fontSizeString = tr.GetAttribute("font-size");
				fontStyleString = tr.GetAttribute("font-style");
				fontWeightString = tr.GetAttribute("font-weight");
				fontStretchString = tr.GetAttribute("font-stretch");
				textdecorationString = tr.GetAttribute("text-decoration");
			}
			catch
			{
			}

			ParseStyleText(
				tr, 
				ref fillColorString, 
				ref strfontFam, 
				ref fontSizeString, 
				ref fontStretchString, 
				ref fontStyleString, 
				ref fontWeightString, 
				ref borderColorString, 
				ref textdecorationString, 
				ref transformString);

			if (string.IsNullOrEmpty(strfontFam))
				strfontFam = "Arial";

			fillBrush = CYMEMEX_HMI_Converters.GetBrushFromString(fillColorString);
			borderBrush = CYMEMEX_HMI_Converters.GetBrushFromString(borderColorString);

			if (!CYMEMEX_HMI_Parse.GetDouble(fontSizeString, ref fontSize))
				fontSize = 11;

			if (string.Compare(fontStyleString, "italic") == 0)
				flgItalic = true;
			else
				flgItalic = false;

			if (string.Compare(fontWeightString, "bold") == 0)
				flgBold = true;
			else
				flgBold = false;

			if (string.Compare(textdecorationString, "underline") == 0)
				flgUnderline = true;
			else
				flgUnderline = false;

			if (!string.IsNullOrEmpty(transformString))
			{

				double xTrans = 0, yTrans = 0, widthScale = 1, heightScale = 1;
				MatrixTransform xform = new MatrixTransform();

				// extraemos posX, posY, width, height, angRotDeg, xform  
				CYMEMEX_HMI.GetMatrixTransform(transformString, ref xTrans, ref yTrans, ref widthScale, ref heightScale, ref angRotDeg, ref xform);

				CYMEMEX_HMI.GetTranslateTransform(transformString, ref xTrans, ref yTrans);
				CYMEMEX_HMI.GetScaleFromTransform(transformString, ref widthScale, ref heightScale);

				// The angle taken from the matrix is replaced by the value read from the transform
				// text.
				angRotDeg = CYMEMEX_HMI_Misc.GetAngDegFromTransform(transformString);

				tx = (tx * widthScale) + xTrans;
				ty = (ty * heightScale) + yTrans;
			}
			try
			{
				// The next node read is taken as the text content, so this only works when the
				// characters follow the start tag directly.
				tr.Read();
			}
			catch
			{
				return false;
			}

			texto = tr.Value.Replace("\n", "").Replace("\r", "").Replace("\t", "");
			var formated = new FormattedText(
							texto,
							CultureInfo.CurrentCulture,
							System.Windows.FlowDirection.LeftToRight,
							new Typeface(strfontFam),
							fontSize,
							fillBrush);

			// A NaN y is replaced by the measured text height so the text still gets a vertical
			// position.
			if (Double.IsNaN(ty))
				ty = formated.Height;

			return true;
		}

		/// <summary>
		/// Parsea un path
		/// </summary>
		/// <param name="tr"></param>
		/// <param name="data"></param>
		/// <param name="fillBrush"></param>
		/// <param name="borderWidth"></param>
		/// <param name="borderBrush"></param>
		public static bool ParsePath(
			System.Xml.XmlReader tr,
			out string data,
			out System.Windows.Media.Brush fillBrush,
			out double borderWidth,
			out System.Windows.Media.Brush borderBrush)
		{
			string borderColorString = "";
			string fillColorString = "";
			borderBrush = fillBrush = null;
			data = "";
			borderWidth = 0;

			try
			{
				data = tr.GetAttribute("d");
			}
			catch
			{
				return false;
			}

			if (data.Length == 0)
				return false;

			// border
			if (!CYMEMEX_HMI_Parse.GetDouble(CYMEMEX_HMI_Parse.GetVal(tr, "stroke-width"), ref borderWidth))
				borderWidth = 1;

			// fill
			try
			{
				fillColorString = tr.GetAttribute("fill");
				fillBrush = CYMEMEX_HMI_Converters.GetBrushFromString(fillColorString);
			}
			catch
			{
			}

			// Border color
			// StrokeColor
			try
			{
				borderColorString = tr.GetAttribute("stroke");
				borderBrush = CYMEMEX_HMI_Converters.GetBrushFromString(borderColorString);
			}
			catch
			{
			}

			// podría salir del fill o del stroke
			// ahora va a salir del style ==> ¿es válido?
			ParseStyle(tr, ref fillBrush, ref borderBrush, ref borderWidth);

			string pathTransform = tr.GetAttribute("transform");
			if (!string.IsNullOrEmpty(pathTransform))
			{
				double xTrans = 0;
				double yTrans = 0;
				double widthScale = 1;
				double heightScale = 1;
				double angRotDeg = 0;
				MatrixTransform xform = new MatrixTransform();

				// extraemos posX, posY, width, height, angRotDeg, xform
				CYMEMEX_HMI.GetMatrixTransform(pathTransform, ref xTrans, ref yTrans, ref widthScale, ref heightScale, ref angRotDeg, ref xform);
				CYMEMEX_HMI.GetTranslateTransform(pathTransform, ref xTrans, ref yTrans);
				CYMEMEX_HMI.GetScaleFromTransform(pathTransform, ref widthScale, ref heightScale);
				angRotDeg = CYMEMEX_HMI_Misc.GetAngDegFromTransform(pathTransform);

				// The stroke width is scaled by the mean of both absolute scales: scales 2 and 4
				// turn width 1 into 3.
				borderWidth *= ((Math.Abs(widthScale) + Math.Abs(heightScale)) / 2);

				// Scale, translation and rotation are written into the path data itself, so the
				// returned figure carries no transform.
				data = CYMEMEX_HMI_Misc.UpdatePathWithScaleTranslateRotation(data, widthScale, heightScale, xTrans, yTrans, angRotDeg);

				if (angRotDeg != 0)
				{
					CentralConsoleAndErrorManager.AddErrorDeveloper(
						CentralConsoleAndErrorManager.ErrorType.ERROR,
						CentralConsoleAndErrorManager.ErrorDetails.ERROR_ARGUMENT,
						"ParsePath - there are unhandled values at transform <" + pathTransform + ">",
						null);
				}
			}
			return true;
		}

		/// <summary>
		/// Parsea un polígono
		/// </summary>
		/// <param name="tr"></param>
		/// <param name="listPoints"></param>
		/// <param name="fillBrush"></param>
		/// <param name="borderWidth"></param>
		/// <param name="borderBrush"></param>
		public static bool ParsePolygon(
			System.Xml.XmlReader tr,
			out System.Windows.Media.PointCollection listPoints,
			out System.Windows.Media.Brush fillBrush,
			out double borderWidth,
			out System.Windows.Media.Brush borderBrush)
		{
			string borderColorString = "";
			string fillColorString = "";
			borderBrush = fillBrush = null;
			borderWidth = 0;
			listPoints = new PointCollection();

			string listPointsString;
			try
			{
				listPointsString = tr.GetAttribute("points");
			}
			catch
			{
				return false;
			}

			if (listPointsString.Length == 0)
				return false;

			// Convierte en PointCollection
			PointCollectionConverter pcc = new PointCollectionConverter();
			listPoints = (PointCollection)pcc.ConvertFromString(listPointsString);

			// border
			if (!CYMEMEX_HMI_Parse.GetDouble(CYMEMEX_HMI_Parse.GetVal(tr, "stroke-width"), ref borderWidth))
				borderWidth = 1;

			// StrokeColor
			try
			{
				fillColorString = tr.GetAttribute("fill");
				fillBrush = CYMEMEX_HMI_Converters.GetBrushFromString(fillColorString);
			}
			catch
			{
			}
			// Border color
			// StrokeColor
			try
			{
				borderColorString = tr.GetAttribute("stroke");
				borderBrush = CYMEMEX_HMI_Converters.GetBrushFromString(borderColorString);
			}
			catch
			{
			}
			// podría salir del fill o del stroke
			// ahora va a salir del style ==> ¿es válido?
			ParseStyle(tr, ref fillBrush, ref borderBrush, ref borderWidth);

			string transformX2Y = tr.GetAttribute("transform");
			double widthScale = 1;
			double heightScale = 1;
			double xTrans = 0;
			double yTrans = 0;
			// Polygon transforms are only detected and logged; the points are used untransformed.
			double angRotDeg = 0;
			MatrixTransform xform = new MatrixTransform();

			// extraemos posX, posY, width, height, angRotDeg, xform
			CYMEMEX_HMI.GetMatrixTransform(transformX2Y, ref xTrans, ref yTrans, ref widthScale, ref heightScale, ref angRotDeg, ref xform);

			// comprobamos que no se haga de forma distinta para x y para y o viceversa en el parámetro de translate
			//      porque no gestionamos y para distintos x, y, rx, ry
			if ((widthScale != 1) || (heightScale != 1) || (angRotDeg != 0) || (xTrans != 0) || (yTrans != 0))
			{
				CentralConsoleAndErrorManager.AddErrorDeveloper(
					CentralConsoleAndErrorManager.ErrorType.ERROR,
					CentralConsoleAndErrorManager.ErrorDetails.ERROR_ARGUMENT,
					"ParsePolygon - there are unhandled values at transform <" + transformX2Y + ">",
					null);
			}

			return true;
		}

		/// <summary>
		/// Parsea una polilínea
		/// </summary>
		/// <param name="tr"></param>
		/// <param name="listPoints"></param>
		/// <param name="strokeWidth"></param>
		/// <param name="borderBrush"></param>
		/// <param name="fillBrush"></param>
		public static bool ParsePolyline(
			System.Xml.XmlReader tr,
			out System.Windows.Media.PointCollection listPoints,
			out double strokeWidth,
			out System.Windows.Media.Brush borderBrush,
			out System.Windows.Media.Brush fillBrush)
		{
			string borderColorString = "";
			string fillColorString = "";
			borderBrush = fillBrush = null;
			strokeWidth = 0;
			listPoints = new PointCollection();

			string listPointsString;
			try
			{
				listPointsString = tr.GetAttribute("points");
			}
			catch
			{
				return false;
			}

			if (listPointsString.Length == 0)
				return false;

			// Convierte en PointCollection
			PointCollectionConverter pcc = new PointCollectionConverter();
			listPoints = (PointCollection)pcc.ConvertFromString(listPointsString);

			// border
			if (!CYMEMEX_HMI_Parse.GetDouble(CYMEMEX_HMI_Parse.GetVal(tr, "stroke-width"), ref strokeWidth))
				strokeWidth = 1;

			// StrokeColor
			try
			{
				fillColorString = tr.GetAttribute("fill");
				fillBrush = CYMEMEX_HMI_Converters.GetBrushFromString(fillColorString);
			}
			catch
			{
			}
			// Border color
			// StrokeColor
			try
			{
				borderColorString = tr.GetAttribute("stroke");
				borderBrush = CYMEMEX_HMI_Converters.GetBrushFromString(borderColorString);
			}
			catch
			{
			}
			// podría salir del fill o del stroke
			// ahora va a salir del style ==> ¿es válido?
			ParseStyle(tr, ref fillBrush, ref borderBrush, ref strokeWidth);

			string transformX2Y = tr.GetAttribute("transform");

			// transform
			double widthScale = 1;
			double heightScale = 1;
			double xTrans = 0;
			double yTrans = 0;
			// Polyline transforms are only detected and logged; the points are used untransformed.
			double angRotDeg = 0;
			MatrixTransform xform = new MatrixTransform();

			// extraemos posX, posY, width, height, angRotDeg, xform
			CYMEMEX_HMI.GetMatrixTransform(transformX2Y, ref xTrans, ref yTrans, ref widthScale, ref heightScale, ref angRotDeg, ref xform);

			// comprobamos que no se haga de forma distinta para x y para y o viceversa en el parámetro de translate
			// porque no gestionamos y para distintos x, y, rx, ry
			if ((widthScale != 1) || (heightScale != 1) || (angRotDeg != 0) || (xTrans != 0) || (yTrans != 0))
			{
				CentralConsoleAndErrorManager.AddErrorDeveloper(
					CentralConsoleAndErrorManager.ErrorType.ERROR,
					CentralConsoleAndErrorManager.ErrorDetails.ERROR_ARGUMENT,
					"ParsePolyline - there are unhandled values at transform <" + transformX2Y + ">",
					null);
			}

			return true;
		}

		/// <summary>
		/// Parseo de las imágenes
		/// </summary>
		/// <param name="tr"></param>
		/// <param name="positionImage"></param>
		/// <param name="sizImagen"></param>
		/// <param name="sourceImagen"></param>
		public static bool ParseImage(
			System.Xml.XmlReader tr,
			out System.Windows.Point positionImage,
			out System.Windows.Size sizImagen,
			out string sourceImagen)
		{
			sourceImagen = "";
			positionImage = new Point();
			sizImagen = new Size();
			double x, y, width, height;
			x = y = width = height = 0;
			if (!CYMEMEX_HMI_Parse.GetDouble(CYMEMEX_HMI_Parse.GetVal(tr, "x"), ref x))
				x = 0;

			if (!CYMEMEX_HMI_Parse.GetDouble(CYMEMEX_HMI_Parse.GetVal(tr, "y"), ref y))
				y = 0;

			positionImage.X = x;
			positionImage.Y = y;

			if (!CYMEMEX_HMI_Parse.GetDouble(CYMEMEX_HMI_Parse.GetVal(tr, "width"), ref width))
			{
				CentralConsoleAndErrorManager.AddError(
					CentralConsoleAndErrorManager.ErrorType.WARNING,
					CentralConsoleAndErrorManager.ErrorDetails.ERROR_ARGUMENT,
					"ParseImage: error at width", null);
				return false;
			}

			if (!CYMEMEX_HMI_Parse.GetDouble(CYMEMEX_HMI_Parse.GetVal(tr, "height"), ref height))
			{
				CentralConsoleAndErrorManager.AddError(
					CentralConsoleAndErrorManager.ErrorType.WARNING,
					CentralConsoleAndErrorManager.ErrorDetails.ERROR_ARGUMENT,
					"ParseImage: error at height", null);
				return false;
			}

			sizImagen.Width = width;
			sizImagen.Height = height;

			// transform
			string transformX2Y = tr.GetAttribute("transform");

			// tener en cuenta las operaciones de escala (si hubiera) y offset para colocar bien la página en la jerarquía del catálogo
			if (!string.IsNullOrEmpty(transformX2Y))
			{
				double widthScale = 1;
				double heightScale = 1;
				double xTrans = 0;
				double yTrans = 0;
				double angRotDeg = 0;
				MatrixTransform xform = new MatrixTransform();

				// extraemos posX, posY, width, height, angRotDeg, xform
				CYMEMEX_HMI.GetMatrixTransform(transformX2Y, ref xTrans, ref yTrans, ref widthScale, ref heightScale, ref angRotDeg, ref xform);
				CYMEMEX_HMI.GetTranslateTransform(transformX2Y, ref xTrans, ref yTrans);
				CYMEMEX_HMI.GetScaleFromTransform(transformX2Y, ref widthScale, ref heightScale);

				// Scale is applied before translation, and the size is kept positive. Rotation is
				// only logged.
				positionImage.X = (x * widthScale) + xTrans;
				positionImage.Y = (y * heightScale) + yTrans;
				width = Math.Abs(width * widthScale);
				height = Math.Abs(height * heightScale);
				sizImagen.Width = width;
				sizImagen.Height = height;

				// comprobamos que no se haga de forma distinta para x y para y o viceversa en el parámetro de translate 
				// porque no gestionamos y para distintos x, y, rx, ry
				if (angRotDeg != 0)
				{
					CentralConsoleAndErrorManager.AddErrorDeveloper(
						CentralConsoleAndErrorManager.ErrorType.ERROR,
						CentralConsoleAndErrorManager.ErrorDetails.ERROR_ARGUMENT,
						"ParseImage - there are unhandled values at transform <" + transformX2Y + ">",
						null);
				}
			}

			try
			{
				// Files written with the xlink prefix use xlink:href; the plain href is tried when
				// that is empty.
				sourceImagen = tr.GetAttribute("xlink:href"); // ==> puede que coland con Image de la X y haya que cambiarla
				// con el SVG escrito a mano utiliza href 
				if (string.IsNullOrEmpty(sourceImagen))
				{
					sourceImagen = tr.GetAttribute("href"); // ==> puede que coland con Image de la X y haya que cambiarla
				}
			}
			catch
			{
				return false;
			}

			return true;
		}// ParseImage

		/// <summary>
		/// Parsea el estilo de un objeto
		/// </summary>
		/// <param name="tr"></param>
		/// <param name="fillBrush"></param>
		/// <param name="borderBrush"></param>
		/// <param name="strokeWidth"></param>
		public static bool ParseStyle(
			System.Xml.XmlReader tr, 
			ref System.Windows.Media.Brush fillBrush,
			ref System.Windows.Media.Brush borderBrush, ref double strokeWidth)
		{
			string styleSVG;
			string[] subtokens, tokens;

			char[] splitOnChars = { ';' };
			char[] splitOnChars2 = { ':' };

			tokens = null;
			subtokens = null;

			// style
			try
			{
				styleSVG = tr.GetAttribute("style");
			}
			catch
			{
				return false;
			}
			if (string.IsNullOrEmpty(styleSVG))
				// NO HAY STRING DE STYLE
				return false;

			tokens = styleSVG.Split(splitOnChars);

			for (int k = 0; k < tokens.Length; k++)
			{
				// separamos a nivel : ==> Parámetro:Valor
				if (!string.IsNullOrEmpty(tokens[k]))
				{
					subtokens = tokens[k].Split(splitOnChars2);
					// Only "name:value" pairs are read. A value that itself contains a colon
					// splits into more than two parts and is logged instead of applied.
					if (subtokens.Length == 2)
					{
						if (string.Compare("fill", subtokens[0],true) == 0)
						{
							fillBrush = CYMEMEX_HMI_Converters.GetBrushFromString(subtokens[1]);
						}
						else if (string.Compare("stroke", subtokens[0],true) == 0)
						{
							borderBrush = CYMEMEX_HMI_Converters.GetBrushFromString(subtokens[1]);
						}
						else if (string.Compare("stroke-width", subtokens[0],true) == 0)
						{
							// Style values override the fill, stroke and stroke-width attributes
							// read earlier, because this runs after them.
							if (!CYMEMEX_HMI_Parse.GetDouble(subtokens[1], ref strokeWidth))
								strokeWidth = 1;
						}
					}
					else
					{
						CentralConsoleAndErrorManager.AddErrorDeveloper(
							CentralConsoleAndErrorManager.ErrorType.ERROR,
							CentralConsoleAndErrorManager.ErrorDetails.ERROR_ARGUMENT,
							"Wrong configuration at style subtoken: <" + tokens[k] + ">",
							null);
					}
				}
			}
			return true;
		}// ParseStyle

		/// <summary>
		/// Parsea el estilo de un objeto
		/// </summary>
		/// <param name="tr"></param>
		/// <param name="fill"></param>
		/// <param name="fontfamily"></param>
		/// <param name="fontsize"></param>
		/// <param name="fontstretch"></param>
		/// <param name="fontstyle"></param>
		/// <param name="fontweight"></param>
		/// <param name="stroke"></param>
		/// <param name="textdecoration"></param>
		/// <param name="transform"></param>
		public static bool ParseStyleText(
			System.Xml.XmlReader tr,
			ref string fill, 
			ref string fontfamily, 
			ref string fontsize, 
			ref string fontstretch, 
			ref string fontstyle, 
			ref string fontweight, 
			ref string stroke, 
			ref string textdecoration, 
			ref string transform)
		{
			string sw;
			string[] subtokens, tokens;

			char[] splitOnChars = { ';' };
			char[] splitOnChars2 = { ':' };

			tokens = null;
			subtokens = null;

			// style
			try
			{
				sw = tr.GetAttribute("style");
			}
			catch
			{
				return false;
			}
			if (string.IsNullOrEmpty(sw))
				// NO HAY STRING DE STYLE
				return false;

			tokens = sw.Split(splitOnChars);

			for (int k = 0; k < tokens.Length; k++)
			{
				// separamos a nivel : ==> Parámetro:Valor
				if (!string.IsNullOrEmpty(tokens[k]))
				{
					subtokens = tokens[k].Split(splitOnChars2);
					if (subtokens.Length == 2)
					{
						// Values are returned as raw text; the caller converts them after both the
						// attributes and the style have been read.
						if (string.Compare("fill", subtokens[0],true) == 0)
						{
							fill = subtokens[1];
						}
						else if (string.Compare("stroke", subtokens[0],true) == 0)
						{
							stroke = subtokens[1];
						}
						else if (string.Compare("font-family", subtokens[0],true) == 0)
						{
							fontfamily = subtokens[1];
						}
						else if (string.Compare("font-size", subtokens[0],true) == 0)
						{
							fontsize = subtokens[1];
						}
						else if (string.Compare("font-stretch", subtokens[0],true) == 0)
						{
							fontstretch = subtokens[1];
						}
						else if (string.Compare("font-style", subtokens[0],true) == 0)
						{
							fontstyle = subtokens[1];
						}
						else if (string.Compare("font-weight", subtokens[0],true) == 0)
						{
							fontweight = subtokens[1];
						}
						else if (string.Compare("text-decoration", subtokens[0],true) == 0)
						{
							textdecoration = subtokens[1];
						}
						else if (string.Compare("transform", subtokens[0],true) == 0)
						{
							transform = subtokens[1];
						}
					}
					else
					{
						CentralConsoleAndErrorManager.AddErrorDeveloper(
							CentralConsoleAndErrorManager.ErrorType.ERROR,
							CentralConsoleAndErrorManager.ErrorDetails.ERROR_FILE_OPS,
							"ParseStyleText: Wrong configuration at style subtoken: <" + tokens[k] + ">",
							null);
					}
				}
			}
			return true;
		}// ParseStyleText



		/// <summary>
		/// Copia los ficheros referenciados en un fichero SVG a un directorio destino
		/// </summary>
		/// <param name="svgOrigin">el fichero SVG que se analiza</param>
		/// <param name="destinationFolder">el directorio destino (con el nombre del motivo);</param>
		public static void CopyFilesReferencedInSVGToDestiny(string svgOrigin, string destinationFolder)
		{
			try
			{
				// comprobamos rápidamente que es un fichero SVG
				if (!svgOrigin.ToLower().EndsWith(".svg"))
					return;

				// abrimos el fichero y leemos los objetos image para obtener las referencias
				using (StreamReader sr = new StreamReader(svgOrigin, Encoding.UTF8))
				{
					XDocument resultFile = XDocument.Load(sr);
					sr.Close();

					// DescendantsAndSelf().Elements() reaches every element below the root at any
					// depth, so nested image elements inside groups are found too; matching on
					// LocalName ignores the namespace prefix.
					IEnumerable<XElement> imgels = from el in resultFile.Root.DescendantsAndSelf().Elements()
												   where el.Name.LocalName == "image"
												   select el;

					if (imgels != null && imgels.Count() > 0)
					{
						// procesar los nodos image se copian si no existen en la carpeta de destino >>
						// atributo href : <image x="0" y="0" width="20" height="20" href="midirectorio\Default_Editor.png"/> | ~UserPages\NoName01\ToolsTemp.svg
						// el path origen :<image x="0" y="0" width="20" height="20" href="Default_Editor.png" /> | ~XXXX_General_config_XXXXX\test.svg
						//
						// la ruta original debe extraerse de la ruta svgOrigin ==> en este caso es ~XXX_General_config_XXXXX
						// la de destino ya se proporciona en el parámetro destinationFolder
						string svgOriginPath = Cymemex.Common.ResourceLibrary.CYMEMEX_Path.ExtractPathFromFullPath(svgOrigin);
						//
						foreach (var el in imgels)
						{
							// obtenemos el nomnbre del fichero origen
							XAttribute hatt = el.Attributes().SingleOrDefault(at => at.Name.LocalName == "href");
							if (hatt != null)
							{
								if (!string.IsNullOrEmpty(hatt.Value))
								{
									// Inline data URIs hold the image bytes in the attribute
									// itself, so there is no file to copy.
									if (!(hatt.Value.StartsWith("data:image/")))
									{
										string relativePathToFileName = hatt.Value;
										string fullNameFileOrig = svgOriginPath + @"\" + relativePathToFileName;

										// la referencia tiene que quedar dentro de las carpetas de origen y destino
										if (!IsPathUnderBase(svgOriginPath + @"\", fullNameFileOrig) ||
											!IsPathUnderBase(destinationFolder, destinationFolder + relativePathToFileName))
										{
											CentralConsoleAndErrorManager.AddErrorDeveloper(
													CentralConsoleAndErrorManager.ErrorType.ERROR,
													CentralConsoleAndErrorManager.ErrorDetails.ERROR_GENERIC,
													"Image File: " + relativePathToFileName + " referenced in " + svgOrigin + " is outside the folder",
													null);
											continue;
										}

										// lo copiamos :
										if (string.Compare(fullNameFileOrig, destinationFolder + relativePathToFileName, true) != 0)
										{
											// principal
											if (!(Cymemex.Common.ResourceLibrary.CYMEMEXFileMngr.Try2FileCopy(fullNameFileOrig, destinationFolder + relativePathToFileName, true)))
											{
												CentralConsoleAndErrorManager.AddErrorDeveloper(
														CentralConsoleAndErrorManager.ErrorType.ERROR,
														CentralConsoleAndErrorManager.ErrorDetails.ERROR_GENERIC,
														"Image File: " + relativePathToFileName + "referenced in " + svgOrigin + "not found",
														null);
											}

											// composición de SVGs
											if (relativePathToFileName.ToLower().EndsWith(".svg"))
											{
												// porque un SVG puede tener otros SVG como imagenes ¿composición?
												CopyFilesReferencedInSVGToDestiny(fullNameFileOrig, destinationFolder);
											}
										}
									}
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				CentralConsoleAndErrorManager.AddErrorDeveloper(
					CentralConsoleAndErrorManager.ErrorType.ERROR,
					CentralConsoleAndErrorManager.ErrorDetails.XML_VALIDATION_FAIL,
					"File: " + svgOrigin + " Error: " + ex.Message,
					null);
			}
			return;
		}

		/// <summary>
		/// Indica si una ruta, una vez resuelta, queda dentro de la ruta base
		/// </summary>
		/// <param name="basePath">ruta base (vacía equivale al directorio actual)</param>
		/// <param name="path">ruta a comprobar</param>
		/// <returns></returns>
		private static bool IsPathUnderBase(string basePath, string path)
		{
			try
			{
				// An empty base is resolved as the current directory. With basePath "C:\a\" and
				// path "C:\a\..\b.png", GetFullPath gives "C:\b.png", which does not start with
				// "C:\a\", so the result is false.
				string baseFull = Path.GetFullPath(string.IsNullOrEmpty(basePath) ? "." : basePath);
				// The check is a plain prefix test. A base written without a trailing separator,
				// such as "C:\a", also accepts "C:\ab\x.png".
				return Path.GetFullPath(path).StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
			}
			catch
			{
				// Any path that GetFullPath rejects counts as being outside the base.
				return false;
			}
		}

		#endregion
	}
}
