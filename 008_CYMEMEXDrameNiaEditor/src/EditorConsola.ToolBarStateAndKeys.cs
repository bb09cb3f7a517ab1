using System;
using System.Xml.Serialization;
using System.Text;    // UTF8, UTF16
using System.Windows;
using System.Windows.Shapes;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Data;
using Cymemex.Comon.XMLLibrary;
using System.Collections.Generic;
using Xceed.Wpf.Toolkit;
using Microsoft.Win32;
using Cymemex.Common.CentralError;
using Cymemex.Common.ResourceLibrary.Translation;
using System.Windows.Media.Effects;
using ConfigToolCommons;
using Cymemex.Common.ICFDataManager.Models;
using dbg = Cymemex.Common.TracerScreen.TracerScreen;

namespace CYMEMEX.DrameNia.Editor {
    // --------------------------- EditorConsola ------------------------------------
    /// <summary>
    /// Clase para el control del usuario : EditorConsola
    /// </summary>
    public partial class EditorConsola : System.Windows.Controls.UserControl {
#if false // repeat of the fields declared in EditorConsola.Init.cs and EditorConsola.cs (those copies compile)
        public static ToolBoxView toolBoxView { get; set; }
        public static StatusView statView { get; set; }
        public BlockPagesContainer superBlockPagesList;
        // ----------------------- Botones que necesitamos controlar activacion/desactivacion
        // botones en toolbar con imagen
        Button RedoButton;
        Button UndoButton;
        // botones en toolbar con texto
        ComboBox ZoomCBox;
        public double[] ZoomLevels;
        // botones en toolbar de linea
        ComboBox LineThicknessCBox;
        Button IncLineThicknessButton;
        Button DecLineThicknessButton;
        private double[] lineThicknessList;
        private Binding mybinding;

        
        // -------------------Controles que necesitamos controlar activacion / desactivacion--------
        ToolBar ClipBoardToolbar;        // toolbar para CORTAR, COPIAR Y PEGAR
        ToolBar GridAndRulerToolbar;     // toolbar para REJILLA Y REGLA
        ToolBar ScaleSelectorToolbar;    // para seleccionar el zoom
        ToolBar GroupingToolbar;          // para hacer agrupaciones
        ToolBar AlignmentToolbar;        // para alinear selecciones de objetos

        ToolBar LineToolbar;             // para controlar las líneas
        ToolBar RotateToolbar;           // para hacer rotaciones
        ToolBar TextToolbar;             // para controlar el texto
        ToolBar ColorToolbar;            // para hacer cambios de color
        // =============================================================

        ToggleButton SelectRulerButton;
        ToggleButton SelectGridButton;
        ToggleButton ButtonSnap2Grid;
        ToggleButton SelectBackgroundButton;
        ToggleButton ActiveWarningButton;

        Button EditNewButton;
        Button EditOrderPagesButton;
        Button EditOpenButton;
        Button EditSaveButton;
        Button InfoButton;

        KeyGesture gestCut;
        KeyGesture gestCopy;
        KeyGesture gestPaste;
        KeyGesture gestSelectAll;
        KeyGesture gestUndo;
        KeyGesture gestRedo;
        KeyGesture gestDelete;
        KeyGesture gestMoveControlTabRight;
        KeyGesture gestMoveControlTabLeft;
        KeyGesture gestMoveControlTabUp;
        KeyGesture gestMoveControlTabDown;
        KeyGesture gestMoveShiftTabRight;
        KeyGesture gestMoveShiftTabLeft;
        KeyGesture gestMoveShiftTabUp;
        KeyGesture gestMoveShiftTabDown;
        KeyGesture gestCtrlInsert;

        private double StepForMovementShiftCursors;  // in pixels, magnitude to move with cursors, pressing shift
        private double StepForMovementControlCursors; // in pixels, magnitude to move with cursors, pressing ctrl

