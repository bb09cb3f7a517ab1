/*
 * Builds a borderless WinForms window that loads two configuration files, shows each as an
 * owner-drawn tree side by side, and colours the differences found between them. Choosing files
 * opens the selection dialog, prepares non-.scd inputs as temporary copies through
 * ConfigInfoIntoCompareFormat, builds both trees with CreateTreeView, and runs CompareTreeView in
 * both directions so that each tree's colour map is filled. The DrawNode handlers then paint every
 * node from its map as text fragments, backgrounds and up to three status circles. Expanding,
 * collapsing or selecting in one tree repeats the same index path in the other. A
 * synchronization-point mode lets the user pick a node and compare again from it. The shared
 * working flag keeps comparisons and file tools from overlapping, and the ProgramOptions bit field
 * carries menu choices into them.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ConfigComparison
{
    public class ConfigComparisonMainWindow : Form
    {
        #region Constants
        // To move de Form in its Z axis
        private const int WM_NCHITTEST = 0x84;
        private const int HT_CLIENT = 0x1;
        private const int HT_CAPTION = 0x2;

        // For Get Mouse's resizing action
        private const int cGrip = 16; // Grip size
        private const int cCaption = 32; // Caption bar height;

        // For file creation
        private const string CONFIGURATION_FILE_1 = "ConfigurationFile1";
        private const string CONFIGURATION_FILE_2 = "ConfigurationFile2";
        private const string RESULTS_FILE_1 = "ResultsFile1";
        private const string RESULTS_FILE_2 = "ResultsFile2";

        // Internal error codes
        private const int ERROR_NOERROR = 0;
        private const int ERROR_FILE_UNREACHABLE_NOTFOUND = 1;
        private const int ERROR_INVALIDCONFIGURATIONFILE = 2;
        private const int ERROR_MODEL_NOTDATABASE = 3;
        private const int ERROR_ZIVERCOMPLUS = 4;
        private const int ERROR_ZIVERCOMPLUSMODELNOTFOUND = 5;
        private const int ERROR_INTERNALERROR = 6;
        private const int ERROR_INVALIDFILETYPE = 7;
        private const int ERROR_ZIVERCOMPLUSVERSION = 8;


        // To Export .txt file
        public const string FileExtensionsSCD = ".scd";
        public const string TEXTFONT = "Segoe UI";
        public const float TEXTSIZE = 9;

        // Node and attribute names
        public const string ACCESSPOINTnodo = "AccessPoint";
        public const string APNameattr = "apName";
        public const string ATTRIBnodo = "Attrib";
        public const string ATTRIBkey = "name";
        public const string BAYnodo = "Bay";
        public const string BDAnodo = "BDA";
        public const string CBNameattr = "cbName";
        public const string CDCattr = "cdc";
        public const string COMMUNICATIONnodo = "Communication";
        public const string COMPLEXATTRIBnodo = "ComplexAttrib";
        public const string CONDUCTINGEQMTnodo = "ConductingEquipment";
        public const string ConnectedAPnodo = "ConnectedAP";
        public const string CONNECTIVITYnodo = "ConnectivityNode";
        public const string CONFIGTOCOMPARENodo = "ConfigToCompare";
        public const string CONSTRAINTNodo = "constraint";
        public const string CTRLCONFIGnodo = "CtrlConfig";
        public const string DAnodo = "DA";
        public const string DAInodo = "DAI";
        public const string DATASETnodo = "DataSet";
        public const string DATATYPETEMPLATESnodo = "DataTypeTemplates";
        public const string DATYPEnodo = "DAType";
        public const string DESCattr = "desc";
        public const string DOInodo = "DOI";
        public const string DOnodo = "DO";
        public const string DONAMEattr = "doName";
        public const string DOTYPEnodo = "DOType";
        public const string DPF = "DPF";
        public const string SoE_FR = "SoE-FR";
        public const string DPFROLESnodo = "Role";
        public const string DPFSETTINGSnodo = "Setting";
        public const string EmptyNode = "EMPTY";
        public const string ENUMTYPEnodo = "EnumType";
        public const string ENUMVALnodo = "EnumVal";
        public const string EXTREFnodo = "ExtRef";
        public const string FCattr = "fc";
        public const string FCDAnodo = "FCDA";
        public const string GSEnodo = "GSE";
        public const string GSECONTROLnodo = "GSEControl";
        public const string HEADERnodo = "Header";
        public const string HISTORYnodo = "History";
        public const string IEDNameattr = "iedName";
        public const string IEDnodo = "IED";
        public const string IDattr = "id";
        public const string INSTattr = "inst";
        public const string INTIDattr = "intId";
        public const string LDEVICEnodo = "LDevice";
        public const string LDInstattr = "ldInst";
        public const string LNInstattr = "lnInst";
        public const string LISTCOMPLEXnodo = "ListComplexAttrib";
        public const string LNnodo = "LN";
        public const string LN0nodo = "LN0";
        public const string LLN0class = "LLN0";
        public const string LNCLASSattr = "lnClass";
        public const string LNODEnodo = "LNode";
        public const string LNODETYPEnodo = "LNodeType";
        public const string LNTYPEattr = "lnType";
        public const string LOGCONTROLnodo = "LogControl";
        public const string LOGnodo = "Log";
        public const string NAMEattr = "name";
        public const string ORDattr = "ord";
        public const string PNodo = "P";
        public const string PARNodo = "par";
        public const string PWRTRANSFnodo = "PowerTransformer";
        public const string PREFIXattr = "prefix";
        public const string PRIVATEnodo = "Private";
        public const string P9INTIDattr = "p9:intId";
        public const string REPORTCONTROLnodo = "ReportControl";
        public const string SCLnodo = "SCL";
        public const string SERVICESnodo = "Services";
        public const string SGRPattr = "sGrp";
        public const string SUBEQUIPMENTnodo = "SubEquipment";
        public const string SUBSTATIONnodo = "Substation";
        public const string SUBNETWORKnodo = "SubNetwork";
        public const string TERMINALnodo = "Terminal";
        public const string TEXTnodo = "Text";
        public const string TRANSFWINDnodo = "TransformerWinding";
        public const string Typeattr = "type";
        public const string SETTINGSnodo = "setting";
        public const string VALORnodo = "#text:";
        public const string VOLTAGELVLnodo = "VoltageLevel";
        public const string ZIVSETTINGSnodo = "cymemex_Settings";

        // Program option flags
        public const int PARARELLDEPLOYMENT = 0x20;
        public const int REGLSTENUM = 0x01;
        public const int REGLSTDAT = 0x02;
        public const int REGLSTDOT = 0x04;
        public const int REGLSTLNT = 0x08;
        public const int REGCAMBIOSENUM = 0x10;

        // Process types
        public const string TIPO_ELIMINAATTR = "AT";
        public const string TIPO_TXTENUM = "EN";

        /// <summary>
        /// Length of the index-path array in ExpandeYFoco, so it bounds how many tree levels can be
        /// mirrored from one tree to the other.
        /// </summary>
        public const int MAX_LEVELS = 512;

        // Display in the first window
        public readonly static string[] CtrlConfigComparableAttr = { "id", "desc" }; // Only id Attribute is to be Compared

        /// <summary>
        /// Element names treated as nodes without children.
        /// </summary>
        public readonly static string[] NoChildNodes = { PRIVATEnodo, PARNodo, CONSTRAINTNodo };   // Some Nodes are not going to have childs

        // Display in the second window
        public readonly static string[] CymemexSettingsDisplayAttr = { "desc" };
        public readonly static string[] CtrlConfigDisplayAttr = { "id", "desc" };
        public readonly static string[] AttribVisibleAttr = { "id", "desc" };

        // Colours
        public static readonly Brush ColorBackgroundTipoDiferente = new SolidBrush(System.Drawing.Color.FromArgb(214, 214, 214));
        public static readonly Brush ColorBackgroundTipoFalta = new SolidBrush(System.Drawing.Color.FromArgb(255, 251, 179));
        public static readonly Brush ColorBackgroundTipoSobra = new SolidBrush(System.Drawing.Color.FromArgb(202, 255, 202));
        public static readonly Brush ColorFuenteTipoDiferente = Brushes.Red;
        public static readonly Brush ColorFuenteTipoFalta = new SolidBrush(System.Drawing.Color.FromArgb(255, 251, 179));
        public static readonly Brush ColorFuenteTipoSobra = Brushes.Blue;

        /// <summary>
        /// Static list cleared at each new file selection and before each synchronization-point
        /// comparison. Because it is static, every instance of this window shares it.
        /// </summary>
        public static System.Collections.Generic.List<ExportDiference> ExportDiffList = new System.Collections.Generic.List<ExportDiference>();

        /// <summary>
        /// Maps each status code to the translation key shown in ConfigComparisonInfoWindow when a
        /// file cannot be prepared. The Dictionary indexer throws KeyNotFoundException for a code
        /// that is not listed here.
        /// </summary>
        private static System.Collections.Generic.Dictionary<int, string> InternalErrorCode = new System.Collections.Generic.Dictionary<int, string>()
        {
            { ERROR_NOERROR, "OK" },
            { ERROR_FILE_UNREACHABLE_NOTFOUND, "FileUnreachableOrNotFound" },
            { ERROR_INVALIDCONFIGURATIONFILE, "InvalidConfigurationBinFile" },
            { ERROR_MODEL_NOTDATABASE, "ModelNotAvaialbleDatabase" },
            { ERROR_ZIVERCOMPLUS, "ZIVercomplusNotInstalled" },
            { ERROR_ZIVERCOMPLUSMODELNOTFOUND, "ModelPrpNotFoundZivercomPlus" },
            { ERROR_INTERNALERROR, "InternalError" },
            { ERROR_INVALIDFILETYPE, "InvalidFileType" },
            { ERROR_ZIVERCOMPLUSVERSION, "ZIVercomplusVersionNotSupportsIntelliTool" } };

        // Global variables
        private ConfigComparisonFileSelection ccFS;
        private ConfigComparisonLoadWindow ccLW;

        private System.Collections.Generic.List<Difference> ListaDifs1 = new System.Collections.Generic.List<Difference>();
        private System.Collections.Generic.List<Difference> ListaDifs2 = new System.Collections.Generic.List<Difference>();

        // Objects to create Trees
        private CreateTreeView creatviewA;
        private CreateTreeView creatviewB;

        /// <summary>
        /// Colour maps, one per tree: A for treeViewConf1 and B for treeViewConf2. Each node that
        /// has differences maps to the fragments, brushes and circles that DrawTreeNode paints for
        /// it. A node with no entry is drawn in plain black. CompareConfigFiles clears both maps
        /// before comparing.
        /// </summary>
        public System.Collections.Generic.Dictionary<TreeNode, System.Collections.Generic.List<TreeNodeColorFragment>> treeANodeColorSwitches =
            new System.Collections.Generic.Dictionary<TreeNode, System.Collections.Generic.List<TreeNodeColorFragment>>();
        public System.Collections.Generic.Dictionary<TreeNode, System.Collections.Generic.List<TreeNodeColorFragment>> treeBNodeColorSwitches =
            new System.Collections.Generic.Dictionary<TreeNode, System.Collections.Generic.List<TreeNodeColorFragment>>();

        // Synchronization Point main view related attributes
        public System.Collections.Generic.Dictionary<TreeNode, System.Collections.Generic.List<TreeNodeColorFragment>> treeANodeColorSwitchesSync =
            new System.Collections.Generic.Dictionary<TreeNode, System.Collections.Generic.List<TreeNodeColorFragment>>();
        public System.Collections.Generic.Dictionary<TreeNode, System.Collections.Generic.List<TreeNodeColorFragment>> treeBNodeColorSwitchesSync =
            new System.Collections.Generic.Dictionary<TreeNode, System.Collections.Generic.List<TreeNodeColorFragment>>();
        /// <summary>
        /// Two-level string-keyed maps of DOI lists for file 1 and file 2. Each is replaced by the
        /// builder's ldLnDoiDictionaryList every time CreateCIDTreeView successfully builds that
        /// file's tree.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<DOI>>> ldLnDoiDictionaryList1 =
            new System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<DOI>>>();
        public System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<DOI>>> ldLnDoiDictionaryList2 =
            new System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<DOI>>>();
        
        /// <summary>
        /// The two trees are created here rather than in InitializeComponent. The constructor sets
        /// them to owner-draw, wires their events and places them in panelConf1 and panelConf2.
        /// </summary>
        public CymemexTreeView treeViewConf1 = new CymemexTreeView();
        public CymemexTreeView treeViewConf2 = new CymemexTreeView();
        /// <summary>
        /// FullPath of the node the user chose in tree 1 while picking a synchronization point. An
        /// empty value means no valid point, and CompareConfigFiles passes an empty string so the
        /// comparison starts from the roots.
        /// </summary>
        public string selectedSyncFullPath = string.Empty;

        /// <summary>
        /// Holds the bits REGLSTENUM, REGLSTDAT, REGLSTDOT, REGLSTLNT, REGCAMBIOSENUM and
        /// PARARELLDEPLOYMENT.
        /// </summary>
        private Int32 ProgramOptions; // Bits flags in OR
        /// <summary>
        /// Re-entry guard. Comparisons and the file tools set it while they run, and they, like the
        /// both-trees reload, do nothing when it is already set.
        /// </summary>
        private bool working = false;

        // Execution Parameteres
        private string mainFileConfigurationPath1;
        private string mainFileConfigurationPath2;
        /// <summary>
        /// Copied from the selection dialog and passed to every CreateTreeView. When true,
        /// CompareConfigFiles also calls ReorganizeDynamicModellingSections after building both
        /// trees.
        /// </summary>
        private bool cymemexIdentifiers;

        /// <summary>
        /// MoviendoTViewA and MoviendoTViewB mark the tree that is being changed in code, so the
        /// mirroring handlers do not echo that change back. TreeCIDA and TreeCIDB are set once a
        /// comparison has built both trees, which turns mirroring on. Nothing in this class sets
        /// them back to false.
        /// </summary>
        private bool MoviendoTViewA = false;
        private bool MoviendoTViewB = false;
        private bool TreeCIDA = false;
        private bool TreeCIDB = false;

        /// <summary>
        /// Pixels subtracted from the x position of every rectangle and string drawn by DrawRect
        /// and DrawText. All custom painting therefore starts 20 pixels left of the node bounds
        /// that the tree reports.
        /// </summary>
        public int indentCompensator = 20;

        // Editor de-synchronization points selection flag
        private bool selectedSynchronizationPoint = false;
        #endregion

        #region Constructor
        /// <summary>
        /// Builds the designer controls, then sets option bits from the initial menu checks,
        /// translates each caption with UITextLookupConverter.Traduccion, applies the shared font,
        /// and creates the two owner-drawn trees. RecalculaTodasNingunaLista runs while
        /// ProgramOptions is still 0, so the no-list item starts checked. The parallel-deployment
        /// item is checked in InitializeComponent, so PARARELLDEPLOYMENT (0x20) starts set.
        /// </summary>
        public ConfigComparisonMainWindow()
        {
            InitializeComponent();

            RecalculaTodasNingunaLista();

            if (this.MenuItemOptionsParalellDep.Checked)
            {
                this.ProgramOptions |= PARARELLDEPLOYMENT;
            }
            else
            {
                this.ProgramOptions &= ~(PARARELLDEPLOYMENT);
            }

            LabelTitleComp.Text = Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("LabelTitleComp");

            // Labels
            LabelConfView1.Text = Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("LabelConfView1");
            LabelConfView2.Text = Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("LabelConfView2");

            // Menu Actions
            MenuItemActions.Text = Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("MenuItemActions");
            MenuItemActionsCompare.Text = Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("MenuItemActionsCompare");
            MenuItemActionsCreateReport.Text = Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("MenuItemActionsCreateReport");
            MenuItemActionsDelValkind.Text = Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("MenuItemActionsDelValkind");
            MenuItemActionsDelValkindOnly1.Text = Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("MenuItemActionsDelValkindOnly1");
            MenuItemActionsDelValkindOnly2.Text = Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("MenuItemActionsDelValkindOnly2");
            MenuItemActionsOrd.Text = Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("MenuItemActionsOrd");
            MenuItemActionsOrdOnly1.Text = Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("MenuItemActionsOrdOnly1");
            MenuItemActionsOrdOnly2.Text = Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("MenuItemActionsOrdOnly2");
            MenuItemActionsResizeWd.Text = Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("MenuItemActionsResizeWd");
            MenuItemActionsTreeReload.Text = Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("MenuItemActionsTreeReload");
            MenuItemActionsTreeReloadBoth.Text = Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("MenuItemActionsTreeReloadBoth");
            MenuItemActionsTreeReloadOnly1.Text = Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("MenuItemActionsTreeReloadOnly1");
            MenuItemActionsTreeReloadOnly2.Text = Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("MenuItemActionsTreeReloadOnly2");

            // Menu File 
            MenuItemFile.Text = Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("MenuItemFile");
            MenuItemFileExport.Text = Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("MenuItemFileExport");
            MenuItemFileSelect.Text = Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("MenuItemFileSelect");

            // Menu Options
            MenuItemOptions.Text = Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("MenuItemOptions");
            MenuItemOptionsParalellDep.Text = Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("MenuItemOptionsParalellDep");
            MenuItemOptionsRegister.Text = Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("MenuItemOptionsRegister");
            MenuItemOptionsRegisterAllList.Text = Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("MenuItemOptionsRegisterAllList");
            MenuItemOptionsRegisterChanges.Text = Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("MenuItemOptionsRegisterChanges");
            MenuItemOptionsRegisterNoList.Text = Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("MenuItemOptionsRegisterNoList");
            MenuItemOptionsSelectList.Text = Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("MenuItemOptionsSelectList");
            MenuItemOptionsSelectListListed.Text = Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("MenuItemOptionsSelectListListed");
            MenuItemOptionsSelectListListedDATypes.Text = Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("MenuItemOptionsSelectListListedDATypes");
            MenuItemOptionsSelectListListeddDoTypes.Text = Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("MenuItemOptionsSelectListListeddDoTypes");
            MenuItemOptionsSelectListListedlNode.Text = Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("MenuItemOptionsSelectListListedlNode");

            // Menu Tools
            MenuItemTools.Text = Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("MenuItemTools");
            MenuItemToolsSynch.Text = Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("MenuItemToolsSynch");

            // Buttons of the window
            BtnAccept.Text = Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("Accept");
            BtnCancel.Text = Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("Cancel");

            // Setting font fot te Labels
            LabelTitleComp.Font = new System.Drawing.Font(TEXTFONT, TEXTSIZE);
            LabelConfView1.Font = new System.Drawing.Font(TEXTFONT, TEXTSIZE);
            LabelConfView2.Font = new System.Drawing.Font(TEXTFONT, TEXTSIZE);

            // Menu Actions
            MenuItemActions.Font = new System.Drawing.Font(TEXTFONT, TEXTSIZE);
            MenuItemActionsCompare.Font = new System.Drawing.Font(TEXTFONT, TEXTSIZE);
            MenuItemActionsCreateReport.Font = new System.Drawing.Font(TEXTFONT, TEXTSIZE);
            MenuItemActionsDelValkind.Font = new System.Drawing.Font(TEXTFONT, TEXTSIZE);
            MenuItemActionsDelValkindOnly1.Font = new System.Drawing.Font(TEXTFONT, TEXTSIZE);
            MenuItemActionsDelValkindOnly2.Font = new System.Drawing.Font(TEXTFONT, TEXTSIZE);
            MenuItemActionsOrd.Font = new System.Drawing.Font(TEXTFONT, TEXTSIZE);
            MenuItemActionsOrdOnly1.Font = new System.Drawing.Font(TEXTFONT, TEXTSIZE);
            MenuItemActionsOrdOnly2.Font = new System.Drawing.Font(TEXTFONT, TEXTSIZE);
            MenuItemActionsResizeWd.Font = new System.Drawing.Font(TEXTFONT, TEXTSIZE);
            MenuItemActionsTreeReload.Font = new System.Drawing.Font(TEXTFONT, TEXTSIZE);
            MenuItemActionsTreeReloadBoth.Font = new System.Drawing.Font(TEXTFONT, TEXTSIZE);
            MenuItemActionsTreeReloadOnly1.Font = new System.Drawing.Font(TEXTFONT, TEXTSIZE);
            MenuItemActionsTreeReloadOnly2.Font = new System.Drawing.Font(TEXTFONT, TEXTSIZE);

            // Menu File 
            MenuItemFile.Font = new System.Drawing.Font(TEXTFONT, TEXTSIZE);
            MenuItemFileExport.Font = new System.Drawing.Font(TEXTFONT, TEXTSIZE);
            MenuItemFileSelect.Font = new System.Drawing.Font(TEXTFONT, TEXTSIZE);

            // Menu Options
            MenuItemOptions.Font = new System.Drawing.Font(TEXTFONT, TEXTSIZE);
            MenuItemOptionsParalellDep.Font = new System.Drawing.Font(TEXTFONT, TEXTSIZE);
            MenuItemOptionsRegister.Font = new System.Drawing.Font(TEXTFONT, TEXTSIZE);
            MenuItemOptionsRegisterAllList.Font = new System.Drawing.Font(TEXTFONT, TEXTSIZE);
            MenuItemOptionsRegisterChanges.Font = new System.Drawing.Font(TEXTFONT, TEXTSIZE);
            MenuItemOptionsRegisterNoList.Font = new System.Drawing.Font(TEXTFONT, TEXTSIZE);
            MenuItemOptionsSelectList.Font = new System.Drawing.Font(TEXTFONT, TEXTSIZE);
            MenuItemOptionsSelectListListed.Font = new System.Drawing.Font(TEXTFONT, TEXTSIZE);
            MenuItemOptionsSelectListListedDATypes.Font = new System.Drawing.Font(TEXTFONT, TEXTSIZE);
            MenuItemOptionsSelectListListeddDoTypes.Font = new System.Drawing.Font(TEXTFONT, TEXTSIZE);
            MenuItemOptionsSelectListListedlNode.Font = new System.Drawing.Font(TEXTFONT, TEXTSIZE);

            // Menu Tools
            MenuItemTools.Font = new System.Drawing.Font(TEXTFONT, TEXTSIZE);
            MenuItemToolsSynch.Font = new System.Drawing.Font(TEXTFONT, TEXTSIZE);

            // Buttons of the window
            BtnAccept.Font = new System.Drawing.Font(TEXTFONT, TEXTSIZE);
            BtnCancel.Font = new System.Drawing.Font(TEXTFONT, TEXTSIZE);

            #region their configuration windows

            // Panel Conf 1
            this.treeViewConf1.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right);
            // OwnerDrawText makes the tree raise DrawNode for each node's text, which
            // treeViewConf1_DrawNode paints from colour map A. AfterExpand, AfterCollapse and
            // AfterSelect all go to one mirroring handler. The size is copied from the hosting
            // panel when this runs.
            this.treeViewConf1.DrawMode = System.Windows.Forms.TreeViewDrawMode.OwnerDrawText;
            this.treeViewConf1.Indent = 61;
            this.treeViewConf1.Name = "treeViewConf1";
            this.treeViewConf1.Size = new System.Drawing.Size(splitContainer1.Panel1.Controls["panelConf1"].Width, splitContainer1.Panel1.Controls["panelConf1"].Height);
            this.treeViewConf1.TabIndex = 0;
            this.treeViewConf1.AfterCollapse += new System.Windows.Forms.TreeViewEventHandler(this.treeViewConf1_AfterExpandOrCollapseOrSelect);
            this.treeViewConf1.AfterExpand += new System.Windows.Forms.TreeViewEventHandler(this.treeViewConf1_AfterExpandOrCollapseOrSelect);
            this.treeViewConf1.DrawNode += new System.Windows.Forms.DrawTreeNodeEventHandler(this.treeViewConf1_DrawNode);
            this.treeViewConf1.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeViewConf1_AfterExpandOrCollapseOrSelect);

            // Panel Conf 2
            this.treeViewConf2.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right);
            // Configured the same way as tree 1. Its DrawNode uses colour map B, and its mirroring
            // handler drives tree 1.
            this.treeViewConf2.DrawMode = System.Windows.Forms.TreeViewDrawMode.OwnerDrawText;
            this.treeViewConf2.Indent = 61;
            this.treeViewConf2.Margin = new System.Windows.Forms.Padding(2);
            this.treeViewConf2.Name = "treeViewConf2";
            this.treeViewConf2.Size = new System.Drawing.Size(splitContainer1.Panel2.Controls["panelConf2"].Width, splitContainer1.Panel2.Controls["panelConf2"].Height);
            this.treeViewConf2.TabIndex = 0;
            this.treeViewConf2.AfterCollapse += new System.Windows.Forms.TreeViewEventHandler(this.treeViewConf2_AfterExpandOrCollapseOrSelect);
            this.treeViewConf2.AfterExpand += new System.Windows.Forms.TreeViewEventHandler(this.treeViewConf2_AfterExpandOrCollapseOrSelect);
            this.treeViewConf2.DrawNode += new System.Windows.Forms.DrawTreeNodeEventHandler(this.treeViewConf2_DrawNode);
            this.treeViewConf2.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeViewConf2_AfterExpandOrCollapseOrSelect);

            // Add tree Views in the Main window
            this.splitContainer1.Panel1.Controls["panelConf1"].Controls.Add(this.treeViewConf1);
            this.splitContainer1.Panel2.Controls["panelConf2"].Controls.Add(this.treeViewConf2);

            // Links tree 2 to tree 1 through CymemexTreeView's own AddLinkedTreeView method.
            this.treeViewConf1.AddLinkedTreeView(this.treeViewConf2);
            #endregion

            this.ccFS = new ConfigComparisonFileSelection();
        }
        #endregion

        // ========================================================================
        // Functions used to move
        // ========================================================================
        #region Functions used to move
        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);

            // For a hit test, the default answer is computed first, and only a plain client-area
            // answer is replaced. A 10-pixel band along each edge becomes a resize border and the
            // rest becomes title bar, so the user can drag the borderless form. Windows sends this
            // message to the window under the cursor, so it only reaches the form where no child
            // control covers it.
            if (m.Msg == WM_NCHITTEST)
            { // trap hit test
                base.WndProc(ref m);
                if ((int)m.Result == HT_CLIENT)
                {
                    // LParam packs the screen cursor position, x in the low 16 bits and y in the
                    // high 16 bits, and this Point constructor unpacks it. Size stands in for the
                    // client extent because the form has no border.
                    System.Drawing.Point screenPoint = new System.Drawing.Point(m.LParam.ToInt32());
                    System.Drawing.Point clientPoint = this.PointToClient(screenPoint);

                    // Example on an 820 by 640 form: client point (5, 300) falls in the middle
                    // band with X <= 10 and returns HTLEFT. Point (400, 300) returns HT_CAPTION.
                    // Point (815, 635) has Y above 630 and X at least 810, so it returns
                    // HTBOTTOMRIGHT.
                    if (clientPoint.Y <= 10)
                    {
                        if (clientPoint.X <= 10)
                            m.Result = (IntPtr)13; //HTTOPLEFT
                        else if (clientPoint.X < (Size.Width - 10))
                            m.Result = (IntPtr)12; //HTTOP
                        else
                            m.Result = (IntPtr)14; //HTTOPRIGHT
                    }
                    else if (clientPoint.Y <= (Size.Height - 10))
                    {
                        if (clientPoint.X <= 10)
                            m.Result = (IntPtr)10; //HTLEFT
                        else if (clientPoint.X < (Size.Width - 10))
                            m.Result = (IntPtr)HT_CAPTION;
                        else
                            m.Result = (IntPtr)11; //HTRIGHT
                    }
                    else
                    {
                        if (clientPoint.X <= 10)
                            m.Result = (IntPtr)16; //HTBOTTOMLEFT
                        else if (clientPoint.X < (Size.Width - 10))
                            m.Result = (IntPtr)15; //HTBOTTOM
                        else
                            m.Result = (IntPtr)17; //HTBOTTOMRIGHT
                    }
                }
                return;
            }
        }
        #endregion

        // ========================================================================
        // Functions used to Close and Resize the Windows
        // ========================================================================
        #region Close button functions
        /// <summary>
        /// Will close the form
        /// </summary>
        private void buttonClose_Click(System.Object sender, System.EventArgs e)
        {
            this.Close();
        }
        private void buttonClose_MouseHover(System.Object sender, System.EventArgs e)
        {
            this.ButtonClose.BackColor = Color.LightGray;
        }
        private void buttonClose_MouseLeave(System.Object sender, System.EventArgs e)
        {
            this.ButtonClose.BackColor = Color.Transparent;
        }
        #endregion

        #region Minimize buttons functions
        /// <summary>
        /// Will minimize the form
        /// </summary>
        private void btnMinimize_Click(System.Object sender, System.EventArgs e)
        {
            this.WindowState = FormWindowState.Minimized;
        }
        private void btnMinimize_MouseHover(System.Object sender, System.EventArgs e)
        {
            this.btnMinimize.BackColor = Color.LightGray;
        }
        private void btnMinimize_MouseLeave(System.Object sender, System.EventArgs e)
        {
            this.btnMinimize.BackColor = Color.Transparent;
        }
        #endregion

        #region Maximize buttons functions
        /// <summary>
        /// Will maximize or restore the form
        /// </summary>
        private void btnMaximize_Click(System.Object sender, System.EventArgs e)
        {
            // Switches between maximized and normal and swaps the button image to match. The
            // maximized state shows the minimize-style images and the normal state shows the
            // maximize-style ones, the same pairing the hover handlers below use.
            if (this.WindowState == FormWindowState.Maximized)
            {
                this.WindowState = FormWindowState.Normal;
                this.btnMaximize.Image = ConfigComparison.Properties.Resources.maximizeNoHover;
            }
            else
            {
                this.WindowState = FormWindowState.Maximized;
                this.btnMaximize.Image = ConfigComparison.Properties.Resources.minimizeNoHover;
            }
        }
        private void btnMaximize_MouseHover(System.Object sender, System.EventArgs e)
        {
            if (this.WindowState == FormWindowState.Maximized)
            {
                this.btnMaximize.Image = ConfigComparison.Properties.Resources.minimizeHover;
            }
            else
            {
                this.btnMaximize.Image = ConfigComparison.Properties.Resources.maximizeHover;
            }
        }
        private void btnMaximize_MouseLeave(System.Object sender, System.EventArgs e)
        {
            if (this.WindowState == FormWindowState.Maximized)
            {
                this.btnMaximize.Image = ConfigComparison.Properties.Resources.minimizeNoHover;
            }
            else
            {
                this.btnMaximize.Image = ConfigComparison.Properties.Resources.maximizeNoHover;
            }
        }
        #endregion

        // ========================================================================
        // Report generation functions
        // ========================================================================
        #region Report Generation Main Functions
        private void itemFileSelect_Click(System.Object sender, System.EventArgs e)
        {
            // The shared export list is emptied before the dialog opens, so it is cleared even if
            // the user cancels.
            ExportDiffList.Clear();

            DialogResult rslt = this.ccFS.ShowDialog();
            if (rslt == DialogResult.OK)
            {
                Cursor.Current = Cursors.WaitCursor;

                // Open and show the Loading Window
                this.ccLW = new ConfigComparisonLoadWindow();
                this.ccLW.Show();
                ccLW.RefreshProgessBar();

                this.mainFileConfigurationPath1 = ccFS.fileConfigurationPath1;
                this.mainFileConfigurationPath2 = ccFS.fileConfigurationPath2;
                this.cymemexIdentifiers = ccFS.cymemexIdentifiers;

                //=======================================================================
                // Print path's
                //=======================================================================
                this.PrintFileConfigurationPath1(this.mainFileConfigurationPath1);
                this.PrintFileConfigurationPath2(this.mainFileConfigurationPath2);

                //=======================================================================
                // If it is a .scd file we do not need to procees it
                //=======================================================================
                if (!FileExtensionsSCD.Equals(Path.GetExtension(this.mainFileConfigurationPath1)))
                {
                    // Comienza a mostrar la ventana barra de progreso
                    ccLW.Controls["panel1"].Controls["LabelLoadProgress"].Text = Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("PrepareFile") + " - 1...";

                    int res1 = PrepareConfigurationFile(this.mainFileConfigurationPath1, CONFIGURATION_FILE_1, RESULTS_FILE_1, false);
                    ccLW.RefreshProgessBar();
                    // On success the working path switches to the temporary copy. On failure, the
                    // code's translated text is shown in a modal info window. The loading window
                    // and this main window are then closed, and the run stops before any tree is
                    // built.
                    if (res1 == ERROR_NOERROR)
                    {
                        this.mainFileConfigurationPath1 = Cymemex.Common.ResourceLibrary.GlobalVariables.IToolComparisonTempFolderPath + CONFIGURATION_FILE_1;
                    }
                    else
                    {
                        ConfigComparisonInfoWindow cci = new ConfigComparisonInfoWindow();
                        cci.Controls["panelInfo"].Controls["lblInfoMessage"].Text = Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion(InternalErrorCode[res1]);
                        cci.ShowDialog();

                        this.ccLW.Close();
                        this.Close();

                        return;
                    }

                    // Comienza a mostrar la ventana barra de progreso
                    ccLW.Controls["panel1"].Controls["LabelLoadProgress"].Text = Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("PrepareFile") + " - 2...";

                    int res2 = PrepareConfigurationFile(this.mainFileConfigurationPath2, CONFIGURATION_FILE_2, RESULTS_FILE_2, false);
                    ccLW.RefreshProgessBar();
                    // Same handling for the second file. A failure here also closes the main
                    // window, even though the first file was already prepared.
                    if (res2 == ERROR_NOERROR)
                    {
                        this.mainFileConfigurationPath2 = Cymemex.Common.ResourceLibrary.GlobalVariables.IToolComparisonTempFolderPath + CONFIGURATION_FILE_2;
                    }
                    else
                    {
                        ConfigComparisonInfoWindow cci = new ConfigComparisonInfoWindow();
                        cci.Controls["panelInfo"].Controls["lblInfoMessage"].Text = Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion(InternalErrorCode[res2]);
                        cci.ShowDialog();

                        this.ccLW.Close();
                        this.Close();

                        return;
                    }

                }
                else
                {
                    ccLW.RefreshProgessBar();
                    ccLW.Controls["panel1"].Controls["LabelLoadProgress"].Text = Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("LoadFiles");
                    ccLW.RefreshProgessBar();
                }

                this.cymemexIdentifiers = ccFS.cymemexIdentifiers;

                // The trees are built and compared while the loading window is still open. The
                // window is closed only after the final progress text has been set.
                CompareConfigFiles();

                ccLW.Controls["panel1"].Controls["LabelLoadProgress"].Text = Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("EndComparisonProcess");
                ccLW.FinishProgessBar();
                ccLW.Close();

                Cursor.Current = Cursors.Default;
            }
        }
        #endregion

        // ========================================================================
        // Program Options and more general Administration Functions
        // ========================================================================
        #region Main Operations onClick Evet Actions
        private void ConfigComparisonMainWindow_KeyDown(System.Object sender, KeyEventArgs e)
        {
            // Control + Alt + A => Show Internal Actions
            if (e.Control && e.Alt && e.KeyCode == Keys.A)
            {
                // Ctrl+Alt+A reveals or hides the Actions and Options menus. The two menus are
                // toggled independently, but both start hidden, so they appear and disappear
                // together. KeyPreview on the form lets this fire even when a tree has focus.
                if (MenuItemActions.Visible == true)
                {
                    MenuItemActions.Visible = false;
                }
                else
                {
                    MenuItemActions.Visible = true;
                }

                if (MenuItemOptions.Visible == true)
                {
                    MenuItemOptions.Visible = false;
                }
                else
                {
                    MenuItemOptions.Visible = true;
                }
            }
        }

        /// <summary>
        /// Parallel Tree Deployment Option
        /// </summary>
        private void MenuItemOptionsParalellDep_Click(System.Object sender, System.EventArgs e)
        {
            // Toggles the menu check and the PARARELLDEPLOYMENT bit together. The bit is read by
            // the mirroring handlers right away and by CompareTreeView on the next comparison.
            if (this.MenuItemOptionsParalellDep.Checked == true)
            {
                this.MenuItemOptionsParalellDep.Checked = false;
                this.ProgramOptions &= ~(PARARELLDEPLOYMENT);
            }
            else
            {
                this.MenuItemOptionsParalellDep.Checked = true;
                this.ProgramOptions |= PARARELLDEPLOYMENT;
            }

        }

        /// <summary>
        /// Standard envent handler for enumerated report generation
        /// </summary>
        private void MenuItemOptionsRegisterAllList_Click(System.Object sender, System.EventArgs e)
        {
            // Acts only when "all lists" is not already checked. It sets the four list bits, and
            // the recalculation then checks every sub-item and unchecks "no list".
            if (this.MenuItemOptionsRegisterAllList.Checked == false)
            {
                this.ProgramOptions |= REGLSTENUM;
                this.ProgramOptions |= REGLSTDAT;
                this.ProgramOptions |= REGLSTDOT;
                this.ProgramOptions |= REGLSTLNT;

                RecalculaTodasNingunaLista();
            }
        }

        /// <summary>
        /// Do not print lists option ! , this option exclude any other selction
        /// </summary>
        private void MenuItemOptionsRegisterNoList_Click(System.Object sender, System.EventArgs e)
        {
            // The reverse of the all-lists handler. It clears the four list bits so the
            // recalculation checks "no list" and unchecks every sub-item.
            if (this.MenuItemOptionsRegisterNoList.Checked == false)
            {
                this.ProgramOptions &= ~(REGLSTENUM);
                this.ProgramOptions &= ~(REGLSTDAT);
                this.ProgramOptions &= ~(REGLSTDOT);
                this.ProgramOptions &= ~(REGLSTLNT);

                RecalculaTodasNingunaLista();
            }            
        }
        
        private void MenuItemOptionsRegisterChanges_Click(System.Object sender, System.EventArgs e)
        {
            // REGCAMBIOSENUM lies outside the list mask, so this handler changes only its own
            // check and bit and does not recalculate the list menus.
            if (this.MenuItemOptionsRegisterChanges.Checked == true)
            {
                this.MenuItemOptionsRegisterChanges.Checked = false;
                this.ProgramOptions &= ~(REGCAMBIOSENUM);
            }
            else
            {
                this.MenuItemOptionsRegisterChanges.Checked = true;
                this.ProgramOptions |= REGCAMBIOSENUM;
            }
        }

        private void MenuItemOptionsSelectListListed_Click(System.Object sender, System.EventArgs e)
        {
            // Each sub-item handler toggles its own check and bit, then recalculates the parent
            // items. For example, checking all four sub-items one by one ends with the bits equal
            // to 0x0F, which checks "all lists".
            if (this.MenuItemOptionsSelectListListed.Checked == true)
            {
                this.MenuItemOptionsSelectListListed.Checked = false;

                this.ProgramOptions &= ~(REGLSTENUM);
            }
            else
            {
                this.MenuItemOptionsSelectListListed.Checked = true;
                this.ProgramOptions |= REGLSTENUM;
            }

            RecalculaTodasNingunaLista();
        }

        private void MenuItemOptionsSelectListListedDATypes_Click(System.Object sender, System.EventArgs e)
        {
            if (this.MenuItemOptionsSelectListListedDATypes.Checked == true)
            {
                this.MenuItemOptionsSelectListListedDATypes.Checked = false;
                this.ProgramOptions &= ~(REGLSTDAT);
            }
            else
            {
                this.MenuItemOptionsSelectListListedDATypes.Checked = true;
                this.ProgramOptions |= REGLSTDAT;
            }

            RecalculaTodasNingunaLista();
        }

        private void MenuItemOptionsSelectListListedlNode_Click(System.Object sender, System.EventArgs e)
        {
            if (this.MenuItemOptionsSelectListListedlNode.Checked == true)
            {
                this.MenuItemOptionsSelectListListedlNode.Checked = false;
                this.ProgramOptions &= ~(REGLSTLNT);
            }
            else
            {
                this.MenuItemOptionsSelectListListedlNode.Checked = true;
                this.ProgramOptions |= REGLSTLNT;
            }

            RecalculaTodasNingunaLista();
        }

        private void MenuItemActionsTreeReloadBoth_Click(System.Object sender, System.EventArgs e)
        {
            // Rebuilds both trees from the current working paths without comparing. It is skipped
            // while another guarded operation runs.
            if (!working)
            {
                CreateCIDTreeView(this.mainFileConfigurationPath1, treeViewConf1, creatviewA, ref ldLnDoiDictionaryList1);
                CreateCIDTreeView(this.mainFileConfigurationPath2, treeViewConf2, creatviewB, ref ldLnDoiDictionaryList2);
            }
        }

        private void MenuItemActionsTreeReloadOnly1_Click(System.Object sender, System.EventArgs e)
        {
            ProcesoCargarArbol(ArbolPedido.Arbol_A);
        }

        private void MenuItemActionsTreeReloadOnly2_Click(System.Object sender, System.EventArgs e)
        {
            ProcesoCargarArbol(ArbolPedido.Arbol_B);
        }

        private void MenuItemActionsOrdOnly1_Click(System.Object sender, System.EventArgs e)
        {
            // Runs the enumeration tool on the current working path, which is the temporary copy
            // after a prepared selection.
            ProcesoToolEnum(this.mainFileConfigurationPath1);
        }

        private void MenuItemActionsOrdOnly2_Click(System.Object sender, System.EventArgs e)
        {
            ProcesoToolEnum(this.mainFileConfigurationPath2);
        }

        private void MenuItemActionsDelValkindOnly1_Click(System.Object sender, System.EventArgs e)
        {
            // Runs the valKind removal on the current working path for file 1. The handler for
            // file 2 does the same with its own path.
            ProcesoEliminaValKind(this.mainFileConfigurationPath1);
        }

        private void MenuItemActionsDelValkindOnly2_Click(System.Object sender, System.EventArgs e)
        {
            ProcesoEliminaValKind(this.mainFileConfigurationPath2);
        }

        private void MenuItemActionsResizeWd_Click(System.Object sender, System.EventArgs e)
        {
        }

        private void MenuItemActionsCompare_Click(System.Object sender, System.EventArgs e)
        {
            // CompareConfigFiles writes into ccLW, so a loading window is created first. The
            // export list is not cleared here.
            this.ccLW = new ConfigComparisonLoadWindow();
            this.ccLW.Show();
            CompareConfigFiles();
            this.ccLW.Close();
        }

        #endregion

        #region Button Actions
        private void BtnAccept_Click(object sender, EventArgs e)
        {
            // Should compre the configurations only if the select point was valid
            if (!string.IsNullOrEmpty(this.selectedSyncFullPath))
            {
                // A non-empty path means ExpandeYFoco accepted a node while selection mode was on.
                // The comparison then starts from that node, and selection mode ends.
                CompareConfigFilesSelectedNodeTree();

                this.selectedSynchronizationPoint = false;
                this.MainmenuStrip.Enabled = true;
                this.selectedSyncFullPath = string.Empty;
            }

            // In any case close the window
            if (string.IsNullOrEmpty(this.selectedSyncFullPath))
            {
                // This test sees the value after the branch above has emptied the path, so the
                // selection UI is closed after every click, whether or not a comparison ran.
                panel1.Cursor = Cursors.Default;

                // Close the selection window
                this.BtnAccept.Enabled = false;
                this.BtnCancel.Enabled = false;

                this.BtnAccept.Visible = false;
                this.BtnCancel.Visible = false;

                this.treeViewConf1.BackColor = System.Drawing.SystemColors.Window;
                this.treeViewConf2.BackColor = System.Drawing.SystemColors.Window;
                this.selectedSynchronizationPoint = false;
                this.MainmenuStrip.Enabled = true;
                this.selectedSyncFullPath = string.Empty;
            }
        }

        private void BtnCancel_Click(object sender, EventArgs e)
        {
            // Close the selection Window
            if (this.selectedSynchronizationPoint)
            {
                // Leaves selection mode without comparing. It has an effect only while selection
                // mode is on.
                panel1.Cursor = Cursors.Default;

                this.BtnAccept.Enabled = false;
                this.BtnCancel.Enabled = false;

                this.BtnAccept.Visible = false;
                this.BtnCancel.Visible = false;

                this.treeViewConf1.BackColor = System.Drawing.SystemColors.Window;
                this.treeViewConf2.BackColor = System.Drawing.SystemColors.Window;
                this.selectedSynchronizationPoint = false;
                this.MainmenuStrip.Enabled = true;
                this.selectedSyncFullPath = string.Empty;
            }
        }

        private void MenuItemToolsSynch_Click(object sender, EventArgs e)
        {
            // Global/general synchronization Point Flags to control selection
            if (!this.selectedSynchronizationPoint)
            {
                // Entering selection mode: the hand cursor, a greyed tree background and the
                // visible buttons mark the mode. The menu strip is disabled, so BtnAccept and
                // BtnCancel end it.
                panel1.Cursor = Cursors.Hand;

                // Open the selection window
                this.BtnCancel.Enabled = true;
                this.BtnCancel.Visible = true;
                this.BtnAccept.Enabled = true;
                this.BtnAccept.Visible = true;

                this.treeViewConf1.BackColor = System.Drawing.SystemColors.ControlLight;
                this.treeViewConf2.BackColor = System.Drawing.SystemColors.ControlLight;
                this.MainmenuStrip.Enabled = false;
                this.selectedSynchronizationPoint = true;
            }
            else
            {
                // Leaving selection mode through the menu item also discards any point that was
                // picked.
                panel1.Cursor = Cursors.Default;
                this.BtnAccept.Enabled = false;
                this.BtnCancel.Enabled = false;

                // Close the selection Window
                this.BtnAccept.Visible = false;
                this.BtnCancel.Visible = false;

                this.treeViewConf1.BackColor = System.Drawing.SystemColors.Window;
                this.treeViewConf2.BackColor = System.Drawing.SystemColors.Window;
                this.selectedSynchronizationPoint = false;
                this.MainmenuStrip.Enabled = true;
                this.selectedSyncFullPath = string.Empty;
            }
        }

        private void MenuItemFileExport_Click(object sender, EventArgs e)
        {
            // Fixed section order for the export. Under each difference class's title, a section
            // name is written only when the filter returns entries for it, followed by one printed
            // line per entry.
            System.Collections.Generic.List<string> exportDiffList1Incerted = 
                new System.Collections.Generic.List<String> { HEADERnodo, SCLnodo, ZIVSETTINGSnodo, CTRLCONFIGnodo, DPF, SoE_FR};
            SaveFileDialog exportFile = new SaveFileDialog();
            exportFile.Filter = "Text File | *.txt";

            if (exportFile.ShowDialog() == DialogResult.OK)
            {
                // The stream comes from the dialog's OpenFile. Example layout: a class title line,
                // then "Header" and its entries, then "SCL" and its entries, with empty sections
                // left out. This repeats for each value of DiffClasses.
                StreamWriter exportStreamWriter = new StreamWriter(exportFile.OpenFile());
                foreach (ExportDiference.DiffClasses diffClasses in Enum.GetValues(typeof(ExportDiference.DiffClasses)))
                {
                    exportStreamWriter.WriteLine(ExportDiference.TitleExportDiff(diffClasses));
                    foreach (string ExportDiffListAIncerted in exportDiffList1Incerted)
                    {
                        System.Collections.Generic.List<ExportDiference> exportDiferenceList = ExportDiference.FilterListExportDiff(diffClasses, ExportDiffListAIncerted);
                        if (exportDiferenceList.Count > 0)
                        {
                            exportStreamWriter.WriteLine(ExportDiffListAIncerted.ToString());
                        }
                        foreach (ExportDiference export in exportDiferenceList)
                        {
                            exportStreamWriter.WriteLine(export.Print());
                        }
                    }
                }
                exportStreamWriter.Dispose();
                exportStreamWriter.Close();
            }
        }
        #endregion

        // ========================================================================
        // Critical Auxiliar main functions
        // ========================================================================
        #region Critical Auxiliar main functions       
        /// <summary>
        /// Print Path A
        /// </summary>
        private void PrintFileConfigurationPath1(String fileConfigurationPath1)
        {
            // Builds the text "<translated LabelConfView1>: '<path>'" and uses it for the file-1
            // menu items and label. For path C:\a.cid it ends in ": 'C:\a.cid'".
            String textFileConfigurationPath1 = Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("LabelConfView1") + ": '" + fileConfigurationPath1 + "'";

            this.MenuItemActionsTreeReloadOnly1.Text = textFileConfigurationPath1;
            this.MenuItemActionsOrdOnly1.Text = textFileConfigurationPath1;
            this.MenuItemActionsDelValkindOnly1.Text = textFileConfigurationPath1;
            // Rename Text for Label
            LabelConfView1.Text = textFileConfigurationPath1;
        }

        /// <summary>
        /// Print Path B
        /// </summary>
        private void PrintFileConfigurationPath2(String fileConfigurationPath2)
        {
            String textFileConfigurationPath2 = Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("LabelConfView2") + ": '" + fileConfigurationPath2 + "'";

            this.MenuItemActionsTreeReloadOnly2.Text = textFileConfigurationPath2;
            this.MenuItemActionsOrdOnly2.Text = textFileConfigurationPath2;
            this.MenuItemActionsDelValkindOnly2.Text = textFileConfigurationPath2; // Spits path in the drop down menu
            // Rename Text for Label
            LabelConfView2.Text = textFileConfigurationPath2;
        }

        /// <summary>
        /// Function that, if necessary, convert the .CID or .SCD file into a .NET Array Compatible.
        /// </summary>
        private int PrepareConfigurationFile(String fullFileName, String newFileName, String resultFileName, Boolean clearTempCompareFolder)
        {
            int err = ERROR_NOERROR;

            // return if .SCD file
            if (FileExtensionsSCD.Equals(Path.GetExtension(fullFileName)))
            {
                Cymemex.Common.CentralError.CentralConsoleAndErrorManager.ToConsole(Environment.NewLine + Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("ErrorNoError"));
                return ERROR_NOERROR;
            }

            // ConfigInfoIntoCompareFormat receives the source path, the two fixed temp names and
            // the clear-folder flag, and returns one of the status codes above. The caller in this
            // class always passes false for the flag.
            ConfigInfoIntoCompareFormat configApartFile = new ConfigInfoIntoCompareFormat();
            err = configApartFile.GetConfigInfoInCompareFormat(fullFileName, newFileName, resultFileName, clearTempCompareFolder);

            // Each known code is logged to the console with its translated text and returned
            // unchanged, so that the caller can look it up in InternalErrorCode.
            if (err == ERROR_NOERROR)
            {
                Cymemex.Common.CentralError.CentralConsoleAndErrorManager.ToConsole(Environment.NewLine + Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("ErrorNoError"));
                return ERROR_NOERROR;
            }
            else if (err == ERROR_FILE_UNREACHABLE_NOTFOUND)
            {
                Cymemex.Common.CentralError.CentralConsoleAndErrorManager.ToConsole(Environment.NewLine + Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("FileUnreachableOrNotFound"));
                return ERROR_FILE_UNREACHABLE_NOTFOUND;
            }
            else if (err == ERROR_INVALIDCONFIGURATIONFILE)
            {
                Cymemex.Common.CentralError.CentralConsoleAndErrorManager.ToConsole(Environment.NewLine + Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("InvalidConfigurationBinFile"));
                return ERROR_INVALIDCONFIGURATIONFILE;
            }
            else if (err == ERROR_MODEL_NOTDATABASE)
            {
                Cymemex.Common.CentralError.CentralConsoleAndErrorManager.ToConsole(Environment.NewLine + Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("ModelNotAvaialbleDatabase"));
                return ERROR_MODEL_NOTDATABASE;
            }
            else if (err == ERROR_ZIVERCOMPLUS)
            {
                Cymemex.Common.CentralError.CentralConsoleAndErrorManager.ToConsole(Environment.NewLine + Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("ZIVercomplusNotInstalled"));
                return ERROR_ZIVERCOMPLUS;
            }
            else if (err == ERROR_ZIVERCOMPLUSMODELNOTFOUND)
            {
                Cymemex.Common.CentralError.CentralConsoleAndErrorManager.ToConsole(Environment.NewLine + Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("ZIVercomplusNotInstalled"));
                return ERROR_ZIVERCOMPLUSMODELNOTFOUND;
            }
            else if (err == ERROR_INTERNALERROR)
            {
                Cymemex.Common.CentralError.CentralConsoleAndErrorManager.ToConsole(Environment.NewLine + Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("InternalError"));
                return ERROR_INTERNALERROR;
            }
            else if (err == ERROR_INVALIDFILETYPE)
            {
                Cymemex.Common.CentralError.CentralConsoleAndErrorManager.ToConsole(Environment.NewLine + Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("InvalidFileType"));
                return ERROR_INVALIDFILETYPE;
            }
            if (err == ERROR_ZIVERCOMPLUSVERSION)
            {
                Cymemex.Common.CentralError.CentralConsoleAndErrorManager.ToConsole(Environment.NewLine + Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("ErrorVersionZIVercomplus"));
                return ERROR_ZIVERCOMPLUSVERSION;
            }
			
			// A code outside the known set is logged with the "ErrorNoDefined" text and still
			// returned as it is.
			Cymemex.Common.CentralError.CentralConsoleAndErrorManager.ToConsole(Environment.NewLine + Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("ErrorNoDefined"));
			return (err);
        }

        /// <summary>
        /// The main function to compare all the information
        /// </summary>
        private void CompareConfigFiles()
        {
            if (!working)
            {
                // Setting both TreeCID flags here turns on tree mirroring from this point onward.
                this.working = true;
                this.TreeCIDA = true;
                this.TreeCIDB = true;

                ccLW.Controls["panel1"].Controls["LabelLoadProgress"].Text = Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("PaintTree") + " - 1...";
                CreateCIDTreeView(this.mainFileConfigurationPath1, treeViewConf1, creatviewA, ref ldLnDoiDictionaryList1);

                ccLW.RefreshProgessBar();
                ccLW.Controls["panel1"].Controls["LabelLoadProgress"].Text = Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("PaintTree") + " - 2...";

                CreateCIDTreeView(this.mainFileConfigurationPath2, treeViewConf2, creatviewB, ref ldLnDoiDictionaryList2);

                ccLW.RefreshProgessBar();

                // This step runs only when the selection dialog asked for cymemex identifiers, and
                // only after both DOI maps have been refreshed by the tree builds above.
                if (cymemexIdentifiers)
                {
                    ReorganizeDynamicModellingSections(ldLnDoiDictionaryList1, ldLnDoiDictionaryList2);
                }

                // Only the parallel bit is passed, so CompareTreeView receives either 0x20 or 0
                // and none of the list-register bits.
                CompareTreeView cTViewA = new CompareTreeView(this.ProgramOptions & PARARELLDEPLOYMENT);

                // Both maps are cleared so that only this run's results are painted.
                treeANodeColorSwitches.Clear();
                treeBNodeColorSwitches.Clear();

                ccLW.Controls["panel1"].Controls["LabelLoadProgress"].Text = Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("CompreTree") + " 1 - 2...";
                
                // The first pass compares tree 1 against tree 2. The empty sync path means the
                // comparison starts from the roots. The second pass swaps both the trees and the
                // maps, so the reverse direction also records into the maps that belong to each
                // tree.
                cTViewA.ComparaTree(treeViewConf1, treeViewConf2, ref treeANodeColorSwitches, ref treeBNodeColorSwitches, string.Empty);

                ccLW.RefreshProgessBar();
                ccLW.Controls["panel1"].Controls["LabelLoadProgress"].Text = Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("CompreTree") + " 2 - 1...";

                cTViewA.ComparaTree(treeViewConf2, treeViewConf1, ref treeBNodeColorSwitches, ref treeANodeColorSwitches, string.Empty);

                ccLW.RefreshProgessBar();

                working = false;
            }
        }

        /// <summary>
        /// The main function for Node to Node Comparison
        /// </summary>
        private void CompareConfigFilesSelectedNodeTree()
        {
            // Same sequence as CompareConfigFiles, except that it runs its own loading window,
            // starts from selectedSyncFullPath, skips ReorganizeDynamicModellingSections, and does
            // not clear the colour maps before comparing.
            if (!working)
            {
                Cursor.Current = Cursors.WaitCursor;

                // Start Loading Window
                this.ccLW = new ConfigComparisonLoadWindow();
                this.ccLW.Show();
                ccLW.RefreshProgessBar();

                // Procesing in i file Sync Node
                this.working = true;
                this.TreeCIDA = true;
                this.TreeCIDB = true;

                ExportDiffList.Clear();

                ccLW.Controls["panel1"].Controls["LabelLoadProgress"].Text = Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("PaintTree") + " - 1...";

                CreateCIDTreeView(this.mainFileConfigurationPath1, treeViewConf1, creatviewA, ref ldLnDoiDictionaryList1);

                ccLW.RefreshProgessBar();
                ccLW.Controls["panel1"].Controls["LabelLoadProgress"].Text = Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("PaintTree") + " - 2...";

                CreateCIDTreeView(this.mainFileConfigurationPath2, treeViewConf2, creatviewB, ref ldLnDoiDictionaryList2);

                ccLW.RefreshProgessBar();

                CompareTreeView cTViewA = new CompareTreeView(this.ProgramOptions & PARARELLDEPLOYMENT);

                ccLW.Controls["panel1"].Controls["LabelLoadProgress"].Text = Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("CompreTree") + " 1 - 2...";

                // Passing selectedSyncFullPath makes the comparison start at the node the user
                // accepted.
                cTViewA.ComparaTree(treeViewConf1, treeViewConf2, ref treeANodeColorSwitches, ref treeBNodeColorSwitches, this.selectedSyncFullPath);

                ccLW.RefreshProgessBar();

                // Copy of the switches of the first comparison
                treeANodeColorSwitchesSync = treeANodeColorSwitches.ToDictionary(pair => pair.Key, pair => new System.Collections.Generic.List<TreeNodeColorFragment>(pair.Value));
                treeBNodeColorSwitchesSync = treeBNodeColorSwitches.ToDictionary(pair => pair.Key, pair => new System.Collections.Generic.List<TreeNodeColorFragment>(pair.Value));

                ccLW.Controls["panel1"].Controls["LabelLoadProgress"].Text = Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("CompreTree") + " 2 - 1...";

                cTViewA.ComparaTree(treeViewConf2, treeViewConf1, ref treeBNodeColorSwitches, ref treeANodeColorSwitches, this.selectedSyncFullPath);

                ccLW.RefreshProgessBar();

                // The Painter does'nt work with 2 different pictures to paint one in each tree
                // It neds a sigle reference dictionary -> Merge dictioinaries without losing information

                // Merges Node A references >> -
                foreach (var key in treeANodeColorSwitchesSync)
                {
                    // Merge back. A key missing after the second pass is added again with its
                    // snapshot list, and a key that is present gets the snapshot fragments
                    // appended. Example: if the snapshot holds X → [f1] and the map now lacks X,
                    // the result is X → [f1]. If the map holds X → [g], the result is X → [g, f1].
                    if (!treeANodeColorSwitches.ContainsKey(key.Key))
                    {
                        treeANodeColorSwitches.Add(key.Key, key.Value);
                    }
                    else
                    {
                        foreach (var reference in treeANodeColorSwitchesSync[key.Key])
                        {
                            treeANodeColorSwitches[key.Key].Add(reference);
                        }
                    }
                }

                // Merges Node B references >> ---
                foreach (var key in treeBNodeColorSwitchesSync)
                {
                    if (!treeBNodeColorSwitches.ContainsKey(key.Key))
                    {
                        treeBNodeColorSwitches.Add(key.Key, key.Value);
                    }
                    else
                    {
                        foreach (var reference in treeBNodeColorSwitchesSync[key.Key])
                        {
                            treeBNodeColorSwitches[key.Key].Add(reference);
                        }
                    }
                }

                // Repaint Trees
                treeViewConf1.Refresh();
                treeViewConf2.Refresh();

                // Finish Work and closes Loading window
                ccLW.Controls["panel1"].Controls["LabelLoadProgress"].Text = Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("EndComparisonProcess");
                ccLW.FinishProgessBar();
                ccLW.Close();

                Cursor.Current = Cursors.Default;

                working = false;
            }
        }

        private void ReorganizeDynamicModellingSections(System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<DOI>>> ldLnDoiDictionaryList1, System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<DOI>>> ldLnDoiDictionaryList2)
        {
            System.Collections.ArrayList ldName1List = new System.Collections.ArrayList();
            System.Collections.ArrayList ldName2List = new System.Collections.ArrayList();
        }

        /// <summary>
        /// Builds the tree view of a configuration file.
        /// </summary>
        private void CreateCIDTreeView(string _cidfilename, TreeView _tview, CreateTreeView _creatview, ref System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<DOI>>> _ldLnDoiDictionaryList)
        {
            // An empty path leaves the tree and the DOI map exactly as they were.
            if (_cidfilename != "")
            {
                // A new builder is made from the file on every call, using the current
                // cymemexIdentifiers setting.
                _creatview = new CreateTreeView(_cidfilename, this.cymemexIdentifiers);

                // A non-empty GetLastError means the file could not be read into a builder. The
                // method returns before touching the tree or the map.
                if (_creatview.GetLastError() != "")
                {
                    return;
                }

                // Fills the given TreeView from the builder.
                _creatview.TreeView(_tview);

                // Through ref, the caller's DOI map field is replaced by the builder's map, not
                // merged with the old one.
                _ldLnDoiDictionaryList = _creatview.ldLnDoiDictionaryList;

                if (_creatview.GetLastError() != "")
                {
                    return;
                }
            }
        }

        private void ProcesoCargarArbol(ArbolPedido _cual)
        {
            return;
        }

        /// <summary>
        /// Replaces 'ord' by 'value' in the enumerations of the file
        /// </summary>
        private void ProcesoToolEnum(String _fileName)
        {
            bool proceso = true;

            // Does nothing while another guarded operation runs. Otherwise it holds the working
            // flag until the end.
            if (!working)
            {
                this.working = true;

                // An empty path, as before any file was selected, skips the tool but still clears
                // the working flag below.
                if (_fileName == "")
                {
                    proceso = false;
                }

                if (proceso)
                {
                    try
                    {
                        // EnumeratedText gets the current working path, which is the temporary
                        // copy after preparation. It also gets the full ProgramOptions value, so
                        // the list-register bits chosen in the Options menu reach it.
                        EnumeratedText enumtext = new EnumeratedText(_fileName, TIPO_TXTENUM, this.ProgramOptions);
                        enumtext.CambiaOrdPorValue();
                    }
                    catch (Exception)
                    {
                    }
                }

                // Any exception from the tool is swallowed above, so this line runs in every case
                // and the guard is always released.
                this.working = false;
            }
        }

        /// <summary>
        /// Removes the 'valKind' attribute from the file
        /// </summary>
        private void ProcesoEliminaValKind(String _fileName)
        {
            bool proceso = true;
            string res = "";

            // Same guard and empty-path handling as ProcesoToolEnum.
            if (!working)
            {
                this.working = true;

                if (_fileName == "")
                {
                    proceso = false;
                }

                if (proceso)
                {
                    try
                    {
                        // DeleteAttr gets the working path, TIPO_ELIMINAATTR and res by reference.
                        // It is then told to remove the attribute named valKind. Exceptions are
                        // swallowed, and the result of GetLastError is not used here.
                        DeleteAttr deleteAttr = new DeleteAttr(_fileName, TIPO_ELIMINAATTR, ref res);
                        deleteAttr.EliminaAtributo("valKind");

                        deleteAttr.GetLastError();
                    }
                    catch (Exception)
                    {
                    }
                }

                this.working = false;
            }
        }

        // Functions to check or uncheck the options
        private void RecalculaTodasNingunaLista()
        {
            // The mask of the four list bits: 0x01 + 0x02 + 0x04 + 0x08 = 0x0F.
            const Int32 REGTODASLST = REGLSTENUM + REGLSTDAT + REGLSTDOT + REGLSTLNT;

            // Three states. Example: ProgramOptions 0x20 & 0x0F = 0 checks "no list" and unchecks
            // every sub-item. 0x2F & 0x0F = 0x0F checks "all lists" and every sub-item. 0x25 &
            // 0x0F = 0x05 is partial, so only the parent "select" item is checked, and each
            // sub-item keeps the check its own click handler gave it.
            if ((this.ProgramOptions & REGTODASLST) == 0x0)
            {
                this.MenuItemOptionsRegisterNoList.Checked = true;
                this.MenuItemOptionsRegisterAllList.Checked = false;

                this.MenuItemOptionsSelectList.Checked = false;
                this.MenuItemOptionsSelectListListed.Checked = false;
                this.MenuItemOptionsSelectListListedDATypes.Checked = false;
                this.MenuItemOptionsSelectListListeddDoTypes.Checked = false;
                this.MenuItemOptionsSelectListListedlNode.Checked = false;

            }
            else if ((this.ProgramOptions & REGTODASLST) == REGTODASLST)
            {
                this.MenuItemOptionsRegisterNoList.Checked = false;
                this.MenuItemOptionsRegisterAllList.Checked = true;

                this.MenuItemOptionsSelectList.Checked = false;
                this.MenuItemOptionsSelectListListed.Checked = true;
                this.MenuItemOptionsSelectListListedDATypes.Checked = true;
                this.MenuItemOptionsSelectListListeddDoTypes.Checked = true;
                this.MenuItemOptionsSelectListListedlNode.Checked = true;
            }
            else
            {
                this.MenuItemOptionsRegisterNoList.Checked = false;
                this.MenuItemOptionsRegisterAllList.Checked = false;

                this.MenuItemOptionsSelectList.Checked = true;
            }
        }
        #endregion

        // ========================================================================
        // Visual auxiliar functions
        // ========================================================================

        #region Main Feature : Synchronized Scroll
        private void treeViewConf1_AfterExpandOrCollapseOrSelect(object sender, TreeViewEventArgs e)
        {
            // Mirroring runs only when the parallel bit is set, both trees have been built, and
            // tree 1 is not itself being driven from tree 2. MoviendoTViewB stays true while tree
            // 2 is changed, so tree 2's handler ignores the events this causes.
            if (((this.ProgramOptions & PARARELLDEPLOYMENT) != 0) && TreeCIDB && TreeCIDA && !MoviendoTViewA)
            {
                this.MoviendoTViewB = true;

                this.ExpandeYFoco(e.Node, treeViewConf2);

                this.MoviendoTViewB = false;
            }
        }

        private void treeViewConf2_AfterExpandOrCollapseOrSelect(object sender, TreeViewEventArgs e)
        {
            // The mirror image of the handler above, driving tree 1 from tree 2 under the
            // MoviendoTViewA guard.
            if (((this.ProgramOptions & PARARELLDEPLOYMENT) != 0) && TreeCIDB && TreeCIDA && !MoviendoTViewB)
            {
                this.MoviendoTViewA = true;

                this.ExpandeYFoco(e.Node, treeViewConf1);

                this.MoviendoTViewA = false;
            }
        }

        private void ExpandirNodoFromPrimero2Segundo(TreeNode n1, TreeNode n2)
        {
            // Copies the expanded or collapsed state of n1's children onto n2's children by
            // position, recursing into each expanded child. Only indices present in both are
            // touched. Example: if n1 has 3 children and n2 has 2, only indices 0 and 1 are
            // mirrored.
            if ((n1 != null) && (n2 != null))
            {
                int i = 0, n1NodeCount, n2NodeCount;

                n1NodeCount = n1.GetNodeCount(false);
                n2NodeCount = n2.GetNodeCount(false);

                for (i = 0; ((i < n1NodeCount) && (i < n2NodeCount)); i++)
                {
                    if (n1.Nodes[i].IsExpanded)
                    {
                        n2.Nodes[i].Expand();
                        ExpandirNodoFromPrimero2Segundo(n1.Nodes[i], n2.Nodes[i]);
                    }
                    else
                    {
                        n2.Nodes[i].Collapse();
                    }
                }
            }
        }

        private void ExpandeYFoco(TreeNode n1, TreeView v2)
        {
            // Collects the index path from n1 up to its root, leaf first. Example: root index 2,
            // child 0, grandchild 4 gives v1Path [4, 0, 2] with length 3. The array holds
            // MAX_LEVELS entries, and the catch below absorbs any exception raised during the
            // walk.
            int[] v1Path = new int[ConfigComparisonMainWindow.MAX_LEVELS];
            int n2PathLength = 0;

            TreeNode tmp = null;
            TreeNode n2 = null;

            for (tmp = n1; tmp != null; tmp = tmp.Parent)
            {
                v1Path[n2PathLength++] = tmp.Index;
            }

            // Recorrera el arbol en indice
            try
            {
                // en el arbol B ya no hay nodos en los path correspondientes ??
                if ((n2PathLength > 0) && (v2.Nodes.Count > v1Path[n2PathLength - 1]))
                {
                    // Starts from the root of v2 with the last stored index. The test above checks
                    // that v2 has that many roots.
                    n2 = v2.Nodes[v1Path[--n2PathLength]];

                    // Walks back down the path. When a level is missing in v2, n2 stays at the
                    // deepest node that matched while the counter still runs out. With [4, 0, 2],
                    // n2 goes to root 2, then child 0, then child 4 if it exists.
                    while ((n2PathLength > 0) && (n2PathLength < ConfigComparisonMainWindow.MAX_LEVELS) && (n2 != null))
                    {
                        --n2PathLength;

                        if (n2.GetNodeCount(false) > v1Path[n2PathLength])
                        {
                            n2 = n2.Nodes[v1Path[n2PathLength]];
                        }
                    }

                    if (n2 != null)
                    {
                        // Realiza la misma operación en el arbol lateral
                        if (n1.IsExpanded)
                        {
                            // Expanding also copies the expansion state of the whole subtree under
                            // n1 onto n2, so both sides show the same open branches.
                            n2.Expand();
                            ExpandirNodoFromPrimero2Segundo(n1, n2);
                        }
                        else
                        {
                            n2.Collapse();
                        }

                        n2.EnsureVisible();

                        // Selecting the node raises AfterSelect in v2. The other tree's handler
                        // ignores it because the Moviendo flag for this direction is set.
                        v2.SelectedNode = n2;
                    }

                    // Synchronized Points
                    if (this.selectedSynchronizationPoint)
                    {
                        // A point is accepted only when both Tags are null, or both are not
                        // EmptyNode. In that case n1's FullPath is recorded and Accept is shown.
                        // In any other case, the earlier path and button state stay as they were.
                        if (n1.Tag == null && n2.Tag == null)
                        {
                            this.selectedSyncFullPath = n1.FullPath;

                            this.BtnAccept.Enabled = true;
                            this.BtnAccept.Visible = true;
                        }
                        else if (n1.Tag.Equals(ConfigComparisonMainWindow.EmptyNode) == false &&
                            n2.Tag.Equals(ConfigComparisonMainWindow.EmptyNode) == false)
                        {
                            this.selectedSyncFullPath = n1.FullPath;

                            this.BtnAccept.Enabled = true;
                            this.BtnAccept.Visible = true;
                        }

                    }
                    else
                    {
                        // Outside selection mode, every mirrored move clears any recorded point
                        // and hides Accept.
                        this.selectedSyncFullPath = string.Empty;

                        this.BtnAccept.Enabled = false;
                        this.BtnAccept.Visible = false;
                    }

                } // cierre deifine un path valido
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region Nodes paint
        private void treeViewConf1_DrawNode(object sender, DrawTreeNodeEventArgs e)
        {
            // Nodes whose bounds are empty are not painted.
            if (e.Node.Bounds.IsEmpty)
            {
                return;
            }
            DrawTreeNode(sender, e, treeANodeColorSwitches);
        }

        private void treeViewConf2_DrawNode(object sender, DrawTreeNodeEventArgs e)
        {
            if (e.Node.Bounds.IsEmpty)
            {
                return;
            }
            DrawTreeNode(sender, e, treeBNodeColorSwitches);
        }

        private void DrawTreeNode(object sender, DrawTreeNodeEventArgs e, System.Collections.Generic.Dictionary<TreeNode, System.Collections.Generic.List<TreeNodeColorFragment>> treeNodeColorSwitches)
        {
            System.Collections.Generic.Dictionary<int, TreeNodeColorFragment> fullFragmentedText = new System.Collections.Generic.Dictionary<int, TreeNodeColorFragment>();

            // Fragments are ordered only when this node has an entry in the map. Otherwise the
            // dictionary stays empty and the plain black branch below draws the text.
            if (treeNodeColorSwitches.Count() > 0 && treeNodeColorSwitches.ContainsKey(e.Node))
            {
                fullFragmentedText = this.GetOrderedFullFragmentList(e.Node, treeNodeColorSwitches);
            }

            Brush backgroundColor = Brushes.White;

            // Selected nodes get a RoyalBlue fill and others white. The fill starts where the text
            // starts and spans the form-font width plus indentCompensator + 10. Example: Bounds.X
            // 100 and measured width 80 give a rectangle from x 80 with width 110, ending 30
            // pixels past where DrawText ends the text (80 to 160).
            if (e.Node.IsSelected)
            {
                backgroundColor = Brushes.RoyalBlue;
            }

            // Draw whole besckgorund in white or blue
            DrawRect(sender, e, 0, (int)e.Graphics.MeasureString(e.Node.Text, this.Font).Width + this.indentCompensator + 10, backgroundColor);
            
            // And then draw the diffeences 
            if (treeNodeColorSwitches.ContainsKey(e.Node))
            {
                // Fragment backgrounds are drawn first, then each fragment's text on top of them,
                // then the circles to the left of the node.
                DrawTextBackgrounds(sender, e, treeNodeColorSwitches[e.Node]);

                // Fragments are drawn in order of their starting index. Each is placed at Bounds.X
                // plus the width of the text before it, measured with the node font or else the
                // tree font. In "DOI name=Pos desc=X", "Pos" starts at index 9, right after the
                // width of "DOI name=".
                foreach (int i in fullFragmentedText.Keys.ToArray().OrderBy(i => i).ToArray())
                {
                    TreeNodeColorFragment fragments = fullFragmentedText[i];

                    Font dummyFont = e.Node.NodeFont;

                    if (dummyFont == null)
                    {
                        dummyFont = ((TreeView)sender).Font;
                    }

                    System.Drawing.SizeF dummyFontSize = e.Graphics.MeasureString(e.Node.Text.Substring(0, i), dummyFont);

                    DrawText(sender, e, fragments.cadena, fragments.fontColor, e.Bounds.X + (int)dummyFontSize.Width);
                }

                DrawColoredCircles(sender, e, treeNodeColorSwitches[e.Node]);
            }
            else
            {
                // A node without an entry is drawn as one black string.
                DrawText(sender, e, e.Node.Text, Brushes.Black, e.Bounds.X);
            }
        }

        private void DrawColoredCircles(object sender, DrawTreeNodeEventArgs e, System.Collections.Generic.List<TreeNodeColorFragment> partesAPintar)
        {
            System.Collections.Generic.Dictionary<int, CircleRepresentation> circlesToPaint = new System.Collections.Generic.Dictionary<int, CircleRepresentation>();
            // Merges the circles of every fragment into one map keyed by slot.
            circlesToPaint = this.getColoredCircles(partesAPintar);

            // use this size for DrawEllipse
            int drawedCircles = 0;
            if (circlesToPaint.Keys.Count > 0)
            {
                // Slots 2, 1 and 0 are drawn right to left, each 10 pixels further left than the
                // one before, and keys outside 0 to 2 are ignored. Example with slots {0, 2}: slot
                // 2's circle spans Bounds.X - 47 to Bounds.X - 37, and slot 0 spans Bounds.X - 57
                // to Bounds.X - 47. Each circle sits a third of the row height down, on a 10-pixel
                // background square at the same x.
                for (int i = 2; i >= 0; i--)
                {
                    if (circlesToPaint.Keys.Contains(i))
                    {
                        int rectSize = 5;
                        int circlePositionX = e.Node.Bounds.X - this.indentCompensator - 22 - (drawedCircles * (rectSize * 2)), circlePositionY = e.Node.Bounds.Y + e.Node.Bounds.Height / 3;
                        this.DrawRect(sender, e, -22 - (drawedCircles * (rectSize * 2) + rectSize), rectSize * 2, circlesToPaint[i].backgroundColor);
                        e.Graphics.FillEllipse(circlesToPaint[i].circleColor, circlePositionX - rectSize, circlePositionY, rectSize + rectSize, rectSize + rectSize);
                        drawedCircles++;
                    }
                }
            }
        }
        private System.Collections.Generic.Dictionary<int, CircleRepresentation> getColoredCircles(System.Collections.Generic.List<TreeNodeColorFragment> partesAPintar)
        {
            // When several fragments give the same slot, the first fragment in the list wins.
            System.Collections.Generic.Dictionary<int, CircleRepresentation> circlesToPaint = new System.Collections.Generic.Dictionary<int, CircleRepresentation>();

            foreach (TreeNodeColorFragment node in partesAPintar)
            {
                if (node.circleRepresentation.Count != 0)
                {
                    foreach (int key in node.circleRepresentation.Keys.ToList())
                    {
                        if (!circlesToPaint.ContainsKey(key))
                        {
                            circlesToPaint[key] = node.circleRepresentation[key];
                        }
                    }
                }
            }
            return circlesToPaint;
        }

        ///<summary>
        /// Will branch the full string in fragments and build a ordered list to paint the fragments of the string
        ///</summary>
        private System.Collections.Generic.Dictionary<int, TreeNodeColorFragment> GetOrderedFullFragmentList(TreeNode node, System.Collections.Generic.Dictionary<TreeNode, System.Collections.Generic.List<TreeNodeColorFragment>> treeNodeColorSwitches)
        {
            string[] partsToNotPaint = null;
            System.Collections.Generic.List<TreeNodeColorFragment> partesAPintar = new System.Collections.Generic.List<TreeNodeColorFragment>();
            System.Collections.Generic.Dictionary<int, TreeNodeColorFragment> fullFragmentedText = new System.Collections.Generic.Dictionary<int, TreeNodeColorFragment>();

            // Obtain the parts to be coloured
            partesAPintar = treeNodeColorSwitches[node];
            // Each coloured fragment is keyed by the first index of its text in the node text.
            // Example: for "DOI name=Pos desc=X" with fragment "Pos", the key is 9. Splitting by
            // all fragment strings then leaves "DOI name=" at 0 and " desc=X" at 12, which are
            // added below as black-on-white parts.
            System.Collections.Generic.List<string> filterToGenericStrings = new System.Collections.Generic.List<string>();
            partesAPintar.ForEach((fragment) =>
            {
                filterToGenericStrings.Add(fragment.cadena);
                fullFragmentedText[node.Text.IndexOf(fragment.cadena)] = fragment;
            });

            // Let's have the diference between the full String Node 
            // and the parts that needs to be colored
            // To include the parts that must be placed in black
            partsToNotPaint = node.Text.Split(filterToGenericStrings.ToArray(), StringSplitOptions.RemoveEmptyEntries);

            // The leftover parts get black text, a white background and no circles. Equal strings
            // resolve to the same first index, so a later entry with the same key replaces the
            // earlier one.
            for (int i = 0; i < partsToNotPaint.Length; i++)
            {
                TreeNodeColorFragment tcf;

                tcf.cadena = partsToNotPaint[i];
                tcf.fontColor = Brushes.Black;
                tcf.backgroundColor = Brushes.White;
                tcf.circleRepresentation = new System.Collections.Generic.Dictionary<int, CircleRepresentation>();

                fullFragmentedText[node.Text.IndexOf(tcf.cadena)] = tcf;
            }

            return fullFragmentedText;
        }

        private void DrawText(object sender, DrawTreeNodeEventArgs e, string text, Brush color, int position)
        {
            Font fonttouse = e.Node.NodeFont;

            if (fonttouse == null)
            {
                fonttouse = ((TreeView)sender).Font;
            }

            // Uses the node's own font, or else the tree's font, shifted left by indentCompensator
            // to match the background rectangles.
            e.Graphics.DrawString(text, fonttouse, color, position - this.indentCompensator, e.Bounds.Y);
        }

        private void DrawTextBackgrounds(object sender, DrawTreeNodeEventArgs e, System.Collections.Generic.List<TreeNodeColorFragment> partesAPintar)
        {
            try
            {
                foreach (TreeNodeColorFragment tcf in partesAPintar)
                {
                    // A fragment's rectangle starts at the width of the text before its first
                    // occurrence and is as wide as the fragment itself, both measured with the
                    // form font.
                    int cadenaIndice = e.Node.Text.IndexOf(tcf.cadena);
                    int nodeSubStringSize, cadenaSize;

                    // If the string is empty draw the entire back 
                    if (tcf.cadena.Length != 0)
                    {
                        nodeSubStringSize = (int)e.Graphics.MeasureString(e.Node.Text.Substring(0, cadenaIndice), this.Font).Width;
                        cadenaSize = (int)e.Graphics.MeasureString(tcf.cadena, this.Font).Width;
                    }
                    else
                    {
                        // An empty fragment gets a 50-pixel rectangle from the start of the row.
                        // Below, it is painted only when the node text is also empty.
                        nodeSubStringSize = 0;
                        cadenaSize = 50;
                    }

                    // Empty strings are only painted when the node text is empty too
                    if (tcf.cadena == "" && e.Node.Text != tcf.cadena)
                    {
                        continue;
                    }
                    
                    DrawRect(sender, e, nodeSubStringSize, cadenaSize, tcf.backgroundColor);
                }
            }
            catch (Exception e_aux)
            {
                // A drawing failure is logged to the console, and the fragments after it are
                // skipped.
                Cymemex.Common.CentralError.CentralConsoleAndErrorManager.ToConsole(Environment.NewLine + "ERROR AL PINTAR EL ARBOL: " + e_aux.Message);
            }
        }

        private void DrawRect(object sender, DrawTreeNodeEventArgs e, int position, int size, Brush color)
        {
            Rectangle rect = e.Node.Bounds;
            // Shifts the node bounds by position minus indentCompensator and keeps the row height.
            // Negative positions, as used for circles, draw left of the text.
            rect.X = rect.X + position - this.indentCompensator;
            rect.Size = new Size(size, rect.Height);

            e.Graphics.FillRectangle(color, rect);
        }
        #endregion

        #region Windows Form Designer generated code
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Disposes the container's components when disposing is true, then hands off to
        /// Form.Dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and lays out the fixed controls. The Actions and Options menus start hidden, the
        /// parallel-deployment item starts checked, and Accept and Cancel start hidden and
        /// disabled. KeyPreview sends key presses to the form before its controls.
        /// FormBorderStyle.None is what makes the custom close, minimize and maximize buttons and
        /// the WndProc hit test necessary.
        /// </summary>
        private void InitializeComponent()
        {
            this.LabelTitleComp = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.BtnCancel = new System.Windows.Forms.Button();
            this.BtnAccept = new System.Windows.Forms.Button();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.panelConf1 = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.LabelConfView1 = new System.Windows.Forms.Label();
            this.panelConf2 = new System.Windows.Forms.Panel();
            this.panel3 = new System.Windows.Forms.Panel();
            this.LabelConfView2 = new System.Windows.Forms.Label();
            this.MainmenuStrip = new System.Windows.Forms.MenuStrip();
            this.MenuItemFile = new System.Windows.Forms.ToolStripMenuItem();
            this.MenuItemFileSelect = new System.Windows.Forms.ToolStripMenuItem();
            this.MenuItemFileExport = new System.Windows.Forms.ToolStripMenuItem();
            this.MenuItemTools = new System.Windows.Forms.ToolStripMenuItem();
            this.MenuItemToolsSynch = new System.Windows.Forms.ToolStripMenuItem();
            this.MenuItemActions = new System.Windows.Forms.ToolStripMenuItem();
            this.MenuItemActionsTreeReload = new System.Windows.Forms.ToolStripMenuItem();
            this.MenuItemActionsTreeReloadBoth = new System.Windows.Forms.ToolStripMenuItem();
            this.MenuItemActionsTreeReloadOnly1 = new System.Windows.Forms.ToolStripMenuItem();
            this.MenuItemActionsTreeReloadOnly2 = new System.Windows.Forms.ToolStripMenuItem();
            this.MenuItemActionsCompare = new System.Windows.Forms.ToolStripMenuItem();
            this.MenuItemActionsCreateReport = new System.Windows.Forms.ToolStripMenuItem();
            this.MenuItemActionsOrd = new System.Windows.Forms.ToolStripMenuItem();
            this.MenuItemActionsOrdOnly1 = new System.Windows.Forms.ToolStripMenuItem();
            this.MenuItemActionsOrdOnly2 = new System.Windows.Forms.ToolStripMenuItem();
            this.MenuItemActionsDelValkind = new System.Windows.Forms.ToolStripMenuItem();
            this.MenuItemActionsDelValkindOnly1 = new System.Windows.Forms.ToolStripMenuItem();
            this.MenuItemActionsDelValkindOnly2 = new System.Windows.Forms.ToolStripMenuItem();
            this.MenuItemActionsResizeWd = new System.Windows.Forms.ToolStripMenuItem();
            this.MenuItemOptions = new System.Windows.Forms.ToolStripMenuItem();
            this.MenuItemOptionsParalellDep = new System.Windows.Forms.ToolStripMenuItem();
            this.MenuItemOptionsRegister = new System.Windows.Forms.ToolStripMenuItem();
            this.MenuItemOptionsRegisterAllList = new System.Windows.Forms.ToolStripMenuItem();
            this.MenuItemOptionsRegisterNoList = new System.Windows.Forms.ToolStripMenuItem();
            this.MenuItemOptionsSelectList = new System.Windows.Forms.ToolStripMenuItem();
            this.MenuItemOptionsSelectListListed = new System.Windows.Forms.ToolStripMenuItem();
            this.MenuItemOptionsSelectListListedDATypes = new System.Windows.Forms.ToolStripMenuItem();
            this.MenuItemOptionsSelectListListeddDoTypes = new System.Windows.Forms.ToolStripMenuItem();
            this.MenuItemOptionsSelectListListedlNode = new System.Windows.Forms.ToolStripMenuItem();
            this.MenuItemOptionsRegisterChanges = new System.Windows.Forms.ToolStripMenuItem();
            this.ButtonClose = new System.Windows.Forms.Button();
            this.btnMinimize = new System.Windows.Forms.Button();
            this.btnMaximize = new System.Windows.Forms.Button();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.panel3.SuspendLayout();
            this.MainmenuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // LabelTitleComp
            // 
            this.LabelTitleComp.AutoSize = true;
            this.LabelTitleComp.BackColor = System.Drawing.Color.Transparent;
            this.LabelTitleComp.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LabelTitleComp.ForeColor = System.Drawing.Color.White;
            this.LabelTitleComp.Location = new System.Drawing.Point(1, 8);
            this.LabelTitleComp.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.LabelTitleComp.Name = "LabelTitleComp";
            this.LabelTitleComp.Size = new System.Drawing.Size(181, 15);
            this.LabelTitleComp.TabIndex = 5;
            this.LabelTitleComp.Text = "Configurations Comparison Tool";
            // 
            // panel1
            // 
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.panel1.BackColor = System.Drawing.Color.LightGray;
            this.panel1.Controls.Add(this.BtnCancel);
            this.panel1.Controls.Add(this.BtnAccept);
            this.panel1.Controls.Add(this.splitContainer1);
            this.panel1.Location = new System.Drawing.Point(1, 29);
            this.panel1.Margin = new System.Windows.Forms.Padding(2);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(818, 609);
            this.panel1.TabIndex = 6;
            // 
            // BtnCancel
            // 
            this.BtnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.BtnCancel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.BtnCancel.Enabled = false;
            this.BtnCancel.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.BtnCancel.Location = new System.Drawing.Point(703, 575);
            this.BtnCancel.Name = "BtnCancel";
            this.BtnCancel.Size = new System.Drawing.Size(104, 25);
            this.BtnCancel.TabIndex = 5;
            this.BtnCancel.Text = "btnCancel";
            this.BtnCancel.UseVisualStyleBackColor = true;
            this.BtnCancel.Visible = false;
            this.BtnCancel.Click += new System.EventHandler(this.BtnCancel_Click);
            // 
            // BtnAccept
            // 
            this.BtnAccept.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.BtnAccept.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.BtnAccept.Enabled = false;
            this.BtnAccept.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.BtnAccept.Location = new System.Drawing.Point(604, 575);
            this.BtnAccept.Name = "BtnAccept";
            this.BtnAccept.Size = new System.Drawing.Size(93, 25);
            this.BtnAccept.TabIndex = 4;
            this.BtnAccept.Text = "btnAccept";
            this.BtnAccept.UseVisualStyleBackColor = true;
            this.BtnAccept.Visible = false;
            this.BtnAccept.Click += new System.EventHandler(this.BtnAccept_Click);
            // 
            // splitContainer1
            // 
            this.splitContainer1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.splitContainer1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.splitContainer1.Location = new System.Drawing.Point(0, 26);
            this.splitContainer1.Margin = new System.Windows.Forms.Padding(2);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.panelConf1);
            this.splitContainer1.Panel1.Controls.Add(this.panel2);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.panelConf2);
            this.splitContainer1.Panel2.Controls.Add(this.panel3);
            this.splitContainer1.Size = new System.Drawing.Size(818, 544);
            this.splitContainer1.SplitterDistance = 406;
            this.splitContainer1.SplitterWidth = 3;
            this.splitContainer1.TabIndex = 0;
            // 
            // panelConf1
            // 
            this.panelConf1.AutoSize = true;
            this.panelConf1.BackColor = System.Drawing.Color.LightGray;
            this.panelConf1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelConf1.Location = new System.Drawing.Point(0, 65);
            this.panelConf1.Name = "panelConf1";
            this.panelConf1.Size = new System.Drawing.Size(404, 477);
            this.panelConf1.TabIndex = 3;
            // 
            // panel2
            // 
            this.panel2.BackColor = System.Drawing.Color.LightGray;
            this.panel2.Controls.Add(this.LabelConfView1);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel2.Location = new System.Drawing.Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(404, 65);
            this.panel2.TabIndex = 2;
            // 
            // LabelConfView1
            // 
            this.LabelConfView1.BackColor = System.Drawing.Color.Transparent;
            this.LabelConfView1.Dock = System.Windows.Forms.DockStyle.Top;
            this.LabelConfView1.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LabelConfView1.Location = new System.Drawing.Point(0, 0);
            this.LabelConfView1.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.LabelConfView1.Name = "LabelConfView1";
            this.LabelConfView1.Padding = new System.Windows.Forms.Padding(0, 8, 0, 0);
            this.LabelConfView1.Size = new System.Drawing.Size(404, 65);
            this.LabelConfView1.TabIndex = 1;
            this.LabelConfView1.Text = "Configuration 1";
            // 
            // panelConf2
            // 
            this.panelConf2.AutoSize = true;
            this.panelConf2.BackColor = System.Drawing.Color.LightGray;
            this.panelConf2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelConf2.Location = new System.Drawing.Point(0, 65);
            this.panelConf2.Name = "panelConf2";
            this.panelConf2.Size = new System.Drawing.Size(407, 477);
            this.panelConf2.TabIndex = 4;
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.LabelConfView2);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel3.Location = new System.Drawing.Point(0, 0);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(407, 65);
            this.panel3.TabIndex = 2;
            // 
            // LabelConfView2
            // 
            this.LabelConfView2.BackColor = System.Drawing.Color.Transparent;
            this.LabelConfView2.Dock = System.Windows.Forms.DockStyle.Top;
            this.LabelConfView2.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LabelConfView2.Location = new System.Drawing.Point(0, 0);
            this.LabelConfView2.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.LabelConfView2.Name = "LabelConfView2";
            this.LabelConfView2.Padding = new System.Windows.Forms.Padding(0, 8, 0, 0);
            this.LabelConfView2.Size = new System.Drawing.Size(407, 65);
            this.LabelConfView2.TabIndex = 1;
            this.LabelConfView2.Text = "Configuration 2";
            // 
            // MainmenuStrip
            // 
            this.MainmenuStrip.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.MainmenuStrip.AutoSize = false;
            this.MainmenuStrip.BackColor = System.Drawing.SystemColors.Control;
            this.MainmenuStrip.Dock = System.Windows.Forms.DockStyle.None;
            this.MainmenuStrip.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.MainmenuStrip.ImageScalingSize = new System.Drawing.Size(24, 24);
            this.MainmenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.MenuItemFile,
            this.MenuItemActions,
            this.MenuItemOptions});
            this.MainmenuStrip.Location = new System.Drawing.Point(1, 29);
            this.MainmenuStrip.Name = "MainmenuStrip";
            this.MainmenuStrip.Padding = new System.Windows.Forms.Padding(4, 1, 0, 1);
            this.MainmenuStrip.Size = new System.Drawing.Size(817, 24);
            this.MainmenuStrip.TabIndex = 4;
            this.MainmenuStrip.Text = "menuStrip1";
            // 
            // MenuItemFile
            // 
            this.MenuItemFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.MenuItemFileSelect,
            this.MenuItemFileExport});
            this.MenuItemFile.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.MenuItemFile.Name = "MenuItemFile";
            this.MenuItemFile.Size = new System.Drawing.Size(37, 22);
            this.MenuItemFile.Text = "File";
            // 
            // MenuItemFileSelect
            // 
            this.MenuItemFileSelect.Name = "MenuItemFileSelect";
            this.MenuItemFileSelect.Size = new System.Drawing.Size(197, 22);
            this.MenuItemFileSelect.Text = "Select Files to Compare";
            this.MenuItemFileSelect.Click += new System.EventHandler(this.itemFileSelect_Click);
            // 
            // MenuItemFileExport
            // 
            this.MenuItemFileExport.Name = "MenuItemFileExport";
            this.MenuItemFileExport.Size = new System.Drawing.Size(197, 22);
            this.MenuItemFileExport.Text = "Export results to file";
            this.MenuItemFileExport.Click += new System.EventHandler(this.MenuItemFileExport_Click);
            // 
            // MenuItemTools
            // 
            this.MenuItemTools.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.MenuItemToolsSynch});
            this.MenuItemTools.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.MenuItemTools.Name = "MenuItemTools";
            this.MenuItemTools.Size = new System.Drawing.Size(48, 22);
            this.MenuItemTools.Text = "Tools";
            // 
            // MenuItemToolsSynch
            // 
            this.MenuItemToolsSynch.Name = "MenuItemToolsSynch";
            this.MenuItemToolsSynch.Size = new System.Drawing.Size(304, 22);
            this.MenuItemToolsSynch.Text = "Select of Synchronization Point to Compare";
            this.MenuItemToolsSynch.Click += new System.EventHandler(this.MenuItemToolsSynch_Click);
            // 
            // MenuItemActions
            // 
            this.MenuItemActions.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.MenuItemActionsTreeReload,
            this.MenuItemActionsCompare,
            this.MenuItemActionsCreateReport,
            this.MenuItemActionsOrd,
            this.MenuItemActionsDelValkind,
            this.MenuItemActionsResizeWd});
            this.MenuItemActions.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.MenuItemActions.Name = "MenuItemActions";
            this.MenuItemActions.Size = new System.Drawing.Size(59, 22);
            this.MenuItemActions.Text = "Actions";
            this.MenuItemActions.Visible = false;
            // 
            // MenuItemActionsTreeReload
            // 
            this.MenuItemActionsTreeReload.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.MenuItemActionsTreeReloadBoth,
            this.MenuItemActionsTreeReloadOnly1,
            this.MenuItemActionsTreeReloadOnly2});
            this.MenuItemActionsTreeReload.Name = "MenuItemActionsTreeReload";
            this.MenuItemActionsTreeReload.Size = new System.Drawing.Size(244, 22);
            this.MenuItemActionsTreeReload.Text = "Recargar árbol";
            // 
            // MenuItemActionsTreeReloadBoth
            // 
            this.MenuItemActionsTreeReloadBoth.Name = "MenuItemActionsTreeReloadBoth";
            this.MenuItemActionsTreeReloadBoth.Size = new System.Drawing.Size(149, 22);
            this.MenuItemActionsTreeReloadBoth.Text = "CID-A y CID-B";
            this.MenuItemActionsTreeReloadBoth.Click += new System.EventHandler(this.MenuItemActionsTreeReloadBoth_Click);
            // 
            // MenuItemActionsTreeReloadOnly1
            // 
            this.MenuItemActionsTreeReloadOnly1.Name = "MenuItemActionsTreeReloadOnly1";
            this.MenuItemActionsTreeReloadOnly1.Size = new System.Drawing.Size(149, 22);
            this.MenuItemActionsTreeReloadOnly1.Text = "CID-A";
            this.MenuItemActionsTreeReloadOnly1.Click += new System.EventHandler(this.MenuItemActionsTreeReloadOnly1_Click);
            // 
            // MenuItemActionsTreeReloadOnly2
            // 
            this.MenuItemActionsTreeReloadOnly2.Name = "MenuItemActionsTreeReloadOnly2";
            this.MenuItemActionsTreeReloadOnly2.Size = new System.Drawing.Size(149, 22);
            this.MenuItemActionsTreeReloadOnly2.Text = "CID-B";
            this.MenuItemActionsTreeReloadOnly2.Click += new System.EventHandler(this.MenuItemActionsTreeReloadOnly2_Click);
            // 
            // MenuItemActionsCompare
            // 
            this.MenuItemActionsCompare.Name = "MenuItemActionsCompare";
            this.MenuItemActionsCompare.Size = new System.Drawing.Size(244, 22);
            this.MenuItemActionsCompare.Text = "Comparar";
            this.MenuItemActionsCompare.Click += new System.EventHandler(this.MenuItemActionsCompare_Click);
            // 
            // MenuItemActionsCreateReport
            // 
            this.MenuItemActionsCreateReport.Name = "MenuItemActionsCreateReport";
            this.MenuItemActionsCreateReport.Size = new System.Drawing.Size(244, 22);
            this.MenuItemActionsCreateReport.Text = "Crear Reporte";
            // 
            // MenuItemActionsOrd
            // 
            this.MenuItemActionsOrd.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.MenuItemActionsOrdOnly1,
            this.MenuItemActionsOrdOnly2});
            this.MenuItemActionsOrd.Name = "MenuItemActionsOrd";
            this.MenuItemActionsOrd.Size = new System.Drawing.Size(244, 22);
            this.MenuItemActionsOrd.Text = "‘ord’ por ‘value’ en Enum";
            // 
            // MenuItemActionsOrdOnly1
            // 
            this.MenuItemActionsOrdOnly1.Name = "MenuItemActionsOrdOnly1";
            this.MenuItemActionsOrdOnly1.Size = new System.Drawing.Size(106, 22);
            this.MenuItemActionsOrdOnly1.Text = "CID-A";
            this.MenuItemActionsOrdOnly1.Click += new System.EventHandler(this.MenuItemActionsOrdOnly1_Click);
            // 
            // MenuItemActionsOrdOnly2
            // 
            this.MenuItemActionsOrdOnly2.Name = "MenuItemActionsOrdOnly2";
            this.MenuItemActionsOrdOnly2.Size = new System.Drawing.Size(106, 22);
            this.MenuItemActionsOrdOnly2.Text = "CID-B";
            this.MenuItemActionsOrdOnly2.Click += new System.EventHandler(this.MenuItemActionsOrdOnly2_Click);
            // 
            // MenuItemActionsDelValkind
            // 
            this.MenuItemActionsDelValkind.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.MenuItemActionsDelValkindOnly1,
            this.MenuItemActionsDelValkindOnly2});
            this.MenuItemActionsDelValkind.Name = "MenuItemActionsDelValkind";
            this.MenuItemActionsDelValkind.Size = new System.Drawing.Size(244, 22);
            this.MenuItemActionsDelValkind.Text = "Quitar ‘valkind’";
            // 
            // MenuItemActionsDelValkindOnly1
            // 
            this.MenuItemActionsDelValkindOnly1.Name = "MenuItemActionsDelValkindOnly1";
            this.MenuItemActionsDelValkindOnly1.Size = new System.Drawing.Size(106, 22);
            this.MenuItemActionsDelValkindOnly1.Text = "CID-A";
            this.MenuItemActionsDelValkindOnly1.Click += new System.EventHandler(this.MenuItemActionsDelValkindOnly1_Click);
            // 
            // MenuItemActionsDelValkindOnly2
            // 
            this.MenuItemActionsDelValkindOnly2.Name = "MenuItemActionsDelValkindOnly2";
            this.MenuItemActionsDelValkindOnly2.Size = new System.Drawing.Size(106, 22);
            this.MenuItemActionsDelValkindOnly2.Text = "CID-B";
            this.MenuItemActionsDelValkindOnly2.Click += new System.EventHandler(this.MenuItemActionsDelValkindOnly2_Click);
            // 
            // MenuItemActionsResizeWd
            // 
            this.MenuItemActionsResizeWd.Name = "MenuItemActionsResizeWd";
            this.MenuItemActionsResizeWd.Size = new System.Drawing.Size(244, 22);
            this.MenuItemActionsResizeWd.Text = "Restablecer tamaño de ventanas";
            this.MenuItemActionsResizeWd.Click += new System.EventHandler(this.MenuItemActionsResizeWd_Click);
            // 
            // MenuItemOptions
            // 
            this.MenuItemOptions.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.MenuItemOptionsParalellDep,
            this.MenuItemOptionsRegister});
            this.MenuItemOptions.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.MenuItemOptions.Name = "MenuItemOptions";
            this.MenuItemOptions.Size = new System.Drawing.Size(61, 22);
            this.MenuItemOptions.Text = "Options";
            this.MenuItemOptions.Visible = false;
            // 
            // MenuItemOptionsParalellDep
            // 
            this.MenuItemOptionsParalellDep.Checked = true;
            this.MenuItemOptionsParalellDep.CheckState = System.Windows.Forms.CheckState.Checked;
            this.MenuItemOptionsParalellDep.Name = "MenuItemOptionsParalellDep";
            this.MenuItemOptionsParalellDep.Size = new System.Drawing.Size(248, 22);
            this.MenuItemOptionsParalellDep.Text = "Despliegue en paralelo (checked)";
            this.MenuItemOptionsParalellDep.Click += new System.EventHandler(this.MenuItemOptionsParalellDep_Click);
            // 
            // MenuItemOptionsRegister
            // 
            this.MenuItemOptionsRegister.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.MenuItemOptionsRegisterAllList,
            this.MenuItemOptionsRegisterNoList,
            this.MenuItemOptionsSelectList,
            this.MenuItemOptionsRegisterChanges});
            this.MenuItemOptionsRegister.Name = "MenuItemOptionsRegister";
            this.MenuItemOptionsRegister.Size = new System.Drawing.Size(248, 22);
            this.MenuItemOptionsRegister.Text = "Registrar...";
            // 
            // MenuItemOptionsRegisterAllList
            // 
            this.MenuItemOptionsRegisterAllList.Name = "MenuItemOptionsRegisterAllList";
            this.MenuItemOptionsRegisterAllList.Size = new System.Drawing.Size(284, 22);
            this.MenuItemOptionsRegisterAllList.Text = "Todas las listas de Enumerados";
            this.MenuItemOptionsRegisterAllList.Click += new System.EventHandler(this.MenuItemOptionsRegisterAllList_Click);
            // 
            // MenuItemOptionsRegisterNoList
            // 
            this.MenuItemOptionsRegisterNoList.Name = "MenuItemOptionsRegisterNoList";
            this.MenuItemOptionsRegisterNoList.Size = new System.Drawing.Size(284, 22);
            this.MenuItemOptionsRegisterNoList.Text = "Ninguna lista de Enumerados (checked)";
            this.MenuItemOptionsRegisterNoList.Click += new System.EventHandler(this.MenuItemOptionsRegisterNoList_Click);
            // 
            // MenuItemOptionsSelectList
            // 
            this.MenuItemOptionsSelectList.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.MenuItemOptionsSelectListListed,
            this.MenuItemOptionsSelectListListedDATypes,
            this.MenuItemOptionsSelectListListeddDoTypes,
            this.MenuItemOptionsSelectListListedlNode});
            this.MenuItemOptionsSelectList.Name = "MenuItemOptionsSelectList";
            this.MenuItemOptionsSelectList.Size = new System.Drawing.Size(284, 22);
            this.MenuItemOptionsSelectList.Text = "Seleccionar listas de Enumerados";
            // 
            // MenuItemOptionsSelectListListed
            // 
            this.MenuItemOptionsSelectListListed.Name = "MenuItemOptionsSelectListListed";
            this.MenuItemOptionsSelectListListed.Size = new System.Drawing.Size(232, 22);
            this.MenuItemOptionsSelectListListed.Text = "Enumerados";
            this.MenuItemOptionsSelectListListed.Click += new System.EventHandler(this.MenuItemOptionsSelectListListed_Click);
            // 
            // MenuItemOptionsSelectListListedDATypes
            // 
            this.MenuItemOptionsSelectListListedDATypes.Name = "MenuItemOptionsSelectListListedDATypes";
            this.MenuItemOptionsSelectListListedDATypes.Size = new System.Drawing.Size(232, 22);
            this.MenuItemOptionsSelectListListedDATypes.Text = "DATypes con Enumerados";
            this.MenuItemOptionsSelectListListedDATypes.Click += new System.EventHandler(this.MenuItemOptionsSelectListListedDATypes_Click);
            // 
            // MenuItemOptionsSelectListListeddDoTypes
            // 
            this.MenuItemOptionsSelectListListeddDoTypes.Name = "MenuItemOptionsSelectListListeddDoTypes";
            this.MenuItemOptionsSelectListListeddDoTypes.Size = new System.Drawing.Size(232, 22);
            this.MenuItemOptionsSelectListListeddDoTypes.Text = "DOTypes con Enumerados";
            // 
            // MenuItemOptionsSelectListListedlNode
            // 
            this.MenuItemOptionsSelectListListedlNode.Name = "MenuItemOptionsSelectListListedlNode";
            this.MenuItemOptionsSelectListListedlNode.Size = new System.Drawing.Size(232, 22);
            this.MenuItemOptionsSelectListListedlNode.Text = "LNodeTypes con Enumerados";
            this.MenuItemOptionsSelectListListedlNode.Click += new System.EventHandler(this.MenuItemOptionsSelectListListedlNode_Click);
            // 
            // MenuItemOptionsRegisterChanges
            // 
            this.MenuItemOptionsRegisterChanges.Name = "MenuItemOptionsRegisterChanges";
            this.MenuItemOptionsRegisterChanges.Size = new System.Drawing.Size(284, 22);
            this.MenuItemOptionsRegisterChanges.Text = "Cambios realizados en los Enumerados";
            this.MenuItemOptionsRegisterChanges.Click += new System.EventHandler(this.MenuItemOptionsRegisterChanges_Click);
            // 
            // ButtonClose
            // 
            this.ButtonClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.ButtonClose.BackColor = System.Drawing.Color.Transparent;
            this.ButtonClose.FlatAppearance.BorderSize = 0;
            this.ButtonClose.FlatAppearance.MouseOverBackColor = System.Drawing.Color.LightGray;
            this.ButtonClose.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.ButtonClose.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ButtonClose.ForeColor = System.Drawing.Color.White;
            this.ButtonClose.Location = new System.Drawing.Point(796, 4);
            this.ButtonClose.Name = "ButtonClose";
            this.ButtonClose.Size = new System.Drawing.Size(19, 20);
            this.ButtonClose.TabIndex = 7;
            this.ButtonClose.Text = "X";
            this.ButtonClose.UseVisualStyleBackColor = false;
            this.ButtonClose.Click += new System.EventHandler(this.buttonClose_Click);
            this.ButtonClose.MouseLeave += new System.EventHandler(this.buttonClose_MouseLeave);
            this.ButtonClose.MouseHover += new System.EventHandler(this.buttonClose_MouseHover);
            // 
            // btnMinimize
            // 
            this.btnMinimize.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnMinimize.BackColor = System.Drawing.Color.Transparent;
            this.btnMinimize.FlatAppearance.BorderSize = 0;
            this.btnMinimize.FlatAppearance.MouseOverBackColor = System.Drawing.Color.LightGray;
            this.btnMinimize.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnMinimize.Font = new System.Drawing.Font("Segoe UI", 9F, ((System.Drawing.FontStyle)(((System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Underline)
                        | System.Drawing.FontStyle.Strikeout))), System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnMinimize.ForeColor = System.Drawing.Color.White;
            this.btnMinimize.Location = new System.Drawing.Point(745, 4);
            this.btnMinimize.Margin = new System.Windows.Forms.Padding(0);
            this.btnMinimize.Name = "btnMinimize";
            this.btnMinimize.Size = new System.Drawing.Size(19, 19);
            this.btnMinimize.TabIndex = 8;
            this.btnMinimize.Text = "_";
            this.btnMinimize.UseVisualStyleBackColor = false;
            this.btnMinimize.Click += new System.EventHandler(this.btnMinimize_Click);
            this.btnMinimize.MouseLeave += new System.EventHandler(this.btnMinimize_MouseLeave);
            this.btnMinimize.MouseHover += new System.EventHandler(this.btnMinimize_MouseHover);
            // 
            // btnMaximize
            // 
            this.btnMaximize.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnMaximize.BackColor = System.Drawing.Color.Transparent;
            this.btnMaximize.FlatAppearance.BorderSize = 0;
            this.btnMaximize.FlatAppearance.MouseOverBackColor = System.Drawing.Color.LightGray;
            this.btnMaximize.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnMaximize.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnMaximize.ForeColor = System.Drawing.Color.White;
            this.btnMaximize.Image = ConfigComparison.Properties.Resources.maximizeNoHover;
            this.btnMaximize.Location = new System.Drawing.Point(771, 4);
            this.btnMaximize.Name = "btnMaximize";
            this.btnMaximize.Size = new System.Drawing.Size(19, 20);
            this.btnMaximize.TabIndex = 9;
            this.btnMaximize.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.btnMaximize.UseVisualStyleBackColor = false;
            this.btnMaximize.Click += new System.EventHandler(this.btnMaximize_Click);
            this.btnMaximize.MouseLeave += new System.EventHandler(this.btnMaximize_MouseLeave);
            this.btnMaximize.MouseHover += new System.EventHandler(this.btnMaximize_MouseHover);
            // 
            // ConfigComparisonMainWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.BackgroundImage = ConfigComparison.Properties.Resources.fondo_degradado;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.ClientSize = new System.Drawing.Size(820, 640);
            this.Controls.Add(this.btnMaximize);
            this.Controls.Add(this.btnMinimize);
            this.Controls.Add(this.ButtonClose);
            this.Controls.Add(this.MainmenuStrip);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.LabelTitleComp);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.KeyPreview = true;
            this.Margin = new System.Windows.Forms.Padding(2);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(800, 640);
            this.Name = "ConfigComparisonMainWindow";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "ConfigComparisonMainWindow";
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ConfigComparisonMainWindow_KeyDown);
            this.panel1.ResumeLayout(false);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel1.PerformLayout();
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            this.MainmenuStrip.ResumeLayout(false);
            this.MainmenuStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Controls created in InitializeComponent. The constructor later finds panelConf1 and
        /// panelConf2 by name through the split container to host the two trees.
        /// </summary>
        private System.Windows.Forms.Label LabelTitleComp;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.MenuStrip MainmenuStrip;
        private System.Windows.Forms.ToolStripMenuItem MenuItemFile;
        private System.Windows.Forms.ToolStripMenuItem MenuItemFileSelect;
        private System.Windows.Forms.ToolStripMenuItem MenuItemFileExport;
        private System.Windows.Forms.ToolStripMenuItem MenuItemTools;
        private System.Windows.Forms.ToolStripMenuItem MenuItemToolsSynch;
        private System.Windows.Forms.ToolStripMenuItem MenuItemActions;
        private System.Windows.Forms.ToolStripMenuItem MenuItemActionsTreeReload;
        private System.Windows.Forms.ToolStripMenuItem MenuItemActionsTreeReloadBoth;
        private System.Windows.Forms.ToolStripMenuItem MenuItemActionsTreeReloadOnly1;
        private System.Windows.Forms.ToolStripMenuItem MenuItemActionsTreeReloadOnly2;
        private System.Windows.Forms.ToolStripMenuItem MenuItemActionsCompare;
        private System.Windows.Forms.ToolStripMenuItem MenuItemActionsCreateReport;
        private System.Windows.Forms.ToolStripMenuItem MenuItemActionsOrd;
        private System.Windows.Forms.ToolStripMenuItem MenuItemActionsOrdOnly1;
        private System.Windows.Forms.ToolStripMenuItem MenuItemActionsOrdOnly2;
        private System.Windows.Forms.ToolStripMenuItem MenuItemActionsDelValkind;
        private System.Windows.Forms.ToolStripMenuItem MenuItemActionsDelValkindOnly1;
        private System.Windows.Forms.ToolStripMenuItem MenuItemActionsDelValkindOnly2;
        private System.Windows.Forms.ToolStripMenuItem MenuItemActionsResizeWd;
        private System.Windows.Forms.ToolStripMenuItem MenuItemOptions;
        private System.Windows.Forms.ToolStripMenuItem MenuItemOptionsParalellDep;
        private System.Windows.Forms.ToolStripMenuItem MenuItemOptionsRegister;
        private System.Windows.Forms.ToolStripMenuItem MenuItemOptionsRegisterAllList;
        private System.Windows.Forms.ToolStripMenuItem MenuItemOptionsRegisterNoList;
        private System.Windows.Forms.ToolStripMenuItem MenuItemOptionsSelectList;
        private System.Windows.Forms.ToolStripMenuItem MenuItemOptionsSelectListListed;
        private System.Windows.Forms.ToolStripMenuItem MenuItemOptionsSelectListListedDATypes;
        private System.Windows.Forms.ToolStripMenuItem MenuItemOptionsSelectListListeddDoTypes;
        private System.Windows.Forms.ToolStripMenuItem MenuItemOptionsSelectListListedlNode;
        private System.Windows.Forms.ToolStripMenuItem MenuItemOptionsRegisterChanges;
        private System.Windows.Forms.Label LabelConfView1;
        private System.Windows.Forms.Label LabelConfView2;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Button ButtonClose;
        private System.Windows.Forms.Button BtnCancel;
        private System.Windows.Forms.Button BtnAccept;
        private System.Windows.Forms.Button btnMinimize;
        private System.Windows.Forms.Button btnMaximize;
        private System.Windows.Forms.Panel panelConf1;
        private System.Windows.Forms.Panel panelConf2;
        #endregion

        #region Nested types
        /// <summary>
        /// One status circle: the brush for the dot and the brush for the square behind it, drawn
        /// by DrawColoredCircles.
        /// </summary>
        public struct CircleRepresentation
        {
            public Brush circleColor;
            public Brush backgroundColor;

            public CircleRepresentation(Brush circleColor, Brush backgroundColor)
            {
                this.circleColor = circleColor;
                this.backgroundColor = backgroundColor;
            }
        }

        /// <summary>
        /// Names one of the two trees. It is the argument type of ProcesoCargarArbol.
        /// </summary>
        private enum ArbolPedido
        {
            Arbol_A = 0,
            Arbol_B = 1,
        }

        /// <summary>
        /// One coloured part of a node's text. DrawTreeNode finds its position with IndexOf on the
        /// node text, so cadena must occur in that text for the fragment to be placed.
        /// circleRepresentation maps slots 0 to 2 to the circles drawn left of the node.
        /// </summary>
        public struct TreeNodeColorFragment
        {
            public string cadena;
            public Brush fontColor;
            public Brush backgroundColor;
            public System.Collections.Generic.Dictionary<int, CircleRepresentation> circleRepresentation;
        }
        #endregion

    }
}
