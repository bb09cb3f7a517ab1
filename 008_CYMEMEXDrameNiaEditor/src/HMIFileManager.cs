/*
 * Writes the editor's drawings out as SVG text, either to a file the user picks or to an in-memory
 * string writer, and lets the user pick an image file to bring into a drawing. One of the Open
 * methods must run first: it creates the writer, writes the XML and svg headers, resets the list
 * of saved element IDs and sets the flag that every later write checks to choose between file and
 * memory. Callers then emit sections such as defs, background, separators and element markup, and
 * CloseFilePage writes the closing svg tag. Componentized figures are defined once inside defs
 * under their ExtendedID and then placed with use elements that reference that ID. Plain shapes,
 * text, images, grid lines and groups are written inline from their Canvas positions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Microsoft.Win32;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.SVG;
using Cymemex.Common.CentralError;


namespace CYMEMEX.DrameNia.Editor
{
    /// <summary>
    /// class to manage the graphical objects constructed with the Editor
    /// </summary>
    public static class HMIFileManager
    {
        #region SVG file elements

        #region Big XML header elements

        /// <summary>
        /// The header lines below are written in this order by OpenFilePageForWritting.
        /// docHeader3_0 opens the svg start tag, which stays open across the namespace lines until
        /// docHeader4 supplies the closing '&gt;', so none of them can be skipped or reordered.
        /// </summary>
        private static string docHeader1 = "<?xml version=\"1.0\" standalone=\"yes\"?>";
        private static string docHeader2 = "<!--DOCTYPE svg PUBLIC \"-//W3C//DTD SVG 1.1//EN\" \"http://www.w3.org/Graphics/SVG/1.1/DTD/svg11.dtd\"-->";
        /// <summary>
        /// Template with placeholder tags for page size, viewBox and screen type. The view box
        /// starts at 0 0 and takes the same numbers as the size: an 800 by 600 page gives
        /// width="800" height="600" viewBox="0 0 800 600".
        /// </summary>
        private static string docHeader3_0 = "<svg width=\"$SX#\" height=\"$SY#\" viewBox=\"0 0 $VX# $VY#\"" + " screenType=\"$LVL#\" version=\"1.1\"";
        private static string docHeader3_1 = "xmlns=\"http://www.w3.org/2000/svg\"";
        private static string docHeader3_2 = "xmlns:xlink=\"http://www.w3.org/1999/xlink\"";
        private static string docHeader3_3 = "xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"";
        private static string docHeader3_4 = "xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"";

        /// <summary>
        /// Complete one-line svg start tag used by OpenSVGFileForWritting. Unlike the page header,
        /// it is closed on the same line and declares only the default SVG namespace.
        /// </summary>
        private static string docHeaderSVG = "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"$SX#\" height=\"$SY#\" viewBox=\"0 0 $VX# $VY#\">";

        /// <summary>
        /// Written by CloseFilePage as the last line of the document, closing the start tag written
        /// by either Open method.
        /// </summary>
        private static string closeString = "</svg>";

        /// <summary>
        /// Ends the multi-line svg start tag and declares the isl prefix used by the defs scope and
        /// by the componentized figure groups.
        /// </summary>
        private static string docHeader4 = "xmlns:isl='http://www.ixsatec.es/ils'>";
        #endregion

        #region Separators comments
        /// <summary>
        /// Separators are XML comments written between sections; they label the output for a reader
        /// and do not change the drawing.
        /// </summary>
        private static string docElemPrim = "<!-- Base Elements -->";
        private static string docUnifilar = "<!-- Unifilar -->";
        #endregion

        #region Base elements
        /// <summary>
        /// Start of a use element with position and referenced-ID tags. It is left unclosed so
        /// SaveSVGUse can append an optional scale transform before adding ' /&gt;'.
        /// </summary>
        private static string docUse1 =
            "<use x=\"$PX#\" y=\"$PY#\" xlink:href=\"#$E#\" ";
        #endregion

        #region Base definitions
        /// <summary>
        /// Opening defs tag written by SaveDefsIni. It must be balanced by SaveDefsFin so that
        /// definitions written in between stay inside it.
        /// </summary>
        private static string docDefIni =
            "<defs isl:scope=\"CondEq\">";
        private static string docDefFin = "</defs>";
        #endregion

        #region Background

        /// <summary>
        /// Both %s placeholders receive the same color in SaveBackGroundDefs, so fill and stroke
        /// match. The 100% sizes make the rectangle cover the whole viewport.
        /// </summary>
        private static string BackGroundDefPattern =
@"<g class =""BackGround"" id=""BackGround""> 
		<rect width=""100%"" height=""100%"" fill=""%s"" stroke=""%s"" stroke-width=""0""/>
	</g>";

        /// <summary>
        /// Draws the BackGround group defined above. The href only resolves once SaveBackGroundDefs
        /// has written a group with that id.
        /// </summary>
        private static string BackGroundUse =
@"<use x=""0"" y=""0"" xlink:href=""#BackGround""/>";

        #endregion

        #region Transforms

        /// <summary>
        /// Used by SaveSVGGroup2File, which substitutes $TX# and $TY# with the group's Canvas left
        /// and top.
        /// </summary>
        public static string TransformTranslate = @"transform=""translate($TX#,$TY#)""";

        #endregion

        #region Tag replacement strings
        /// <summary>
        /// Placeholder tokens looked up with string.Replace in the templates above. Each one is
        /// replaced wherever it appears, so a template may use a token more than once.
        /// </summary>
        public const string TAG_ELEM = "$E#";
        public const string TAG_POSX = "$PX#";
        public const string TAG_POSY = "$PY#";
        public const string TAG_VIEWX = "$VX#";
        public const string TAG_VIEWY = "$VY#";
        public const string TAG_SIZX = "$SX#";
        public const string TAG_SIZY = "$SY#";
        /// <summary>
        /// Replaced by the screenType argument as given, inside the screenType attribute of the
        /// page header.
        /// </summary>
        public const string TAG_LEVEL = "$LVL#";

        /// <summary>
        /// Filter string for the save dialog, written as description|pattern pairs: SVG files
        /// first, then all files.
        /// </summary>
        public const string TAG_FILETYPES = "SVG File (*.SVG)|*.svg|All files (*.*)|*.*";
        #endregion

        #endregion

        #region Document variables

        /// <summary>
        /// stream to store the file if export
        /// </summary>
        private static StreamWriter swFile;
        /// <summary>
        /// text to stream to store in memory and compress porsteriorly
        /// </summary>
        private static TextWriter swMem;
        /// <summary>
        /// whether using a file or memory
        /// </summary>
        private static bool flgUsingFile = true;
        /// <summary>
        /// filename being treated
        /// </summary>
        private static string _Filename;
        /// <summary>
        /// identifiers of elements already saved
        /// </summary>
        private static List<string> _ListaIDElementosGrabados;
        /// <summary>
        /// fileneme access property
        /// </summary>
        public static string Filename
        {
            get
            {
                // Set by OpenFilePageForWritting. It holds the chosen file name in upper case when
                // saving to disk, or the page name as given when writing to memory.
                // OpenSVGFileForWritting leaves it unchanged.
                return _Filename;
            }
        }

        #endregion

        #region Open file for writting

        /// <summary>
        /// Open a base HMI SVG file for writting
        /// </summary>
        /// <param name="dest"></param>
        /// <param name="sizPage"></param>
        /// <param name="namePage"></param>
        /// <returns></returns>
        public static bool OpenFilePageForWritting(PrgConst.Save2 dest, Size sizPage, string namePage, string screenType)
        {
            string screenTypeStr;

            // The dialog is created only for the file destination. In the memory branch myDialog
            // stays null and is never used.
            SaveFileDialog myDialog = null;
            if (dest == PrgConst.Save2.File)
            {
                myDialog = new SaveFileDialog();
                myDialog.Filter = TAG_FILETYPES;
                myDialog.FileName = namePage;
            }
            screenTypeStr = screenType;
            // The header is filled in before it is known whether the dialog will be accepted.
            // Numbers use the invariant culture, so a width of 1024.5 is written as 1024.5 and not
            // 1024,5 under a comma-decimal locale.
            string docHeader3 = docHeader3_0.Replace(TAG_SIZY, sizPage.Height.ToString(CultureInfo.InvariantCulture));
            docHeader3 = docHeader3.Replace(TAG_SIZX, sizPage.Width.ToString(CultureInfo.InvariantCulture));
            docHeader3 = docHeader3.Replace(TAG_VIEWX, sizPage.Width.ToString(CultureInfo.InvariantCulture));
            docHeader3 = docHeader3.Replace(TAG_VIEWY, sizPage.Height.ToString(CultureInfo.InvariantCulture));
            docHeader3 = docHeader3.Replace(TAG_LEVEL, screenTypeStr);

            if (dest == PrgConst.Save2.File)
            {
                // If the user cancels, control falls through to the final return false with no
                // writer created and the earlier state kept.
                if ((bool)myDialog.ShowDialog())
                {
                    try
                    {
                        // FileMode.Create truncates an existing file. FileShare.ReadWrite lets
                        // other handles open the file while this writer holds it until
                        // CloseFilePage.
                        swFile = new StreamWriter(File.Open(myDialog.FileName, FileMode.Create, FileAccess.Write, FileShare.ReadWrite));
                        // The header lines go out in a fixed order, and the svg start tag is
                        // complete only after docHeader4.
                        swFile.WriteLine(docHeader1);
                        swFile.WriteLine(docHeader2);
                        swFile.WriteLine(docHeader3);
                        swFile.WriteLine(docHeader3_1);
                        swFile.WriteLine(docHeader3_2);
                        swFile.WriteLine(docHeader3_3);
                        swFile.WriteLine(docHeader3_4);
                        swFile.WriteLine(docHeader4);
                        // SafeFileName holds only the name and extension, without the folder, so
                        // page1.svg in any folder becomes PAGE1.SVG.
                        _Filename = myDialog.SafeFileName.ToUpper();
                        // A fresh ID list means definitions already written to an earlier document
                        // are written again for this one.
                        _ListaIDElementosGrabados = new List<string>();
                        // Routes all later Save calls and CloseFilePage to swFile.
                        flgUsingFile = true;
                        return true;
                    }
                    catch (Exception exc)
                    {
                        // Errors while opening or writing the file are shown to the user in a
                        // message box and reported as false.
                        MessageBox.Show(exc.Message, "");
                        return false;
                    }
                }
            }
            else
            {
                try
                {
                    // Memory destination: the same header lines go into a StringWriter, and no
                    // dialog is shown.
                    swMem = new StringWriter();
                    swMem.WriteLine(docHeader1);
                    swMem.WriteLine(docHeader2);
                    swMem.WriteLine(docHeader3);
                    swMem.WriteLine(docHeader3_1);
                    swMem.WriteLine(docHeader3_2);
                    swMem.WriteLine(docHeader3_3);
                    swMem.WriteLine(docHeader3_4);
                    swMem.WriteLine(docHeader4);
                    _Filename = namePage;
                    _ListaIDElementosGrabados = new List<string>();
                    // Routes all later Save calls and CloseFilePage to swMem.
                    flgUsingFile = false;
                    return true;
                }
                catch
                {
                    // Any failure in the memory branch is reported only through the false result.
                    return false;
                }
            }
            // Reached only when the file destination was chosen and the save dialog was not
            // accepted.
            return false;
        }

        /// <summary>
        /// Open a SVG file for writting
        /// </summary>
        /// <param name="viewBoxSize"></param>
        /// <param name="sizPage"></param>
        /// <param name="path"></param>
        /// <param name="nameFile"></param>
        /// <returns></returns>
        public static bool OpenSVGFileForWritting(Size viewBoxSize, Size sizPage, string path, string nameFile)
        {
            // The path and the name are joined by plain concatenation, so path must already end
            // with a directory separator, as in a folder path ending in a backslash followed by
            // a.svg.
            string destPath = path + nameFile;
            // Width, height and viewBox are filled with invariant-culture numbers taken from
            // sizPage.
            string docHeaderModif = docHeaderSVG.Replace(TAG_SIZY, sizPage.Height.ToString(CultureInfo.InvariantCulture));
            docHeaderModif = docHeaderModif.Replace(TAG_SIZX, sizPage.Width.ToString(CultureInfo.InvariantCulture));
            docHeaderModif = docHeaderModif.Replace(TAG_VIEWX, sizPage.Width.ToString(CultureInfo.InvariantCulture));
            docHeaderModif = docHeaderModif.Replace(TAG_VIEWY, sizPage.Height.ToString(CultureInfo.InvariantCulture));
            try
            {
                // Only the XML declaration, the commented doctype and the one-line svg tag are
                // written here, not the namespace lines of the page header.
                swFile = new StreamWriter(File.Open(destPath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite));
                swFile.WriteLine(docHeader1);
                swFile.WriteLine(docHeader2);
                swFile.WriteLine(docHeaderModif);
                // Resets the saved-ID list and selects the file writer, as the file branch of
                // OpenFilePageForWritting does. Filename is not changed.
                _ListaIDElementosGrabados = new List<string>();
                flgUsingFile = true;
                return true;
            }
            catch (Exception exc)
            {
                // Failures are logged through the central error manager instead of being shown in
                // a dialog, and the caller gets false.
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Error,
                    CentralConsoleAndErrorManager.ErrorDetails.OpeningFile,
                    "OpenSVGFileForWritting: <" + GlobalVariables.IToolTempImagesFolderPath + nameFile + "> cannot be opened: " + exc.ToString(), null);
                return false;
            }
        }
        #endregion

        #region Close file for WRITTING

        /// <summary>
        /// close a SGV file for writting
        /// </summary>
        public static void CloseFilePage()
        {
            // An Open method must have run first, because the writer used here is created only
            // there.
            if(flgUsingFile)
            {
                // The closing tag is written before Close so the document ends with </svg>.
                // Closing the StreamWriter also flushes buffered output to the file.
                swFile.WriteLine(closeString);
                swFile.Close();
            }
            else
            {
                swMem.WriteLine(closeString);
                // For memory, closing the StringWriter ends writing; it accepts no further output
                // after this.
                swMem.Close();
            }
        }

        #endregion

        #region AuxFunctions

        /// <summary>
        /// cleans the list of IDS saved previously
        /// </summary>
        public static void CleanSavedElementsList()
        {
            // Works even before any Open call. It creates the list if it does not exist yet,
            // otherwise it empties the list so every element ID counts as unsaved again.
            if (_ListaIDElementosGrabados == null)
                _ListaIDElementosGrabados = new List<string>();
            else
                _ListaIDElementosGrabados.Clear();
        }

        /// <summary>
        /// whether a ID is alreadu saved
        /// </summary>
        /// <param name="ElementID"></param>
        /// <returns></returns>
        public static bool IsAlreadySaved(string ElementID)
        {
            // Checks and records in one step. The first call with an ID returns false and adds it,
            // and any later call with that ID returns true until the list is cleared; for example,
            // "A" gives false and then true.
            if (_ListaIDElementosGrabados.Contains(ElementID))
                return true;
            else
            {
                _ListaIDElementosGrabados.Add(ElementID);
                return false;
            }
        }

        /// <summary>
        /// removes the list of IDs saved
        /// </summary>
        public static void RemoveSavedElementsList()
        {
            // Unlike CleanSavedElementsList, this expects the list to exist already, meaning an
            // Open method or CleanSavedElementsList has run.
            _ListaIDElementosGrabados.Clear();
        }

        #endregion

        #region Save defs and base elements

        /// <summary>
        /// save an initial def separator
        /// </summary>
        public static void SaveDefsIni()
        {
            // Each of these methods writes one fixed line to the writer that flgUsingFile selects.
            // SaveDefsIni and SaveDefsFin must bracket the definitions so they land inside defs.
            if (flgUsingFile) swFile.WriteLine(docDefIni);
            else swMem.WriteLine(docDefIni);
        }
        /// <summary>
        /// save a final def separator
        /// </summary>
        public static void SaveDefsFin()
        {
            if (flgUsingFile) swFile.WriteLine(docDefFin);
            else swMem.WriteLine(docDefFin);
        }
        /// <summary>
        /// save an unifilar diagram separator
        /// </summary>
        public static void SaveSepUnifilar()
        {
            if (flgUsingFile) swFile.WriteLine(docUnifilar);
            else swMem.WriteLine(docUnifilar);
        }
        /// <summary>
        /// save a list of base grahics separator
        /// </summary>
        public static void SaveSepBaseElem()
        {
            if (flgUsingFile) swFile.WriteLine(docElemPrim);
            else swMem.WriteLine(docElemPrim);
        }

        #endregion

        #region Save BackGround

        /// <summary>
        /// Saves the definition of the background
        /// </summary>
        public static void SaveBackGroundDefs(Brush backGrndColor)
        {
            // For a solid color brush, Brush.ToString gives #AARRGGBB, and Remove(1,2) drops the
            // two alpha digits. For example, #FF336699 becomes #336699, and that value replaces
            // both %s in the pattern.
            if (flgUsingFile) swFile.WriteLine("\t" + BackGroundDefPattern.Replace("%s", backGrndColor.ToString().Remove(1,2)));
            else swMem.WriteLine("\t" + BackGroundDefPattern.Replace("%s", backGrndColor.ToString().Remove(1, 2)));
        }
        /// <summary>
        /// Saves the that calls the background
        /// </summary>
        public static void SaveBackGroundUse()
        {
            // Writes the use element that draws the BackGround group; it relies on the definition
            // written by SaveBackGroundDefs.
            if (flgUsingFile) swFile.WriteLine("\t" + BackGroundUse);
            else swMem.WriteLine("\t" + BackGroundUse);
        }

        #endregion

        #region Save Base Elements

        /// <summary>
        /// saves the definition of a componentized element
        /// </summary>
        /// <param name="childElement"></param>
        public static void SaveFigureDefinition(UIElement childElement)
        {
            // Walks the element tree collecting definitions. A componentized figure is written
            // through SaveComponentizedElement, groups of the two group tools are descended into
            // so that nested figures are defined too, and any other element adds nothing.
            if (childElement is AnyGraphFigure)
            {
                SaveComponentizedElement(childElement as AnyGraphFigure);
            }
            else if (childElement is DrawingSurface)
            {
                DrawingSurface ds = childElement as DrawingSurface;
                if (GestionDibujos.EsDeTipo(ds, Tool.ManyFiguresGroup) ||
                    GestionDibujos.EsDeTipo(ds, Tool.FigureJoint))
                {
                    // The recursion handles groups within groups to any depth.
                    for (int j = 0; j < ds.Children.Count; j++)
                        SaveFigureDefinition(ds.Children[j]);
                }
            }
        }

        /// <summary>
        /// Saves the definition of an element
        /// </summary>
        /// <param name="elStoring"></param>
        public static void SaveSVGGraphObject(FrameworkElement elStoring)
        {
            // Labels are skipped entirely, including the ProcessLabel call at the end.
            if (elStoring is ElementLabel)
                return;
            else if (elStoring is System.Windows.Controls.Image)
            {
                SaveSVGImage(elStoring);
            }
            else if (elStoring is Ellipse)
            {
                SaveSVGElipse(elStoring);
            }
            else if (elStoring.Name == "RECTANGLE")
            {
                // Rectangles are recognised by the element Name RECTANGLE, not by type, and this
                // test comes before the text and line checks.
                SaveSVGRectangle(elStoring);
            }
            else if (elStoring is ExtendedTextBlock)
            {
                SaveSVGText(elStoring);
            }
            else if (elStoring is Line)
            {
                // A Line is written only when CYMEMEX_Misc.IsGrid returns true for it; any other
                // line produces no output.
                if (CYMEMEX_Misc.IsGrid(elStoring))
                    SaveSVGLine(elStoring);
            }
            else if (elStoring is AnyGraphFigure)
            {
                AnyGraphFigure componentizedGraph = elStoring as AnyGraphFigure;
                // A componentized figure is not written inline. It becomes a use element that
                // points at the definition saved under its ExtendedID, placed at its Canvas left
                // and top and scaled by its Scale.
                SaveSVGUse(Canvas.GetLeft(elStoring), Canvas.GetTop(elStoring), componentizedGraph.ExtendedID, componentizedGraph.Scale);
            }
            else if (GestionDibujos.EsDeTipo(elStoring, Tool.ManyFiguresGroup))
            {
                // Group surfaces of the many-figures tool are written as a translated g element,
                // and their children are saved recursively through this method.
                SaveSVGGroup2File(elStoring);
            }
            else if (GestionDibujos.EsDeTipo(elStoring, Tool.FigureJoint))
            {
            }
            ProcessLabel(elStoring);
        }

        /// <summary>
        /// saves the definition of eah single componentized element
        /// </summary>
        /// <param name="elStoring"></param>
        public static void SaveComponentizedElement(AnyGraphFigure elStoring)
        {
            // Deduplicates by ExtendedID, so a figure placed several times on the page is defined
            // only once. IsAlreadySaved also records the ID.
            if (IsAlreadySaved(elStoring.ExtendedID)) return;
                        
            // The group id is the ExtendedID that SaveSVGUse later references with
            // xlink:href="#ID". The isl attribute needs the isl namespace declared in the page
            // header.
            string docStrInline = "\t<g class =\"" + elStoring.ClassID + "\" id=\"" + elStoring.ExtendedID + "\" isl:sumando=\"mando\" opacity=\"1.0\" visibility=\"visible\">";
            if (flgUsingFile) swFile.WriteLine(docStrInline);
            else swMem.WriteLine(docStrInline);
            // Calls the AnyFigure overload, which writes the figure's primitive components inside
            // this group.
            SaveComponentizedElement(elStoring.DefFigure);
            if (flgUsingFile) swFile.WriteLine("\t</g>");
            else swMem.WriteLine("\t</g>");
        }

        /// <summary>
        /// saves a componentized element in SVG
        /// </summary>
        /// <param name="elStoring"></param>
        public static void SaveComponentizedElement(AnyFigure elStoring)
        {
            // Each component is cast according to its GraphType. Numbers in the "0.##" invariant
            // format keep at most two decimals and use a dot: 12.346 becomes 12.35 and 3.0 becomes
            // 3.
            for (int i = 0; i < elStoring.ListaComponentes.Count; i++)
            {
                string docStrInline;
                switch (elStoring.ListaComponentes[i].GraphType)
                {
                    case Tool.Rectangle:
                        Comp_Rectangulo rect = elStoring.ListaComponentes[i] as Comp_Rectangulo;
                        docStrInline =
                            "\t\t<rect x=\"" + rect.Location.X.ToString("0.##", CultureInfo.InvariantCulture) + "\" y=\""
                            + rect.Location.Y.ToString("0.##", CultureInfo.InvariantCulture) + "\" width=\""
                            + rect.Width.ToString("0.##", CultureInfo.InvariantCulture) + "\" height=\""
                            + rect.Height.ToString("0.##", CultureInfo.InvariantCulture) + "\" fill=\""
                            + CYMEMEX_HMI_Converters.StringColor2StringSVG(rect.FillColor.ToString()) + "\" stroke=\""
                            + CYMEMEX_HMI_Converters.StringColor2StringSVG(rect.GraphStrokeBrush.ToString()) + "\" stroke-width=\""
                            + rect.GraphStrokeWidth.ToString("0.##", CultureInfo.InvariantCulture) + "\"/>";
                        if (flgUsingFile) swFile.WriteLine(docStrInline);
                        else swMem.WriteLine(docStrInline);
                        break;
                    case Tool.Ellipse:
                        Comp_Elipse ell = elStoring.ListaComponentes[i] as Comp_Elipse;
                        docStrInline =
                            "\t\t<ellipse cx=\"" + ell.Center.X.ToString("0.##", CultureInfo.InvariantCulture) + "\" cy=\""
                            + ell.Center.Y.ToString("0.##", CultureInfo.InvariantCulture) + "\" rx=\""
                            + ell.Rx.ToString("0.##", CultureInfo.InvariantCulture) + "\" ry=\""
                            + ell.Ry.ToString("0.##", CultureInfo.InvariantCulture) + "\" fill=\""
                            + CYMEMEX_HMI_Converters.StringColor2StringSVG(ell.FillColor.ToString()) + "\" stroke=\""
                            + CYMEMEX_HMI_Converters.StringColor2StringSVG(ell.GraphStrokeBrush.ToString()) + "\" stroke-width=\""
                            + ell.GraphStrokeWidth.ToString("0.##", CultureInfo.InvariantCulture) + "\"/>";
                        if (flgUsingFile) swFile.WriteLine(docStrInline);
                        else swMem.WriteLine(docStrInline);
                        break;
                    case Tool.Line:
                        Comp_Linea line = elStoring.ListaComponentes[i] as Comp_Linea;
                        docStrInline =
                            "\t\t<line x1=\"" + line.PosIni.X.ToString("0.##", CultureInfo.InvariantCulture) + "\" y1=\""
                            + line.PosIni.Y.ToString("0.##", CultureInfo.InvariantCulture) + "\" x2=\""
                            + line.PosFin.X.ToString("0.##", CultureInfo.InvariantCulture) + "\" y2=\""
                            + line.PosFin.Y.ToString("0.##", CultureInfo.InvariantCulture) + "\" stroke=\""
                            + CYMEMEX_HMI_Converters.StringColor2StringSVG(line.GraphStrokeBrush.ToString()) + "\" stroke-width=\""
                            + line.GraphStrokeWidth.ToString("0.##", CultureInfo.InvariantCulture) + "\"/>";
                        if (flgUsingFile) swFile.WriteLine(docStrInline);
                        else swMem.WriteLine(docStrInline);
                        break;
                    case Tool.Path:
                        Comp_Path path = elStoring.ListaComponentes[i] as Comp_Path;
                        // The invariant string form of the path geometry goes straight into d.
                        // Stroke width is written without the two-decimal rounding used for the
                        // other shapes.
                        docStrInline =
                        "\t\t<path stroke=\"" + CYMEMEX_HMI_Converters.StringColor2StringSVG(path.GraphStrokeBrush.ToString()) + "\""
                        + " stroke-width=\"" + path.GraphStrokeWidth.ToString(CultureInfo.InvariantCulture)
                        + "\" fill=\"" + CYMEMEX_HMI_Converters.StringColor2StringSVG(path.FillColor.ToString())
                        + "\" d=\"" + path.Geom.ToString(CultureInfo.InvariantCulture)
                        + "\"/>";
                        if (flgUsingFile) swFile.WriteLine(docStrInline);
                        else swMem.WriteLine(docStrInline);
                        break;
                    case Tool.Text:
                        Comp_Texto text = elStoring.ListaComponentes[i] as Comp_Texto;
                        string docStrWEIGHT = "";
                        string docStrDECORATION = "";
                        string docStrSTYLE = "";
                        // Text coordinates and font size are made culture-independent with '.' as
                        // the decimal mark.
                        string strx = text.TextPos.X.ToString("0.##").Replace(',', '.');
                        string stry = text.TextPos.Y.ToString("0.##").Replace(',', '.');
                        // Each style flag adds its own attribute with surrounding spaces; a flag
                        // that is not set adds an empty string.
                        if (text.TextItalic) docStrSTYLE = " font-style=\"italic\" ";
                        if (text.TextBold) docStrWEIGHT = " font-weight=\"bold\" ";                     
                        if (text.TextUnderscore) docStrDECORATION = " text-decoration=\"underline\" ";
                        docStrInline = "\t\t<text x=\"" + strx + "\" y=\"" + stry + "\"";
                        // The text element is built in pieces with Write, so the start tag stays
                        // open until the '>' written after the rotation.
                        if (flgUsingFile) swFile.Write(docStrInline);
                        else swMem.Write(docStrInline);
                        docStrInline = " font-family= \"" + text.TextFontFamily
                                + "\" font-size=\"" + text.TextFontSize.ToString(CultureInfo.InvariantCulture) + "\""
                                + docStrWEIGHT + docStrDECORATION + docStrSTYLE
                                + " fill=\"" + CYMEMEX_HMI_Converters.StringColor2StringSVG(text.FillColor.ToString()) + "\"";
                        if (flgUsingFile) swFile.Write(docStrInline);
                        else swMem.Write(docStrInline);
                        // The angle is truncated to an int, and only multiples of 90 up to 270 in
                        // either direction get a transform, with the sign flipped. For example,
                        // AngDeg 90 gives rotate(-90 x y) about the text position, while 45 or
                        // 89.9 fall to default and are written unrotated.
                        switch ((int)text.AngDeg)
                        {
                            case 0:
                                docStrInline = "";
                                break;
                            case 90:
                                docStrInline = " transform=\"rotate(-90 " + strx + " " + stry + ")\" ";
                                break;
                            case -90:
                                docStrInline = " transform=\"rotate(90 " + strx + " " + stry + ")\" ";
                                break;
                            case 180:
                                docStrInline = " transform=\"rotate(-180 " + strx + " " + stry + ")\" ";
                                break;
                            case -180:
                                docStrInline = " transform=\"rotate(180 " + strx + " " + stry + ")\" ";
                                break;
                            case 270:
                                docStrInline = " transform=\"rotate(-270 " + strx + " " + stry + ")\" ";
                                break;
                            case -270:
                                docStrInline = " transform=\"rotate(270 " + strx + " " + stry + ")\" ";
                                break;
                            default:
                                docStrInline = "";
                                break;
                        }
                        if(flgUsingFile)
                        {
                            swFile.Write(docStrInline);
                            // SecurityElement.Escape replaces XML special characters such as < and
                            // & in the text, so the element stays well formed.
                            swFile.WriteLine(">" + System.Security.SecurityElement.Escape(text.FormText.Text) + "</text>");
                        }
                        else
                        {
                            swMem.Write(docStrInline);
                            swMem.WriteLine(">" + System.Security.SecurityElement.Escape(text.FormText.Text) + "</text>");
                        }
                        break;
                    case Tool.Image:
                        Comp_Image img = elStoring.ListaComponentes[i] as Comp_Image;
                        // Image position and size are written at full invariant precision, and the
                        // component's Source goes into href as it is.
                        docStrInline =
                            "\t\t<image x=\"" + img.Position.X.ToString(CultureInfo.InvariantCulture)
                            + "\" y=\"" + img.Position.Y.ToString(CultureInfo.InvariantCulture)
                            + "\" width=\"" + img.ImgSize.Width.ToString(CultureInfo.InvariantCulture)
                            + "\" height=\"" + img.ImgSize.Height.ToString(CultureInfo.InvariantCulture)
                            + "\" xlink:href=\"" + img.Source
                            + "\"/>";
                        if (flgUsingFile) swFile.WriteLine(docStrInline);
                        else swMem.WriteLine(docStrInline);
                        break;
                    default:
                        docStrInline = "\t\t XXXXXXXXXXXXXXX ";
                        if (flgUsingFile) swFile.WriteLine(docStrInline);
                        else swMem.WriteLine(docStrInline);
                        break;
                }
            }
        }

        #endregion

        #region Save each type of object

        /// <summary>
        /// saves an image
        /// </summary>
        /// <param name="elStoring"></param>
        private static void SaveSVGImage(FrameworkElement elStoring)
        {
            System.Windows.Controls.Image img = elStoring as System.Windows.Controls.Image;
            // Image position and size are written with '.' as the decimal mark. A null Source
            // gives an empty href.
            string docStrInLine = "\t<image x=\"" + Canvas.GetLeft(img).ToString(CultureInfo.InvariantCulture)
                                 + "\" y=\"" + Canvas.GetTop(img).ToString(CultureInfo.InvariantCulture)
                                 + "\" width=\"" + img.ActualWidth.ToString(CultureInfo.InvariantCulture)
                                 + "\" height=\"" + img.ActualHeight.ToString(CultureInfo.InvariantCulture)
                                 + "\" xlink:href=\"" + img.Source?.ToString()
                                 + "\"/>";
            if (flgUsingFile) swFile.WriteLine(docStrInLine);
            else swMem.WriteLine(docStrInLine);
        }

        /// <summary>
        /// saves an elipse
        /// </summary>
        /// <param name="elStoring"></param>
        private static void SaveSVGElipse(FrameworkElement elStoring)
        {
            Ellipse ellip = elStoring as Ellipse;
            // SVG strokes are centred on the outline, so each radius is reduced by half the stroke
            // on each side to keep the drawn ellipse within the element's bounds. For example,
            // left 10, width 40 and stroke 4 give cx 30 and rx 18.
            double halfThicklIne = ellip.StrokeThickness / 2;
            string docStrInLine = "\t<ellipse cx=\"" + (Canvas.GetLeft(ellip) + ellip.ActualWidth / 2).ToString("0.##", CultureInfo.InvariantCulture)
                                 + "\" cy=\"" + (Canvas.GetTop(ellip) + ellip.ActualHeight / 2).ToString("0.##", CultureInfo.InvariantCulture)
                                 + "\" rx=\"" + ((ellip.ActualWidth - 2 * halfThicklIne) / 2).ToString("0.##", CultureInfo.InvariantCulture)
                                 + "\" ry=\"" + ((ellip.ActualHeight - 2 * halfThicklIne) / 2).ToString("0.##", CultureInfo.InvariantCulture)
                                 + "\" fill=\"" + CYMEMEX_HMI_Converters.StringColor2StringSVG(ellip.Fill.ToString()) + "\""
                                 + " stroke=\"" + CYMEMEX_HMI_Converters.StringColor2StringSVG(ellip.Stroke.ToString())
                                 + "\" stroke-width=\"" + ellip.StrokeThickness.ToString("0.##", CultureInfo.InvariantCulture)
                                 + "\"/>";
            if (flgUsingFile) swFile.WriteLine(docStrInLine);
            else swMem.WriteLine(docStrInLine);
        }

        /// <summary>
        /// saves a rectangle
        /// </summary>
        /// <param name="elStoring"></param>
        private static void SaveSVGRectangle(FrameworkElement elStoring)
        {
            Rectangle rect = elStoring as Rectangle;
            // The outline is inset by half the stroke on every side, so an SVG stroke centred on
            // it stays inside the element. For example, left 10, width 50 and stroke 2 give x 11
            // and width 48.
            double halfThicklIne = rect.StrokeThickness / 2;
            string docStrInLine =
                "\t<rect x=\"" + (Canvas.GetLeft(rect) + halfThicklIne).ToString("0.##", CultureInfo.InvariantCulture) + "\" y=\"" + (Canvas.GetTop(rect) + halfThicklIne).ToString("0.##", CultureInfo.InvariantCulture)
                + "\" width=\"" + (rect.ActualWidth - 2 * halfThicklIne).ToString("0.##", CultureInfo.InvariantCulture) + "\" height=\"" +
                    (rect.ActualHeight - 2 * halfThicklIne).ToString("0.##", CultureInfo.InvariantCulture)
                + "\" fill=\"" + CYMEMEX_HMI_Converters.StringColor2StringSVG(rect.Fill.ToString()) + "\" stroke=\"" + CYMEMEX_HMI_Converters.StringColor2StringSVG(rect.Stroke.ToString())
                + "\" stroke-width=\"" + rect.StrokeThickness.ToString("0.##", CultureInfo.InvariantCulture)
                + "\"/>";
            if (flgUsingFile) swFile.WriteLine(docStrInLine);
            else swMem.WriteLine(docStrInLine);
        }

        /// <summary>
        /// saves a text
        /// </summary>
        /// <param name="elStoring"></param>
        private static void SaveSVGText(FrameworkElement elStoring)
        {
            ExtendedTextBlock tex = elStoring as ExtendedTextBlock;
            Point p = new Point(Canvas.GetLeft(tex), Canvas.GetTop(tex));
            string docStrWEIGHT = "";
            string docStrUNDERSCORE = "";
            string docStrSTYLE = "";
            string strx = p.X.ToString("0.##").Replace(',', '.');
            // SVG text y marks the baseline while Canvas.GetTop is the top of the block, so y is
            // pushed down by FontSize minus FontFamily.Baseline. For example, top 20, size 12 and
            // baseline 0.9 give y 31.1. Numbers use the current culture, and commas are turned
            // into dots.
            string stry = (p.Y + tex.FontSize - tex.FontFamily.Baseline).ToString("0.##").Replace(',', '.');
            string docStrInLine2 = "";
            double AngDeg;
            if ((tex.RenderTransform is RotateTransform))
            {
                RotateTransform rotate = tex.RenderTransform as RotateTransform;
                // The WPF angle is negated here and negated again in the rotate strings below, so
                // the SVG rotation equals the RenderTransform angle. For example, Angle -90 gives
                // AngDeg 90 and then rotate(-90 ...). Any other kind of transform counts as
                // unrotated.
                AngDeg = -rotate.Angle;
            }
            else AngDeg = 0;
            // For vertical angles the baseline offset moves onto x, with its sign set by the
            // direction, and for 180 it is subtracted from y. The rotation centre is the adjusted
            // point. Truncated angles not listed keep the unrotated x and y computed above and get
            // no transform.
            switch ((int)AngDeg)
            {
                case 0:
                    strx = p.X.ToString("0.##").Replace(',', '.');
                    stry = (p.Y + tex.FontSize - tex.FontFamily.Baseline).ToString("0.##").Replace(',', '.');
                    break;
                case 90:
                    strx = (p.X + tex.FontSize - tex.FontFamily.Baseline).ToString("0.##").Replace(',', '.');
                    stry = p.Y.ToString("0.##").Replace(',', '.');
                    docStrInLine2 = " transform=\"rotate(-90 " + strx + " " + stry + ")\" ";
                    break;
                case -90:
                    strx = (p.X - tex.FontSize + tex.FontFamily.Baseline).ToString("0.##").Replace(',', '.');
                    stry = p.Y.ToString("0.##").Replace(',', '.');
                    docStrInLine2 = " transform=\"rotate(90 " + strx + " " + stry + ")\" ";
                    break;
                case 180:
                    strx = p.X.ToString("0.##").Replace(',', '.');
                    stry = (p.Y - tex.FontSize + tex.FontFamily.Baseline).ToString("0.##").Replace(',', '.');
                    docStrInLine2 = " transform=\"rotate(-180 " + strx + " " + stry + ")\" ";
                    break;
                case -180:
                    strx = p.X.ToString("0.##").Replace(',', '.');
                    stry = (p.Y - tex.FontSize + tex.FontFamily.Baseline).ToString("0.##").Replace(',', '.');
                    docStrInLine2 = " transform=\"rotate(180 " + strx + " " + stry + ")\" ";
                    break;
                case 270:
                    strx = (p.X - tex.FontSize + tex.FontFamily.Baseline).ToString("0.##").Replace(',', '.');
                    stry = p.Y.ToString("0.##").Replace(',', '.');
                    docStrInLine2 = " transform=\"rotate(-270 " + strx + " " + stry + ")\" ";
                    break;
                case -270:
                    strx = (p.X + tex.FontSize - tex.FontFamily.Baseline).ToString("0.##").Replace(',', '.');
                    stry = p.Y.ToString("0.##").Replace(',', '.');
                    docStrInLine2 = " transform=\"rotate(270 " + strx + " " + stry + ")\" ";
                    break;
                default:
                    break;
            }
            // Only exactly Italic and exactly Bold add attributes; other styles and weights are
            // written without one.
            if (tex.FontStyle == FontStyles.Italic)
                docStrSTYLE = " font-style=\"italic\" ";
            if (tex.FontWeight == FontWeights.Bold)
                docStrWEIGHT = " font-weight=\"bold\" ";
            if (tex.TextDecorations == TextDecorations.Underline)
                docStrUNDERSCORE = " text-decoration=\"underline\" ";
            // The text content is escaped, so characters such as '<' or '&' in the text keep
            // the XML valid.
            string docStrInLine =
                "\t<text x=\"" + strx + "\" y=\"" + stry + "\" font-family=\"" + tex.FontFamily?.ToString() + "\" font-size=\"" + tex.FontSize.ToString().Replace(',', '.') + "\"" + docStrSTYLE + docStrWEIGHT + docStrUNDERSCORE +
                " fill=\"" + CYMEMEX_HMI_Converters.StringColor2StringSVG(tex.Foreground.ToString()) + "\" " + docStrInLine2;
            // The start tag built above ends with the optional transform, and the '>' written here
            // closes it before the escaped text.
            if(flgUsingFile)
            {
                swFile.Write(docStrInLine);
                swFile.WriteLine(">" + System.Security.SecurityElement.Escape(tex.Text) + "</text>");
            }
            else
            {
                swMem.Write(docStrInLine);
                swMem.WriteLine(">" + System.Security.SecurityElement.Escape(tex.Text) + "</text>");
            }
        }

        /// <summary>
        /// saves a line
        /// </summary>
        /// <param name="elStoring"></param>
        private static void SaveSVGLine(FrameworkElement elStoring)
        {
            Line line = elStoring as Line;
            // A Line's X1,Y1 and X2,Y2 are relative to its Canvas position, so both points are
            // offset by Canvas left and top. For example, left 5 and X1 10 give x1 15.
            string docStrInLine =
                "\t<line x1=\"" + (Canvas.GetLeft(elStoring) + line.X1).ToString("0.##", CultureInfo.InvariantCulture) + "\" y1=\"" + (Canvas.GetTop(elStoring) + line.Y1).ToString("0.##", CultureInfo.InvariantCulture)
                + "\" x2=\"" + (Canvas.GetLeft(elStoring) + line.X2).ToString("0.##", CultureInfo.InvariantCulture) + "\" y2=\"" + (Canvas.GetTop(elStoring) + line.Y2).ToString("0.##", CultureInfo.InvariantCulture)
                + "\" stroke=\"" + CYMEMEX_HMI_Converters.StringColor2StringSVG(line.Stroke.ToString())
                + "\" stroke-width=\"" + line.StrokeThickness.ToString("0.##", CultureInfo.InvariantCulture)
                + "\"/>";
            if (flgUsingFile) swFile.WriteLine(docStrInLine);
            else swMem.WriteLine(docStrInLine);
        }

        /// <summary>
        /// saves a group of elements
        /// </summary>
        /// <param name="group"></param>
        public static void SaveSVGGroup2File(FrameworkElement group)
        {
            string docStrInLine;
            DrawingSurface dw = group as DrawingSurface;
            // Children keep their own Canvas coordinates inside the group, so the group's left and
            // top become a translate on the g element. For example, a group at 100,50 gives
            // translate(100,50).
            docStrInLine = TransformTranslate.Replace("$TX#", Canvas.GetLeft(group).ToString().Replace(",", "."));
            docStrInLine = docStrInLine.Replace("$TY#", Canvas.GetTop(group).ToString().Replace(",", "."));
            if(flgUsingFile)
            {
                swFile.Write("\t<g opacity=\"1.0\" visibility=\"visible\" ");
                swFile.Write(docStrInLine);
                swFile.WriteLine(">");
            }
            else
            {
                swMem.Write("\t<g opacity=\"1.0\" visibility=\"visible\" ");
                swMem.Write(docStrInLine);
                swMem.WriteLine(">");
            }
            //saves each graph
            foreach (UIElement el in dw.Children)
            {
                // Each child goes back through SaveSVGGraphObject, so nested groups, figures and
                // shapes are written inside this g element.
                SaveSVGGraphObject(el as FrameworkElement);
            }
            if (flgUsingFile) swFile.WriteLine("\t</g>");
            else swMem.WriteLine("\t</g>");
        }

        /// <summary>
        /// saves an element
        /// </summary>
        /// <param name="PosX"></param>
        /// <param name="PosY"></param>
        /// <param name="ID"></param>
        /// <param name="Scale"></param>
        public static void SaveSVGUse(double PosX, double PosY, string ID, double Scale)
        {
            string docStrInLine;
            string docStrInLine2 = "";
            // SVG applies the scale transform to the use element's x and y as well, so the
            // position is divided first to land where it was. For example, PosX 100 with Scale 2
            // is written as x 50, and scale(2) draws it at 100.
            if (Scale != 1)
            {
                PosX /= Scale;
                PosY /= Scale;
            }
            // ToString uses the current culture, so commas are turned into dots to keep SVG
            // numbers valid. The "0.##" formats elsewhere use the invariant culture.
            docStrInLine = docUse1.Replace(TAG_POSX, PosX.ToString().Replace(",", ".")); 
            docStrInLine = docStrInLine.Replace(TAG_POSY, PosY.ToString().Replace(",", ".")); 
            // The ID must match the id written by SaveComponentizedElement inside defs for the
            // reference to resolve.
            docStrInLine = docStrInLine.Replace(TAG_ELEM, ID); 
            if (Scale != 1)
            { 
                docStrInLine2 += " transform=\"scale(";
                docStrInLine2 += Scale.ToString().Replace(",", ".");
                docStrInLine2 += ")\"";
            }
            // docUse1 leaves the element open, so the transform, if any, is appended before ' />'
            // closes it.
            if (flgUsingFile) swFile.WriteLine("\t" + docStrInLine + docStrInLine2 + " />");
            else swMem.WriteLine("\t" + docStrInLine + docStrInLine2 + " />");
        }

        #endregion

        #region Dealing with labels
        /// <summary>
        /// process the label of a graphical object
        /// </summary>
        /// <param name="fmStoring"></param>
        public static void ProcessLabel(FrameworkElement fmStoring)
        {
            if(fmStoring.Tag is ElemDibujo)
            {
                ElemDibujo ed = fmStoring.Tag as ElemDibujo;
                if(ed.elemLabel != null)
                {
                }
            }
        }

        #endregion

        /// <summary>
        /// gets an image from a file to stre in the base bitmap
        /// </summary>
        /// <param name="fileFormat">file format type: convetional picture or svg</param>
        /// <returns></returns>
        public static Uri GetGraphFileUri(PrgDef.GraphFileFormat fileFormat)
        {
            string FilterString;
            OpenFileDialog myDialog = new OpenFileDialog();
            // The filter follows the requested format; All and any value not listed both use the
            // all-graphics filter.
            switch(fileFormat)
            {
                case PrgDef.GraphFileFormat.PNGsJGPs:
                    FilterString = PrgDef.fileDlgFilterPNGsJPGs;
                    break;
                case PrgDef.GraphFileFormat.BMPs:
                    FilterString = PrgDef.fileDlgFilterBMPs;
                    break;
                //Pasamos a aceptar cualquier tipo de imagenes
                case PrgDef.GraphFileFormat.All:
                    FilterString = PrgDef.fileDlgFilterAllGraphs;
                    break;
                default:
                    FilterString = PrgDef.fileDlgFilterAllGraphs;
                    break;
            }
            myDialog.Filter = FilterString;
            // ShowDialog returns bool?, so comparing with true treats both a cancel and a null
            // result as no selection, which returns null.
            if (myDialog.ShowDialog() == true)
            {
                // The chosen file is copied to a temporary folder, and the URI is built from the
                // returned path, not from the original location. A null result from the copy
                // yields null.
                string uriNameStr = CYMEMEX_Path.CopyImageFile2TempDir(myDialog.FileName);
                if (uriNameStr == null) return null;
                else
                {
                    Uri uriBitmap = new Uri(uriNameStr);
                    return uriBitmap;
                }
            }
            else return null;
        }

    }
}