        List<FrameworkElement> selectedElementsList;
        List<Point> listaPosicElementosSel;
        List<int> listaIndexAtCanvas;
        List<FrameworkElement> listOrderSelecton;
#endif
        // ----------------------------------------------------------------------------------
        public void SetLineButtonsProperties(FrameworkElement elSelected)
        {
            int i;

            // primero actualizar la selección del elemento line thickness
            double lth = 1;
            // A selection that is neither a Line nor an ExtendedLine keeps the default thickness
            // of 1, so the combo then shows the entry equal to 1 if the list has one.
            if (elSelected is Line) lth = (elSelected as Line).StrokeThickness;
            if (elSelected is ExtendedLine) lth = (elSelected as ExtendedLine).StrokeThickness;
            LineThicknessCBox.IsEnabled = true;
            IncLineThicknessButton.IsEnabled = true;
            DecLineThicknessButton.IsEnabled = true;
            i = 0;
            // The thickness list is scanned until its first negative entry, so it must end with a
            // negative sentinel; without one the loop runs past the end of the array. If the
            // thickness matches no entry, the combo keeps its previous selection.
            while (lineThicknessList[i] >= 0)
            {
                if (lth == lineThicknessList[i])
                {
                    LineThicknessCBox.SelectedIndex = i;
                    break;
                }
                i++;
            }

            // ---------- Se actualiza la parte de color
            // El Combo ColoStroke a la derecha de la línea, en color toolbar
            SetColorBordeAtCBox(elSelected);
        }
        // ----------------------------------------------------------------------------------
        public void SetElipseButtonsProperties(FrameworkElement elSelected)
        {
            int i;

            // The cast gives null for anything that is not an Ellipse, and StrokeThickness below
            // would then throw; callers must pass only ellipses.
            Ellipse el = elSelected as Ellipse;

            // primero actualizar la selección del elemento line thickness
            LineThicknessCBox.IsEnabled = true;
            IncLineThicknessButton.IsEnabled = true;
            DecLineThicknessButton.IsEnabled = true;
            // Same sentinel rule as for lines. There is no break here, so if the list held the
            // same thickness twice, the last matching index would win.
            for (i = 0; lineThicknessList[i] >= 0; i++) {
                if (el.StrokeThickness == lineThicknessList[i])
                    LineThicknessCBox.SelectedIndex = i;
            }

            SetColorBordeAtCBox(elSelected);
            SetColorFondoAtCBox(elSelected);
        }
        // ----------------------------------------------------------------------------------
        public void SetRectangleButtonsProperties(FrameworkElement elSelected) {
            int i;

            // The cast gives null for anything that is not a Rectangle, so callers must pass only
            // rectangles.
            Rectangle el = elSelected as Rectangle;

            // primero actualizar la selección del elemento line thickness
            LineThicknessCBox.IsEnabled = true;
            IncLineThicknessButton.IsEnabled = true;
            DecLineThicknessButton.IsEnabled = true;
            for (i = 0; lineThicknessList[i] >= 0; i++)
            {
                if (el.StrokeThickness == lineThicknessList[i])
                {
                    LineThicknessCBox.SelectedIndex = i;
                    break;
                }
            }

            SetColorBordeAtCBox(elSelected);
            SetColorFondoAtCBox(elSelected);
        }

