/*
 * Shows a dialog that translates configuration files with an Excel workbook as the dictionary. The
 * first sheet's header row names the languages, and each later row holds one term in every
 * language column. The constructor reads that header row into two language combo boxes, and the
 * folder button picks an .ICF or .XML file through a shared OpenFileDialog. Translate opens the
 * workbook again, finds each translatable text as a whole cell in the source-language column, and
 * replaces it with the cell in the same row under the target column. It saves the result next to
 * the input with a "_TR" suffix. Export writes the same candidate texts to a CSV file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Shapes;
using System.Windows.Input;
using Xceed.Wpf.Toolkit;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.Translation;
using System.IO;
using Microsoft.Win32;
using System.Xml;
using Cymemex.Common.ICFDataManager;
using Cymemex.Common.ICFDataManager.Data_Loader;
using ConfigToolCommons;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.ICFDataManager.ModelsCID;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;
using XlLookAt = Microsoft.Office.Interop.Excel.XlLookAt;
using XlSearchDirection = Microsoft.Office.Interop.Excel.XlSearchDirection;


namespace Translate.Views
{
    /// <summary>
    /// Lógica de interacción para mainview.xaml
    /// </summary>
    public partial class ventTranslate : System.Windows.Window
    {
        /// <summary>
        /// Static, so the path accepted by the last OK click is shared by every instance of this
        /// window.
        /// </summary>
        static private string importPath = string.Empty;

        /// <summary>
        /// Contents the specific path name of the structure folder.
        /// </summary>
        static internal readonly string TranslateFolderPath = Constants.DatabaseFolder + @"ConfigTranslation\";

        /// <summary>
        /// Set to true when the dictionary sheet has no usable rows or columns, or when the chosen
        /// ICF file fails to load, so the caller can tell a failed run from a plain cancel.
        /// </summary>
        public bool ErrorFile = false;
        /// <summary>
        /// Name of the translation dictionary workbook
        /// </summary>
        internal const string TranslateFileName = "ConfTransDict.xlsx";


        internal const string IEDRefInTemplate = "IEDRefInTemplate";

        /// <summary>
        /// Absolute path of the translation dictionary workbook
        /// </summary>
        private string TranslateFilePath;

        /// <summary>
        /// The one file dialog used by the whole window; its FileName is read again later by the
        /// translate and export handlers, so the browse step must come first.
        /// </summary>
        System.Windows.Forms.OpenFileDialog ConfigFile;

        /// <summary>
        /// Reads the path straight from the text box, so a path typed by hand is used as well as
        /// one picked by the browse button.
        /// </summary>
        public string Path
        {
            get { return CajaRuta.Text; }
        }



        /// <summary>
        /// Builds the dictionary path and fills both language lists from the workbook header row.
        /// If Excel cannot be started, it shows an error and returns with both lists empty.
        /// </summary>
        public ventTranslate()
        {
            // TranslateFolderPath already ends in a backslash, so the path ends up with a doubled
            // separator before the workbook name.
            TranslateFilePath = TranslateFolderPath + "\\" + TranslateFileName;
            ConfigFile = new System.Windows.Forms.OpenFileDialog();
            // The wait cursor stays on while Excel starts and the workbook is read, and every exit
            // path of the constructor clears it again.
            Mouse.OverrideCursor = Cursors.Wait;

            this.Owner = System.Windows.Application.Current.MainWindow;
            ErrorFile = false;
            InitializeComponent();

            // Excel is started through COM interop. If that throws, for example because Excel is
            // not installed, the early return below skips all workbook access.
            Microsoft.Office.Interop.Excel.Application oXL = null;
            try
            {
                oXL = new Microsoft.Office.Interop.Excel.Application();
            }
            catch (Exception e)
            {
                MessageBox.Show(System.Windows.Application.Current.MainWindow, Constants.ErrorCodes[2023].Traduccion(), "",
                    MessageBoxButton.OK, MessageBoxImage.Error);
                Mouse.OverrideCursor = null;
                return;
            }

            Microsoft.Office.Interop.Excel.Workbook oWB;
            Microsoft.Office.Interop.Excel._Worksheet oSheet;
            Microsoft.Office.Interop.Excel.Range oRng;

            // Only the first sheet is read. UsedRange gives the extent of the filled cells, and
            // its row and column counts bound the header loop.
            oWB = oXL.Workbooks.Open(TranslateFilePath);
            oSheet = oWB.Sheets[1];
            oRng = oSheet.UsedRange;
            int rw = oRng.Rows.Count;
            int cl = oRng.Columns.Count;
            // One row holds only headers and one column holds only a single language, so either
            // case leaves nothing to translate. For example, a sheet with just a header row gives
            // rw = 1 and marks the file as an error.
            if (rw <= 1 || cl <= 1)
            {
                ErrorFile = true;
            }
            else
            {
                // Both lists are filled in the same column order, so the item at index i in either
                // combo maps to sheet column i + 1. The translate handler relies on that mapping.
                for (int j = 1; j <= cl; j++)
                {
                    ComboBoxItem item = new ComboBoxItem();
                    item.Content = (string)oSheet.Cells[1, j].Value;
                    ComboListaIdimomasOrig.Items.Add(item);
                }
                for (int j = 1; j <= cl; j++)
                {
                    ComboBoxItem item = new ComboBoxItem();
                    item.Content = (string)oSheet.Cells[1, j].Value;
                    ComboListaIdimomasDest.Items.Add(item);
                } 
            }

            // The workbook is closed and Excel is quit here, so the dictionary is opened again
            // each time Translate is clicked.
            oWB.Close();
            oXL.Quit();
            oWB = null;
            oXL = null;
            Mouse.OverrideCursor = null;

        }

        /// <summary>
        /// Saves the current path in the shared static field before closing with a positive result.
        /// </summary>
        private void ClickOK(object sender, RoutedEventArgs e)
        {
            importPath = Path;
            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// Lets the user pick one configuration file. A name that contains neither .ICF nor .XML,
        /// compared case-insensitively through ToUpper, is rejected and cleared.
        /// </summary>
        private void BotCarpeta_Click(object sender, RoutedEventArgs e)
        {
            this.ConfigFile.Filter = Constants.DialgoFileFormats_All;
            this.ConfigFile.FilterIndex = 1;
            this.ConfigFile.Multiselect = false;

            this.ConfigFile.ShowDialog();

            // If the dialog is cancelled, FileName stays empty, both LastIndexOf calls return -1,
            // and the invalid-extension message is shown.
            string fName = this.ConfigFile.FileName.ToUpper();
            if (fName.LastIndexOf(".ICF") < 0 && fName.LastIndexOf(".XML") < 0)
            {
                MessageBox.Show(System.Windows.Application.Current.MainWindow, @"ErrorMsgInvalidExtension".Traduccion(), "",
                    MessageBoxButton.OK, MessageBoxImage.Error);
                this.ConfigFile.FileName = string.Empty;
            }
            // The text box mirrors the dialog's FileName, which is empty after a rejected choice.
            this.CajaRuta.Text = this.ConfigFile.FileName;
        }

        /// <summary>
        /// Closes the window with a negative result and does nothing else.
        /// </summary>
        private void ClickCancel(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        /// <summary>
        /// Translates the chosen file in one of two ways. An .XML file is edited as an XmlDocument
        /// and saved as a copy. For an .ICF file, the in-memory model is loaded and updated, its
        /// SCL is refreshed, the model is saved under a new name, and a log of untranslated texts
        /// is written.
        /// </summary>
        private void ButtonClickTranslate(object sender, RoutedEventArgs e)
        {
            string originalTitle = string.Empty;
            FileStream fs = null;
            StreamWriter sw = default(StreamWriter);
            Mouse.OverrideCursor = Cursors.Wait;
            MessageBoxResult MBresult = MessageBoxResult.Cancel;
            // Timestamp suffix in the form _yyyyMMdd_HHmmss, built from zero-padded parts. It
            // names the alternative output file when the "_TR" file already exists.
            string dt = "_" + DateTime.Now.Year.ToString() + DateTime.Now.Month.ToString("00") + DateTime.Now.Day.ToString("00") + "_" + DateTime.Now.Hour.ToString("00") + DateTime.Now.Minute.ToString("00") + DateTime.Now.Second.ToString("00");

            // CheckFileExists is true by default on OpenFileDialog and is not changed here, so
            // this test normally passes and the empty-name check below does the real gating.
            if (this.ConfigFile.CheckFileExists)
            {
                if (string.IsNullOrEmpty(this.ConfigFile.FileName))
                {
                    MessageBox.Show(System.Windows.Application.Current.MainWindow, Constants.ErrorCodes[1006].Traduccion(), "",
                        MessageBoxButton.OK, MessageBoxImage.Error);
                }
                else
                {
                    Microsoft.Office.Interop.Excel.Application oXL = null;
                    try
                    {
                        oXL = new Microsoft.Office.Interop.Excel.Application();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(System.Windows.Application.Current.MainWindow, Constants.ErrorCodes[2023].Traduccion(), "",
                            MessageBoxButton.OK, MessageBoxImage.Error);
                        Mouse.OverrideCursor = null;
                        return;
                    }

                    Microsoft.Office.Interop.Excel.Workbook oWB;
                    Microsoft.Office.Interop.Excel._Worksheet oSheet;
                    Microsoft.Office.Interop.Excel.Range oRng;

                    oWB = oXL.Workbooks.Open(TranslateFilePath);
                    oSheet = oWB.Sheets[1];
                    oRng = oSheet.UsedRange;
                    int rw = oRng.Rows.Count;
                    int cl = oRng.Columns.Count;
                    // Combo indexes are 0-based and sheet columns 1-based. With no selection,
                    // SelectedIndex is -1, which gives 0 and triggers the silent return below.
                    int colOriginal = this.ComboListaIdimomasOrig.SelectedIndex + 1;
                    int colTarget = this.ComboListaIdimomasDest.SelectedIndex + 1;
                    // Either language left unselected ends the run quietly after Excel is closed,
                    // with no message shown.
                    if (colOriginal < 1 || colTarget < 1)
                    {
                        oWB.Close();
                        oXL.Quit();
                        Mouse.OverrideCursor = null;
                        return;
                    }

                    // The header texts of the two chosen columns; only the ICF log uses them, as
                    // its L1 and L2 lines.
                    string Origen = oSheet.Cells[1, colOriginal].Value;
                    string Destino = oSheet.Cells[1, colTarget].Value;

                    int contTr = 0;

                    // Despite its name, this range is the source-language column (colOriginal).
                    // Every Find below searches it, and the translation is read from colTarget in
                    // the row that matched.
                    Microsoft.Office.Interop.Excel.Range colTargetLang = oSheet.Columns[colOriginal];


                    // A position above 0 means the name contains ".XML". The text before that last
                    // match becomes the base for the output name, e.g. "C:\cfg\dev.xml" gives
                    // "C:\cfg\dev".
                    int positionDirExt = this.ConfigFile.FileName.ToUpper().LastIndexOf(".XML");
                    if (positionDirExt > 0)
                    {
                        string fileToTr = this.ConfigFile.FileName.Substring(0, positionDirExt);
                        // The file is opened for reading with FileShare.ReadWrite, so it can be
                        // read while another program has it open for writing. External resolution
                        // is disabled and DTDs are ignored during parsing.
                        XmlTextReader _xtr = new XmlTextReader(new FileStream(this.ConfigFile.FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
                        _xtr.XmlResolver = null;
                        XmlReaderSettings settings = new XmlReaderSettings();
                        settings.ValidationType = ValidationType.Schema;
                        settings.DtdProcessing = DtdProcessing.Ignore;
                        XmlReader reader = XmlReader.Create(_xtr, settings);
                        XmlDocument XD = new XmlDocument();
                        try { XD.Load(reader); }
                        catch (Exception)
                        {
                            MessageBox.Show(System.Windows.Application.Current.MainWindow, Constants.ErrorCodes[20].Traduccion(), "",
                                MessageBoxButton.OK, MessageBoxImage.Error);
                            oWB.Close();
                            oXL.Quit();
                            Mouse.OverrideCursor = null;
                            return;
                        }

                        // First pass: every element carrying a tvalue attribute has that
                        // attribute's text replaced when the dictionary has a non-empty
                        // translation. Texts that are not found, or whose target cell is empty,
                        // are left unchanged.
                        string xpath = @"//*[@tvalue]";
                        foreach (XmlNode node in XD.SelectNodes(xpath))
                        {
                            string valToTrans = node.Attributes["tvalue"].InnerText;
                            // XlLookAt.xlWhole matches only cells whose whole content equals the
                            // text. Parameters passed as Type.Missing keep Excel's current Find
                            // settings. The result is the first match, or null.
                            Microsoft.Office.Interop.Excel.Range foundcell = colTargetLang.Find(valToTrans, Type.Missing, Type.Missing, XlLookAt.xlWhole, Type.Missing, XlSearchDirection.xlNext, Type.Missing, Type.Missing, Type.Missing);
                            if (foundcell != null)
                            {
                                string aux = (string)oSheet.Cells[foundcell.Row, colTarget].VALUE;
                                if (!string.IsNullOrEmpty(aux))
                                {
                                    node.Attributes["tvalue"].InnerText = aux;
                                }
                            }
                        }

                        // Second pass: the name child of each setting under this exact chain of
                        // nested sgroup ids is translated in place with the same lookup rule.
                        string xpathName = @"docziv//settings//sgroup[@id='AJS']//sgroup[@id='AJS\AJSREGS']//sgroup[@id='AJS\AJSREGS\ASUCS']//sgroup[@id='AJS\AJSREGS\ASUCS\MSUC']//sgroup[@id='ASUCS\MSUC\CFG']//setting";
                        foreach (XmlNode node in XD.SelectNodes(xpathName))
                        {
                            XmlNode nodeT = node.SelectSingleNode(@"name");
                            string valToTrans = nodeT.InnerText;
                            Microsoft.Office.Interop.Excel.Range foundcell = colTargetLang.Find(valToTrans, Type.Missing, Type.Missing, XlLookAt.xlWhole, Type.Missing, XlSearchDirection.xlNext, Type.Missing, Type.Missing, Type.Missing);
                            if (foundcell != null)
                            {
                                string aux = oSheet.Cells[foundcell.Row, colTarget].VALUE;
                                if (!string.IsNullOrEmpty(aux))
                                {
                                    nodeT.InnerText = aux;
                                }
                            }
                        }

                        // Third pass: each sgroup directly under the CFGAJUS group has its own
                        // name translated, then the names of its setting children.
                        string xpathAui = @"docziv//settings//sgroup[@id='AJS']//sgroup[@id='CFGAJUS']//sgroup";
                        foreach (XmlNode node in XD.SelectNodes(xpathAui))
                        {
                            XmlNode nodeT = node.SelectSingleNode(@"name");
                            string valToTrans = nodeT.InnerText;
                            Microsoft.Office.Interop.Excel.Range foundcell = colTargetLang.Find(valToTrans, Type.Missing, Type.Missing, XlLookAt.xlWhole, Type.Missing, XlSearchDirection.xlNext, Type.Missing, Type.Missing, Type.Missing);
                            if (foundcell != null)
                            {
                                string aux = oSheet.Cells[foundcell.Row, colTarget].VALUE;
                                if (!string.IsNullOrEmpty(aux))
                                {
                                    nodeT.InnerText = aux;
                                }
                            }

                            // Only direct setting children of the current sgroup are visited here,
                            // not deeper ones.
                            foreach (XmlNode nodeC in node.SelectNodes(@"setting"))
                            {
                                XmlNode nodeCT = nodeC.SelectSingleNode(@"name");
                                valToTrans = nodeCT.InnerText;
                                foundcell = colTargetLang.Find(valToTrans, Type.Missing, Type.Missing, XlLookAt.xlWhole, Type.Missing, XlSearchDirection.xlNext, Type.Missing, Type.Missing, Type.Missing);
                                if (foundcell != null)
                                {
                                    string aux = oSheet.Cells[foundcell.Row, colTarget].VALUE;
                                    if (!string.IsNullOrEmpty(aux))
                                    {
                                        nodeCT.InnerText = aux;
                                    }
                                }
                            }
                        }
                        // The output defaults to <base>_TR.xml. If that file exists, the user
                        // chooses between overwriting it and writing
                        // <base>_TR__yyyyMMdd_HHmmss.xml instead; the timestamp already starts
                        // with an underscore.
                        string outFile = string.Empty;
                        if (!(File.Exists(fileToTr + "_TR.xml")))
                        {
                            outFile = fileToTr + "_TR.xml";
                        }
                        else
                        {
                            string fileTranslate = fileToTr + "_TR_" + dt + ".xml";

                            MBresult = MessageBox.Show(System.Windows.Application.Current.MainWindow, "The file already exists".Traduccion() + ". " + "Overwrite?".Traduccion() +
                                Constants.NewLineLineFeedString + @"If you do not want to overwrite the file it will be saved as".Traduccion() + ": " + fileTranslate, "Question".Traduccion(),
                                MessageBoxButton.YesNo, MessageBoxImage.Question);
                            // The box offers only Yes and No, so Yes overwrites and any other
                            // answer takes the timestamped name.
                            if (MBresult == MessageBoxResult.Cancel || MBresult == MessageBoxResult.No)
                            {
                                outFile = fileTranslate;
                            }
                            else
                            {
                                outFile = fileToTr + "_TR.xml";
                            }
                        }
                        // The edited document is written before Excel is closed, and the source
                        // XML file is never overwritten.
                        XD.Save(outFile);

                        //Cerrar el libro
                        oWB.Close();
                        oXL.Quit();
                        oWB = null;
                        oXL = null;
                        MessageBox.Show(System.Windows.Application.Current.MainWindow, "FileSavedSuccessfully".Traduccion(), "",
                                MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        // Setting DialogResult on a window shown with ShowDialog closes it with
                        // that result.
                        this.DialogResult = true;
                    }

                    else if (ICF_Data.LoadFileFromPath(this.ConfigFile.FileName))
                    {
                        // This branch runs only when the file is not XML and the model loader
                        // accepts it. The base name is cut before the last ".ICF", and if there is
                        // none it stays empty, so the output names start with "_TR".
                        int positionExt = this.ConfigFile.FileName.ToUpper().LastIndexOf(".ICF");
                        if (positionExt > 0)
                        {
                            originalTitle = this.ConfigFile.FileName.Substring(0, positionExt);
                        }
                        // Log lines are first written to a temporary _TR_AUX.log. The final log is
                        // built from it at the end so the translated count can be placed near the
                        // top.
                        fs = new FileStream(originalTitle + "_TR_AUX" + @".log", FileMode.Create, FileAccess.Write);
                        if (fs != null)
                        {
                            sw = new StreamWriter(fs);
                        }
                        // Header order: Fi, L1, L2, ln, then Missing, which puts "Missing:" at
                        // index 4. The copy step below depends on that index.
                        sw.WriteLine("Fi: {0}", this.ConfigFile.FileName);
                        sw.WriteLine("L1: {0}", Origen.ToString());
                        sw.WriteLine("L2: {0}", Destino.ToString());

                        // Candidate attributes are the non-empty, editable (ShowEdit "true") set
                        // values that are string-typed by stereotype, excluding the one named
                        // TextCFG.
                        List<Attrib> ltmp = DataSource.ICF.GetAllChildrenDeep().OfType<Attrib>().Where(at => at.Value != String.Empty && at.Name != "TextCFG" &&
                            at.ValKind == "Set" && at.ShowEdit == "true" &&
                            at.Stereotype != null && (at.Stereotype.Contains("VisString") || at.Stereotype == "normalizedString")).ToList();

                        // Each program unit contributes two texts, its name and its description,
                        // which is why the ln count doubles this number.
                        int cntPous = DataSource.ICF.IEDs[0].ProgrammableLogic.Programs.Pous.Count();

                        // Resource groups with id "Settings" are collected; Single throws if more
                        // than one is found. Only its direct RsGroup children are translated, by
                        // description.
                        List<ResourceGroup> rg = DataSource.ICF.IEDs[0].Resources.GetAllChildrenDeep().OfType<ResourceGroup>().WhereNotNull<ResourceGroup>().Where(el => el.Id == "Settings").ToList<ResourceGroup>();
                        IEnumerable<RsGroup> resSet = null;
                        int cntResSet = default(int);
                        if (rg.Count() != 0)
                        {
                            resSet = rg.Single().getAllChildren.OfType<RsGroup>();
                            cntResSet = resSet.Count();
                        }

                        // Description attributes whose parent is named FCDA are collected
                        // separately from the attribute list above.
                        List<Attrib> descs = DataSource.ICF.GetAllChildrenDeep().OfType<Attrib>().Where(at => at.Parent.Name == "FCDA" && at.Name == "Description").ToList();

                        IEnumerable<tLN> lNd = null;
                        int cntLnd = default(int);
                        // Logical nodes come from the first SCL IED's logical devices, and only
                        // when an SCL is attached; otherwise the count stays 0 and that loop is
                        // skipped.
                        if (DataSource.ICF.IEDs[0].SCL != null)
                        {
                            lNd = DataSource.ICF.IEDs[0].SCL.IED[0].GetAllLDevices().SelectMany<tLDevice, tLN>(at => at.GetAllLNodes().OfType<tLN>().ToList<tLN>());
                            cntLnd = lNd.Count();
                        }

                        // Total candidate count. For example, 10 attributes, 3 programs, 2 groups,
                        // 4 descriptions and 5 nodes give 10 + 6 + 2 + 4 + 5 = 27.
                        sw.WriteLine("ln: {0}", ltmp.Count() + 2 * cntPous + cntResSet + descs.Count() + cntLnd);
                        sw.WriteLine("Missing:");
                        contTr = 0;
                        foreach (Attrib item in ltmp)
                        {
                            string ParentTrDesc = string.Empty;
                            string val = item.Value.ToString();
                            Microsoft.Office.Interop.Excel.Range foundcell = colTargetLang.Find(val, Type.Missing, Type.Missing, XlLookAt.xlWhole, Type.Missing, XlSearchDirection.xlNext, Type.Missing, Type.Missing, Type.Missing);
                            // INPUT lines are texts not found in the source column. OUTPUT lines
                            // are texts found but with an empty target cell. Each line carries the
                            // value and a parent-chain path, so both can be fed back into the
                            // dictionary.
                            if (foundcell == null)
                            {
                                var tmpRes = DataOperators.GetReferencedElement(val, item);

                                ParentTrDesc = DataOperators.GetChainedParentsDesc(item);
                                sw.WriteLine("INPUT {0},{1}", val, ParentTrDesc);
                            }
                            else
                            {
                                // For OUTPUT lines in this loop, ParentTrDesc is still empty,
                                // because it is only filled in the not-found branch.
                                string translatedText = (string)oSheet.Cells[foundcell.Row, colTarget].VALUE;
                                if (string.IsNullOrEmpty(translatedText))
                                {
                                    sw.WriteLine("OUTPUT {0},{1}", val, ParentTrDesc);
                                }
                                else
                                {
                                    #region actulización SCL para específicos de ET
                                    // A data-set name also lives in the SCL. The data set and
                                    // every control block in the grandparent logical device's LN0
                                    // that points to it are renamed. This runs while item.Value
                                    // still holds the old name, before the assignment below.
                                    if (item.Name == "datsetName")
                                    {
                                        string sclPath = item.Sclpath;
                                        sclPath = item.SolveSCLPath(sclPath);
                                        sclPath = sclPath.Replace(@"/@name", "");
                                        // The "/@name" suffix is stripped so the SCL path
                                        // addresses the data set element itself; "/../.." from
                                        // there reaches the logical device.
                                        tDataSet tds = DataSource.ICF.IEDs[0].SCLNav.SelectedObject(sclPath) as tDataSet;
                                        string parentLNPath = sclPath + "/../..";
                                        (DataSource.ICF.IEDs[0].SCLNav.SelectedObject(parentLNPath) as tLDevice).LN0.GetContainedCBs(item.Value.ToString()).ForEach(cb => cb.DatSet = translatedText);
                                        tds.name = translatedText;
                                    }
                                    #endregion
                                    // The backing field is written directly, not through Value,
                                    // and each successful replacement adds one to the translated
                                    // count.
                                    item._value = translatedText;
                                    contTr++;
                                }
                            }
                        }
                        // Program units are matched on name and description separately. Each can
                        // count as translated on its own, so one unit adds 0, 1 or 2 to the count.
                        foreach (Pou pt in DataSource.ICF.IEDs[0].ProgrammableLogic.Programs.Pous)
                        {
                            string val = pt.Name;
                            Microsoft.Office.Interop.Excel.Range foundcell = colTargetLang.Find(val, Type.Missing, Type.Missing, XlLookAt.xlWhole, Type.Missing, XlSearchDirection.xlNext, Type.Missing, Type.Missing, Type.Missing);
                            if (foundcell == null)
                            {
                                sw.WriteLine("INPUT {0},{1}", val, "ProgrammableLogic.Programs.Pou." + val);
                            }
                            else
                            {
                                string translatedText = (string)oSheet.Cells[foundcell.Row, colTarget].VALUE;
                                if (string.IsNullOrEmpty(translatedText))
                                {
                                    sw.WriteLine("OUTPUT {0},{1}", val, "ProgrammableLogic.Programs.Pou." + val);
                                }
                                else
                                {
                                    pt.Name = translatedText;
                                    contTr++;
                                }
                            }

                            // The description is looked up under its own text. Its log path is
                            // built from that description, not from the unit's name.
                            string valDesc = pt.Desc;
                            foundcell = colTargetLang.Find(valDesc, Type.Missing, Type.Missing, XlLookAt.xlWhole, Type.Missing, XlSearchDirection.xlNext, Type.Missing, Type.Missing, Type.Missing);
                            if (foundcell == null)
                            {
                                sw.WriteLine("INPUT {0},{1}", valDesc, "ProgrammableLogic.Programs.Pou." + valDesc);
                            }
                            else
                            {
                                string translatedText = (string)oSheet.Cells[foundcell.Row, colTarget].VALUE;
                                if (string.IsNullOrEmpty(translatedText))
                                {
                                    sw.WriteLine("OUTPUT {0},{1}", valDesc, "ProgrammableLogic.Programs.Pou." + valDesc);
                                }
                                else
                                {
                                    pt.Desc = translatedText;
                                    contTr++;
                                }
                            }
                        }

                        // Runs only when a Settings group was found; resSet is null otherwise.
                        if (cntResSet > 0)
                        {
                            foreach (RsGroup rt in resSet)
                            {
                                string val = rt.Desc;


                                Microsoft.Office.Interop.Excel.Range foundcell = colTargetLang.Find(val, Type.Missing, Type.Missing, XlLookAt.xlWhole, Type.Missing, XlSearchDirection.xlNext, Type.Missing, Type.Missing, Type.Missing);
                                if (foundcell == null)
                                {
                                    string ParentTrDesc = DataOperators.GetChainedParentsDesc(rt);
                                    sw.WriteLine("INPUT {0},{1}", val, ParentTrDesc);
                                }
                                else
                                {
                                    string translatedText = (string)oSheet.Cells[foundcell.Row, colTarget].VALUE;
                                    if (string.IsNullOrEmpty(translatedText))
                                    {
                                        string ParentTrDesc = DataOperators.GetChainedParentsDesc(rt);
                                        sw.WriteLine("OUTPUT {0},{1}", val, ParentTrDesc);
                                    }
                                    else
                                    {
                                        rt.Desc = translatedText;
                                        contTr++;
                                    }
                                }
                            }
                        }

                        // Same rule as the first attribute loop, but no SCL update is needed for
                        // these descriptions.
                        foreach (Attrib item in descs)
                        {
                            string ParentTrDesc = string.Empty;
                            string val = item.Value.ToString();
                            Microsoft.Office.Interop.Excel.Range foundcell = colTargetLang.Find(val, Type.Missing, Type.Missing, XlLookAt.xlWhole, Type.Missing, XlSearchDirection.xlNext, Type.Missing, Type.Missing, Type.Missing);
                            if (foundcell == null)
                            {
                                var tmpRes = DataOperators.GetReferencedElement(val, item);

                                ParentTrDesc = DataOperators.GetChainedParentsDesc(item);
                                sw.WriteLine("INPUT {0},{1}", val, ParentTrDesc);
                            }
                            else
                            {
                                string translatedText = (string)oSheet.Cells[foundcell.Row, colTarget].VALUE;
                                if (string.IsNullOrEmpty(translatedText))
                                {
                                    sw.WriteLine("OUTPUT {0},{1}", val, ParentTrDesc);
                                }
                                else
                                {
                                    item._value = translatedText;
                                    contTr++;
                                }
                            }
                        }

                        // Nodes without a description are skipped. Untranslated node descriptions
                        // are not logged, although they are included in the ln total.
                        if (cntLnd > 0)
                        {
                            foreach (tLN rt in lNd)
                            {
                                if (rt.desc == null) continue;
                                string val = rt.desc.ToString();


                                Microsoft.Office.Interop.Excel.Range foundcell = colTargetLang.Find(val, Type.Missing, Type.Missing, XlLookAt.xlWhole, Type.Missing, XlSearchDirection.xlNext, Type.Missing, Type.Missing, Type.Missing);
                                if (foundcell != null)
                                {

                                    string translatedText = (string)oSheet.Cells[foundcell.Row, colTarget].VALUE;
                                    if (!(string.IsNullOrEmpty(translatedText)))
                                    {
                                        rt.desc = translatedText;
                                        contTr++;
                                    }
                                }
                            }
                        }
                        #region Modificación del SCL
                        // Pushes the translated values into the SCL by firing each attribute's
                        // OnModify trigger with these three actions. Attributes whose path is
                        // exactly /@datSet are skipped because the datsetName step above already
                        // set the control blocks' DatSet directly.
                        string[] actionNames = { "UpdateSCLAttrib", "UpdateSCLDAIValue", "UpdateSCLText" };
                        foreach (Attrib attribItem in (DataSource.ICF.IEDs[0]).GetAllChildrenDeep().OfType<Attrib>().Where(attrib => !String.IsNullOrEmpty(attrib.Sclpath)).ToList())
                        {

                            if (attribItem.Sclpath != "/@datSet")
                            {
                                attribItem.FireTrigger("OnModify", null, actionNames);
                            }
                        }
                        #endregion

                        // -- Escritura del fichero de log
                        sw.Flush();
                        // The temporary log must be closed before ReadAllLines reopens it below.
                        sw.Close();
                        fs.Close();

                        // Same naming rule as the XML branch: <base>_TR.icf, or on a No answer
                        // <base>_TR__yyyyMMdd_HHmmss.icf.
                        if (!(File.Exists(originalTitle + "_TR" + @".icf")))
                        {
                            GlobalCommands.SaveICFFileCompressedAsCommand(originalTitle + "_TR" + @".icf", true, true);
                        }
                        else
                        {
                            string fileToSave = originalTitle + "_TR_" + dt + @".icf";

                            MBresult = MessageBox.Show(System.Windows.Application.Current.MainWindow, "The file already exists".Traduccion() + ". " + "Overwrite?".Traduccion() +
                                Constants.NewLineLineFeedString + @"If you do not want to overwrite the file it will be saved as".Traduccion() + ": " + fileToSave, "Question".Traduccion(),
                                MessageBoxButton.YesNo, MessageBoxImage.Question);
                            if (MBresult == MessageBoxResult.Cancel || MBresult == MessageBoxResult.No)
                            {
                                GlobalCommands.SaveICFFileCompressedAsCommand(fileToSave, true, true);
                            }
                            else
                            {
                                GlobalCommands.SaveICFFileCompressedAsCommand(originalTitle + "_TR" + @".icf", true, true);
                            }
                        }

                        //Cerrar el libro
                        oWB.Close();
                        // Excel is only closed after the save, since every lookup above needs the
                        // open sheet.
                        oXL.Quit();
                        oWB = null;
                        oXL = null;

                        //Reabir el fichero de log (Escritura)
                        fs = new FileStream(originalTitle + "_TR" + @".log", FileMode.Create, FileAccess.Write);
                        if (fs != null)
                        {
                            sw = new StreamWriter(fs);
                        }

                        //Copia de las lineas de un log a otro y añadir el total de senales que se han percibido traducir
                        string[] lines = System.IO.File.ReadAllLines(originalTitle + "_TR_AUX" + @".log");
                        // Copies the temporary log into <base>_TR.log and inserts "Tr: <count>"
                        // before index 4. For example, "Fi", "L1", "L2", "ln" are followed by "Tr:
                        // 12" and then "Missing:".
                        for (int i = 0; i < lines.Length; i++)
                        {
                            if (i == 4)
                            {
                                sw.WriteLine("Tr: {0}", contTr);
                            }
                            sw.WriteLine(lines[i]);
                        }

                        // ... y acabar de escribir el log
                        sw.Flush();
                        sw.Close();
                        fs.Close();

                        //Eliminar el fichero de log auxiliar
                        File.Delete(originalTitle + "_TR_AUX" + @".log");


                        // The temporary log is deleted before this message, so only the final log
                        // remains beside the output.
                        MessageBox.Show(System.Windows.Application.Current.MainWindow, "FileSavedSuccessfully".Traduccion(), "",
                                MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        this.DialogResult = true;
                    }
                    else
                    {
                        // The model loader rejected the file. Excel is closed and the window ends
                        // with a negative result and ErrorFile set, without any message.
                        oWB.Close();
                        oXL.Quit();
                        this.DialogResult = false;
                        ErrorFile = true;
                    }
                }
            }
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Loads an ICF file and writes every translatable text with its location to
        /// &lt;base&gt;.csv. It uses the same candidate sets and header lines as the ICF
        /// translation, but needs no dictionary and changes nothing.
        /// </summary>
        private void ButtonClickExport(object sender, RoutedEventArgs e)
        {
            string originalTitle = string.Empty;
            FileStream fs = null;
            StreamWriter sw = default(StreamWriter);
            Mouse.OverrideCursor = Cursors.Wait;
            // As in Translate, CheckFileExists stays at its default, so the empty-name test below
            // is the effective guard.
            if (this.ConfigFile.CheckFileExists)
            {
                if (string.IsNullOrEmpty(this.ConfigFile.FileName))
                {
                    MessageBox.Show(System.Windows.Application.Current.MainWindow, Constants.ErrorCodes[1006].Traduccion(), "",
                        MessageBoxButton.OK, MessageBoxImage.Error);
                }
                else
                {
                    // Only .ICF is accepted here. An XML file, or any name without ".ICF", gets
                    // the error message and no output.
                    int positionExt = this.ConfigFile.FileName.ToUpper().LastIndexOf(".ICF");
                    if (positionExt < 0)
                    {
                        MessageBox.Show(System.Windows.Application.Current.MainWindow, Constants.ErrorCodes[19].Traduccion(), "",
                                MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    else
                    {
                        originalTitle = this.ConfigFile.FileName.Substring(0, positionExt);
                        if (ICF_Data.LoadFileFromPath(this.ConfigFile.FileName))
                        {
                            // FileMode.Create overwrites any existing CSV with the same base name,
                            // without asking.
                            fs = new FileStream(originalTitle + @".csv", FileMode.Create, FileAccess.Write);
                            if (fs != null)
                            {
                                sw = new StreamWriter(fs);
                            }
                            sw.WriteLine("Fi: {0}", this.ConfigFile.FileName);

                            // Same filter as the translation list, but sorted by value so
                            // identical texts end up on adjacent lines of the CSV.
                            List<Attrib> ltmp = DataSource.ICF.GetAllChildrenDeep().OfType<Attrib>().Where(at => at.Value.ToString() != String.Empty && at.Name != "TextCFG" &&
                                at.ValKind == "Set" && at.ShowEdit == "true" &&
                                at.Stereotype != null && (at.Stereotype.Contains("VisString") || at.Stereotype == "normalizedString")).OrderBy(x => x.Value).ToList();

                            int cntPous = DataSource.ICF.IEDs[0].ProgrammableLogic.Programs.Pous.Count();

                            List<ResourceGroup> rg = DataSource.ICF.IEDs[0].Resources.GetAllChildrenDeep().OfType<ResourceGroup>().WhereNotNull<ResourceGroup>().Where(el => el.Id == "Settings").ToList<ResourceGroup>();
                            IEnumerable<RsGroup> resSet = null;
                            int cntResSet = default(int);
                            if (rg.Count() != 0)
                            {
                                resSet = rg.Single().getAllChildren.OfType<RsGroup>();
                                cntResSet = resSet.Count();
                            }

                            List<Attrib> descs = DataSource.ICF.GetAllChildrenDeep().OfType<Attrib>().Where(at => at.Parent.Name == "FCDA" && at.Name == "Description").ToList();

                            IEnumerable<tLN> lNd = null;
                            int cntLnd = default(int);
                            if (DataSource.ICF.IEDs[0].SCL != null)
                            {
                                lNd = DataSource.ICF.IEDs[0].SCL.IED[0].GetAllLDevices().SelectMany<tLDevice, tLN>(at => at.GetAllLNodes().OfType<tLN>().ToList<tLN>());
                                cntLnd = lNd.Count();
                            }

                            sw.WriteLine("ln: {0}", ltmp.Count() + 2 * cntPous + cntResSet + descs.Count() + cntLnd);
                            sw.WriteLine("List:");
                            foreach (Attrib item in ltmp)
                            {
                                string ParentTrDesc = string.Empty;
                                string val = item.Value.ToString();
                                var tmpRes = DataOperators.GetReferencedElement(val, item);

                                ParentTrDesc = DataOperators.GetChainedParentsDesc(item);
                                sw.WriteLine("{0},{1}", val, ParentTrDesc);
                            }
                            // Two lines per program unit, its name and then its description,
                            // matching the factor of two in the ln count.
                            foreach (Pou pt in DataSource.ICF.IEDs[0].ProgrammableLogic.Programs.Pous)
                            {
                                string val = pt.Name;
                                sw.WriteLine("{0},{1}", val, "ProgrammableLogic.Programs.Pou." + val);
                                string valDesc = pt.Desc;
                                sw.WriteLine("{0},{1}", valDesc, "ProgrammableLogic.Programs.Pou." + valDesc);
                            }

                            if (cntResSet > 0)
                            {
                                foreach (RsGroup rt in resSet)
                                {
                                    string val = rt.Desc;

                                    string ParentTrDesc = DataOperators.GetChainedParentsDesc(rt);
                                    sw.WriteLine("{0},{1}", val, ParentTrDesc);
                                }
                            }

                            foreach (Attrib item in descs)
                            {
                                string ParentTrDesc = string.Empty;
                                string val = item.Value.ToString();
                                var tmpRes = DataOperators.GetReferencedElement(val, item);

                                ParentTrDesc = DataOperators.GetChainedParentsDesc(item);
                                sw.WriteLine("{0},{1}", val, ParentTrDesc);
                            }

                            // Nodes with no description are still listed, with an empty value. The
                            // second column is prefix, class and instance joined with no
                            // separator.
                            if (cntLnd > 0)
                            {
                                foreach (tLN rt in lNd)
                                {
                                    string Desc = string.Empty;
                                    string val = rt.desc == null ? string.Empty : rt.desc.ToString();
                                    Desc = rt.prefix + rt.lnClass + rt.inst;
                                    sw.WriteLine("{0},{1}", val, Desc);
                                }
                            }
                            // -- Escritura del fichero de log
                            sw.Flush();
                            // The CSV is complete only after this flush and close; nothing is
                            // written if loading failed.
                            sw.Close();
                            fs.Close();

                            this.DialogResult = true;
                        }
                        else
                        {
                            // A load failure shows the same error as a wrong extension, then ends
                            // with a negative result and sets ErrorFile.
                            MessageBox.Show(System.Windows.Application.Current.MainWindow, Constants.ErrorCodes[19].Traduccion(), "",
                                MessageBoxButton.OK, MessageBoxImage.Error);
                            this.DialogResult = false;
                            this.ErrorFile = true;
                        }
                    }
                }
            }
            Mouse.OverrideCursor = null;
        }
    }
}
