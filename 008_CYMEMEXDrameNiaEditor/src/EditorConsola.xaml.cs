/*
 * Wires three color combo boxes (page background, border or stroke, and fill or background) to the
 * active drawing page and its selected elements, and builds new pages for the active block. The
 * selection-change handlers push a chosen color through ColorMngr to the page or to each selected
 * element. The stroke and fill handlers then save the modified pages of the active block through
 * superBlockPagesList. The Set…AtCBox methods go the other way, reading an element's current
 * brushes back into the combos. Page creation runs AddNewCanvas → CheckSLD /
 * AddNewSLDAndPageFromScratch → AddNewPageFromScratch → AddNewPageFromPageDefinition, which may
 * show dialogs, creates the canvas, attaches an SVG and catalog, saves the page and draws panel or
 * LED layouts.
 */
using GongSolutions.Wpf.DragDrop;
using GongSolutions.Wpf.DragDrop.Utilities;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Unity;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Xml.Serialization;
using Xceed.Wpf.Toolkit;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ResourceLibrary.SVG;
using Cymemex.Common.ResourceLibrary.Translation;
using Cymemex.Common.TracerScreen;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.CentralError;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;
using Path = System.Windows.Shapes.Path;

namespace CYMEMEX.DrameNia.Editor

{
    /// <summary>
    ///  Paneles de boton 
    /// </summary>
    public partial class EditorConsola : UserControl
    {
        #region cbox colors

        /// <summary>
        /// Routes a replacement color list to exactly one of the three combos by listaId; a listaId
        /// outside the three handled values is ignored and no combo changes.
        /// </summary>
        public void UpdateListColorsAtComboBox(PrgConst.ListColor listaId,List<string> newColorList)
        {
            switch (listaId)
            {
                case PrgConst.ListColor.background:
                    ColorPageBackGroundCBox.FillColorSelectionComboWithList(newColorList);
                    break;
                case PrgConst.ListColor.stroke:
                    ColorBordeCBox.FillColorSelectionComboWithList(newColorList);
                    break;
                case PrgConst.ListColor.fill:
                    ColorFondoCBox.FillColorSelectionComboWithList(newColorList);
                    break;
            }
        }

        /// <summary>
        /// Delegates the index lookup to the combo matching listaId; any other listaId yields -1.
        /// </summary>
        public int GetIdxColorFromComboBox(PrgConst.ListColor listaId, string colorBrushVal)
        {
            switch (listaId)
            {
                case PrgConst.ListColor.background:
                    return ColorPageBackGroundCBox.GetIdxColorFromComboBox(colorBrushVal);
                case PrgConst.ListColor.stroke:
                    return ColorBordeCBox.GetIdxColorFromComboBox(colorBrushVal);
                case PrgConst.ListColor.fill:
                    return ColorFondoCBox.GetIdxColorFromComboBox(colorBrushVal);
                default:
                    return -1;
            }
        }

        #region configurar comportamiento CboxSimbolosSE

        /// <summary>
        /// Sets flgColorComboBox whenever a color dropdown opens; nothing in this method clears it
        /// again.
        /// </summary>
        void CboxColor_DropDownOpened(object sender, EventArgs e)
        {
            flgColorComboBox = true;
        }

        /// <summary>
        /// This two-argument overload leaves the page-background combo's enabled state unchanged;
        /// use the three-argument overload to set it too.
        /// </summary>
        void SetColorCBoxState(bool borderSt, bool backgroundSt)
        {
            ColorBordeCBox.IsEnabled = borderSt;
            ColorFondoCBox.IsEnabled = backgroundSt;
        }

        void SetColorCBoxState(bool borderSt, bool backgroundSt, bool pageBackgroundSt)
        {
            ColorBordeCBox.IsEnabled = borderSt;
            ColorFondoCBox.IsEnabled = backgroundSt;
            ColorPageBackGroundCBox.IsEnabled = pageBackgroundSt;
        }