        // ----------------------------------------------------------------------------------
        public void SetLabelProperties(FrameworkElement elSelected) {
            SetColorBordeAtCBox(elSelected);
            SetColorFondoAtCBox(elSelected);
        }
        // ----------------------------------------------------------------------------------
        public void SetLedBlockProperties(FrameworkElement elSelected) {
            SetColorBordeAtCBox(elSelected);
            SetColorFondoAtCBox(elSelected);
            SetColorCBoxState(true, false, false);
        }
        // ----------------------------------------------------------------------------------
        public void SetLedLineProperties(FrameworkElement elSelected) {
            SetColorBordeAtCBox(elSelected);
            SetColorFondoAtCBox(elSelected);
            SetColorCBoxState(false, false, false);
        }
        // ----------------------------------------------------------------------------------
        public void ResetLineButtonsProperties() { }
        // ----------------------------------------------------------------------------------
        // ----------------------------------------------------------------------------------
        public void EnableEditButtonsAtToolbar() {
            EnableButtonAtToolbar(EditNewButton);
            EnableButtonAtToolbar(EditOrderPagesButton);
            EnableButtonAtToolbar(EditOpenButton);
            EnableButtonAtToolbar(EditSaveButton);
        }
        // ----------------------------------------------------------------------------------
        public void DisableEditButtonsAtToolbar() {
            DisableButtonAtToolbar(EditNewButton);
            DisableButtonAtToolbar(EditOrderPagesButton);
            DisableButtonAtToolbar(EditOpenButton);
            DisableButtonAtToolbar(EditSaveButton);
        }
        // ----------------------------------------------------------------------------------
        // ----------------------------------------------------------------------------------
        public void EnableButtonAtToolbar(Button button)
        {
            // A null button is ignored, so buttons that are not created leave these calls with no
            // effect. Disabled buttons are drawn at 0.4 opacity.
            if (button != null) {
                button.IsEnabled = true;
                button.Opacity = 1.0;
            }
        }
        // ----------------------------------------------------------------------------------
        public void DisableButtonAtToolbar(Button button)
        {
            if (button != null)
            {
                button.IsEnabled = false;
                button.Opacity = 0.4;
            }
        }
        // ---------------------------------------------------------------------------------
        public void EnableToolbar(ToolBar tb) {
            if (tb != null)
            {
                tb.IsEnabled  = true;
                tb.Opacity    = 1.0;                
            }
        }
        // ----------------------------------------------------------------------------------
        // Deshabilitar toolbar significa desactivar y poner transparente
        // ----------------------------------------------------------------------------------
        public void DisableToolbar(ToolBar tb)
        {
            if (tb != null)
            {
                tb.IsEnabled  = false;
                tb.Opacity    = 0.4;
            }
        }
        // ---------------------------------------------------------------------------------
        public void AdaptToolBarAccording2PageBlock(PagesContainer ContainerBlock)
        {
            string tooltipEditOrder,tooltipEditNew;
            // Each page type sets every toolbar explicitly, so switching pages never carries over
            // state from the previous type. A new page type must do the same, or it falls through
            // to the error report below.
            switch (ContainerBlock.TipoDeBloque) {
                case PrgDef.TipoDePagina.tipo_Comms:
                    DisableEditButtonsAtToolbar();
                    EditOrderPagesButton.Visibility = Visibility.Collapsed;
                    // El clipboard muy controlado, asi que siempre desactivado
                    DisableToolbar(ClipBoardToolbar);
                    DisableButtonAtToolbar(InfoButton);
                    EnableToolbar(GridAndRulerToolbar);
                    DisableToolbar(TextToolbar);
                    EnableToolbar(ColorToolbar);
                    DisableToolbar(ScaleSelectorToolbar);
                    DisableToolbar(GroupingToolbar);
                    EnableToolbar(AlignmentToolbar);
                    EnableToolbar(LineToolbar);
                    DisableToolbar(RotateToolbar);
                    break;
                case PrgDef.TipoDePagina.tipo_HMI:
                    // El edit, siempre disponible 
                    EnableEditButtonsAtToolbar();
                    // The order button shows only when the screen allows its pages to be ordered.
                    // The tooltips of the order and new buttons are bound to translated text.
                    if (ContainerBlock._hmi.screenProp.PagesCanBeOrdered()) {
                        EditOrderPagesButton.Visibility = Visibility.Visible;
                        tooltipEditOrder  = ObtainToolTipText();
                        // This tooltip depends on the ancestor type of the active page, as chosen
                        // by ObtainToolTipTextForNew.
                        tooltipEditNew = ObtainToolTipTextForNew(this.superBlockPagesList.ActiveBlockPage._Ancestor);
                        this.mybinding = UITextLookupConverter.CreateBinding(tooltipEditOrder);
                        EditOrderPagesButton.SetBinding(FrameworkElement.ToolTipProperty, this.mybinding);
                        this.mybinding = UITextLookupConverter.CreateBinding(tooltipEditNew);
                        EditNewButton.SetBinding(FrameworkElement.ToolTipProperty, this.mybinding);
                    }
                    else
                        EditOrderPagesButton.Visibility = Visibility.Collapsed;
                    // habilitado el portapapeles,
                    EnableToolbar(ClipBoardToolbar);
                    EnableButtonAtToolbar(InfoButton);
                    // coloreado
                    EnableToolbar(ColorToolbar);
                    // regla, y rejilla
                    EnableToolbar(GridAndRulerToolbar);
                    // y cambios de escala
                    EnableToolbar(ScaleSelectorToolbar);
                    // agrupaciones
                    EnableToolbar(GroupingToolbar);
                    // alineación
                    EnableToolbar(AlignmentToolbar);
                    // When free drawing is not allowed on HMI pages, the text, line and rotate
                    // toolbars are disabled.
                    if (ContainerBlock.IsFreeDrawingAllowed) {
                        EnableToolbar(TextToolbar);
                        EnableToolbar(LineToolbar);
                        EnableToolbar(RotateToolbar);
                    }
                    else {
                        // deshabilitar parte de texto
                        DisableToolbar(TextToolbar);
                        // deshabilitar parte de line thickness
                        DisableToolbar(LineToolbar);
                        // deshabilitar parte de rotar
                        DisableToolbar(RotateToolbar);
                    }
                    break;
                case PrgDef.TipoDePagina.tipo_PANEL:
                    // deshabilitar todo EXCEPTO color
                    DisableEditButtonsAtToolbar();
                    EditOrderPagesButton.Visibility = Visibility.Collapsed;
                    DisableToolbar(ClipBoardToolbar);
                    DisableButtonAtToolbar(InfoButton);
                    DisableToolbar(GridAndRulerToolbar);
                    DisableToolbar(TextToolbar);
                    EnableToolbar(ColorToolbar);                                        
                    // deshabilitar parte de zoom
                    DisableToolbar(ScaleSelectorToolbar);
                    // deshabilitar parte de agrupación
                    DisableToolbar(GroupingToolbar);
                    // deshabilitar parte de alignment
                    DisableToolbar(AlignmentToolbar);

                    DisableToolbar(LineToolbar);
                    DisableToolbar(RotateToolbar);
                    break;
                case PrgDef.TipoDePagina.tipo_SIPCO:
                    // deshabilitar todo
                    DisableEditButtonsAtToolbar();
                    EditOrderPagesButton.Visibility = Visibility.Collapsed;
                    DisableToolbar(ClipBoardToolbar);
                    DisableButtonAtToolbar(InfoButton);
                    DisableToolbar(GridAndRulerToolbar);
                    DisableToolbar(TextToolbar);
                    DisableToolbar(ColorToolbar);
                    // deshabilitar parte de zoom
                    DisableToolbar(ScaleSelectorToolbar);
                    // deshabilitar parte de agrupación
                    DisableToolbar(GroupingToolbar);
                    // deshabilitar parte de alignment
                    DisableToolbar(AlignmentToolbar);

                    DisableToolbar(LineToolbar);
                    DisableToolbar(RotateToolbar);
                    break;
                default:
                    CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Error, CentralConsoleAndErrorManager.ErrorDetails.InternalInconsistency,
                        "AdaptToolBarAccording2PageBlock: unhandled page type <" + ContainerBlock.TipoDeBloque.ToString() + ">", null);
                    break;
            }
        }
        // ---------------------------------------------------------------------------------
        public void AdaptToolBarContentAccording2PageBlock(PagesContainer ContainerBlock) {
            // el combo de color de fondo de página
            UpdateListColorsAtComboBox(PrgConst.ListColor.background, ContainerBlock.GetListAvailableColors(PrgConst.ListColor.background));
            // The background colour is only shown when a page is active. The other colour lists
            // are filled either way.
            if (this.superBlockPagesList.ActiveBlockPage.ActivePage != null)
                SetColorBackGroundAtCBox();
            UpdateListColorsAtComboBox(PrgConst.ListColor.fill, ContainerBlock.GetListAvailableColors(PrgConst.ListColor.fill));          
            UpdateListColorsAtComboBox(PrgConst.ListColor.stroke, ContainerBlock.GetListAvailableColors(PrgConst.ListColor.stroke));
            SetTextOptionsStatus();
        }
        // ---------------------------------------------------------------------------------
        public int cbOnActivatePageForToolBarState() {
            int i;

            PagesContainer pCont = (this.superBlockPagesList.ActiveBlockPage);
            // primero se deseleccionan objetos
            RemoveAllSelectionsFromPreviousPage();
            // estado de las cosas en la nueva activada
            ButtonsStat bs = pCont.ActivePageButStat;       // botones de los toggle button
            // The toggle, undo and redo states are restored from the per-page ButtonsStat. When it
            // is null, they keep the values of the previous page.
            if (bs != null) {
                if (bs.Snap2GridButtonStat)
                    this.ButtonSnap2Grid.IsChecked = true;
                else this.ButtonSnap2Grid.IsChecked = false;
                // botón para mostrar / ocultar rejilla
                if (bs.GridButtonStat)
                    this.SelectGridButton.IsChecked = true;
                else this.SelectGridButton.IsChecked = false;
                // The grid size appears in the status bar whenever either the grid or snap to grid
                // is on.
                if (bs.Snap2GridButtonStat || bs.GridButtonStat)
                    statView.UpdateGridInfoAtStatus(UITextLookupConverter.Traduccion("Grid")+": " + this.superBlockPagesList.ActiveBlockPage.ActivePageGrid.gridSpace.ToString() + " px");
                else
                    statView.ClearGridInfoAtStatus();
                // botón para mostrar / ocultar fondo
                if (bs.ToggleBkButtonStat)
                    this.SelectBackgroundButton.IsChecked = true;
                else this.SelectBackgroundButton.IsChecked = false;
                // botón para mostrar / ocultar warnings
                if (bs.ToggleWarningButtonStat)
                    this.ActiveWarningButton.IsChecked = true;
                else this.ActiveWarningButton.IsChecked = false;
                // botón para mostrar ocultar REGLA
                if (bs.RulerButtonStat)
                    this.SelectRulerButton.IsChecked = true;
                else this.SelectRulerButton.IsChecked = false;

                if (pCont.ActivePage.undoObject.IsUndoPossible())
                    EnableButtonAtToolbar(this.UndoButton);
                else DisableButtonAtToolbar(this.UndoButton);
                if (pCont.ActivePage.undoObject.IsRedoPossible())
                    EnableButtonAtToolbar(this.RedoButton);
                else DisableButtonAtToolbar(this.RedoButton);
            }
            // estado de las cosas en la nueva activada
            // selección del control de zoom
            for (i = 0; i < this.ZoomLevels.Length; i++)
                if (this.ZoomLevels[i] == pCont.ActivePageZoom) {
                    this.ZoomCBox.SelectedIndex = i;
                    break;
                }
            // solo para forzar repintar del ZoomCBox
            this.ZoomCBox.UpdateLayout();

            this.ZoomCBox.IsEnabled = true;

            // actualizar contenidos de los controles (alineación, fondo, línea) con el estado de la nueva página
            AdaptToolBarContentAccording2PageBlock(pCont);
            // Always returns 0. The int return type matches the page activation callback
            // signature.
            return 0;  // to be compliant wirh CentralConsoleAndErrorManager.cbOnActivatePage prototype onActivatePage
        }

