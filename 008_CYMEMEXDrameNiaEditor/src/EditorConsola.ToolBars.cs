/*
 * Builds the editor's two top toolbar trays and their buttons, reads the current text-formatting
 * choices back from those controls, and handles the edit, print, snapshot and rotate clicks.
 * CreateToolBar runs the AddXxxToolBar builders, and each builder stores its toolbar and key
 * controls in fields that other handlers and enable/disable code later read. Every builder makes
 * buttons through CreateNewButton or CreateNewToggleButton and reuses the shared mybinding field
 * for tooltips. The handlers act on the active page from GetActivePage and superBlockPagesList,
 * and most of them finish by saving modified pages back to global data.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using Xceed.Wpf.Toolkit;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.Translation;
using ConfigToolCommons;

namespace CYMEMEX.DrameNia.Editor
{
    public partial class EditorConsola : UserControl
    {
#region Propiedades
        /// <summary>
        /// Both combo boxes are forced to index 0 when nothing is selected. The family index then
        /// picks an entry in the active block page's fontOptList, and the size index picks a size
        /// from that entry. For example, family 1 and size 2 return fontOptList[1].FontSize[2].
        /// PrgDef.FontSize is returned when the page has no font options or the chosen family lists
        /// no sizes. Setting SelectedIndex here can raise the combo boxes' SelectionChanged
        /// handlers.
        /// </summary>
        int GetFontSize()
        {
            if (FontFamilyCBox.SelectedIndex < 0)
                FontFamilyCBox.SelectedIndex = 0;
            if (FontSizeCBox.SelectedIndex < 0)
                FontSizeCBox.SelectedIndex = 0;

            if (superBlockPagesList.ActiveBlockPage.SettingRanges.fontOptList.Count > 0)
            {
                if (superBlockPagesList.ActiveBlockPage.SettingRanges.fontOptList[FontFamilyCBox.SelectedIndex].FontSize.Count > 0)
                    return superBlockPagesList.ActiveBlockPage.SettingRanges.fontOptList[FontFamilyCBox.SelectedIndex].FontSize[FontSizeCBox.SelectedIndex];
            }
            return (int)PrgDef.FontSize;
        }

        /// <summary>
        /// IsChecked is a nullable bool, so the comparison with true treats both unchecked and
        /// indeterminate (null) as not selected; the italic and underline checks below follow the
        /// same rule.
        /// </summary>
        bool IsBoldSelected()
        {
            if (ToggleBoldBtn.IsChecked == true)
                return true;
            return false;
        }

        bool IsItalicSelected()
        {
            if (ToggleItalicBtn.IsChecked == true)
                return true;
            return false;
        }

        bool IsUnderscoreSelected()
        {
            if (ToggleUnderscoreBtn.IsChecked == true)
                return true;
            return false;
        }

#endregion

#region Methods
        /// <summary>
        /// Copies the toolbar state onto the given text block: colours from the colour combo boxes,
        /// font family and size, and the bold, italic and underline toggles. Any colour left
        /// unchosen falls back to the active block page's settings. The page is marked modified
        /// when a canvas is active, and all modified pages are saved to global data at the end.
        /// </summary>
        public void UpdateExtendedTextBlockWithSelections(ExtendedTextBlock txtBlk2customize)
        {
            Brush myForeground = GetSelectedColorBordeFromCBox();
            Brush myBackGround = GetSelectedColorFondoFromCBox();

            // These layout values are fixed regardless of the toolbar, so the text stays on one
            // left-aligned, vertically centred line with no wrapping.
            txtBlk2customize.TextAlignment = TextAlignment.Justify;
            txtBlk2customize.HorizontalAlignment = HorizontalAlignment.Left;
            txtBlk2customize.VerticalAlignment = VerticalAlignment.Center;
            txtBlk2customize.TextWrapping = TextWrapping.NoWrap;

            // GetActivePage is only consulted when a canvas is active; without one the block is
            // still styled but no page is flagged as modified.
            if (IsCanvasActive())
                GetActivePage().isModified = true;

            // A null brush from the combo box means no colour was picked, so the active block
            // page's default text background is used instead.
            if (myBackGround != null)
                txtBlk2customize.Background = myBackGround;
            else
                txtBlk2customize.Background = superBlockPagesList.ActiveBlockPage.SettingRanges.TextBackgroundColor;

            // The page's default text colour is stored as a string and is converted to a brush
            // only when no foreground colour is selected.
            if (myForeground != null)
                txtBlk2customize.Foreground = myForeground;
            else
                txtBlk2customize.Foreground = CYMEMEX_HMI_Converters.GetBrushFromString(superBlockPagesList.ActiveBlockPage.SettingRanges.TextColor);

            txtBlk2customize.FontFamily = new FontFamily(GetFontFamily());
            txtBlk2customize.FontSize = GetFontSize();

            // Display formatting mode is applied only when the family source contains that font
            // name and the text is exactly "TEXT". In every other case the mode is left as it was;
            // it is not reset.
            if (txtBlk2customize.FontFamily.Source.Contains("Terminus (TTF) for Windows") && txtBlk2customize.Text == "TEXT")
            {   // This a one time specila thing to let this font look nice when the text is in display app
                TextOptions.SetTextFormattingMode(txtBlk2customize, TextFormattingMode.Display);
            }

            if (IsBoldSelected())
                txtBlk2customize.FontWeight = FontWeights.Bold;
            else
                txtBlk2customize.FontWeight = FontWeights.Normal;


            if (IsItalicSelected())
                 txtBlk2customize.FontStyle = FontStyles.Italic;
            else
                 txtBlk2customize.FontStyle = FontStyles.Normal;

            // Assigning null removes any underline the block had before.
            if (IsUnderscoreSelected())
                  txtBlk2customize.TextDecorations = TextDecorations.Underline;
            else
                  txtBlk2customize.TextDecorations = null;

            // The save runs last, so the stored page reflects every property set above.
            superBlockPagesList.SaveAllModifiedPagesActiveBlock2GlobalData();
        }
        #region MenuFunc
        /// <summary>
        /// The first tray is added to the DockPanel and docked top before the second, so it sits
        /// above it. Within each tray, toolbars appear in the order their builders are called. The
        /// size selector goes into the first tray even though it is built between two second-tray
        /// builders.
        /// </summary>
        public void CreateToolBar()
        {
            #region Toolbars
            FirstLineTrayTop = new ToolBarTray();
            FirstLineTrayTop.Background = Brushes.Transparent;
            // Both trays share this preview handler. Because PreviewMouseDown tunnels, the
            // installed callback sees a press on any toolbar item before the item itself handles
            // it.
            FirstLineTrayTop.PreviewMouseDown += TopTray_PreviewMouseDown;
            mainDockPanel.Children.Add(FirstLineTrayTop);
            DockPanel.SetDock(FirstLineTrayTop, Dock.Top);            

            SecLineTrayTop = new ToolBarTray();
            SecLineTrayTop.Background = Brushes.Transparent;
            SecLineTrayTop.PreviewMouseDown += TopTray_PreviewMouseDown;
            mainDockPanel.Children.Add(SecLineTrayTop);
            DockPanel.SetDock(SecLineTrayTop, Dock.Top);
            #endregion

            AddEditToolBar(FirstLineTrayTop);
            AddClipBoardToolBar(FirstLineTrayTop);
            AddGridAndRulerToolBar(FirstLineTrayTop);
            AddTextToolBar(FirstLineTrayTop);

            AddAlignmentToolBar(SecLineTrayTop);
            AddSizeSelector2ToolBar(FirstLineTrayTop);
            AddRotateToolBar(SecLineTrayTop);
            AddZoomToolBar(SecLineTrayTop);
            AddBorderLineToolBar(SecLineTrayTop);

            AddColorSelector2ToolBar(SecLineTrayTop);
        }
        /// <summary>
        /// Forwards the press to the callback installed by InstallTopTrayMouseDown, if there is
        /// one; the callback's bool result is ignored.
        /// </summary>
        void TopTray_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (TopTrayMouseDown != null)
                TopTrayMouseDown(sender);
        }

        /// <summary>
        /// Only one callback is kept; installing another replaces the previous one.
        /// </summary>
        public void InstallTopTrayMouseDown(Func<object, bool> func)
        {
            this.TopTrayMouseDown = func;
        }

        /// <summary>
        /// The edit buttons are stored in fields so other code can reach them later; undo and redo
        /// are added enabled and then disabled straight away.
        /// </summary>
        public void AddEditToolBar(ToolBarTray homeTray)
        {
            ToolBar Toolbar = new ToolBar();
            this.EditToolbar = Toolbar;
            homeTray.ToolBars.Add(Toolbar);

            EditNewButton = CreateNewButton("BUT_SELECT_NEW", "DrawingNewPage", "NewDocumentHS.png");
            EditNewButton.Click += AddNewCanvas;
            Toolbar.Items.Add(EditNewButton);

            EditOrderPagesButton = CreateNewButton("BUT_SELECT_ORDER", "MenuItemOrderAndEnablePages", "OrderPages.png");
            EditOrderPagesButton.Click += OrderPages;
            Toolbar.Items.Add(EditOrderPagesButton);

            SnapShotButton = CreateNewButton("BUT_SNAPSHOT", "DrawingSnapShot", "CameraPhoto.png");
            SnapShotButton.Click += cbBtnSnapShot;
            Toolbar.Items.Add(SnapShotButton);

            InfoButton = CreateNewButton("BUT_INFO", "DrawingGetPageInfo", "Info.png");
            InfoButton.Click += ShowPageInfo;
            Toolbar.Items.Add(InfoButton);

            PrintButton = CreateNewButton("BUT_PRINT", "DrawingPrintCurrentPage", "Print.png");
            PrintButton.Click += cbBtnPrintPage;
            Toolbar.Items.Add(PrintButton);

            UndoButton = CreateNewButton("BUT_UNDO", "MenuItemUndo", "UndoHS.png");            
            UndoButton.Click += cbBtnUndo;
            Toolbar.Items.Add(UndoButton);

            RedoButton = CreateNewButton("BUT_REDO", "MenuItemRedo", "RedoHS.png");
            RedoButton.Click += cbBtnRedo;
            Toolbar.Items.Add(RedoButton);
            DisableButtonAtToolbar(UndoButton);
            DisableButtonAtToolbar(RedoButton);        
        }

        /// <summary>
        /// The clipboard buttons are not stored in fields. The local but is reused for each one, so
        /// after this method they can only be reached through the toolbar's Items.
        /// </summary>
        public void AddClipBoardToolBar(ToolBarTray homeTray)
        {
            ToolBar Toolbar = new ToolBar();
            this.ClipBoardToolbar = Toolbar;
            homeTray.ToolBars.Add(Toolbar);

            Button but = CreateNewButton("BUT_SELECT_DELETE", "DrawingDeleteObject", "DeleteHS.png");            
            but.Click += cbBtnDelete;
            Toolbar.Items.Add(but);
            but = CreateNewButton("BUT_SELECT_CUT", "DrawingCutObject", "CutHS.png");           
            but.Click += cbBtnCut;
            Toolbar.Items.Add(but);
            but = CreateNewButton("BUT_SELECT_COPY", "DrawingCopyObject", "CopyHS.png");            
            but.Click += cbBtnCopy;
            Toolbar.Items.Add(but);
            but = CreateNewButton("BUT_SELECT_PASTE", "DrawingPasteObject", "PasteHS.png");           
            but.Click += cbBtnPaste;
            Toolbar.Items.Add(but);
        }

        /// <summary>
        /// Warning, background, ruler, grid and snap are toggle buttons that keep a checked state
        /// between clicks. The grid spacing increase and decrease are plain buttons.
        /// </summary>
        public void AddGridAndRulerToolBar(ToolBarTray homeTray)
        {
            ToolBar Toolbar = new ToolBar();
            this.GridAndRulerToolbar = Toolbar;
            homeTray.ToolBars.Add(Toolbar);

            ActiveWarningButton = CreateNewToggleButton("BUT_CHG_WARNING", "DrawingToggleDisableWarning", "AdmirationNeg.png");
            ActiveWarningButton.Click += cbBtnChangeWarning;
            Toolbar.Items.Add(ActiveWarningButton);

            SelectBackgroundButton = CreateNewToggleButton("BUT_CHG_BACK", "DrawingToggleBackgroundColor", "ToggleBKG.png");
            SelectBackgroundButton.Click += cbBtnChangeBackGround;
            Toolbar.Items.Add(SelectBackgroundButton);

            SelectRulerButton = CreateNewToggleButton("BUT_SELECT_RULER", "DrawingToggleRuler", "ToggleRuler.png");            
            SelectRulerButton.Click += cbBtnToggleRuler;
            Toolbar.Items.Add(SelectRulerButton);

            SelectGridButton = CreateNewToggleButton("BUT_SELECT_GRID", "DrawingToggleGrid", "ToggleGrid.png");            
            SelectGridButton.Click += cbBtnToggleGrid;
            Toolbar.Items.Add(SelectGridButton);

            btnGridRulerInc = CreateNewButton("BUT_INC_GRID", "DrawingIncGridSpacing", "IncGrid.png");            
            btnGridRulerInc.Click += cbBtnIncGrid;
            Toolbar.Items.Add(btnGridRulerInc);

            btnGridRulerDec = CreateNewButton("BUT_DEC_GRID", "DrawingDecGridSpacing", "DecGrid.png");            
            btnGridRulerDec.Click += cbBtnDecGrid;
            Toolbar.Items.Add(btnGridRulerDec);

            ButtonSnap2Grid = CreateNewToggleButton("BUT_SNAP2_GRID", "DrawingSnapToGrid", "SnapToGrid.png");           
            ButtonSnap2Grid.Click += cbBtnSnapToTheGrid;
            Toolbar.Items.Add(ButtonSnap2Grid);
        }

        /// <summary>
        /// Lays out the line-thickness controls as a minus button, a value combo box and a plus
        /// button; all three end enabled.
        /// </summary>
        public void AddBorderLineToolBar(ToolBarTray homeTray)
        {            
            ToolBar Toolbar = new ToolBar();
            this.LineToolbar = Toolbar;
            homeTray.ToolBars.Add(Toolbar);

            DecLineThicknessButton = CreateNewButton("DecLineThickness", "DrawingDecLineThickness", "Min.png");         
            DecLineThicknessButton.Click += cbBtnLineThicknessDec;
            // The button is narrowed to 14 while the image keeps its natural pixel size
            // (Stretch.None) inside a 14-wide slot; the plus button below gets the same treatment.
            DecLineThicknessButton.Width = 14;
            (DecLineThicknessButton.Content as Image).Width = 14;
            (DecLineThicknessButton.Content as Image).Stretch = Stretch.None;
            Toolbar.Items.Add(DecLineThicknessButton);

            LineThicknessCBox = new ComboBox();
            LineThicknessCBox.Height = 18;
            LineThicknessCBox.Width = 40;
            LineThicknessCBox.VerticalAlignment = VerticalAlignment.Center;
            LineThicknessCBox.HorizontalAlignment = HorizontalAlignment.Left;
            // mybinding is a field shared by every builder in this class; each binding is created
            // and attached to its control immediately, before the field is overwritten.
            mybinding = UITextLookupConverter.CreateBinding("DrawingSelectLineThickness");
            LineThicknessCBox.SetBinding(FrameworkElement.ToolTipProperty, mybinding);
            Toolbar.Items.Add(LineThicknessCBox);

            // Values below zero are not added as items, and a value equal to 2.0 becomes the
            // initial selection. For example, with the list {1, 2, 3} the loop selects index 1.
            int i = 0;
            foreach (double invariable in lineThicknessList)
            {
                ComboBoxItem cbi = new ComboBoxItem();
                cbi.Content = invariable;
                if (invariable >= 0.0)
                    LineThicknessCBox.Items.Add(cbi);
                if (2.0 == invariable)
                    LineThicknessCBox.SelectedIndex = i;
                i++;
            }
            // The handler is attached only after the initial selection is set, so filling the box
            // does not fire cbCBoxLineThicknessSelectionChanged.
            LineThicknessCBox.SelectionChanged += cbCBoxLineThicknessSelectionChanged;

            IncLineThicknessButton = CreateNewButton("IncLineThickness", "DrawingIncLineThickness", "Max.png");           
            IncLineThicknessButton.Click += cbBtnLineThicknessInc;
            IncLineThicknessButton.Width = 14;
            (IncLineThicknessButton.Content as Image).Width = 14; 
            (IncLineThicknessButton.Content as Image).Stretch = Stretch.None;     
            Toolbar.Items.Add(IncLineThicknessButton);

            LineThicknessCBox.IsEnabled = true;
            IncLineThicknessButton.IsEnabled = true;
            DecLineThicknessButton.IsEnabled = true;
        }

        /// <summary>
        /// Adds a scale icon and a numeric spinner to the tray. The spinner starts disabled and
        /// only reports changes through ScaleFigSpin_ValueChanged.
        /// </summary>
        public void AddSizeSelector2ToolBar(ToolBarTray homeTray)
        {
            ToolBar Toolbar = new ToolBar();
            ScaleSelectorToolbar = Toolbar;
            homeTray.ToolBars.Add(Toolbar);

            Image img = new Image();
            img.Source = CYMEMEX_HMI_ImgMngr.BitmapFromUri(new Uri("pack://application:,,,/Cymemex.Common.ResourceLibrary;component/Resources/Images/ScaleFig.png"));
            mybinding = UITextLookupConverter.CreateBinding("DrawingScaleObject");
            img.SetBinding(ToolTipProperty, mybinding);
            Toolbar.Items.Add(img);

            ScaleFigSpin = new DoubleUpDown();
            // The culture comes from Constants rather than the OS, so parsing and display of the
            // decimal separator do not follow the user's locale.
            ScaleFigSpin.CultureInfo = Constants.cultureNeutral; // somos mono cultura!
            ScaleFigSpin.Height = 18;
            ScaleFigSpin.Width = 54;
            ScaleFigSpin.VerticalAlignment = VerticalAlignment.Center;
            ScaleFigSpin.HorizontalAlignment = HorizontalAlignment.Left;
            mybinding = UITextLookupConverter.CreateBinding("DrawingScaleObject");
            ScaleFigSpin.SetBinding(ToolTipProperty, mybinding);
            Toolbar.Items.Add(ScaleFigSpin);
            // "F2" shows two decimals (1.5 displays as "1.50"). The spinner is limited to 0.01–100
            // and moves in steps of 0.5.
            ScaleFigSpin.FormatString = "F2";
            ScaleFigSpin.Minimum = 0.01;
            ScaleFigSpin.Maximum = 100;
            ScaleFigSpin.Increment = 0.5;
            ScaleFigSpin.ValueChanged += ScaleFigSpin_ValueChanged;
            ScaleFigSpin.IsEnabled = false;
        }

        /// <summary>
        /// All six alignment buttons share cbBtnAlignment. The PrgDef.Align value stored as each
        /// button's CommandParameter is what tells the handler which edge or centre to align on.
        /// </summary>
        public void AddAlignmentToolBar(ToolBarTray homeTray)
        {
            ToolBar Toolbar = new ToolBar();
            AlignmentToolbar = Toolbar;
            homeTray.ToolBars.Add(Toolbar);

            Button but = CreateNewButton("BUT_ALIGNMENT_TOP", "DrawingAlignmentTop", "AlignObjectsTop.png", PrgDef.Align.Top);
            but.Click += cbBtnAlignment;
            Toolbar.Items.Add(but);
            but = CreateNewButton("BUT_ALIGNMENT_CENTER_VERT", "DrawingAlignVerticalCenters", "AlignObjectsCenteredVertical.png", PrgDef.Align.CenteredY);
            but.Click += cbBtnAlignment;
            Toolbar.Items.Add(but);
            but = CreateNewButton("BUT_ALIGNMENT_BOTTOM", "DrawingAlignmentBottom", "AlignObjectsBottom.png", PrgDef.Align.Bottom);
            but.Click += cbBtnAlignment;
            Toolbar.Items.Add(but);

            but = CreateNewButton("BUT_ALIGNMENT_LEFT", "DrawingAlignmentLeft", "AlignObjectsLeft.png", PrgDef.Align.Left);
            but.Click += cbBtnAlignment;
            Toolbar.Items.Add(but);
            but = CreateNewButton("BUT_ALIGNMENT_CENTERED_HOR", "DrawingAlignHorizontalCenters", "AlignObjectsCenteredHorizontal.png", PrgDef.Align.CenteredX);
            but.Click += cbBtnAlignment;
            Toolbar.Items.Add(but);
            but = CreateNewButton("BUT_ALIGNMENT_RIGHT", "DrawingAlignmentRight", "AlignObjectsRight.png", PrgDef.Align.Right);
            but.Click += cbBtnAlignment;
            Toolbar.Items.Add(but);
        }

        public void AddZoomToolBar(ToolBarTray homeTray)
        {            
            ToolBar Toolbar = new ToolBar();
            ZoomToolbar = Toolbar;
            homeTray.ToolBars.Add(Toolbar);

            Button but = CreateNewButton("BUT_ZOOMMINUS", "DrawingDecZoomLevel", "zoomMinus.png");           
            but.Click += imgZoomMinus;
            Toolbar.Items.Add(but);

            ZoomCBox = new ComboBox();
            ZoomCBox.Height = 18;
            ZoomCBox.Width = 48;
            ZoomCBox.VerticalAlignment = VerticalAlignment.Center;            
            ZoomCBox.HorizontalAlignment = HorizontalAlignment.Left;
            Toolbar.Items.Add(ZoomCBox);
            ZoomCBox.SelectedIndex = 3;            
            // Each ZoomLevels value is shown with a " %" suffix; for example, 100 becomes "100 %".
            // ToString uses the current culture to format the number.
            foreach (double zoomlevel in ZoomLevels)
            {
                ComboBoxItem cbi = new ComboBoxItem();
                cbi.Content = zoomlevel.ToString() + " %";
                ZoomCBox.Items.Add(cbi);
            }
            // The handler is attached only after the items are filled, so building the list does
            // not trigger cbCbxZoomSelectionChanged.
            ZoomCBox.SelectionChanged += cbCbxZoomSelectionChanged;

            mybinding = UITextLookupConverter.CreateBinding("DrawingSelectZoomLevel");
            ZoomCBox.SetBinding(FrameworkElement.ToolTipProperty, mybinding);

            ZoomCBox.IsEnabled = true;
            but = CreateNewButton("BUT_ZOOMPLUS", "DrawingIncZoomLevel", "zoomPlus.png");         
            but.Click += imgZoomPlus;
            Toolbar.Items.Add(but);                        
        }

        /// <summary>
        /// The rotate buttons turn by a quarter turn and the flip buttons mirror; each of the four
        /// buttons has its own handler and no CommandParameter.
        /// </summary>
        public void AddRotateToolBar(ToolBarTray homeTray)
        {
            ToolBar Toolbar = new ToolBar();
            RotateToolbar = Toolbar;
            homeTray.ToolBars.Add(Toolbar);

            Button but = CreateNewButton("Rotate90Left", "DrawingRotate90Left", "GirarIzda.png");          
            but.Click += cbBtnRotateLeft;
            Toolbar.Items.Add(but);

            but = CreateNewButton("Rotate90Right", "DrawingRotate90Right", "GirarDer.png");  
            but.Click += cbBtnRotateRight;
            Toolbar.Items.Add(but);


            Button VerFlip = CreateNewButton("FlipVertical", "DrawingFlipVertical", "VoltearVert.png");        
            VerFlip.Click += cbBtnFlipVertical;
            Toolbar.Items.Add(VerFlip);

            Button HorFlip = CreateNewButton("wingFlipHorizontal", "DrawingFlipHorizontal", "VoltearHor.png");         
            HorFlip.Click += cbBtnFlipHorizontal;
            Toolbar.Items.Add(HorFlip);
        }

        /// <summary>
        /// Same as the four-argument overload, with a null CommandParameter.
        /// </summary>
        public Button CreateNewButton(string ID, string Desc, string ImageID) 
        {
            return CreateNewButton(ID, Desc, ImageID, null);
        }

        /// <summary>
        /// Builds a 22x22 button whose tooltip is bound through UITextLookupConverter using Desc as
        /// the lookup key. The icon is loaded from the resource library's Images folder with
        /// ImageID appended to the pack URI; an empty ImageID leaves the button with no content. ID
        /// becomes the element Name, so it must be a valid WPF name, otherwise setting Name throws.
        /// </summary>
        public Button CreateNewButton(string ID, string Desc, string ImageID, object btnParameter)
        {
            Button but = new Button();
            but.Height = 22;
            but.Width = 22;
            but.Foreground = Brushes.Blue;
            but.Name = ID;
            mybinding = UITextLookupConverter.CreateBinding(Desc);
            but.SetBinding(ToolTipProperty, mybinding);
            if (!string.IsNullOrEmpty(ImageID))
            {
                Image img = new Image();
                img.Width=20;
                img.Source = CYMEMEX_HMI_ImgMngr.BitmapFromUri(new Uri("pack://application:,,,/Cymemex.Common.ResourceLibrary;component/Resources/Images/" + ImageID)); 
                img.Stretch = Stretch.Uniform;
                img.VerticalAlignment = VerticalAlignment.Center;
                img.HorizontalAlignment = HorizontalAlignment.Center;
                but.Content = img;
            }
            but.CommandParameter = btnParameter;
            return but;
        }

        public ToggleButton CreateNewToggleButton(string ID, string Desc, string ImageID)
        {
            return CreateNewToggleButton(ID, Desc, ImageID, null);
        }

        /// <summary>
        /// Same construction as CreateNewButton except that the image keeps its natural size
        /// (Stretch.None, no fixed width) and the foreground is not set to blue.
        /// </summary>
        public ToggleButton CreateNewToggleButton(string ID, string Desc, string ImageID, object btnParameter)
        {
            ToggleButton but = new ToggleButton();
            but.Height = 22;
            but.Width = 22;
            but.Name = ID;
            mybinding = UITextLookupConverter.CreateBinding(Desc);
            but.SetBinding(ToolTipProperty, mybinding);
            if (!string.IsNullOrEmpty(ImageID))
            {
                Image img = new Image();            
                img.Source = CYMEMEX_HMI_ImgMngr.BitmapFromUri(new Uri("pack://application:,,,/Cymemex.Common.ResourceLibrary;component/Resources/Images/" + ImageID));
                img.Stretch = Stretch.None;
                img.VerticalAlignment = VerticalAlignment.Center;
                img.HorizontalAlignment = HorizontalAlignment.Center;
                but.Content = img;                
            }
            but.CommandParameter = btnParameter;
            return but;
        }
        #endregion

        #region EditFunc
        /// <summary>
        /// Undoes one step on the active page, clears its selection and saves the modified pages;
        /// nothing happens without an active canvas. cbBtnRedo follows the same pattern for redo.
        /// </summary>
        void cbBtnUndo(object sender, RoutedEventArgs args)
        {
            if (IsCanvasActive())
            {
                GetActivePage().undoObject.Undo(1);               
                RemoveAllSelections(GetActivePage(),false);
                superBlockPagesList.SaveAllModifiedPagesActiveBlock2GlobalData();
            }
        }

        void cbBtnRedo(object sender, RoutedEventArgs args)
        {
            if (IsCanvasActive())
            {
                GetActivePage().undoObject.Redo(1);
                RemoveAllSelections(GetActivePage(),false);
                superBlockPagesList.SaveAllModifiedPagesActiveBlock2GlobalData();
            }            
        }

        /// <summary>
        /// Previews the active page's drawing surface; without an active canvas the click is
        /// ignored.
        /// </summary>
        void cbBtnPreview(object sender, RoutedEventArgs args)
        {
            if (!IsCanvasActive())
                return;

            CYMEMEX_ImgMngr.PreviewPageOnOldPDC(GetActivePage().drSurface, false);
        }

        

        /// <summary>
        /// Selections are cleared first so the printed visual shows the page without selection
        /// state.
        /// </summary>
        void cbBtnPrintPage(object sender, RoutedEventArgs args)
        {
            if (!IsCanvasActive())
                return;
            RemoveAllSelections(GetActivePage(), false); // 2017.03.15: Bug fix; no todas las plantillas estaban estchándose correctamente.

            // What gets printed is the Border two levels above the drawing surface (drSurface,
            // then its parent Canvas, then that Border). The as casts yield null if the visual
            // tree does not have that shape.
            Border b = (GetActivePage().drSurface.Parent as Canvas).Parent as Border;

            PrinterMngr.PrintVisual(b, GetActivePage().pageName);           
        }
        /// <summary>
        /// Only runs when a page is active. The suggested file name is the page name with each run
        /// of non-alphanumeric characters replaced by one underscore, so "Page 1/A" becomes
        /// "Page_1_A". Nothing is written unless the dialog returns true.
        /// </summary>
        void cbBtnSnapShot(object sender, RoutedEventArgs e)
        {
            if (superBlockPagesList.IsAnyActivePage == true)
            {
                string filterFile = "BMP File (*.BMP)|*.bmp";
                Microsoft.Win32.SaveFileDialog fdialog = new Microsoft.Win32.SaveFileDialog();
                fdialog.Filter = filterFile;
                fdialog.FileName = GetActivePage().pageName;
                // remove all problematic file name characters
                fdialog.FileName = Regex.Replace(fdialog.FileName, "[^a-zA-Z0-9]+", "_");
                if (fdialog.ShowDialog()==true)
                {
                    try
                    {
                        RemoveAllSelections(GetActivePage(), false);
                        // Selections are cleared before capture so they do not appear in the
                        // bitmap. FileNames[0] is the single chosen path, and the active block
                        // page's monochrome flag is passed through. Any exception is shown to the
                        // user in a message box instead of propagating.
                        CYMEMEX_ImgMngr.CanvasToBitmapFile(this.GetActivePage().drSurface, fdialog.FileNames[0], superBlockPagesList.ActiveBlockPage.IsMonoChrome);
                    }
                    catch (Exception ee)
                    {                        
                        System.Windows.MessageBox.Show(ee.Message,"Error!");
                    }
                }
            }
        }
        #endregion

        #region Transform Func
        /// <summary>
        /// The angle is in radians. Left passes +π/2 (90°) and right passes −π/2, so the sign alone
        /// picks the direction given to RotateAngle.
        /// </summary>
        void cbBtnRotateLeft(object sender, RoutedEventArgs e)
        {            
            RotateAngle(Math.PI / 2);
        }

        void cbBtnRotateRight(object sender, RoutedEventArgs e)
        {
            RotateAngle(-Math.PI / 2);
        }
        #endregion
#endregion
    }
}