        /// <summary>
        /// Applies the chosen color to the active page's background only while a canvas is active,
        /// returning true. Otherwise it returns false and changes nothing. Unlike the border and
        /// fill handlers, it does not call SaveAllModifiedPagesActiveBlock2GlobalData.
        /// </summary>
        private bool CboxColorBackGround_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBoxColorSelector s = sender as ComboBoxColorSelector;
            if (IsCanvasActive())
            {
                ColorMngr.UpdateColorBackGroundAtPages(this, GetActivePage(), s.GetSelectedColor());
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Requires an active page whose drSurface has a non-null Background, since its string form
        /// is passed to the combo. UpdateLayout forces WPF to run a layout pass at once, so the
        /// combo shows the new selection immediately.
        /// </summary>
        public void SetColorBackGroundAtCBox()
        {
            ColorPageBackGroundCBox.SetSelectedColor(GetActivePage().drSurface.Background.ToString());
            ColorPageBackGroundCBox.UpdateLayout();
        }

        /// <summary>
        /// Applies the selected color to every selected element by index through
        /// ColorMngr.SetForegroundColor, then saves the modified pages of the active block once,
        /// after the loop. It returns false whether or not a canvas is active.
        /// </summary>
        private bool CboxColorBorde_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBoxColorSelector s = sender as ComboBoxColorSelector;
            if (IsCanvasActive())
            {
                for (int i = 0; i < GetNumberOfSelectedItems(); i++)
                    ColorMngr.SetForegroundColor(this, GetActivePage(), GetElementFromSelectionAtIndex(i), s.GetSelectedColor(), 1);

                //luego de setear color enviar actualizacion de pagina a pageList
                superBlockPagesList.SaveAllModifiedPagesActiveBlock2GlobalData();
            }
            return false;
        }

        /// <summary>
        /// Mirrors the border color of one element into ColorBordeCBox. For data objects,
        /// PassButton2Page (foreGrnd) and LedBlock (Foreground, skipped when IsEmpty) return early.
        /// Any other data object takes its label's Foreground and then also runs the type checks
        /// below, where a later match can overwrite that choice. When no branch matches, the combo
        /// keeps its previous selection.
        /// </summary>
        public void SetColorBordeAtCBox(FrameworkElement elSelected)
        {
            TracerScreen.WriteLineTime("+1 SetColorBordeAtCBox()");

            if (GestionDibujos.IsDataObject(elSelected))
            {
                if (elSelected is PassButton2Page)
                {
                    PassButton2Page el = elSelected as PassButton2Page;
                    if (el.foreGrnd != null)
                        ColorBordeCBox.SetSelectedColor(el.foreGrnd.ToString());
                    return;
                }
                else if (elSelected is LedBlock)
                {
                    LedBlock el = elSelected as LedBlock;
                    if (!(el.IsEmpty))
                        ColorBordeCBox.SetSelectedColor(el.Foreground.ToString());
                    return;
                }
                else
                    ColorBordeCBox.SetSelectedColor(GestionDibujos.GetElemDibujo(elSelected).elemLabel.Foreground.ToString());
            }

            // Plain shapes expose their border as Stroke and text elements as Foreground. Each
            // branch passes only a non-null brush when it checks for null. The LedLine, LedBlock
            // and EditableTextBlock branches expect the brush to be set.
            if (elSelected is ExtendedTextBlock)
            {
                ExtendedTextBlock txtSelected = elSelected as ExtendedTextBlock;
                if (txtSelected.Foreground != null)
                {
                    ColorBordeCBox.SetSelectedColor(txtSelected.Foreground.ToString());
                }
            }
            else if (elSelected is Line)
            {
                Line line = elSelected as Line;
                if (line.Stroke != null)
                    ColorBordeCBox.SetSelectedColor(line.Stroke.ToString());
            }
            else if (elSelected is Ellipse)
            {
                Ellipse ellip = elSelected as Ellipse;
                if (ellip.Stroke != null)
                    ColorBordeCBox.SetSelectedColor(ellip.Stroke.ToString());
            }
            else if (elSelected is Rectangle)
            {
                Rectangle rect = elSelected as Rectangle;
                if (rect.Stroke != null)
                    ColorBordeCBox.SetSelectedColor(rect.Stroke.ToString());
            }
            else if (elSelected is Path)
            {
                Path path = elSelected as Path;
                if (path.Stroke != null)
                    ColorBordeCBox.SetSelectedColor(path.Stroke.ToString());
            }
            else if (elSelected is LedLine)
            {
                LedLine ledLine = elSelected as LedLine;
                ColorBordeCBox.SetSelectedColor(ledLine.TextEditor.Foreground.ToString());
            }
            else if (elSelected is LedBlock)
            {
                LedBlock ledBlock = elSelected as LedBlock;
                ColorBordeCBox.SetSelectedColor(ledBlock.Foreground.ToString());
            }
            else if (elSelected is EditableTextBlock)
            {
                EditableTextBlock editableTextBlock = elSelected as EditableTextBlock;
                ColorBordeCBox.SetSelectedColor(editableTextBlock.Foreground.ToString());
            }
        }