        public string ObtainToolTipTextForNew(object objAncestor) {
            if (objAncestor is Cymemex.Common.ICFDataManager.Models.HMI)
                return "AddNewSLD";
            else if (objAncestor is Cymemex.Common.ICFDataManager.Models.SLDiagram)
                return "DrawingNewPage";
            else if (objAncestor is Cymemex.Common.ICFDataManager.Models.GraphicalDiagrams)
                return "DrawingNewPage";
            else return "ObtainToolTipTextForNew() null?";
        }
        // ---------------------------------------------------------------------------------
        // ---------------------- control de botones al pulsar teclas ----------------------
        public void OnKeyDownAppManager(System.Windows.Input.KeyEventArgs args)
        {            
            // The event is marked handled up front. Only the default branch, when TestKeys does
            // not consume the key, hands it back as unhandled.
            args.Handled = true;
            // Gestures are checked before the plain key switch, so a key held with a modifier,
            // such as Ctrl with an arrow, is caught by a gesture first. The order of this chain
            // decides which gesture wins when two match.
            if (this.gestCut.Matches(null, args))
            {
                cbBtnCut(this, args); 
            }
            else if (this.gestCopy.Matches(null, args))
            {
                cbBtnCopy(this, args); 
            }
            else if (this.gestPaste.Matches(null, args))
            {
                PasteOnClick(this, args); 
            }
            else if (this.gestDelete.Matches(null, args))
            {
                cbBtnDelete(this, args); 
            }
            else if (this.gestSelectAll.Matches(null, args))
            { 
                SelectAllItems(GetActivePage(), false);
            }
            else if (this.gestUndo.Matches(null, args))
            {
                // Undo and redo are applied only when the canvas is active. After either one the
                // selection is cleared, since the selected elements may no longer match what is on
                // the page.
                if (IsCanvasActive())  // si el canvas no está activo, los eventos no vienen de aquí
                {
                    GetActivePage().undoObject.Undo(1);
                    // ------------------------
                    RemoveAllSelections(GetActivePage(), false);
                }
            }
            else if (this.gestRedo.Matches(null, args))
            {
                if (IsCanvasActive())  // si el canvas no está activo, los eventos no vienen de aquí
                {
                    GetActivePage().undoObject.Redo(1);
                    // ------------------------
                    RemoveAllSelections(GetActivePage(), false);
                }
            }
            else if (this.gestMoveControlTabRight.Matches(null, args))
            {
                // Ctrl and Shift moves use the larger of the page step and the configured step, so
                // a coarse grid step is never reduced. For example, with Step 10 and a configured
                // step of 5, the move is 10 px.
                MoveSelectedItemsAtCanvas(GetActivePage(), Math.Max(GetActivePage().Step, StepForMovementControlCursors), 0);
            }
            else if (this.gestMoveControlTabLeft.Matches(null, args))
            {
                MoveSelectedItemsAtCanvas(GetActivePage(), -Math.Max(GetActivePage().Step, StepForMovementControlCursors), 0);
            }
            else if (this.gestMoveControlTabUp.Matches(null, args))
            {
                MoveSelectedItemsAtCanvas(GetActivePage(), 0, -Math.Max(GetActivePage().Step, StepForMovementControlCursors));
            }
            else if (this.gestMoveControlTabDown.Matches(null, args))
            {
                MoveSelectedItemsAtCanvas(GetActivePage(), 0, Math.Max(GetActivePage().Step,StepForMovementControlCursors));
            }
            else if (this.gestMoveShiftTabRight.Matches(null, args))
            {
                MoveSelectedItemsAtCanvas(GetActivePage(), Math.Max(GetActivePage().Step, StepForMovementShiftCursors), 0);
            }
            else if (this.gestMoveShiftTabLeft.Matches(null, args))
            {
                MoveSelectedItemsAtCanvas(GetActivePage(), -Math.Max(GetActivePage().Step, StepForMovementShiftCursors), 0);
            }
            else if (this.gestMoveShiftTabUp.Matches(null, args))
            {
                MoveSelectedItemsAtCanvas(GetActivePage(), 0, -Math.Max(GetActivePage().Step, StepForMovementShiftCursors));
            }
            else if (this.gestMoveShiftTabDown.Matches(null, args))
            {
                MoveSelectedItemsAtCanvas(GetActivePage(), 0, Math.Max(GetActivePage().Step, StepForMovementShiftCursors));
            }
            else if (this.gestCtrlInsert.Matches(null, args))
            {
                dbg.SacaTrazas();
            }
            else
            {
                switch (args.Key)
                {
                    case System.Windows.Input.Key.Add:
                    case System.Windows.Input.Key.OemPlus:
                        // Incremento de longitud en 1px para línea seleccionada
                        if (GetNumberOfSelectedItems() == 1)
                        {
                            FrameworkElement elSel = GetElementFromSelectionAtIndex(0);     // si hay 2 o más objetos seleccionados, ignorar este evento
                            if (GestionDibujos.IsHorizontalLine(elSel)) {
                                Line l = elSel as Line;
                                double pos = Canvas.GetLeft(l);
                                // A zero-length line is left as is. The line grows at whichever
                                // end lies further right. If X1 is the right end, the shape moves
                                // left 1 px and X1 grows by 1, so the far end stays put while the
                                // left edge shifts.
                                if (Math.Abs(l.X2 - l.X1) > 0) {
                                    if (l.X2 > l.X1) {
                                        // The line only grows if the new right edge stays within
                                        // the drawing width. For example, with Left 95, a length
                                        // of 4 and a width of 100, the result is 100, which is
                                        // allowed.
                                        if ((pos + l.X2 - l.X1 + 1) <= GetActivePage().drawingSize.Width) {
                                            l.X2 += 1;
                                        }
                                    }
                                    else {
                                        // Growing leftwards stops at 0, so the line never gets a
                                        // negative Left.
                                        if (pos > 0) {
                                            pos -= 1;
                                            l.X1 += 1;
                                            Canvas.SetLeft(l, pos);
                                        }
                                    }
                                    // The selector is refreshed at index 0 because this branch is
                                    // only reached with exactly one item selected.
                                    UpdateSelector(0, new Point(pos, Canvas.GetTop(l)),
                                        new Size(GetElementFromSelectionAtIndex(0).ActualWidth, GetElementFromSelectionAtIndex(0).ActualHeight));
                                }
                            }
                            else if (GestionDibujos.IsVerticalLine(elSel)) {
                                Line l = elSel as Line;
                                double vpos = Canvas.GetTop(l);
                                if (Math.Abs(l.Y2 - l.Y1) > 0) {
                                    if (l.Y2 > l.Y1) {
                                        if ((vpos + l.Y2 - l.Y1 + 1) <= GetActivePage().drawingSize.Height) {
                                            l.Y2 += 1;
                                        }
                                    }
                                    else {
                                        if (vpos > 0) {
                                            vpos -= 1;
                                            l.Y1 += 1;
                                            Canvas.SetTop(l, vpos);
                                        }
                                    }
                                    UpdateSelector(0, new Point(Canvas.GetLeft(GetElementFromSelectionAtIndex(0)), vpos),
                                        new Size(GetElementFromSelectionAtIndex(0).ActualWidth, GetElementFromSelectionAtIndex(0).ActualHeight));
                                }
                            }
                        }
                        break;
                    case System.Windows.Input.Key.Subtract:
                    case System.Windows.Input.Key.OemMinus:
                        // Decremento de longitud en 1px para línea seleccionada
                        if (GetNumberOfSelectedItems() == 1) { 
                            FrameworkElement elSel = GetElementFromSelectionAtIndex(0);     // si hay 2 o más objetos seleccionados, ignorar este evento
                            if (GestionDibujos.IsHorizontalLine(elSel)) {
                                Line l = elSel as Line;
                                double pos = Canvas.GetLeft(l);
                                // Shrinking requires a length above 1, so the line never collapses
                                // to zero length, which the grow branch would then refuse.
                                if (Math.Abs(l.X2 - l.X1) > 1) {
                                    if (l.X2 > l.X1) {
                                        l.X2 -= 1;
                                    }
                                    else {
                                        // When X1 is the right end, Left moves right by 1 and X1
                                        // drops by 1. The guard X1 > 0 keeps X1 from going
                                        // negative.
                                        if (l.X1 > 0) {
                                            pos += 1;
                                            l.X1 -= 1;
                                            Canvas.SetLeft(l, pos);
                                        }
                                    }
                                    UpdateSelector(0, new Point(pos, Canvas.GetTop(GetElementFromSelectionAtIndex(0))),
                                        new Size(GetElementFromSelectionAtIndex(0).ActualWidth, GetElementFromSelectionAtIndex(0).ActualHeight));
                                }
                            }
                            else if (GestionDibujos.IsVerticalLine(elSel)) {
                                Line l = elSel as Line;
                                double vpos = Canvas.GetTop(l);
                                if (Math.Abs(l.Y2 - l.Y1) > 1) {
                                    if (l.Y2 > l.Y1) {
                                        l.Y2 -= 1;
                                    }
                                    else {
                                        if (l.Y1 > 0) {
                                            vpos += 1;
                                            l.Y1 -= 1;
                                            Canvas.SetTop(l, vpos);
                                        }
                                    }
                                    UpdateSelector(0, new Point(Canvas.GetLeft(GetElementFromSelectionAtIndex(0)), vpos),
                                        new Size(GetElementFromSelectionAtIndex(0).ActualWidth, GetElementFromSelectionAtIndex(0).ActualHeight));
                                }
                            }
                        }
                        break;
                    case System.Windows.Input.Key.Escape:
                        RemoveAllSelections(GetActivePage(), false);
                        toolBoxView.ResetToolButtons();
                        GetActivePage().ResetCursor();
                        break;
                    // In this switch Delete removes the selection, since the call passes true.
                    // When the Delete gesture matches first, the gesture branch handles it
                    // instead.
                    case System.Windows.Input.Key.Delete:
                        RemoveAllSelections(GetActivePage(), true);
                        break;
                    case System.Windows.Input.Key.Right:
                        MoveSelectedItemsAtCanvas(GetActivePage(), GetActivePage().Step, 0);
                        break;
                    case System.Windows.Input.Key.Left:
                        MoveSelectedItemsAtCanvas(GetActivePage(), -GetActivePage().Step, 0);
                        break;
                    case System.Windows.Input.Key.Up:
                        MoveSelectedItemsAtCanvas(GetActivePage(), 0, -GetActivePage().Step);
                        break;
                    case System.Windows.Input.Key.Down:
                        MoveSelectedItemsAtCanvas(GetActivePage(), 0, GetActivePage().Step);
                        break;
                    default:
                        // Keys that TestKeys does not take are returned as unhandled, so they can
                        // bubble on to other handlers.
                        if (!TestKeys(args))
                            args.Handled = false;   // Comunica que el evento de actualizar orden, no va a ser gestionado
                        break;
                }
            }
        }
        // ---------------------------------------------------------------------------------
        // ---------------------- control de botones al pulsar teclas ----------------------
        public void OnKeyDownAppManager_Comms(System.Windows.Input.KeyEventArgs args) {
            // Comms pages use their own small key map. Keys not listed here are returned as
            // unhandled.
            args.Handled = true; // FALSE --> no gestionado 
            switch (args.Key) {
                case System.Windows.Input.Key.Escape:
                    RemoveAllSelections(GetActivePage(), false);
                    break;
                case System.Windows.Input.Key.Delete:
                    if (IsAnyItemSelected()) {
                        DeleteSelectedElementsAtCommsPage(GetActivePage());
                        // After a delete on a comms page, every modified page of the active block
                        // is saved back to the global data right away.
                        this.superBlockPagesList.SaveAllModifiedPagesActiveBlock2GlobalData();
                    }
                    break;
                case System.Windows.Input.Key.Right:
                    // The arrow keys move the current connector when one is set. Otherwise they
                    // move the selection by the page step.
                    if (this.GetActivePage().cur_conector != null)
                        MueveConectorDerecha(GetActivePage());
                    else
                        MoveSelectedItemsAtCanvas(GetActivePage(), GetActivePage().Step, 0);
                    break;
                case System.Windows.Input.Key.Left:
                    if (this.GetActivePage().cur_conector != null)
                        MueveConectorIzquierda(GetActivePage());
                    else
                        MoveSelectedItemsAtCanvas(GetActivePage(), -GetActivePage().Step, 0);
                    break;
                case System.Windows.Input.Key.Up:
                    if (this.GetActivePage().cur_conector != null)
                        MueveConectorArriba(GetActivePage());
                    else
                        MoveSelectedItemsAtCanvas(GetActivePage(), 0, -GetActivePage().Step);
                    break;
                case System.Windows.Input.Key.Down:
                    if (this.GetActivePage().cur_conector != null)
                        MueveConectorAbajo(GetActivePage());
                    else
                        MoveSelectedItemsAtCanvas(GetActivePage(), 0, GetActivePage().Step);
                    break;
                default:
                    args.Handled = false;
                    break;
            }
        }
        // ---------------------------------------------------------------------------------
        public void OnKeyDownAppManager_LEDS(System.Windows.Input.KeyEventArgs args) {
            // If PanelLedsFunc.Move consumes the key and the active container has no focus, the
            // method returns early without setting Handled. In every other case it goes on to the
            // switch.
            if (PanelLedsFunc.Move(this, GetActivePage(), this.GetListOfSelectedElements(), args))
                if (!superBlockPagesList.ActiveBlockPage.ActiveContainer.IsFocused)
                    return;

            switch (args.Key) {
                case Key.Escape:
                    RemoveAllSelections(GetActivePage(), false);
                    toolBoxView.ResetToolButtons();
                    GetActivePage().ResetCursor();
                    break;
                case Key.Delete:
                    if (LedLineMngr.IsAnyLedLineInList(this.GetListOfSelectedElements())) {
                        MessageBoxResult resultadoMostrarMsg;
                        resultadoMostrarMsg = Xceed.Wpf.Toolkit.MessageBox.Show(Application.Current.MainWindow, UITextLookupConverter.Traduccion("QueryDeleteLedLines"), "", MessageBoxButton.YesNo, MessageBoxImage.Question);
                        if (resultadoMostrarMsg == MessageBoxResult.Yes) {
                            // The count is read fresh on each pass. RemoveLedLine must not change
                            // the selected-element list, or the loop would skip items or go out of
                            // range. The selection is cleared only after the loop.
                            for (int ii = 0; ii < this.GetListOfSelectedElements().Count; ii++)
                                if (GetElementFromSelectionAtIndex(ii) is LedLine)
                                    (GetElementFromSelectionAtIndex(ii) as LedLine).homeLedsBlock.RemoveLedLine(GetElementFromSelectionAtIndex(ii) as LedLine);
                            RemoveAllSelections(GetActivePage(), false);
                        }
                    }
                    break;
            }
            // On LED pages every key that reaches this point is marked handled, including keys
            // that matched no case.
            args.Handled = true; // FALSE --> no gestionado 
        }

