/*
 * Drives a dialog where the user picks a device type, a family and a model code, then checks that
 * the files the model needs are present before OK is enabled. Devices and families come either
 * from an installable models database, whose families each load their own IHF file when selected,
 * or from one common IHF file loaded up front. Picking a family builds one grid row per model
 * token, and _linkGridData ties each token to its selector and warning icon. Selectors write the
 * code into ModelTextBox through UpdateModelData, ProccessModelData reads typed text back into
 * them, and manualEditing stops the two from feeding each other.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Cymemex.Common.CentralError;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.Infrastructure;
using Cymemex.Common.Infrastructure.Models;
using Constants = Cymemex.Common.ResourceLibrary.Constants;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.Translation;

namespace ConfigToolCommons.Views
{
    /// <summary>
    /// New Project Window, Namespace version.
    /// </summary>
    public partial class NewProjectNS : Window
    {
        /// <summary>
        /// Recent selections read once at construction; FilterLatestSelectedModels rebuilds
        /// ComboRecently from this list whenever the device or family changes.
        /// </summary>
        private List<modelDetail> _lastSelectedModels;
        /// <summary>
        /// Model definitions used for validation and file-name lookup; set in the constructor in
        /// common-file mode, or replaced by the family's own IHF file each time a database family
        /// is selected.
        /// </summary>
        private IHFData _ihfData;
        /// <summary>
        /// Family whose model tokens are shown in the grid; its modelDef.len also caps the length
        /// of the model text box.
        /// </summary>
        private IEDFamily _selectedIEDFam;
        /// <summary>
        /// Only set in installable-models mode, where it is the source of the device and family
        /// lists.
        /// </summary>
        private ModelsDataBase _dbaseModels;
        /// <summary>
        /// Stays null in common-file mode, which makes the path properties below fall back to the
        /// fixed folders from Constants or to null.
        /// </summary>
        private FamilyInfoDataBase _selectedFamilyInfo;

        /// <summary>
        /// One entry per token that has at least one value, in token order, pairing the token
        /// definition with its Label or ComboBox and its warning icon. UpdateModelData and
        /// ProccessModelData both walk it in this order, so its order has to match the character
        /// order of the model code.
        /// </summary>
        private List<LinkedData> _linkGridData = new List<LinkedData>();

        /// <summary>
        /// Last model text that ProccessModelData handled, used to skip repeated processing of
        /// unchanged text; UpdateModelData also uses it as a scratch buffer and empties it
        /// afterwards.
        /// </summary>
        private string tmpmodel = "";
        private static double MinRowHeight = 25;
        private static double MinModelTokenWidth = 60;
        private static double ComboHeight = 20;
        private static double LabelHeight = 25;
        /// <summary>
        /// Longest description, in characters, shown beside an option in an open drop-down before
        /// it is cut and suffixed with "..."; longer descriptions also go into the option tooltip.
        /// </summary>
        private static int maxLenghtInComboBoxDetail = 80;

        /// <summary>
        /// Grid column indexes: 0 holds the token name, 1 the selector and 3 the selected option's
        /// description; column 2, for the warning icon, is set as a literal.
        /// </summary>
        private static int iColumForTokenDescription = 0;
        private static int iColumForTokenSelectors = 1;
        private static int iColumForSelectedOptionInfo = 3;

        /// <summary>
        /// Shared by all token combo boxes: the index saved when a drop-down opened or a selection
        /// was made, restored on close if the user picked nothing.
        /// </summary>
        private int idxSelectedItemComboBoxToken = -1;
        private bool _checkPRP;
        private bool _checkICD;
        /// <summary>
        /// True while ProccessModelData sets combo selections from typed text, so
        /// ComboModelComponent_SelectionChanged does not rebuild the very text being read.
        /// </summary>
        private bool manualEditing = false;
        /// <summary>
        /// Set by CheckModelDataConstraints when any selected option's mask rejects the model text;
        /// ProccessModelData then treats the model as invalid even if the IHF data accepts it.
        /// </summary>
        private bool anyConstraintFails = false;
        /// <summary>
        /// In import mode the device and recent lists are locked and a failed validation keeps the
        /// file fields instead of clearing them.
        /// </summary>
        private bool importModeOn = false;
        /// <summary>
        /// Chooses the family source in FillComboFamilyList: true reads families from _ihfData,
        /// false from _dbaseModels.
        /// </summary>
        private bool commonIHFileModeOn = false;
        /// <summary>
        /// Appended to options that carry a model mask while their drop-down is open.
        /// </summary>
        private static string WarningTxtAtTooltip = " (*)";
        private static string MoretextTxtAtTooltip = "...";
        private static string TxtReplacementForTab = "   ";

        /// <summary>
        /// returns the file selected by the OpenFileDialog screen
        /// </summary>
        /// 
        public string SelectedFile
        {
            // Text of the path box, filled by the browse button or by typing.
            get { return CajaRuta.Text; }
        }

        public string IDF
        {
            get { return IDFFileName.Text.ToString(); }
        }
        public string ICD
        {
            get { return ICDFileName.Text.ToString(); }
        }

        /// <summary>
        /// Folder searched for IDF files: the selected family's folder in database mode, otherwise
        /// the common folder from Constants.
        /// </summary>
        public string IDFPath
        {
            get {
                if (_selectedFamilyInfo == null)
                {
                    return Constants.IDFFolderPath;
                }
                else
                {
                    return _selectedFamilyInfo.modelInfo.idfFolderName;
                }
            }
        }

        /// <summary>
        /// Folder searched for ICD files, with the same fallback to the common Constants folder as
        /// IDFPath.
        /// </summary>
        public string ICDPath
        {
            get
            {
                if (_selectedFamilyInfo == null)
                {
                    return Constants.ICDFolderPath;
                }
                else
                {
                    return _selectedFamilyInfo.modelInfo.iecFolderName;
                }
            }
        }

        /// <summary>
        /// Null until a database family is selected; checkFileExistance passes it to the file
        /// search as it is.
        /// </summary>
        public string DocPath
        {
            get
            {
                if (_selectedFamilyInfo == null)
                {
                    return null;
                }
                else
                {
                    return _selectedFamilyInfo.modelInfo.docFolderName;
                }
            }
        }

        /// <summary>
        /// Null until a database family is selected, like DocPath; used for the hardware-file
        /// availability check.
        /// </summary>
        public string HWPath
        {
            get
            {
                if (_selectedFamilyInfo == null)
                {
                    return null;
                }
                else
                {
                    return _selectedFamilyInfo.modelInfo.hwFolderName;
                }
            }
        }

        public string SelectedModel
        {
            get { return ModelTextBox.Text; }
        }

        private string _idfFullFileNameAndPath;
        /// <summary>
        /// Never returns null: a null backing value is replaced by an empty string on first read.
        /// checkFileExistance sets it from the profile lookup of the matching IDF file.
        /// </summary>
        public string IDFFullFileNameAndPath
        {
            get
            {
                if (_idfFullFileNameAndPath == null)
                {
                    _idfFullFileNameAndPath = "";
                }
                return _idfFullFileNameAndPath;
            }
            set { _idfFullFileNameAndPath = value; }
        }

        private string _icdFullFileNameAndPath;
        /// <summary>
        /// Same null-to-empty rule as IDFFullFileNameAndPath, filled from the ICD profile lookup.
        /// </summary>
        public string ICDFullFileNameAndPath
        {
            get
            {
                if (_icdFullFileNameAndPath == null)
                {
                    _icdFullFileNameAndPath = "";
                }
                return _icdFullFileNameAndPath;
            }
            set { _icdFullFileNameAndPath = value; }
        }




        #region constructor
        /// <summary>
        /// Builds the state shared by both constructors: the window is owned by the main window and
        /// kept 20 units shorter than it, recent models are loaded, and family, version, model text
        /// and OK start disabled until a device is chosen.
        /// </summary>
        public NewProjectNS()
        {
            Owner = GlobalVariables.MainWindow;
            MaxHeight = Owner.ActualHeight - 20;
            InitializeComponent();

            ComboRecently.ToolTip = UITextLookupConverter.Traduccion("RecentlyUsedModels"); 

            InitLatestSelectedModels();

            ComboFamily.IsEnabled = false;
            ComboVers.IsEnabled = false;
            ModelTextBox.IsEnabled = false;

            BUT_OK.IsEnabled = false;
            // The option value has to be text that Boolean.Parse accepts, such as "True" or
            // "false"; any other text throws a FormatException here.
            if (!Boolean.Parse(ApplicationOptionsManager.AppOptionsManager.GetOptionValue("SHOW_ADVANCED_SETTINGS")))
            {
                AdvancedInfo.Visibility = System.Windows.Visibility.Collapsed;
            }

        }

        /// <summary>
        /// Chains to the default constructor, then fills the device list from the source chosen by
        /// Constants.UseInstallableModelsMode. If the common IHF file fails to load or holds no
        /// families, a warning is shown and the constructor returns before the device and family
        /// selection handlers are attached and before the PRP and import settings are applied.
        /// </summary>
        public NewProjectNS(string tittle, string label, bool flgImport = false, bool checkICD = false, bool checkPRP = false)
           : this()
        {

            Title = tittle;
            _checkPRP = checkPRP;
            _checkICD = checkICD;

            if (Cymemex.Common.ResourceLibrary.Constants.UseInstallableModelsMode)
            {
                // In this mode each family's IHF file is loaded later, in
                // ComboFamily_SelectionChanged, from the path stored with that family.
                _dbaseModels = new ModelsDataBase();
                FillComboDeviceList(_dbaseModels);
                commonIHFileModeOn = false;
            }
            else
            {
                // The path is built by plain concatenation of the folder and file name constants.
                _ihfData = IHFDataMngr.LoadFile(Constants.IHFFolderPath + Constants.IHFFileName);
                if (_ihfData == null)
                {
                    Xceed.Wpf.Toolkit.MessageBox.Show(System.Windows.Application.Current.MainWindow, UITextLookupConverter.Traduccion("MsgUnableToLoadIHFFile"),
                                    UITextLookupConverter.Traduccion("Warning"), System.Windows.MessageBoxButton.OK);
                    CentralConsoleAndErrorManager.ThrowErrorDeveloper("Unable to load ihf file: " + Constants.IHFFolderPath + Constants.IHFFileName);
                    return;
                }
                if (_ihfData.IEDFamilies.Count < 1)
                {
                    Xceed.Wpf.Toolkit.MessageBox.Show(System.Windows.Application.Current.MainWindow, UITextLookupConverter.Traduccion("MsgUnableToLoadIHFFile"),
                                    UITextLookupConverter.Traduccion("Warning"), System.Windows.MessageBoxButton.OK);
                    CentralConsoleAndErrorManager.ThrowErrorDeveloper("IHFhf file " + Constants.IHFFolderPath + Constants.IHFFileName + " has no data.");
                    return;
                }
                FillComboDeviceList(_ihfData);
                commonIHFileModeOn = true;
            }

            // These two handlers drive the cascade: a device choice fills the families and selects
            // the first, and that family choice builds the token grid.
            ComboDevice.SelectionChanged += new SelectionChangedEventHandler(ComboDevice_SelectionChanged);
            ComboFamily.SelectionChanged += new SelectionChangedEventHandler(ComboFamily_SelectionChanged);

            // Without the PRP check the PRP row is hidden but keeps its space in the layout, since
            // Hidden is used rather than Collapsed.
            if (!_checkPRP)
            { 
                AdvancedPRPInfo.Visibility = System.Windows.Visibility.Hidden;
                AdvancedPRPInfo.IsEnabled = false;
            }

            // Import mode shows the import header and disables the device and recent-model lists;
            // ProccessModelData reads importModeOn to keep file fields after a failed validation.
            if (flgImport)
            {
                importHeader.Visibility = System.Windows.Visibility.Visible;
                ComboDevice.IsEnabled = false;
                ComboRecently.IsEnabled = false;
                importModeOn = true;
            }
            else
            {
                importHeader.Visibility = System.Windows.Visibility.Collapsed;
                importModeOn = false;
            }

        }

        #endregion

        #region fillcombos
        /// <summary>
        /// Adds each non-empty device's type name once, so several devices sharing a type name give
        /// a single entry; a null database leaves the list unchanged.
        /// </summary>
        private void FillComboDeviceList(ModelsDataBase newDBaseModels)
        {
            if (newDBaseModels != null)
            { 
                for (int d = 0; d < newDBaseModels.devices.Count; d++)
                {
                    if (!newDBaseModels.devices[d].isEmpty)
                    {
                        if (!ComboDevice.Items.Contains(newDBaseModels.devices[d].deviceTypeName))
                        {
                            ComboDevice.Items.Add(newDBaseModels.devices[d].deviceTypeName);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Adds each family's type once, in first-seen order, so several families of one type give
        /// one device entry.
        /// </summary>
        private void FillComboDeviceList(IHFData ihfData)
        {
            if (ihfData != null)
            {
                for (int d = 0; d < ihfData.IEDFamilies.Count; d++)
                {
                    if (!ComboDevice.Items.Contains(ihfData.IEDFamilies[d].type))
                    {
                        ComboDevice.Items.Add(ihfData.IEDFamilies[d].type);
                    }
                }
            }
        }


        /// <summary>
        /// Clears the family list, then refills it from the source fixed at construction by
        /// commonIHFileModeOn.
        /// </summary>
        private void FillComboFamilyList(string Device)
        {
            ComboFamily.Items.Clear();

            if (commonIHFileModeOn == false)
            { 
                FillComboFamilyList(Device, _dbaseModels);
            }
            else if (commonIHFileModeOn == true)
            {
                FillComboFamilyList(Device, _ihfData);
            }
        }
        /// <summary>
        /// Lists only families whose type equals the device string under a case-sensitive
        /// comparison and whose name is not empty; each item's Tag keeps the IEDFamily that
        /// ComboFamily_SelectionChanged reads.
        /// </summary>
        private void FillComboFamilyList(string Device, IHFData ihfData)
        {
            if (!string.IsNullOrEmpty(Device) && ihfData != null)
            {
                for (int d = 0; d < ihfData.IEDFamilies.Count; d++)
                {
                    if (string.Compare(ihfData.IEDFamilies[d].type, Device) == 0)
                    {
                        if (!string.IsNullOrEmpty(ihfData.IEDFamilies[d].name))
                        { 
                            ComboBoxItem combi = new ComboBoxItem();
                            combi.Tag = ihfData.IEDFamilies[d];
                            combi.Content = ihfData.IEDFamilies[d].name;
                            ComboFamily.Items.Add(combi);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Adds every family of each device whose type name matches; the item Tag holds the
        /// FamilyInfoDataBase, which ComboFamily_SelectionChanged uses to load that family's own
        /// IHF file.
        /// </summary>
        private void FillComboFamilyList(string Device, ModelsDataBase dbaseInfoModels)
        {
            if (!string.IsNullOrEmpty(Device) && dbaseInfoModels != null)
            {
                for (int d = 0; d < dbaseInfoModels.devices.Count; d++)
                {
                    if (string.Compare(dbaseInfoModels.devices[d].deviceTypeName, Device) == 0)
                    {
                        for (int f = 0; f < dbaseInfoModels.devices[d].families.Count; f++)
                        {
                            ComboBoxItem combi = new ComboBoxItem();
                            combi.Tag = dbaseInfoModels.devices[d].families[f];
                            combi.Content = dbaseInfoModels.devices[d].families[f].familyName;
                            ComboFamily.Items.Add(combi);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Shows every recent model and attaches the recent-list handler; this runs only when
        /// recent models existed at construction, so otherwise the handler is never attached.
        /// </summary>
        private void FillLatestSelectedModels(List<modelDetail> lastModels)
        {
            FilterLatestSelectedModels(lastModels, null, null);
            ComboRecently.SelectionChanged += new SelectionChangedEventHandler(ComboLast_SelectionChanged);
        }

        /// <summary>
        /// Rebuilds the recent list from lastModels; a null or empty filter matches everything and
        /// non-empty filters compare case-insensitively. For example, device filter "X" with a null
        /// family filter keeps every entry whose device is "x" or "X", whatever its family. The
        /// list is disabled when nothing remains.
        /// </summary>
        private void FilterLatestSelectedModels(List<modelDetail> lastModels, string deviceFilter, string familyFilter)
        {
            ComboRecently.Items.Clear();
            for (int d = 0; d < lastModels.Count; d++)
            {
                // SCU products are not allowed in not licensed machines
                if ((!GlobalVariables.Licensed) && (lastModels[d].device == "SCU"))
                {
                    continue;
                }

                if ((string.IsNullOrEmpty(deviceFilter) || string.Compare(lastModels[d].device, deviceFilter, true) == 0))
                {
                    if ((string.IsNullOrEmpty(familyFilter) || string.Compare(lastModels[d].family, familyFilter, true) == 0))
                    {
                        ComboBoxItem combi = new ComboBoxItem();
                        combi.Tag = lastModels[d];
                        combi.Content = lastModels[d].model;
                        ComboRecently.Items.Add(combi);
                    }
                }
            }
            if (ComboRecently.Items.Count > 0)
            {
                ComboRecently.IsEnabled = true;
            }
            else
            { 
                ComboRecently.IsEnabled = false;
            }
        }
        #endregion

        /// <summary>
        /// Rebuilds the token grid for a family: one auto-height row per token with its translated
        /// name in column 0, a selector in column 1, a collapsed warning icon in column 2 and the
        /// option description in column 3. A token with one value gets a fixed label, with several
        /// a combo box, and with none no selector and no _linkGridData entry. It ends by clearing
        /// the recent selection and calling UpdateModelData.
        /// </summary>
        public void FillGridBasedOnFamilyModel(IEDFamily family)
        {
            int iRow = 0;
            // Clearing first means a null family leaves an empty grid and no linked tokens.
            ClearGrid();
            if (family == null)
            {
                return;
            }
            for (int iModelToken = 0; iModelToken < family.modelDef.modelDesc.Count; iModelToken++)
            {
                RowDefinition fila = new RowDefinition();
                fila.MinHeight = MinRowHeight;
                fila.Height = GridLength.Auto;
                Grid4Selectors.RowDefinitions.Add(fila);
                fila.Tag = family.modelDef.modelDesc;

                Label nameField = new Label();
                nameField.FontWeight = FontWeights.Bold;
                nameField.Height = LabelHeight;
                nameField.MinWidth = MinModelTokenWidth;
                nameField.HorizontalAlignment = HorizontalAlignment.Right;
                nameField.VerticalAlignment = VerticalAlignment.Top;

                nameField.Content = UITextLookupConverter.Traduccion(family.modelDef.modelDesc[iModelToken].desc);
                if (string.IsNullOrEmpty(family.modelDef.modelDesc[iModelToken].tooltip))
                {
                    nameField.ToolTip = null;
                }
                else
                {
                    nameField.ToolTip = UITextLookupConverter.Traduccion(family.modelDef.modelDesc[iModelToken].tooltip);
                }
                Grid.SetRow(nameField, iRow);
                Grid.SetColumn(nameField, iColumForTokenDescription);
                Grid4Selectors.Children.Add(nameField);

                TextBlock optionInfo = new TextBlock();
                optionInfo.TextWrapping = TextWrapping.Wrap;
                optionInfo.VerticalAlignment = VerticalAlignment.Center;
                optionInfo.Padding = new Thickness(5, 0, 5, 0);

                Grid.SetRow(optionInfo, iRow);
                Grid.SetColumn(optionInfo, iColumForSelectedOptionInfo);
                Grid4Selectors.Children.Add(optionInfo);

                // The icon's Tag stores the token index; CheckModelDataConstraints shows the icon,
                // with the mask tooltip, when the selected option's mask rejects the model text.
                Image imgWarning = new Image();
                Uri imgUriWarning = new Uri("pack://application:,,,/Cymemex.Common.ResourceLibrary;component/Resources/Images/Warning.png");
                imgWarning.Source = CYMEMEX_HMI_ImgMngr.BitmapFromUri(imgUriWarning);
                imgWarning.HorizontalAlignment = HorizontalAlignment.Center;
                imgWarning.VerticalAlignment = VerticalAlignment.Center;
                imgWarning.Stretch = Stretch.None;
                imgWarning.Visibility = System.Windows.Visibility.Collapsed;
                imgWarning.MouseLeftButtonDown += new MouseButtonEventHandler(img_MouseLeftButtonDown);
                imgWarning.Tag = iModelToken;
                // iModelToken and iRow advance together, one row per token, so this places the
                // icon on the same row as its token.
                Grid.SetRow(imgWarning, iModelToken);
                Grid.SetColumn(imgWarning, 2);
                Grid4Selectors.Children.Add(imgWarning);

                int iSubModels = family.modelDef.modelDesc[iModelToken].Values.Count;
                if (iSubModels > 0)
                {
                    // A single value cannot be changed, so it is shown as a label;
                    // ProccessModelData paints it red when the typed text differs from it at that
                    // token's position.
                    if (iSubModels == 1)
                    {
                        Label onlyOption = new Label();
                        onlyOption.MaxHeight = ComboHeight;
                        onlyOption.VerticalAlignment = VerticalAlignment.Top;
                        onlyOption.Padding = new Thickness(1);
                        onlyOption.Content = UITextLookupConverter.Traduccion(family.modelDef.modelDesc[iModelToken].Values[0].Value);
                        Grid.SetRow(onlyOption, iRow);
                        Grid.SetColumn(onlyOption, iColumForTokenSelectors);
                        Grid4Selectors.Children.Add(onlyOption);
                        optionInfo.Text = UITextLookupConverter.Traduccion(family.modelDef.modelDesc[iModelToken].Values[0].desc);
                        // A border marks fixed values that have a description beside them.
                        if (!string.IsNullOrEmpty(optionInfo.Text))
                        {
                            onlyOption.BorderThickness = new Thickness(1);
                            onlyOption.BorderBrush = Brushes.Black;
                        }
                        _linkGridData.Add(new LinkedData(family.modelDef.modelDesc[iModelToken], onlyOption, imgWarning));
                    }
                    else
                    {
                        // Combo items show the translated value; their Tag keeps the OptionChars
                        // that the drop-down, constraint and selection handlers read.
                        ComboBox cb = new ComboBox();
                        cb.Height = ComboHeight;
                        cb.VerticalAlignment = VerticalAlignment.Top;
                        cb.SelectionChanged += new SelectionChangedEventHandler(ComboModelComponent_SelectionChanged);
                        cb.DropDownOpened += new EventHandler(cboxModelToken_DropDownOpened);
                        cb.DropDownClosed += new EventHandler(cboxModelToken_DropDownClosed);

                        // The combo's Tag points to its row's description TextBlock so
                        // ComboModelComponent_SelectionChanged can update it.
                        cb.Tag = optionInfo;
                        for (int iOption = 0; iOption < family.modelDef.modelDesc[iModelToken].Values.Count; iOption++)
                        {
                            OptionChars optChar = family.modelDef.modelDesc[iModelToken].Values[iOption];
                            ComboBoxItem cbItem = new ComboBoxItem();
                            string cbText;
                            cbText = UITextLookupConverter.Traduccion(optChar.Value);
                            cbItem.Content = cbText;
                            cbItem.Tag = optChar;
                            // Tooltip holds the option tooltip and, when the description exceeds
                            // 80 characters, that description too; see configureTooltip4Option.
                            cbItem.ToolTip = configureTooltip4Option(optChar.desc, optChar.tooltip);
                            cb.Items.Add(cbItem);
                        }
                        _linkGridData.Add(new LinkedData(family.modelDef.modelDesc[iModelToken], cb, imgWarning));

                        Grid.SetRow(cb, iRow);
                        Grid.SetColumn(cb, iColumForTokenSelectors);
                        Grid4Selectors.Children.Add(cb);
                    }
                }
                iRow++;
            }
            // A freshly built grid no longer reflects a chosen recent model, so the recent list
            // selection is dropped.
            ComboRecently.SelectedIndex = -1;
            // Writes the initial model text; for example a fixed token "AB" followed by an
            // unselected three-character combo gives "AB***".
            UpdateModelData();
        }


        #region initialization
        /// <summary>
        /// Loads the recent models; when there are none the list is hidden, which keeps its place
        /// in the layout.
        /// </summary>
        private void InitLatestSelectedModels()
        {
            _lastSelectedModels = LastSelectedModels.GetLastSelectedModels();
            LastSelectedModels.CheckMaximunNumberOfRecentModels();
            if (_lastSelectedModels.Count > 0)
            {
                ComboRecently.Visibility = Visibility.Visible;
                FillLatestSelectedModels(_lastSelectedModels);
            }
            else
            {
                ComboRecently.Visibility = Visibility.Hidden;
            }
        }
        #endregion

        /// <summary>
        /// Builds an option tooltip: the translated tooltip if any, plus the translated description
        /// after a line feed when that description is longer than 80 characters. With no tooltip a
        /// long description stands alone, its tabs replaced by three spaces; a description of 80
        /// characters or fewer adds nothing, so the result can be null.
        /// </summary>
        public string configureTooltip4Option(string desc, string defToolTip)
        {
            string configuredToolTip = null;
            if (!string.IsNullOrEmpty(defToolTip))
            {
                configuredToolTip = UITextLookupConverter.Traduccion(defToolTip);
            }
            if (!string.IsNullOrEmpty(desc) && (UITextLookupConverter.Traduccion(desc).Length > maxLenghtInComboBoxDetail))
            {
                if (configuredToolTip == null)
                {
                    configuredToolTip = UITextLookupConverter.Traduccion(desc);
                    if (configuredToolTip.Contains(Constants.TabString))
                    {
                        configuredToolTip = configuredToolTip.Replace(Constants.TabString, TxtReplacementForTab);
                    }
                }
                else
                {
                    configuredToolTip += Constants.NewLineLineFeedString;
                    configuredToolTip += UITextLookupConverter.Traduccion(desc);
                }
            }
            return configuredToolTip;
        }

        /// <summary>
        /// Formats a multi-line description for an open drop-down: an indent is inserted after each
        /// newline, the text is split on Constants.NewLineChar, the option value starts the first
        /// line, and every line gets a tab separator and is cut to 80 characters plus "..." when
        /// longer.
        /// </summary>
        private string adjustMultiline4ComboBox(string mainVal, string desc)
        {
            desc = desc.Replace(Constants.NewLineString, Constants.NewLineString + TxtReplacementForTab);

            string value = null;
            string[] liness = desc.Split(Constants.NewLineChar);

            for (int iL = 0; iL < liness.Length; iL++)
            {
                if (iL == 0)
                {
                    value = mainVal;
                }
                else
                {
                    value += Constants.NewLineString;
                }
                // Each line is measured after the indent was inserted, so the 80-character cut
                // counts those spaces.
                if (liness[iL].Length > maxLenghtInComboBoxDetail)
                {
                    value = value + Constants.TabString + liness[iL].Substring(0, maxLenghtInComboBoxDetail) + MoretextTxtAtTooltip;
                }
                else
                {
                    value = value + Constants.TabString + liness[iL];
                }
            }
            return value;
        }


        /// <summary>
        /// Single-line form: value, tab, then the description, cut to its first 80 characters plus
        /// "..." when longer; a 100-character description keeps 80 of them.
        /// </summary>
        private string adjustMono4ComboBox(string mainVal, string desc)
        {
            string value = null;

            if (desc.Length > maxLenghtInComboBoxDetail)
            {
                value = mainVal + Constants.TabString + desc.Substring(0, maxLenghtInComboBoxDetail) + MoretextTxtAtTooltip;
            }
            else
            {
                value = mainVal + Constants.TabString + desc;
            }

            return value;
        }

        /// <summary>
        /// Restores each option's content to its bare Value after the drop-down showed
        /// descriptions, so the closed box and the selected item hold only the code characters that
        /// UpdateModelData and ProccessModelData compare.
        /// </summary>
        private void ContractCombobox(ComboBox cb)
        {
            for (int i = 0; i < cb.Items.Count; i++)
            {
                if ((cb.Items[i] as ComboBoxItem).Tag is OptionChars)
                {
                    OptionChars opChar = (cb.Items[i] as ComboBoxItem).Tag as OptionChars;
                    (cb.Items[i] as ComboBoxItem).Content = opChar.Value;
                }
            }
        }


        /// <summary>
        /// Parses the typed model text back into the selectors, then validates it. Each linked
        /// token's range comes from IHFDataMngr.GetRange: combos select the item whose content
        /// equals that slice, fixed labels turn red on a mismatch, and text too short to reach a
        /// token's end clears that combo. Masks are then checked; only when the IHF data accepts
        /// the model and no mask fails are the files looked up, otherwise the model icon warns and,
        /// outside import mode, the file fields are cleared.
        /// </summary>
        private void ProccessModelData(IHFData ihfData)
        {
            try
            {
                // Repeated calls with unchanged text return at once; UpdateModelData empties
                // tmpmodel afterwards so its own new text is processed once.
                if (string.Compare(tmpmodel, ModelTextBox.Text) == 0)
                {
                    return;
                }
                tmpmodel = ModelTextBox.Text;

                if (ihfData == null)
                {
                    Grid4Selectors.UpdateLayout();
                }

                int iModLen = tmpmodel.Length;
                // Selections made below must not trigger UpdateModelData, which would overwrite
                // the text being parsed.
                manualEditing = true;
                for (int i = 0; i < _linkGridData.Count; i++)
                {
                    int iPosIni = 0;
                    int iPosFin = 0;
                    IHFDataMngr.GetRange(_linkGridData[i].modelChars.pos, ref iPosIni, ref iPosFin);
                    if (_linkGridData[i].genObj is ComboBox)
                    {
                        ComboBox comboEcho = (_linkGridData[i].genObj as ComboBox);
                        // Text that ends before this token's last character cannot supply it, so
                        // the combo is left unselected and its description emptied.
                        if (iModLen < iPosFin)
                        {
                            if (comboEcho.SelectedItem is ComboBoxItem && (comboEcho.SelectedItem as ComboBoxItem).Tag is TextBlock)
                            {
                                ((comboEcho.SelectedItem as ComboBoxItem).Tag as TextBlock).Text = "";
                            }
                            comboEcho.SelectedIndex = -1;
                        }
                        else
                        {
                            // The range is read as one-based and inclusive: start 3 and end 5 give
                            // Substring(2, 3), the third to fifth characters.
                            string actorChars = tmpmodel.Substring(iPosIni - 1, iPosFin - (iPosIni - 1));
                            for (int j = 0; j < comboEcho.Items.Count; j++)
                            {
                                ComboBoxItem cbItem = comboEcho.Items[j] as ComboBoxItem;
                                if (string.Compare(actorChars, cbItem.Content.ToString()) == 0)
                                {
                                    comboEcho.SelectedIndex = j;
                                    break;
                                }
                            }
                        }
                    }
                    else if (_linkGridData[i].genObj is Label)
                    {
                        Label labelEcho = _linkGridData[i].genObj as Label;
                        // A fixed label stays black while its part of the code is not yet typed.
                        if (iModLen < iPosFin)
                        {
                            labelEcho.Foreground = Brushes.Black;
                        }
                        else
                        {
                            string substr = tmpmodel.Substring(iPosIni - 1, iPosFin - (iPosIni - 1));
                            if (string.Compare(substr, labelEcho.Content.ToString()) == 0)
                            {
                                labelEcho.Foreground = Brushes.Black;
                            }
                            else
                            {
                                labelEcho.Foreground = Brushes.Red;
                            }
                        }
                    }
                }
                // Constraints are checked only after every selection reflects the text, since
                // masks are read from the selected options.
                manualEditing = false;
                CheckModelDataConstraints();

                // The file search runs only for a model that passes both the IHF validation and
                // every mask.
                if (ihfData.ValidateModel(_selectedIEDFam, tmpmodel) && !anyConstraintFails)
                {
                    checkFileExistance(ihfData);
                }
                else
                {
                    if (!string.IsNullOrEmpty(ModelTextBox.Text))
                    { 
                        SetResultAndTooltip2Image(imgModel, false, UITextLookupConverter.Traduccion("ModelValidationError"));
                    }
                    if (!importModeOn)
                    {
                        CleanData();
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions during parsing are reported through the central error manager instead
                // of propagating to the caller.
                CentralConsoleAndErrorManager.ThrowErrorDeveloper(e.Message);
            }
        }


        /// <summary>
        /// Rebuilds the model text from the selectors in _linkGridData order: fixed labels add
        /// their content, selected combos their item content, and unselected combos one asterisk
        /// per character of their token length from IHFDataMngr.GetLenght. Emptying tmpmodel
        /// afterwards makes the next ProccessModelData call see changed text, and the mask check
        /// then marks each combo against the new text.
        /// </summary>
        private void UpdateModelData()
        {
            tmpmodel = "";
            try
            { 
                for (int i = 0; i < _linkGridData.Count; i++)
                {
                    if (_linkGridData[i].genObj is Label)
                    {
                        tmpmodel = tmpmodel + (_linkGridData[i].genObj as Label).Content.ToString();
                    }
                    else if (_linkGridData[i].genObj is ComboBox)
                    {
                        ComboBox comboSelector = (_linkGridData[i].genObj as ComboBox);
                        if (comboSelector.SelectedItem != null)
                        {
                            tmpmodel = tmpmodel + (comboSelector.SelectedItem as ComboBoxItem).Content.ToString();
                        }
                        else
                        {
                            int iLen = IHFDataMngr.GetLenght(_linkGridData[i].modelChars.pos);
                            for (int j = 0; j < iLen; j++)
                            {
                                tmpmodel = tmpmodel + "*";
                            }
                        }
                    }
                }

                ModelTextBox.Text = tmpmodel;
                tmpmodel = "";
                CheckModelDataConstraints();
            }
            catch (Exception e)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper(e.Message);
            }
        }
        
        /// <summary>
        /// Reacts to the path box: a path naming no existing file changes nothing. For an existing
        /// file the grid and the family, device and model inputs are reset; a CID or CPT extension,
        /// compared upper-case, clears the model data, locks device and recent choices and enables
        /// OK at once, while any other file re-enables device and recent choices with OK off.
        /// </summary>
        public void EnableDisableControls(string filePath)
        {
            string filename = string.Empty;
            string extension = string.Empty;

            if (!File.Exists(filePath))
            {
                return;
            }

            ClearGrid();
        
            ComboFamily.IsEnabled = false;
            ComboFamily.SelectedIndex = -1;
            ComboDevice.SelectedIndex = -1;
            ModelTextBox.IsEnabled = false;

            CYMEMEX_Path.SplitExtensionFromFilename(filePath, ref filename, ref extension);
            if (extension.ToUpper() == "CID" ||
                extension.ToUpper() == "CPT")
            {
                CleanAllData();
                ComboDevice.IsEnabled = false;
                ComboDevice.SelectedItem = null;
                ComboRecently.IsEnabled = false;
                BUT_OK.IsEnabled = true;
            }
            else
            {
                ComboDevice.IsEnabled = true;
                ComboRecently.IsEnabled = true;
                BUT_OK.IsEnabled = false;
            }
        }


        private void ResetVersionAtComboVersionsList()
        {
            ComboVers.Items.Clear();
            ComboVers.IsEnabled = false;
        }

        /// <summary>
        /// Ignores empty versions; the first version added is selected automatically and enables
        /// the list.
        /// </summary>
        private void AddVersion2ComboVersionsList(string vers)
        {
            if (string.IsNullOrEmpty(vers))
            {
                return;
            }
            ComboVers.Items.Add(vers);
            if (ComboVers.Items.Count == 1)
            { 
                ComboVers.SelectedIndex = 0;
            }
            ComboVers.IsEnabled = true;
        }

        /// <summary>
        /// Shows availability of hardware and documentation files, then walks the candidate base
        /// names from GetFileNames for ICD, PRP and IDF files, stopping at the first found for
        /// each. ICD and IDF have to exist in their folder and also resolve to an existing file
        /// through ProfilesFunctions; PRP is searched only when _checkPRP is set. OK is enabled,
        /// and the IDF version offered, only when the IDF exists and the ICD and PRP exist where
        /// their checks are on.
        /// </summary>
        private void checkFileExistance(IHFData ihfData)
        {
            bool isIDFExist = false;
            bool isICDExist = false;
            bool isPRPExist = false;

            // Any file in the folder counts as available, since the wildcard accepts every type.
            if (ModelsDataMngr.IsThereAnyFileOfTypeInPath(HWPath, "*"))
            {
                HWFiles.Text = UITextLookupConverter.Traduccion("AvailableFiles");
                SetResultAndTooltip2Image(imgHwFiles, true, null);
            }
            else
            {
                HWFiles.Text = UITextLookupConverter.Traduccion("NotAvailableFiles");
                SetResultAndTooltip2Image(imgHwFiles, false, UITextLookupConverter.Traduccion("ErrorMsgNotFound"));
            }
            if (ModelsDataMngr.IsThereAnyFileOfTypeInPath(DocPath, "*"))
            {
                DocFiles.Text = UITextLookupConverter.Traduccion("AvailableFiles");
                SetResultAndTooltip2Image(imgDocFiles, true, null);
            }
            else
            {
                DocFiles.Text = UITextLookupConverter.Traduccion("NotAvailableFiles");
                SetResultAndTooltip2Image(imgDocFiles, false, UITextLookupConverter.Traduccion("ErrorMsgNotFound"));
            }

            // When called from ProccessModelData, tmpmodel holds the text that was just validated.
            string[] fileNameBases = ihfData.GetFileNames(_selectedIEDFam, tmpmodel);
            foreach (var fileNameBase in fileNameBases)
            {
                string filename = (fileNameBase + Constants.ICDFileDotExtension);
                if (File.Exists(ICDPath + filename))
                {
                    // The file name is shown as soon as it exists in the folder, even if the
                    // profile lookup then fails and the loop moves on to the next name.
                    ICDFileName.Text = filename;
                    string filenameNoExt = Path.GetFileNameWithoutExtension(ICDPath + filename);
                    ICDFullFileNameAndPath = ProfilesFunctions.GetICDFile(filenameNoExt);
                    if (!string.IsNullOrEmpty(ICDFullFileNameAndPath) && File.Exists(ICDFullFileNameAndPath))
                    {
                        isICDExist = true;
                        break;
                    }
                }
            }
            SetResultAndTooltip2Image(imgICDFile, isICDExist, isICDExist ? null : UITextLookupConverter.Traduccion("ErrorMsgFileNotFound"));


            if (_checkPRP)
            {
                string ixnebexSysPath = GlobalVariables.IxnebexComPlusDatabasePath;
                if (!string.IsNullOrEmpty(ixnebexSysPath))
                {
                    foreach (string fileNameBase in fileNameBases)
                    {
                        string filename = (fileNameBase + Constants.PRPFileDotExtension);
                        isPRPExist = File.Exists(ixnebexSysPath + filename);
                        // The last tried name stays shown when none of them exists.
                        PRPFileName.Text = filename;
                        if (isPRPExist)
                        {
                            break;
                        }
                    }
                }
                SetResultAndTooltip2Image(imgPRPFile, isPRPExist, isPRPExist ? null : UITextLookupConverter.Traduccion("ErrorMsgFileNotFound"));
            }

            foreach (var fileNameBase in fileNameBases)
            { 
                string filename = (fileNameBase + Constants.IDFFileDotExtension);
                if (File.Exists(IDFPath + filename))
                {
                    IDFFileName.Text = filename;
                    string filenameNoExt = Path.GetFileNameWithoutExtension(IDFPath + filename);
                    IDFFullFileNameAndPath = ProfilesFunctions.GetIDFFile(filenameNoExt);
                    if (!string.IsNullOrEmpty(IDFFullFileNameAndPath) && File.Exists(IDFFullFileNameAndPath))
                    {
                        isIDFExist = true;
                        break;
                    }
                }
            }

            // Versions are cleared on every check, so a failing model leaves the version list
            // empty and disabled.
            ResetVersionAtComboVersionsList();
            SetResultAndTooltip2Image(imgIDFFile, isIDFExist, isIDFExist ? null : UITextLookupConverter.Traduccion("ErrorMsgFileNotFound"));
            if (isIDFExist && (!_checkICD || isICDExist) && (!_checkPRP || isPRPExist))
            {
                // The version is read from the folder of the resolved IDF path, not from IDFPath.
                string vers = ModelsDataMngr.GetSWVersionFromIDFFile(Path.GetDirectoryName(IDFFullFileNameAndPath), IDFFileName.Text);
                AddVersion2ComboVersionsList(vers);
                SetResultAndTooltip2Image(imgModel, true, null);
                BUT_OK.IsEnabled = true;
            }
            else
            {
                // Lists the missing kinds in order; with the IDF missing and the ICD check on and
                // failing, the tooltip reads "IDF, ICD" followed by the translated not-found text.
                string notfoundtxt = string.Empty;
                if (!isIDFExist)
                {
                    notfoundtxt = "IDF";
                }
                if (_checkICD && !isICDExist)
                { 
                    if (!string.IsNullOrEmpty(notfoundtxt))
                    {
                        notfoundtxt += ", ICD";
                    }
                    else
                    {
                        notfoundtxt = "ICD";
                    }
                }
                if (_checkPRP && !isPRPExist)
                {
                    if (!string.IsNullOrEmpty(notfoundtxt))
                    {
                        notfoundtxt += ", PRP";
                    }
                    else
                    { 
                        notfoundtxt = "PRP";
                    }
                }
                SetResultAndTooltip2Image(imgModel, false, notfoundtxt + " " + UITextLookupConverter.Traduccion("NotFound"));
                BUT_OK.IsEnabled = false;
            }
        }

        /// <summary>
        /// Checks every combo whose selected option has a model mask against the whole model text
        /// with CheckMask. A pass hides the row icon and restores black text without a tooltip; a
        /// failure shows the icon, colours the combo red, puts the translated option tooltip on
        /// both and sets anyConstraintFails. Fixed labels and unselected combos are not checked.
        /// </summary>
        private void CheckModelDataConstraints()
        {
            // Reset first so a failure from an earlier check does not linger.
            anyConstraintFails = false;
            try
            {
                for (int i = 0; i < _linkGridData.Count; i++)
                {
                    if (_linkGridData[i].genObj is ComboBox)
                    {
                        ComboBox combo = _linkGridData[i].genObj as ComboBox;
                        if (combo.SelectedItem != null)
                        {
                            if ((combo.SelectedItem as ComboBoxItem).Tag is OptionChars)
                            {
                                OptionChars bloat = (combo.SelectedItem as ComboBoxItem).Tag as OptionChars;
                                if (!string.IsNullOrEmpty(bloat.modelmask))
                                {
                                    if (CheckMask(ModelTextBox.Text, bloat.modelmask))
                                    {
                                        SetVisibilityAndTooltip2Image(_linkGridData[i].icon, true, null);
                                        combo.Foreground = Brushes.Black;
                                        combo.ToolTip = null;
                                    }
                                    else
                                    {
                                        SetVisibilityAndTooltip2Image(_linkGridData[i].icon, false, UITextLookupConverter.Traduccion(bloat.tooltip));
                                        combo.Foreground = Brushes.Red;
                                        combo.ToolTip = UITextLookupConverter.Traduccion(bloat.tooltip);
                                        anyConstraintFails = true;
                                    }
                                }
                                else
                                {
                                    // Options without a mask hide the row's icon; the combo's
                                    // colour and tooltip are left as they were.
                                    SetVisibilityAndTooltip2Image(_linkGridData[i].icon, true, null);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper(e.Message);
            }
        }

        /// <summary>
        /// Compares character by character up to the shorter length: '#' in the mask accepts
        /// anything, and '*' in the value accepts any mask character. Value "AB*D" against mask
        /// "A#CD" returns true; "AXCD" against "ABCD" returns false at the second character. Extra
        /// characters on either side are not compared.
        /// </summary>
        private bool CheckMask(string value, string mask)
        {
            for (int i = 0; i < value.Length && i < mask.Length; i++)
            {
                if ((value[i] != mask[i]) && (mask[i] != '#') && (value[i] != '*'))
                {
                    return false;
                }
            }
            return true;
        }

        #region broom

        /// <summary>
        /// Fills the families for the chosen device and selects the first, which raises
        /// ComboFamily_SelectionChanged and builds the grid; with no families the grid stays empty
        /// and model entry disabled. The recent list is then narrowed to that device.
        /// </summary>
        private void ComboDevice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string Device = null;

            try
            {
                if ((sender as ComboBox).SelectedItem == null)
                {
                    return;
                }

                Device = (sender as ComboBox).SelectedItem.ToString();
                FillComboFamilyList(Device);
                  
                ComboFamily.IsEnabled = true;
                ModelTextBox.IsEnabled = false;
                ComboVers.IsEnabled = false;
                // Cleared before a family is selected so tokens of the previous device do not
                // remain.
                ClearGrid();
                if (ComboFamily.Items.Count > 0)
                {
                    ComboFamily.SelectedIndex = 0;
                    ModelTextBox.IsEnabled = true;
                }
                FilterLatestSelectedModels(_lastSelectedModels, Device, null);
            }
            catch(Exception ex)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("ComboDevice_SelectionChanged exception: " + ex.Message);
            }

        }

        /// <summary>
        /// Clears the model text and file results, then resolves the family. A database item loads
        /// that family's IHF file and picks the IEDFamily whose name matches case-insensitively; a
        /// common-file item carries the IEDFamily directly. The model length is capped, the grid
        /// rebuilt and the recent list narrowed to the family's type and name.
        /// </summary>
        private void ComboFamily_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Runs before the null check, so even clearing the selection empties the model and
            // file fields.
            CleanAllData();
            try
            {

                if ((ComboBoxItem)(sender as ComboBox).SelectedItem == null)
                {
                    return;
                }
                    
                ComboBoxItem comboItem = (sender as ComboBox).SelectedItem as ComboBoxItem;


                ModelTextBox.IsEnabled = true;
                ModelTextBox.Focus();
                anyConstraintFails = false;

                if (comboItem.Tag is FamilyInfoDataBase)
                {
                    FamilyInfoDataBase selectedFamilyInfo = comboItem.Tag as FamilyInfoDataBase;
                    _selectedFamilyInfo = selectedFamilyInfo;
                    // Replaces _ihfData, so later validation and file-name lookups use this
                    // family's file.
                    _ihfData = IHFDataMngr.LoadFile(selectedFamilyInfo.modelInfo.ihfFileName);
                    if (_ihfData == null)
                    {
                        Xceed.Wpf.Toolkit.MessageBox.Show(System.Windows.Application.Current.MainWindow, UITextLookupConverter.Traduccion("MsgUnableToLoadIHFFile"),
                                        UITextLookupConverter.Traduccion("Warning"), System.Windows.MessageBoxButton.OK);
                        CentralConsoleAndErrorManager.ThrowErrorDeveloper("Unable to load ihf file: " + selectedFamilyInfo.modelInfo.ihfFileName);
                        return;
                    }
                    _selectedIEDFam = null;
                    for (int iIEDFamily = 0; iIEDFamily < _ihfData.IEDFamilies.Count; iIEDFamily++)
                    {
                        if (string.Compare(_ihfData.IEDFamilies[iIEDFamily].name, selectedFamilyInfo.modelInfo.familyName, true) == 0)
                        {
                            _selectedIEDFam = _ihfData.IEDFamilies[iIEDFamily];
                            break;
                        }
                    }
                    // When no name matches, no family stays assigned and the grid is cleared.
                    if (_selectedIEDFam == null)
                    {
                        ClearGrid();
                        Xceed.Wpf.Toolkit.MessageBox.Show(System.Windows.Application.Current.MainWindow, UITextLookupConverter.Traduccion("MsgUnableToLoadIHFFile"),
                                        UITextLookupConverter.Traduccion("Warning"), System.Windows.MessageBoxButton.OK);
                        CentralConsoleAndErrorManager.ThrowErrorDeveloper("Invalid ihf file. Family name in HwLibrary does not correspond to the folder family name. Name in HwLibrary: " + selectedFamilyInfo.modelInfo.ihfFileName);
                        return;
                    }
                }
                // In common-file mode this is the only place _selectedIEDFam is set.
                if (comboItem.Tag is IEDFamily)
                {
                    _selectedIEDFam = comboItem.Tag as IEDFamily;
                }
                // Limits further typing to the family's model length.
                ModelTextBox.MaxLength = _selectedIEDFam.modelDef.len;

                FillGridBasedOnFamilyModel(_selectedIEDFam);
                FilterLatestSelectedModels(_lastSelectedModels, _selectedIEDFam.type, _selectedIEDFam.name);

            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("ComboFamily_SelectionChanged exception: " + ex.Message);
            }
        }

        /// <summary>
        /// While open, each option shows its value, a tab and its description, cut to 80 characters
        /// per line, with " (*)" added to masked options. The current index is saved and the
        /// selection cleared first; clearing raises ComboModelComponent_SelectionChanged with no
        /// item, which empties the row description.
        /// </summary>
        private void cboxModelToken_DropDownOpened(object sender, EventArgs e)
        {
            try
            {
                ComboBox comboSelector = (sender as ComboBox);
                idxSelectedItemComboBoxToken = comboSelector.SelectedIndex;
                comboSelector.SelectedIndex = -1;

                // Red colouring from a failed mask is removed while the list is open.
                comboSelector.Foreground = Brushes.Black;

                for (int opc = 0; opc < comboSelector.Items.Count; opc++)
                {
                    if ((comboSelector.Items[opc] as ComboBoxItem).Tag is OptionChars)
                    {
                        OptionChars opInfo = (comboSelector.Items[opc] as ComboBoxItem).Tag as OptionChars;
                        if (string.IsNullOrEmpty(opInfo.desc))
                        {
                            (comboSelector.Items[opc] as ComboBoxItem).Content = opInfo.Value;
                        }
                        else
                        {
                            string txt = UITextLookupConverter.Traduccion(opInfo.desc).Replace(Constants.TabString, TxtReplacementForTab);
                            if (txt.Contains(Constants.NewLineString))
                            {
                                (comboSelector.Items[opc] as ComboBoxItem).Content = adjustMultiline4ComboBox(opInfo.Value.ToString(), txt);
                            }
                            else
                            {
                                (comboSelector.Items[opc] as ComboBoxItem).Content = adjustMono4ComboBox(opInfo.Value.ToString(), txt);
                            }
                        }
                        if (!string.IsNullOrEmpty(opInfo.modelmask))
                        {
                            ComboBoxItem cbo = comboSelector.Items[opc] as ComboBoxItem;
                            cbo.Content = cbo.Content?.ToString() + WarningTxtAtTooltip;
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("cboxModelToken_DropDownOpened exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Puts back the bare values and, if no option was picked while open, restores the index
        /// saved on opening.
        /// </summary>
        private void cboxModelToken_DropDownClosed(object sender, EventArgs e)
        {
            ComboBox comboSelector = (sender as ComboBox);
            ContractCombobox(comboSelector);
            if ((comboSelector.SelectedIndex == -1) && (idxSelectedItemComboBoxToken != -1))
            {
                comboSelector.SelectedIndex = idxSelectedItemComboBoxToken;
            }
        }



        /// <summary>
        /// Shows the chosen option's description in the row's TextBlock, contracts item content
        /// back to values so the selection holds plain code characters, records the index, and
        /// rebuilds the model text unless ProccessModelData is driving the change. With no
        /// selection it only empties the description.
        /// </summary>
        private void ComboModelComponent_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ComboBox comboSelector = (sender as ComboBox);
                TextBlock txt = comboSelector.Tag as TextBlock;
                if (comboSelector != null)
                {
                    ComboBoxItem combi = (ComboBoxItem)comboSelector.SelectedItem;
                    if (combi != null)
                    {
                        OptionChars opInfo = combi.Tag as OptionChars;

                        if (txt != null)
                        {
                            txt.Text = UITextLookupConverter.Traduccion(opInfo.desc).Replace(Constants.TabString, TxtReplacementForTab);
                            ContractCombobox(comboSelector);
                            // Saving here means a later drop-down close without a choice falls
                            // back to this selection.
                            idxSelectedItemComboBoxToken = comboSelector.SelectedIndex;

                            if (!manualEditing)
                            {
                                UpdateModelData();
                            }
                        }
                    }
                    else
                    {
                        txt.Text = "";
                    }
                }
            }
            catch(Exception ex)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("ComboModelComponent_SelectionChanged exception: " + ex.Message);
            }
        }



        private void ComboRecently_DropDownOpened(object sender, EventArgs e)
        {
            ComboBox comboSelector = (sender as ComboBox);
            for (int i = 0; i < comboSelector.Items.Count; i++)
            {
            }
        }

        /// <summary>
        /// Replays a recent choice: selects the matching device, which refills the families; then
        /// the matching family, which rebuilds the grid; then a matching version if listed; finally
        /// writes the model code into the text box. If the device is not listed nothing else
        /// changes. Name comparisons are case-sensitive.
        /// </summary>
        private void ComboLast_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((sender as ComboBox).SelectedItem is ComboBoxItem == false)
            {
                return;
            }
            bool found = false;      
            try
            {
                ComboBoxItem lastSel = (sender as ComboBox).SelectedItem as ComboBoxItem;
                for (int i = 0; i < ComboDevice.Items.Count; i++)
                {
                    if (string.Compare(ComboDevice.Items[i].ToString(), (lastSel.Tag as modelDetail).device) == 0)
                    {
                        ComboDevice.SelectedIndex = i;
                        found = true;
                        Thread.Sleep(100);
                        break;
                    }
                }
                if (!found)
                    return;

                found = false;
                for (int i = 0; i < ComboFamily.Items.Count; i++)
                {
                    if (string.Compare((ComboFamily.Items[i] as ComboBoxItem).Content.ToString(), (lastSel.Tag as modelDetail).family) == 0)
                    {
                        ComboFamily.SelectedIndex = i;
                        found = true;
                        Thread.Sleep(100);
                        Grid4Selectors.UpdateLayout();
                        break;
                    }
                }
                for (int i = 0; i < ComboVers.Items.Count; i++)
                {
                    if (string.Compare(ComboVers.Items[i].ToString(), (lastSel.Tag as modelDetail).version) == 0)
                    {
                        ComboVers.SelectedIndex = i;
                        Thread.Sleep(200);
                        break;
                    }
                }
                // Setting the text last lets ProccessModelData fill the new grid's selectors from
                // the saved code.
                ModelTextBox.Text = lastSel.Content.ToString();
            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("ComboLast_SelectionChanged exception: " + ex.Message);
            }
        }

        #endregion

            #region buttons
        /// <summary>
        /// Sets the dialog result before closing and stores the device, family, model and version
        /// shown in the boxes as the latest recent selection.
        /// </summary>
        private void BUT_OK_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            DialogResult = true;
            LastSelectedModels.ManageLastSelectedModels(ComboDevice.SelectionBoxItem.ToString(), ComboFamily.SelectionBoxItem.ToString(), ModelTextBox.Text, ComboVers.SelectionBoxItem.ToString());
            this.Close();
        }

        private void BUT_Cancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            DialogResult = false;
            this.Close();
        }

        /// <summary>
        /// Reacts only to double clicks; the icon's Tag holds the token index set when the grid was
        /// built.
        /// </summary>
        private void img_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                Image senderElement = (sender as Image);
                if (senderElement.Tag != null)
                {
                    string str = senderElement.Tag.ToString();
                }
            }
        }
        #endregion

        /// <summary>
        /// Each call hands the current IHF data to ProccessModelData, which returns early while the
        /// model text is unchanged.
        /// </summary>
        private void Model_LayoutUpdated(object sender, EventArgs e)
        {
            ProccessModelData(_ihfData);
        }

        /// <summary>
        /// Only an OK result writes the chosen file into the path box; cancelling keeps the current
        /// path.
        /// </summary>
        private void BotCarpeta_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            //boton que muestra el file Dialog
            System.Windows.Forms.OpenFileDialog abrirArchivo = new System.Windows.Forms.OpenFileDialog();
            System.Windows.Forms.DialogResult result = abrirArchivo.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                this.CajaRuta.Text = abrirArchivo.FileName;
            }

        }

        private void CajaRuta_TextChanged(object sender, TextChangedEventArgs e)
        {
            //when writing the path on the box, updates for appearance or disappearance
            if (sender is TextBox)
            {
                // A path that names no existing file, such as one still being typed, leaves the
                // controls as they are.
                this.EnableDisableControls((sender as TextBox).Text);
            }
        }
        #region hmmmm

        /// <summary>
        /// The flag hides when true: true collapses the icon and false shows it; the tooltip is set
        /// either way, so passing null clears it.
        /// </summary>
        private void SetVisibilityAndTooltip2Image(Image img, bool hide, string tooltip)
        {
            if (img == null)
            {
                return;
            }
            if (hide)
            {
                img.Visibility = Visibility.Collapsed;
            }
            else
            {
                img.Visibility = Visibility.Visible;
            }
            img.ToolTip = tooltip;
        }


        /// <summary>
        /// Shows the done image when ok is true and the warning image otherwise, with the given
        /// tooltip.
        /// </summary>
        private void SetResultAndTooltip2Image(Image img, bool ok, string tooltip)
        {
            Uri UriImg;
            if (ok)
            { 
                UriImg = new Uri("pack://application:,,,/Cymemex.Common.ResourceLibrary;component/Resources/Images/done.gif");
            }
            else
            {
                UriImg = new Uri("pack://application:,,,/Cymemex.Common.ResourceLibrary;component/Resources/Images/Warning.png");
            }
            img.Source = CYMEMEX_HMI_ImgMngr.BitmapFromUri(UriImg);
            img.ToolTip = tooltip;
        }


        /// <summary>
        /// Puts an image back to the neutral state shown before any check ran.
        /// </summary>
        private void ClearImgAndTooltip(Image img)
        {
            Uri UriImg = new Uri("pack://application:,,,/Cymemex.Common.ResourceLibrary;component/Resources/Images/NoOrder.gif");
            img.Source = CYMEMEX_HMI_ImgMngr.BitmapFromUri(UriImg);
            img.ToolTip = null;
        }
    
        /// <summary>
        /// Clears the model text and its result image in addition to everything CleanData clears.
        /// </summary>
        private void CleanAllData()
        {
            ModelTextBox.Text = "";
            ClearImgAndTooltip(imgModel);
            CleanData();

        }

        /// <summary>
        /// Empties the file names and availability texts, resets their images and disables OK, so a
        /// newly valid model is needed before confirming.
        /// </summary>
        private void CleanData()
        { 
            IDFFileName.Text = "";
            ICDFileName.Text = "";
            HWFiles.Text = "";
            DocFiles.Text = "";
            PRPFileName.Text = "";
            ClearImgAndTooltip(imgIDFFile);
            ClearImgAndTooltip(imgICDFile);
            ClearImgAndTooltip(imgHwFiles);
            ClearImgAndTooltip(imgDocFiles);
            ClearImgAndTooltip(imgPRPFile);
            BUT_OK.IsEnabled = false;
        }

        /// <summary>
        /// Removes all token rows and links; UpdateModelData run afterwards yields empty text.
        /// </summary>
        public void ClearGrid()
        {
            Grid4Selectors.Children.Clear();
            Grid4Selectors.RowDefinitions.Clear();
            _linkGridData.Clear();
        }

        /// <summary>
        /// Hides the warning icon of every combo token; icons of fixed-label tokens are never shown
        /// by the mask check.
        /// </summary>
        private void ClearAllWarningIcons()
        {
            for (int i = 0; i < _linkGridData.Count; i++)
            {
                if (_linkGridData[i].genObj is ComboBox)
                {
                    SetVisibilityAndTooltip2Image(_linkGridData[i].icon, true, null);
                }
            }
        }

        #endregion

    }
}