        /// <summary>
        /// Converts the combo's selected color string to a Brush. It returns null when nothing is
        /// selected (SelectedIndex -1), so callers must handle a missing color.
        /// </summary>
        public Brush GetSelectedColorBordeFromCBox()
        {
            if (ColorBordeCBox.SelectedIndex != -1)
                return CYMEMEX_HMI_Converters.GetBrushFromString(ColorBordeCBox.GetSelectedColor());
            else
                return null;
        }

        /// <summary>
        /// Same flow as the border handler, but calls SetBackgroundColor for each selected element
        /// before the single save of the active block's modified pages.
        /// </summary>
        private bool CboxColorFondo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBoxColorSelector s = sender as ComboBoxColorSelector;
            if (IsCanvasActive())
            {
                for (int i = 0; i < GetNumberOfSelectedItems(); i++)
                    ColorMngr.SetBackgroundColor(this, GetActivePage(), GetElementFromSelectionAtIndex(i), s.GetSelectedColor(), 1);
                //luego de setear color enviar actualizacion de pagina a pageList
                superBlockPagesList.SaveAllModifiedPagesActiveBlock2GlobalData();
            }
            return false;
        }

        /// <summary>
        /// Fill counterpart of SetColorBordeAtCBox with the same order of checks. A data object
        /// that is neither PassButton2Page nor LedBlock sets the combo from its label's Background
        /// only when that brush is non-null, then falls through to the type checks below.
        /// </summary>
        public void SetColorFondoAtCBox(FrameworkElement elSelected)
        {
            TracerScreen.WriteLineTime("+1 SetColorFondoAtCBox(), elSelected={0}", elSelected);
            if (GestionDibujos.IsDataObject(elSelected))
            {
                if (elSelected is PassButton2Page)
                {
                    PassButton2Page el = elSelected as PassButton2Page;
                    if (el.backGrnd != null)
                        ColorFondoCBox.SetSelectedColor(el.backGrnd.ToString());
                    return;
                }
                else if (elSelected is LedBlock)
                {
                    LedBlock el = elSelected as LedBlock;
                    if (!(el.IsEmpty))
                        ColorFondoCBox.SetSelectedColor(el.BackGround.ToString());
                    return;
                }
                else if (GestionDibujos.GetElemDibujo(elSelected).elemLabel.Background != null)
                    ColorFondoCBox.SetSelectedColor(GestionDibujos.GetElemDibujo(elSelected).elemLabel.Background.ToString());
            }

            if (elSelected is ExtendedTextBlock)
            {
                ExtendedTextBlock txtSelected = elSelected as ExtendedTextBlock;
                if (txtSelected.Background != null)
                {
                    ColorFondoCBox.SetSelectedColor(txtSelected.Background.ToString());
                }
            }
            else if (elSelected is Line)
            {
                // A Line has no interior to fill, so the fill combo shows its Stroke instead.
                Line line = elSelected as Line;
                if (line.Stroke != null)
                    ColorFondoCBox.SetSelectedColor(line.Stroke.ToString());
            }
            else if (elSelected is Ellipse)
            {
                Ellipse ellip = elSelected as Ellipse;
                // Ellipse, Rectangle and Path report their Fill, and only when it is non-null.
                if (ellip.Fill != null)
                    ColorFondoCBox.SetSelectedColor(ellip.Fill.ToString());
            }
            else if (elSelected is Rectangle)
            {
                Rectangle rect = elSelected as Rectangle;
                if (rect.Fill != null)
                    ColorFondoCBox.SetSelectedColor(rect.Fill.ToString());
            }
            else if (elSelected is Path)
            {
                Path path = elSelected as Path;
                if (path.Fill != null)
                    ColorFondoCBox.SetSelectedColor(path.Fill.ToString());
            }
            else if (elSelected is LedLine)
            {
                LedLine ledLine = elSelected as LedLine;
                ColorFondoCBox.SetSelectedColor(ledLine.TextEditor.Background.ToString());
            }
            else if (elSelected is LedBlock)
            {
                LedBlock ledBlock = elSelected as LedBlock;
                ColorFondoCBox.SetSelectedColor(ledBlock.Background.ToString());
            }
            else if (elSelected is EditableTextBlock)
            {
                EditableTextBlock editableTextBlock = elSelected as EditableTextBlock;
                ColorFondoCBox.SetSelectedColor(editableTextBlock.Background.ToString());
            }
        }

        /// <summary>
        /// Same pattern as GetSelectedColorBordeFromCBox: a Brush built from the selected string,
        /// or null with no selection.
        /// </summary>
        public Brush GetSelectedColorFondoFromCBox()
        {
            if (ColorFondoCBox.SelectedIndex != -1)
                return CYMEMEX_HMI_Converters.GetBrushFromString(ColorFondoCBox.GetSelectedColor());
            else
                return null;
        }
        #endregion configurar comportamiento CboxSimbolosSE