        public Point PosGrpSeleccion {
            get {
                List<ElemDibujo> listaElemSelecc = new List<ElemDibujo>();
                GestionDibujos.ObtenElementosEnCanvas(GetActivePage().drSurface, listaElemSelecc, true, GestionDibujos.IsItemSelected);

                // obtener esquina sup izq del grupo seleccionado
                double minX = double.MaxValue;
                double minY = double.MaxValue;
                foreach (ElemDibujo elDibujo in listaElemSelecc) {
                    minX = Math.Min(minX, Canvas.GetLeft(elDibujo.elem));
                    minY = Math.Min(minY, Canvas.GetTop(elDibujo.elem));
                }
                return new Point(minX, minY);
            }
        }
        public Point BottomRightGrpSelection {
            get {
                List<ElemDibujo> listaElemSelecc = new List<ElemDibujo>();
                GestionDibujos.ObtenElementosEnCanvas(GetActivePage().drSurface, listaElemSelecc, true, GestionDibujos.IsItemSelected);

                // obtener esquina inf der del grupo seleccionado
                double minX = 0;
                double minY = 0;
                double width = 0;
                foreach (ElemDibujo elDibujo in listaElemSelecc) {
                    if (Double.IsNaN(elDibujo.elem.ActualWidth)) width = 0; else width = elDibujo.elem.ActualWidth;
                    minX = Math.Max(minX, Canvas.GetLeft(elDibujo.elem) + width);
                    if (Double.IsNaN(elDibujo.elem.ActualHeight)) width = 0; else width = elDibujo.elem.ActualHeight;
                    minY = Math.Max(minY, Canvas.GetTop(elDibujo.elem) + width);
                }
                return new Point(minX, minY);
            }
        }

        // ------------------------- Funciones para listas de seleccion ----------------------
        // ------------------------- Funciones para listas de seleccion ----------------------
        // ------------------------- Funciones para listas de seleccion ----------------------
        public bool IsAnyItemSelected() { return SelectorMngr.IsAnyItemSelected(selectedElementsList); }
        public bool IsTextSelected() { return SelectorMngr.IsTextSelected(selectedElementsList); }
        public bool IsLineSelected() { return SelectorMngr.IsLineSelected(selectedElementsList); }
        public bool IsRectanguloSelected() { return SelectorMngr.IsRectanguloSelected(selectedElementsList); }
        public bool IsElipseSelected() { return SelectorMngr.IsElipseSelected(selectedElementsList); }
        public bool IsPassButtonSelected() { return SelectorMngr.IsPassButtonSelected(selectedElementsList); }
        /// <returns>Es Label Graphical LED</returns>
        public bool IsLedBlockSelected() { return SelectorMngr.IsLedBlockSelected(selectedElementsList); }
        /// <returns>Es Led Graphical Line</returns>
        public bool IsLedLineSelected() { return SelectorMngr.IsLedLineSelected(selectedElementsList); }
        /// <returns>Retorna si hi ha un element seleccionat del tipus CanvasPath</returns>
        public bool IsPathSelected() { return SelectorMngr.IsPathSelected(selectedElementsList); }