        /// <summary>
        /// The SVG can be read once. The getter returns the stored SVG and clears the field, so a
        /// second read yields null until AddNewPageFromPageDefinition stores a new HMI or panel
        /// page's SVG.
        /// </summary>
        public SVG FilteredSVG
        {
            get
            {
                SVG s = _FilteredSVG;
                _FilteredSVG = null;
                return s;
            }
        }
        #endregion cbox colors

        #region configurar tabs

        //agregar una nueva pagina
        void AddNewCanvas(object sender, RoutedEventArgs args)
        {
            // Without an active block there is no HMI or page type to build from, so a developer
            // error is logged and nothing is added.
            if (superBlockPagesList.ActiveBlockPage == null)
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ErrorMayorCod,
                                                                CentralConsoleAndErrorManager.ErrorDetails.ErrOperacNoPermitida,
                                                                "AddNewCanvas: ActiveBlockPage cannot be null", this);
                return;
            }


            // A panel block holds a single page. If it already has an active page, the user is
            // warned. Otherwise a "Panel" subtype page is added with null name and description, so
            // the defaults from SetDefaultPageNameByType apply.
            if (superBlockPagesList.ActiveBlockPage.TipoDeBloque == PrgDef.TipoDePagina.tipo_PANEL)
            {
                if (superBlockPagesList.ActiveBlockPage.IsAnyActivePage)    //no se permite 2 panels
                {
                    MessageBoxResult boxRet = MessageBox.Show(Application.Current.MainWindow, UITextLookupConverter.Traduccion("WarningPanelAlreadyExists"), "", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else
                    AddNewPageFromScratch(superBlockPagesList.ActiveBlockPage._hmi, PrgDef.TipoDePagina.tipo_PANEL, "Panel", null, null);
            }
            else
            {
                if (superBlockPagesList.ActiveBlockPage.TipoDeBloque == PrgDef.TipoDePagina.tipo_HMI)
                {
                    // HMI blocks that require SLDs must have a diagram first. With none, autolink
                    // mode creates the SLD and its first page together, and any other mode only
                    // warns. Both paths return without reaching the generic add below.
                    if (superBlockPagesList.ActiveBlockPage.pageDefinitions.SLDsRequired)  //tipo hmi (caso bateria)
                    {
                        if (!(CheckSLD()))
                        {
                            if (superBlockPagesList.ActiveBlockPage.pageDefinitions.IsAutolinkMode())
                            {
                                // AddNewSLDAndPageFromScratch also returns true when the user
                                // cancels its dialog, so this error box appears only when no HMI
                                // ancestor could be resolved.
                                if (!(AddNewSLDAndPageFromScratch()))
                                {
                                    MessageBoxResult boxRet = MessageBox.Show(Application.Current.MainWindow, UITextLookupConverter.Traduccion("ErrorSLD"), "", MessageBoxButton.OK, MessageBoxImage.Error);
                                }
                                return;
                            }
                            else
                            {
                                MessageBoxResult boxRet = MessageBox.Show(Application.Current.MainWindow, UITextLookupConverter.Traduccion("SLDRequired"), "", MessageBoxButton.OK, MessageBoxImage.Warning);
                                return;
                            }
                        }
                        else //si tengo SLD, verifico si ya tengo elem en pag actual:
                        {
                            // An SLD exists but the active block has no active page yet, so a
                            // diagram and its first page are created together instead of a lone
                            // page.
                            if (superBlockPagesList.ActiveBlockPage.ActivePage == null)
                            {
                                if (!(AddNewSLDAndPageFromScratch()))
                                {
                                    MessageBoxResult boxRet = MessageBox.Show(Application.Current.MainWindow, UITextLookupConverter.Traduccion("ErrorSLD"), "", MessageBoxButton.OK, MessageBoxImage.Error);
                                }
                                return;
                            }
                        }
                    }
                }

                // Reached by non-panel blocks that are not HMI, by HMI blocks that need no SLD,
                // and by SLD-backed blocks that already have an active page.
                AddNewPageFromScratch(superBlockPagesList.ActiveBlockPage._hmi, superBlockPagesList.ActiveBlockPage.TipoDeBloque);
            }
        }

        //chequear si tengo SLD
        bool CheckSLD()
        {
            // Returns true when the active block's selector has a selected SLD. Otherwise it
            // returns true only if the ancestor is an HMI whose SLDList holds at least one SLD.
            // For example, with no selector and an SLDiagram ancestor, the result is false.
            if ((superBlockPagesList.ActiveBlockPage.sldSelector == null) ||
                (superBlockPagesList.ActiveBlockPage.sldSelector.SelectedID == null))
            {
                if (superBlockPagesList.ActiveBlockPage._Ancestor is HMI)
                {
                    //toda la pag es de tipo hmi, hay que ir al ancestro HMI y verificar si tiene sld
                    if ((((HMI)superBlockPagesList.ActiveBlockPage._Ancestor).SLDList != null) &&
                        (((HMI)superBlockPagesList.ActiveBlockPage._Ancestor).SLDList.SLDs.Count != 0))
                        return true;
                }
                return false;
            }
            else
                return true;
        }

        //crear nuevo sinoptico y pagina hmi desde cero
        public bool AddNewSLDAndPageFromScratch()
        {
            HMI h = null;

            // Resolves the owning HMI either directly from the ancestor or through
            // SLDiagram.getHMI(). With any other ancestor h stays null and the method returns
            // false without showing a dialog.
            if (superBlockPagesList.ActiveBlockPage._Ancestor is HMI)
                h = (HMI)superBlockPagesList.ActiveBlockPage._Ancestor;
            else if (superBlockPagesList.ActiveBlockPage._Ancestor is SLDiagram)
                h = ((SVGGroup)superBlockPagesList.ActiveBlockPage._Ancestor as SLDiagram).getHMI();

            if (h != null)
            {
                //tengo un HMI

                //parche para que se cree un sinoptico con el mismo tamaño de las paginas 
                //hmi q ya tiene la graphical

                Size newPageSize = new Size(superBlockPagesList.ActiveBlockPage.pageDefinitions.pagSize.Width,
                                           superBlockPagesList.ActiveBlockPage.pageDefinitions.pagSize.Height);
                // The new diagram's page starts at the active block's pagSize.
                // TestExistingPageDefinitions may then replace width, height and header with those
                // of the first existing SLD page that has an SVG, so all SLD pages share one size.
                PageDefinition pgdef = new PageDefinition("", "", newPageSize, "SLD");
                pgdef.showEdit = "false";
                PageGrpDefinition pds = new PageGrpDefinition("", "", pgdef);
                //se fija si hay alguna otra pagina hmi para obtener su tamaño
                TestExistingPageDefinitions(superBlockPagesList.ActiveBlockPage._hmi, ref pgdef);

                Boolean flgEndIt = false;
                NewSLDPage dlg0;
                // Shows the dialog again until both name and description are non-empty. A dialog
                // result of false ends the method with true and without creating a diagram or
                // page.
                while (flgEndIt == false)
                {
                    dlg0 = new NewSLDPage(h, pds, true);
                    bool? result = dlg0.ShowDialog();

                    if (result == false)
                        return true;

                    if (pds.Name.Length == 0 || pds.Desc.Length == 0)
                    {
                        MessageBoxResult boxRet = MessageBox.Show(Application.Current.MainWindow, UITextLookupConverter.Traduccion("MsgNameAndDesc") + Constants.NewLineString + UITextLookupConverter.Traduccion("MsgEmptyTextsNotAllowed"), "", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                    else
                        flgEndIt = true;
                }
                // Creates the SLD through a new selector and switches it to simple mode in
                // autolink mode. orderable is overwritten from the HMI's screen properties.
                // askUser is false, so no second page dialog is shown.
                SLDSelector sl = new SLDSelector(this, h);

                sl.AddNewSLD(this, h, pds.Name, pds.Desc);
                if (h.screenProp.IsAutolinkMode())
                    sl.SetSimpleWorkingMode();
                pgdef.orderable = h.screenProp.PagesCanBeOrdered();   //porque por defecto la sld es orderable
                AddNewPageFromPageDefinition(pgdef, false);
                return true;
            }
            else
                return false;
        }

        //crear pagina
        public DrawingPage AddNewPageFromScratch(HMI hmi, PrgDef.TipoDePagina pageType)
        {
            // Convenience overload: no subtype, default name and description, and the user is
            // asked.
            return AddNewPageFromScratch(hmi, pageType, null, null, null);
        }

        public DrawingPage AddNewPageFromScratch(HMI hmi, PrgDef.TipoDePagina pageType, string pageSubType, string newPageName, string newPageDesc)
        {
            return AddNewPageFromScratch(hmi, pageType, pageSubType, newPageName, newPageDesc, true);
        }

        /// <summary>
        /// Fills in a default name and description when they are null, then builds the definition.
        /// Resolution starts at 1024×768. When a block is active, it is replaced by that block's
        /// defSize, and size editing, enabled state and orderability come from the block and its
        /// HMI.
        /// </summary>
        public DrawingPage AddNewPageFromScratch(HMI hmi, PrgDef.TipoDePagina pageType, string pageSubType, string newPageName, string newPageDesc, bool askUser)
        {
            //saco nombre por default y verifico si tiene que preguntar, esto mejora algunos comportamientos
            SetDefaultPageNameByType(hmi, pageType, pageSubType, ref newPageName, ref newPageDesc);
            PageDefinition npDef = new PageDefinition(pageType, newPageName, newPageDesc);
            npDef.PageSubType = pageSubType;
            //valores de tamaño por default (supongo que si se recibe un newPageName, tambien se recibe un newPageDesc)
            npDef.Resolution = new System.Windows.Size(1024, 768);
            if (superBlockPagesList.ActiveBlockPage != null)
            {
                npDef.Resolution = superBlockPagesList.ActiveBlockPage.defSize;
                npDef.SizeEnabled = superBlockPagesList.ActiveBlockPage.IsPageSizeConfigurable;
                npDef.Enabled = superBlockPagesList.ActiveBlockPage.IsEnabled;
                if (superBlockPagesList.ActiveBlockPage._hmi != null) npDef.orderable = superBlockPagesList.ActiveBlockPage._hmi.screenProp.PagesCanBeOrdered();
            }

            return AddNewPageFromPageDefinition(npDef, askUser);
        }

        /// <summary>
        /// Takes the user through any type-specific dialog first and returns null if it is
        /// cancelled or no page type is allowed. It then creates the canvas, gives it a new SVG and
        /// catalog, saves it under the active block, and runs the drawing and tree-view steps for
        /// its type.
        /// </summary>
        public DrawingPage AddNewPageFromPageDefinition(PageDefinition npDef, bool askUser)
        {
            DrawingPage drPage = null;

            switch (npDef.PageType)
            {
                case PrgDef.TipoDePagina.tipo_PANEL:
                    {
                        // Only the "Panel" subtype builds a single-entry type list with image
                        // scale "1" and can show the NewPage dialog. Other panel subtypes, such as
                        // "Leds", skip the dialog entirely.
                        if (npDef.PageSubType == "Panel")                           //ya no hay dialogo, lo saco del control del tab
                        {
                            List<pageTypeDetail> panelpagtypes = new List<pageTypeDetail>();
                            pageTypeDetail ptd = new pageTypeDetail();
                            ptd._defImageScale = "1";   //mmm ver xq la pag panel tiene q tener scale 1
                            ptd.Value = "Panel";
                            panelpagtypes.Add(ptd);

                            if (askUser)
                            {
                                NewPage dlg = new NewPage(null, npDef, panelpagtypes, "Panel", true);

                                bool? result = dlg.ShowDialog();
                                if (result == false)
                                    return null;
                            }
                        }
                    }
                    break;

                // Sipco pages never show a dialog here and go straight to canvas creation.
                case PrgDef.TipoDePagina.tipo_SIPCO:
                    {
                        if (npDef.PageSubType == "Sipco")               //ya no hay dialogo, lo saco del control del tab
                        {
                            List<pageTypeDetail> sipcopagtypes = new List<pageTypeDetail>();
                            pageTypeDetail ptd = new pageTypeDetail();
                            ptd._defImageScale = "1";   //mmm ver xq la pag panel tiene q tener scale 1
                            ptd.Value = "Sipco";
                            sipcopagtypes.Add(ptd);
                        }
                    }
                    break;

                case PrgDef.TipoDePagina.tipo_HMI:
                    {
                        List<pageTypeDetail> panelpagtypes = null;
                        string p = null;
                        // Offers only the page types whose current count under the block's
                        // ancestor is below their maxPages. For example, a type with maxPages 3
                        // and 3 existing pages is left out. The default type p is set only if
                        // defPagType (compared case-insensitively) is still offered.
                        if (superBlockPagesList.ActiveBlockPage.pagTypes != null)
                        {
                            panelpagtypes = new List<pageTypeDetail>();
                            for (int i = 0; i < superBlockPagesList.ActiveBlockPage.pagTypes.Count; i++)
                            {
                                if (CYMEMEX_Utils.GetNumberOfChildrenPagesOfType(superBlockPagesList.ActiveBlockPage._Ancestor, // con esto resuelvo lo de SLD
                                 superBlockPagesList.ActiveBlockPage.pagTypes[i].Value.ToString()) <
                                 superBlockPagesList.ActiveBlockPage.pagTypes[i].maxPages)
                                {
                                    panelpagtypes.Add(superBlockPagesList.ActiveBlockPage.pagTypes[i]);
                                    if (string.Compare(superBlockPagesList.ActiveBlockPage.pagTypes[i].Value, superBlockPagesList.ActiveBlockPage.defPagType, true) == 0)
                                        p = superBlockPagesList.ActiveBlockPage.defPagType;
                                }
                            }
                        }
                        // With no page type left to offer, the user is warned and null is returned
                        // before any canvas is created or the open-page counter changes.
                        if (panelpagtypes == null || panelpagtypes.Count == 0)
                        {
                            MessageBoxResult boxRet = MessageBox.Show(Application.Current.MainWindow, UITextLookupConverter.Traduccion("ErrorMsgNoMorePageAllowed"), "", MessageBoxButton.OK, MessageBoxImage.Warning);
                            return null;
                        }

                        // Falls back to the first offered type when the block's default type was
                        // filtered out or is not defined.
                        if (string.IsNullOrEmpty(p))
                            p = panelpagtypes[0].Value.ToString();

                        // When the HMI shares one page size, the definition copies width, height
                        // and header from the first existing SLD page.
                        if (superBlockPagesList.ActiveBlockPage._hmi.screenProp.DoesSharePageSize())
                        {
                            TestExistingPageDefinitions(superBlockPagesList.ActiveBlockPage._hmi, ref npDef);
                        }
                        if (askUser)
                        {
                            // The dialog gets the block's ancestor when it is an SLDiagram or
                            // GraphicalDiagrams, and null otherwise.
                            object ass = null;
                            if (GetActiveBlockPage()._Ancestor is SLDiagram) ass = (SLDiagram)GetActiveBlockPage()._Ancestor;
                            if (GetActiveBlockPage()._Ancestor is GraphicalDiagrams) ass = (GraphicalDiagrams)GetActiveBlockPage()._Ancestor;

                            NewPage dlg;
                            // Repeats the dialog until the name and description are unique within
                            // the HMI. Cancelling returns null.
                            do
                            {
                                dlg = new NewPage(ass, npDef, panelpagtypes, p, true);

                                bool? result = dlg.ShowDialog();
                                if (result == false)
                                    return null;
                            }
                            while (!DrawingPageMngr.AreNameAndDescUniquesAtHMI(superBlockPagesList.ActiveBlockPage._hmi, npDef.Name, npDef.Desc, 0, 0, true));
                        }
                    }
                    break;

                // Comms pages need no dialog or preparation.
                case PrgDef.TipoDePagina.tipo_Comms:
                    break;

                default:
                    // An unhandled page type is logged, but execution still continues to create
                    // the canvas.
                    CentralConsoleAndErrorManager.AddErrorDeveloper(
                                                CentralConsoleAndErrorManager.ErrorType.ErrorMayorCod,
                                                CentralConsoleAndErrorManager.ErrorDetails.ErrOperacNoPermitida,
                                                "AddNewPageFromPageDefinition: unhandled page type: " + npDef.PageType.ToString());
                    break;
            }

            // The open-page counter increases before AddNewPageCanvas is called, so it also counts
            // a call that returns null.
            this._contOpenPages++;
            drPage = AddNewPageCanvas(npDef);

            if (drPage != null)
            {
                Catalog cat = new Catalog();

                // The SVG reference is built from the definition and the new page. The page is
                // then saved to global data under the active block's ID before the type-specific
                // drawing below runs.
                drPage.Svg = CreateNewSVGReference(npDef, drPage);
                drPage.catalog = cat;

                SVG svg = drPage.Svg;

                superBlockPagesList.SavePage2GlobalData(GetActiveBlockPage().ID, drPage);

                if (npDef.PageType == PrgDef.TipoDePagina.tipo_HMI)
                {
                    // New HMI pages publish their SVG through FilteredSVG. When the block shares
                    // background color, the page takes the color of the first SVG, and only when
                    // that lookup returns true.
                    _FilteredSVG = svg;

                    //temas de compartir color de fondo de página (por ahora Battery)
                    if (superBlockPagesList.ActiveBlockPage.pageDefinitions.DoesShareBackgroundColor())
                    {
                        string strBackGrndColor = "";
                        if (CYMEMEX_Utils.GetBackGroundColorFromFirstSVG(drPage.Hmi, ref strBackGrndColor))
                            drPage.SetBackGroundColor(CYMEMEX_HMI_Converters.GetBrushFromString(strBackGrndColor));
                    }
                }

                // Panel pages also publish their SVG. The "Leds" subtype gets an LED grid. Any
                // other subtype reuses a PanelPage found in Tag and redraws it with the
                // definition, or creates a new one and draws the default layout.
                if (npDef.PageType == PrgDef.TipoDePagina.tipo_PANEL)
                {
                    _FilteredSVG = svg;
                    if (npDef.PageSubType == "Leds")
                        DrawLedsPage(drPage, npDef, npDef.Name, npDef.Desc);
                    else
                    {
                        PanelPage panelBlockPage = null;
                        if (drPage.Tag == null)
                        {
                            panelBlockPage = new PanelPage(this, drPage);
                            panelBlockPage.DrawPanelPage(null);
                        }
                        else
                        {
                            panelBlockPage = drPage.Tag as PanelPage;
                            panelBlockPage.DrawPanelPage(npDef, npDef.Name, npDef.Desc);
                        }
                        // A Tag that is not a PanelPage becomes null through "as", so this check
                        // avoids calling FixColumns2UsedButtons on nothing.
                        if (panelBlockPage != null) panelBlockPage.FixColumns2UsedButtons();
                    }
                }

                // Only HMI and panel pages announce their SVG to the tree view; Comms and Sipco
                // pages do not.
                switch (npDef.PageType)
                {
                    case PrgDef.TipoDePagina.tipo_HMI:
                    case PrgDef.TipoDePagina.tipo_PANEL:
                        Comm2TreeView.SendActivedLeafMsg(svg);
                        break;

                    case PrgDef.TipoDePagina.tipo_Comms:
                    case PrgDef.TipoDePagina.tipo_SIPCO:
                        break;

                    default:
                        CentralConsoleAndErrorManager.AddErrorDeveloper(
                                                    CentralConsoleAndErrorManager.ErrorType.ErrorMayorCod,
                                                    CentralConsoleAndErrorManager.ErrorDetails.ErrOperacNoPermitida,
                                                    "AddNewPageFromPageDefinition: unhandled page type: " + npDef.PageType.ToString());
                        break;
                }
            }
            return drPage;
        }
        #endregion configurar tabs
        #region Funciones privadas

        /// <summary>
        /// Copies the size of the first SLD that holds at least one SVG, taken from that SLD's
        /// first SVG, and locks size editing. Header is true exactly when that SVG's _border is
        /// non-empty. With no SLD list, or no SLD that has SVGs, npDef is left unchanged.
        /// </summary>
        public void TestExistingPageDefinitions(HMI refHMI, ref PageDefinition npDef)
        {
            int i;
            if (refHMI.SLDList == null)
                return;
            for (i = 0; i < refHMI.SLDList.SLDs.Count; i++)
            {
                if (refHMI.SLDList.SLDs[i].SVGs.Count > 0)
                {
                    npDef.SizeEnabled = false;
                    npDef.Width = refHMI.SLDList.SLDs[i].SVGs[0].Width;
                    npDef.Height = refHMI.SLDList.SLDs[i].SVGs[0].Height;

                    if (String.IsNullOrEmpty(refHMI.SLDList.SLDs[i].SVGs[0]._border))
                        npDef.Header = false;
                    else
                        npDef.Header = true;

                    return;
                }
            }
        }

        /// <summary>
        /// Applies default name and description as after any new page. It then sets both the canvas
        /// and the definition to 1024×768 and lays out a LED grid sized by PrgDef.MaxColumns and
        /// PrgDef.MaxLines.
        /// </summary>
        public void DrawLedsPage(DrawingPage newPage, PageDefinition npDef, string newPageName, string newPageDesc)
        {
            //Cambiar nombre de pagina y descripcion y size (comportamiento standard luego de agregar nueva pag)
            SetDefaultPageNameByType(newPage.Hmi, npDef.PageType, npDef.PageSubType, ref newPageName, ref newPageDesc);

            npDef.Name = newPageName;
            npDef.Desc = newPageDesc;
            //con newPage permito que el canvas que dibujamos, sean acorde a los elementos de la pagina
            newPage.drSurface.Width = npDef.Width = 1024; //==== parche para establecer tamaño de la pagina
            newPage.drSurface.Height = npDef.Height = 768;

            LedBlockPage ledPage = new LedBlockPage(this, newPage, new Size(npDef.Width, npDef.Height), PrgDef.MaxColumns, PrgDef.MaxLines);

            // Run after the grid is built so that only the LED items paint their background color.
            CustomizeAllItems(newPage); //solo los leds pintan sus fondos de color
        }

        /// <summary>
        /// Returns the LED page object stored in the page's Tag, or null when Tag is empty or holds
        /// something else, such as a PanelPage.
        /// </summary>
        public LedBlockPage GetLedBlockPage(DrawingPage refPage)
        {
            if (refPage.Tag != null)
                if (refPage.Tag is LedBlockPage)
                    return refPage.Tag as LedBlockPage;
            return null;
        }
        #endregion Funciones privadas
    }
}