        public int GetNumberOfSelectedItems() { return SelectorMngr.GetNumberOfSelectedItems(selectedElementsList); }
        public FrameworkElement GetElementFromSelectionAtIndex(int idx) { return SelectorMngr.GetElementFromSelectionAtIndex(selectedElementsList, idx); }
        public int GetIndexOfElement(FrameworkElement elem) { return SelectorMngr.GetIndexOfElement(selectedElementsList, elem); }
        public List<FrameworkElement> GetListOfSelectedElements() { return selectedElementsList; }

        public void InsertElementIntoList(int idx, FrameworkElement elem)
        {
            dbg.WriteLine("+++++++++++++++++++++++++++InsertElementIntoList()");
            SelectorMngr.Insert(selectedElementsList, idx, elem);
            // sólo se genera al seleccionar si no tiene ya un contextmenu (que tendrá en el caso de movimientos por ejemplo)
            if (elem.ContextMenu == null)
                elem.ContextMenu = ObtainMenuContextualOfItemInHMIPage(elem);
            // insertar en lista para control de cosas 
            listOrderSelecton.Add(elem);
        }
        public void RemovetElementFromListByIndex(int idx) {
            // Removing from the selected-element list by position is mirrored by removing the same
            // element from the click-order list. listaIndexAtCanvas is not touched here.
            FrameworkElement e = selectedElementsList[idx];
            selectedElementsList.RemoveAt(idx);
            // retirar de lista para control de cosas
            listOrderSelecton.Remove(e);
        }
        public void ClearSelectedElementList()
        {
            selectedElementsList.Clear();
            listOrderSelecton.Clear();
        }
        public FrameworkElement FirstSelectedObject()
        {
            // Returns null when nothing is selected, so callers must check for null.
            if (listOrderSelecton.Count > 0)
                return listOrderSelecton[0];
            else
                return null;
            
        }
        // ----------------------------------------------------------------------------------
        // -------------------------- Funciones para grupos de seleccion --------------------
        public List<Point> GePosicionesGrupo() { return listaPosicElementosSel; }

        public void AddItem2SelectionGroup(DrawingSurface drSfce, FrameworkElement SelectedItem, double initXpos, double initYpos)
        {
            dbg.WriteLineTime("+AddItem2SelectionGroup()");
            // The selection list is kept sorted by each element's index among the canvas children,
            // so selected items keep their z-order. For example, with canvas indices [2, 7]
            // already selected, an element at index 5 goes in at position 1, giving [2, 5, 7].
            int p, idx = drSfce.Children.IndexOf(SelectedItem);
            // If the element is not a child of the surface, IndexOf returns -1, which is below
            // every index, so the element is put first.
            for (p = 0; p < GetNumberOfSelectedItems(); p++)
            {
                if (idx < listaIndexAtCanvas[p])
                    break;
            }
            // The selected-element list, listaIndexAtCanvas and the position list are all inserted
            // at the same position p, so their entries stay parallel. Any new insert or removal
            // must update all three together.
            InsertElementIntoList(p, SelectedItem);
            listaIndexAtCanvas.Insert(p, idx);
            Insert2PosicionAndSizeList(SelectedItem, initXpos, initYpos, p);
            MarkSelectedItem(drSfce, SelectedItem, p);
            // actualizar toobar y statusbar en función de selección actual
            AdjustToolBarAndStatusBar2SelectedElements(GetListOfSelectedElements());
            // refrescar el panel inferior de texto
            if (drSfce.drPage != null)
            {
                drSfce.drPage.RefrescaProperties();
                drSfce.drPage.UpdateIEDList();
            }
        }

    }
}
