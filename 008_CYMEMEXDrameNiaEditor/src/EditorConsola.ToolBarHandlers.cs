/*
 * Toolbar command handlers for the drawing editor. They rotate or flip a single selected element,
 * scale the whole selection, drive zoom, grouping, z-order, alignment and the clipboard, switch
 * page aids such as warning icons, background, grid, snap and ruler, and keep the line-thickness
 * and text controls in step with the selection. Most handlers follow the same pattern. They first
 * check that a canvas is active and something is selected, then call a helper on the active page
 * and record an undo step where the change is geometric. Finally they call
 * SaveAllModifiedPagesActiveBlock2GlobalData so the edited page is copied back into the block's
 * global data. Toggle handlers also record their on/off state in the active page's
 * ActivePageButStat, so each page keeps its own toolbar state.
 */
using static CYMEMEX.DrameNia.Editor.PrgDef;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;
using Xceed.Wpf.Toolkit;
using Microsoft.Win32;
using System.IO;
using System.Linq;
using static CYMEMEX.DrameNia.Editor.GestionDibujos;
using System.Windows.Automation;
using System.ComponentModel;
using System.Media;
using System.Windows.Documents;
using System.Windows.Input;
using Line = System.Windows.Shapes.Line;
using Path = System.Windows.Shapes.Path;
using Rectangle = System.Windows.Shapes.Rectangle;
using TextBlock = System.Windows.Controls.TextBlock;
using Translation = Cymemex.Common.ResourceLibrary.Translation;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.TracerScreen;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using HMIEditor;
using Cymemex.Common.ResourceLibrary.SVG;
using Image = System.Windows.Controls.Image;
using System.Windows.Threading;
using Xceed.Wpf.Toolkit.Primitives;
using CYMEMEX.DrameNia.Editor;

namespace CYMEMEX.DrameNia.Editor
{
    public partial class EditorConsola : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Rotates the one selected element by the given angle, choosing a rotation routine from
        /// its drawing type. Nothing happens when zero or several items are selected. Nothing
        /// happens either when the element's object definition has fixedX or fixedY set: the guard
        /// lets it through only when there is no definition or both flags are false, and this case
        /// is silent, with no beep.
        /// </summary>
        private void RotateAngle(double angle)
        {
            if (GetNumberOfSelectedItems() != 1) return;

            FrameworkElement f_e = GetElementFromSelectionAtIndex(0);

            if (GetDataObjectDef(f_e) == null || (!GetDataObjectDef(f_e).fixedX && !GetDataObjectDef(f_e).fixedY))
            {
                // Unknown types beep and return before the save and glyph refresh, so a failed
                // rotation leaves page data and handles untouched.
                switch (GestionDibujos.GetTipo(f_e))
                {
                    case Tool.LINEA:
                        GirarLinea(f_e as Line, angle);
                        break;
                    case Tool.ELIPSE:
                        GirarElipseOrRectangle(f_e as Ellipse, angle);
                        break;
                    case Tool.RECTANGLE:
                        GirarElipseOrRectangle((f_e as Rectangle), angle);
                        break;
                    case Tool.TEXTO:
                        GirarTexto(f_e as ExtendedTextBlock, angle);
                        break;
                    case Tool.DPOINT:
                    case Tool.STATUS:
                    // The AnyGraphFigure routine hands back an element that replaces f_e, so the
                    // save and the glyph rebuild after the switch work on the returned element
                    // rather than on the one originally selected.
                    f_e = GirarAnyGraphFigure(GetActivePage(), f_e as AnyGraphFigure, angle);
                        break;
                    case Tool.ENTITY:
                    GirarGrupo_o_Ied(f_e, angle);
                        break;
                    case Tool.BUTTON:
                    case Tool.SC_BUTTON:
                    case Tool.DPOINT_SIMPLE:
                    case Tool.POLYLINE:
                        // Buttons, simple data points and polylines are all Paths; their rotated
                        // geometry changes the bounds, so the element size and the selector must
                        // be recomputed from the new geometry.
                        Path lpath = f_e as Path;
                        // Adjust the icon to ensure the rotation is done with the correct size for all elements.
                        System.Windows.Point newpath = GirarPath(lpath, angle);
                        lpath.InvalidateVisual();

                        // A ScaleTransform on the path means the geometry is drawn scaled, so the
                        // element size must include the scale. For example, bounds of 40 x 20 with
                        // ScaleX = ScaleY = 1.5 give a Width of 60 and a Height of 30. Without a
                        // scale transform, the raw bounds are used.
                        if (lpath.RenderTransform is ScaleTransform)
                        {
                            lpath.Width = lpath.Data.Bounds.Width * (lpath.RenderTransform as ScaleTransform).ScaleX;
                            lpath.Height = lpath.Data.Bounds.Height * (lpath.RenderTransform as ScaleTransform).ScaleY;
                        }
                        else
                        {
                            lpath.Width = lpath.Data.Bounds.Width;
                            lpath.Height = lpath.Data.Bounds.Height;
                        }
                        // Selector 0 is moved to the point returned by GirarPath and resized to
                        // the new path size, so the selection frame matches the rotated shape.
                        UpdateSelector(0, newpath, new System.Windows.Size(lpath.Width, lpath.Height));

                        // Only the path branch records its undo step here; the angle is stored so
                        // the rotation can be reversed, and 1 is passed as the count for this
                        // single element.
                        GetActivePage().undoObject.InsertInUnDoRedoForRotatePath((f_e.Tag as ElemDibujo), angle, 1, this);
                        break;
                    default:
                        SystemSounds.Beep.Play();
                        return;
                }
                // Runs after every handled type, so rotated lines, shapes, texts, figures and
                // entities are all written back to global data.
                superBlockPagesList.SaveAllModifiedPagesActiveBlock2GlobalData();

                // The handles (glyphs) are removed, recreated and repositioned because the
                // element's outline changed. Both guards only trace and skip the refresh, and the
                // rotation itself is kept.
                if (f_e.Tag == null)
                {
                    TracerScreen.WriteLine("f_e.Tag = null??");
                }
                else
                {
                    ElemDibujo elem_dibujo = f_e.Tag as ElemDibujo;

                    if (elem_dibujo.elem.Parent == null)
                    {
                        TracerScreen.WriteLine("elem_dibujo.elem.Parent = null??");
                    }
                    else
                    {
                        GlifosMisc.QuitaGlifos(f_e);
                        GlifosMisc.CreaGlifosElemento(f_e);
                        GlifosMisc.PosicionaGlifos(elem_dibujo);
                    }
                }
            }
        }

        // Commands
        private void cbBtnFlipHorizontal(object sender, RoutedEventArgs e)
        {
            // Horizontal mirror of the one selected element. It uses the same single-selection and
            // fixed-position guards as RotateAngle.
            if (GetNumberOfSelectedItems() != 1) return;

            FrameworkElement f_e = GetElementFromSelectionAtIndex(0);

            if (GetDataObjectDef(f_e) == null || (!GetDataObjectDef(f_e).fixedX && !GetDataObjectDef(f_e).fixedY))
            {
                switch (GestionDibujos.GetTipo(f_e))
                {
                    case Tool.LINEA:
                        FlipHorLinea(f_e as Line);
                        break;
                    // Rectangles, ellipses and texts have no horizontal flip. They still reach the
                    // common tail, so the page is flagged modified and their glyphs are rebuilt
                    // with no change to the geometry.
                    case Tool.RECTANGLE:
                        break;
                    case Tool.ELIPSE:
                        break;
                    case Tool.TEXTO:
                        break;
                    case Tool.DPOINT:
                    case Tool.STATUS:
                        // As in the rotation case, the flipped figure replaces f_e. The save is
                        // done inside this branch because the tail after the switch does not save.
                        f_e = HorizontalFlip2AnyGraphFigure(GetActivePage(), f_e as AnyGraphFigure);
                        superBlockPagesList.SaveAllModifiedPagesActiveBlock2GlobalData();
                        break;
                    case Tool.BUTTON:
                    case Tool.SC_BUTTON:
                    case Tool.DPOINT_SIMPLE:
                    case Tool.POLYLINE:
                        // The path is fetched again from selection index 0, which is the same slot
                        // f_e came from. HorizontalFlipPath returns the new position that the
                        // selector is moved to, while its size is kept.
                        Path lpath = GetElementFromSelectionAtIndex(0) as Path;
                        System.Windows.Point newElemDibujo = Graph.HorizontalFlipPath(GetActivePage(), lpath);
                        UpdateSelector(0, newElemDibujo, new System.Windows.Size(lpath.Width, lpath.Height));
                        // The flip direction, HORIZONTAL, goes into the undo record so the same
                        // flip can be replayed to reverse it.
                        GetActivePage().undoObject.InsertInUnDoRedoForFlipPath((f_e.Tag as ElemDibujo), Cymemex.Common.ResourceLibrary.Constants.Flip.HORIZONTAL, 1, this);
                        superBlockPagesList.SaveAllModifiedPagesActiveBlock2GlobalData();
                        break;
                    default:
                        SystemSounds.Beep.Play();
                        return;
                }

                // Every handled case sets the modified flag, but the line case gets no save to
                // global data here; only the figure and path branches save.
                superBlockPagesList.ActiveBlockPage.ActivePage.isModified = true;

                if (f_e.Tag == null)
                {
                    TracerScreen.WriteLine("f_e.Tag = null??");
                }
                else
                {
                    ElemDibujo elem_dibujo = f_e.Tag as ElemDibujo;

                    if (elem_dibujo.elem.Parent == null)
                    {
                        TracerScreen.WriteLine("elem_dibujo.elem.Parent = null??");
                    }
                    else
                    {
                        GlifosMisc.QuitaGlifos(f_e);
                        GlifosMisc.CreaGlifosElemento(f_e);
                        GlifosMisc.PosicionaGlifos(elem_dibujo);
                    }
                }
            }
        }
        /// <summary>
        /// Vertical counterpart of cbBtnFlipHorizontal. It has the same guards, the same per-type
        /// handling, the same save placement and the same glyph refresh, with VERTICAL stored in
        /// the undo record.
        /// </summary>
        private void cbBtnFlipVertical(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            if (GetNumberOfSelectedItems() != 1) return;

            FrameworkElement f_e = GetElementFromSelectionAtIndex(0);

            if (GetDataObjectDef(f_e) == null || (!GetDataObjectDef(f_e).fixedX && !GetDataObjectDef(f_e).fixedY))
            {
                switch (GestionDibujos.GetTipo(f_e))
                {
                    case Tool.LINEA:
                        FlipVertLinea(f_e as Line);
                        break;
                    case Tool.RECTANGLE:
                        break;
                    case Tool.ELIPSE:
                        break;
                    case Tool.TEXTO:
                        break;
                    case Tool.DPOINT:
                    case Tool.STATUS:
                        // The returned figure replaces f_e so that the glyph refresh below targets
                        // the flipped element.
                        f_e = VerticalFlip2AnyGraphFigure(GetActivePage(), f_e as AnyGraphFigure);
                        superBlockPagesList.SaveAllModifiedPagesActiveBlock2GlobalData();
                        break;
                    case Tool.BUTTON:
                    case Tool.SC_BUTTON:
                    case Tool.DPOINT_SIMPLE:
                    case Tool.POLYLINE:
                        Path lpath = GetElementFromSelectionAtIndex(0) as Path;
                        // VerticalFlipPath gives the new top-left point, and the selector keeps
                        // the path's current Width and Height.
                        System.Windows.Point newElemDibujo = Graph.VerticalFlipPath(GetActivePage(), lpath);
                        UpdateSelector(0, newElemDibujo, new System.Windows.Size(lpath.Width, lpath.Height));
                        GetActivePage().undoObject.InsertInUnDoRedoForFlipPath((f_e.Tag as ElemDibujo), Cymemex.Common.ResourceLibrary.Constants.Flip.VERTICAL, 1, this);
                        superBlockPagesList.SaveAllModifiedPagesActiveBlock2GlobalData();
                        break;
                    default:
                        SystemSounds.Beep.Play();
                        return;
                }

                // As with the horizontal flip, the line branch only gets this flag and no save.
                superBlockPagesList.ActiveBlockPage.ActivePage.isModified = true;

                if (f_e.Tag == null)
                {
                    TracerScreen.WriteLine("f_e.Tag = null??");
                }
                else
                {
                    ElemDibujo elem_dibujo = f_e.Tag as ElemDibujo;

                    if (elem_dibujo.elem.Parent == null)
                    {
                        TracerScreen.WriteLine("elem_dibujo.elem.Parent = null??");
                    }
                    else
                    {
                        GlifosMisc.QuitaGlifos(f_e);
                        GlifosMisc.CreaGlifosElemento(f_e);
                        GlifosMisc.PosicionaGlifos(elem_dibujo);
                    }
                }
            }
        }

        /// <summary>
        /// Zoom combo handler. It acts only while the drop-down is open, so that SelectedIndex
        /// changes made from code, such as UpdateZoomComboBox or EnableZoomComboBox, do not trigger
        /// a second zoom.
        /// </summary>
        private void cbCbxZoomSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cbox = sender as ComboBox;
            if (cbox.IsDropDownOpen == false) return;
            if (IsCanvasActive())
            {
                // The combo index itself is the zoom level key; SetZoomLevelByIndex maps it to a
                // scale.
                SetZoomLevelByIndex(cbox.SelectedIndex);
            }
        }

        /// <summary>
        /// Re-enabling always resets the selection to index 3 of the zoom list. Because the
        /// drop-down is closed at that moment, no zoom change is triggered.
        /// </summary>
        private void EnableZoomComboBox()
        {
            ZoomCBox.SelectedIndex = 3;
            ZoomCBox.IsEnabled = true;
        }
        private void DisableZoomComboBox()
        {
            ZoomCBox.IsEnabled = false;
        }
        /// <summary>
        /// Only moves the combo to match a zoom set elsewhere; the drop-down guard in
        /// cbCbxZoomSelectionChanged keeps this from applying the zoom again.
        /// </summary>
        private void UpdateZoomComboBox(int idxZoom)
        {
            ZoomCBox.SelectedIndex = idxZoom;
        }
        /// <summary>
        /// Applies the spinner value as a uniform scale to every selected item. Items that
        /// SetScale2FrameWorkElement refuses are skipped and get no undo entry.
        /// </summary>
        private void ScaleFigSpin_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Check method IsCanvasActive()
            if (IsCanvasActive() == false) return;
            // Check method IsAnyItemSelected()
            if (IsAnyItemSelected() == false) return;

            // Get selected value from ScaleFigSpin
            if (e.NewValue == null) return;
            // The spinner reports an object, so any value that is not a double is ignored rather
            // than cast.
            if ((e.NewValue is double) == false) return;
            double valScaleFig = (double)e.NewValue;

            // The same factor is used on both axes. For example, a value of 1.5 scales width and
            // height by 1.5 each.
            double valScaleFigX = valScaleFig;
            double valScaleFigY = valScaleFig;

            // The two previous-scale values are passed by ref so SetScale2FrameWorkElement can
            // report the scale the element had before. Those values go into the undo record next
            // to the new scale.
            double prevScaelX = 1.0, prevScaleY = 1.0;
            // count starts at 1 and goes up only for items that were actually scaled, so the first
            // scaled item is recorded as 1 and the second as 2.
            int count = 1;
            for (int i = 0; i < GetNumberOfSelectedItems(); i++)
            {
                // Set Scale

                if (GestionDibujos.SetScale2FrameWorkElement(GetElementFromSelectionAtIndex(i), valScaleFigX, valScaleFigY, ref prevScaelX, ref prevScaleY))
                {
                    // Refresh selection frame
                    this.UpdateLayout();
                    
                    // UpdateLayout runs first so that the new Width and Height are settled before
                    // the selector frame is resized to them.
                    UpdateSelectorSize(0, new System.Windows.Size(GetElementFromSelectionAtIndex(i).Width, GetElementFromSelectionAtIndex(i).Height));
                    
                    
                    // Add Undo
                    FrameworkElement sel_el_fw = GetElementFromSelectionAtIndex(i);
                    // The undo entry belongs to the element's ElemDibujo held in Tag, so elements
                    // without one get a null drawing object in the record.
                    ElemDibujo elem_dibujo_n = sel_el_fw.Tag as ElemDibujo;

                    GetActivePage().undoObject.InsertInUnDoRedoForScaleElement(elem_dibujo_n, prevScaelX, prevScaleY, valScaleFigX, valScaleFigY, count);
                    count++;
                }

            }

            // count is above 1 only when at least one item was scaled; if none were, the page is
            // neither flagged nor saved.
            if (count> 1)
            {
                GetActivePage().isModified = true;
                superBlockPagesList.SaveAllModifiedPagesActiveBlock2GlobalData();
            }

        }
        /// <summary>
        /// Same scaling loop as the spinner, but the factor comes from scalesFigVal at the chosen
        /// combo index, so that table must have an entry for every combo item. The drop-down guard
        /// ignores index changes made from code.
        /// </summary>
        private void cbCBoxScaleFigSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cbox = sender as ComboBox;
            if (cbox.IsDropDownOpen == false) return;
            // Check method IsCanvasActive()
            if (IsCanvasActive() == false) return;
            // Check method IsAnyItemSelected()
            if (IsAnyItemSelected() == false) return;


            double valScaleFigX = scalesFigVal[cbox.SelectedIndex];
            double valScaleFigY = scalesFigVal[cbox.SelectedIndex];

            double prevScaelX = 1.0, prevScaleY = 1.0;
            int count =1;
            for (int i = 0; i < GetNumberOfSelectedItems(); i++)
            {
                // Set Scale
                if (GestionDibujos.SetScale2FrameWorkElement(GetElementFromSelectionAtIndex(i), valScaleFigX, valScaleFigY, ref prevScaelX, ref prevScaleY))
                { 
                    // Refresh selection frame
                    this.UpdateLayout();
                    UpdateSelectorSize(0, new System.Windows.Size(GetElementFromSelectionAtIndex(i).Width, GetElementFromSelectionAtIndex(i).Height));

                    // Add Undo
                    FrameworkElement sel_el_fw = GetElementFromSelectionAtIndex(i);
                    ElemDibujo elem_dibujo_n = sel_el_fw.Tag as ElemDibujo;

                    GetActivePage().undoObject.InsertInUnDoRedoForScaleElement(elem_dibujo_n, prevScaelX, prevScaleY, valScaleFigX, valScaleFigY, count);
                    count++;
                }

            }
            if (count > 1) {
                GetActivePage().isModified = true;
                superBlockPagesList.SaveAllModifiedPagesActiveBlock2GlobalData();
            }
        }
        /// <summary>
        /// Marks that the scale-figure drop-down has been opened by the user.
        /// </summary>
        private void cbCboxScaleFigDropDownOpened(object sender, EventArgs e)
        {
            // Method called when the combobox is active.
            flgScaleFigComboBox = true;
        }
        /// <summary>
        /// Loads the given scale into the spinner before enabling it, so it shows the selected
        /// element's current scale.
        /// </summary>
        private void EnableScaleFigComboBox(double valScale)
        {
            ScaleFigSpin.Value = valScale;
            ScaleFigSpin.IsEnabled = true;
        }
        private void DisableScaleFigComboBox()
        {
            ScaleFigSpin.IsEnabled = false;
        }
        /// <summary>
        /// Groups the current selection on the active page; the save runs only when
        /// GroupSelectedItems reports that it changed something.
        /// </summary>
        private void cbBtnGroup(object sender, RoutedEventArgs args)
        {
            // Check method IsCanvasActive()
            if (IsCanvasActive() == false) return;

            if (GroupSelectedItems(GetActivePage()))
            {
                superBlockPagesList.SaveAllModifiedPagesActiveBlock2GlobalData();
            }
        }
        /// <summary>
        /// Ungroup counterpart; a false result, meaning nothing was ungrouped, skips the save.
        /// </summary>
        private void cbBtnUnGroup(object sender, RoutedEventArgs args)
        {
            // Check method IsCanvasActive()
            if (IsCanvasActive() == false) return;

            if (UnGroupSelectedItems(GetActivePage()))
            {
                superBlockPagesList.SaveAllModifiedPagesActiveBlock2GlobalData();
            }
        }
        /// <summary>
        /// Moves selected elements to the back of the drawing order; saves only on success.
        /// </summary>
        private void cbBtnSendBack(object sender, RoutedEventArgs args)
        {
            // Check method IsCanvasActive()
            if (IsCanvasActive() == false) return;

            if (SendSelectedElements2Back(GetActivePage()))
            {
                superBlockPagesList.SaveAllModifiedPagesActiveBlock2GlobalData();
            }
        }
        /// <summary>
        /// Moves selected elements to the front of the drawing order; saves only on success.
        /// </summary>
        private void cbBtnBring2Front(object sender, RoutedEventArgs args)
        {
            // Check method IsCanvasActive()
            if (IsCanvasActive() == false) return;

            if (BringSelectedElements2Front(GetActivePage()))
            {
                superBlockPagesList.SaveAllModifiedPagesActiveBlock2GlobalData();
            }
        }
        /// <summary>
        /// The alignment kind comes from the pressed button's CommandParameter, which must hold an
        /// Align value or the cast fails.
        /// </summary>
        private void cbBtnAlignment(object sender, RoutedEventArgs args)
        {
            TracerScreen.WriteLine("cbBtnAlignment()");
            // Check method IsCanvasActive()
            if (IsCanvasActive() == false) return;
            // Check no elements selected
            if (GetNumberOfSelectedItems() < 1) return;

            Button b = sender as Button;

            // With several items selected they are aligned to each other. Holding either Ctrl key
            // asks for repositioning with a margin. With exactly one item, the alignment goes to
            // its label instead.
            if (GetNumberOfSelectedItems() > 1)
            {
                bool reposition_with_margin = (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl));
                SelectedItemsAlignment(GetActivePage(), (Align)b.CommandParameter, reposition_with_margin);
            }
            else
                LabelAlignment((Align)b.CommandParameter);

            // The page is flagged and saved whether or not LabelAlignment succeeded. In the
            // single-item case the save therefore happens twice.
            GetActivePage().isModified = true;
            superBlockPagesList.SaveAllModifiedPagesActiveBlock2GlobalData();
        }
        /// <summary>
        /// Aligns the label of the single selected element. It returns false without changes when
        /// the selection count is not one or the element's Tag is not an ElemDibujo.
        /// </summary>
        private bool LabelAlignment(Align alignMent)
        {
            TracerScreen.WriteLine("LabelAlignment(), alignMent={0}", alignMent.ToString());
            if (GetNumberOfSelectedItems() == 1)
                if (GetElementFromSelectionAtIndex(0).Tag is ElemDibujo)
                {
                    ElemDibujo selElem = GetElementFromSelectionAtIndex(0).Tag as ElemDibujo;

                    GestionDibujos.AlignLabel(selElem, alignMent);
                    superBlockPagesList.SaveAllModifiedPagesActiveBlock2GlobalData();
                    return true;
                }
            return false;
        }
        /// <summary>
        /// Removes the selection with true as the second argument; Cut passes true too, while Copy
        /// passes false and keeps the elements on the page.
        /// </summary>
        private void cbBtnDelete(object sender, RoutedEventArgs args)
        {
            RemoveAllSelections(GetActivePage(), true);
            superBlockPagesList.SaveAllModifiedPagesActiveBlock2GlobalData();
        }
        /// <summary>
        /// Copies the selection to the clipboard, but first drops P_BUTTON and PASS_PAGE_BUTTON
        /// elements from the selection so they are never copied.
        /// </summary>
        private void cbBtnCopy(object sender, RoutedEventArgs args)
        {
            if (superBlockPagesList.IsAnyActivePage)
            {
                // Elimina selector de tipo p_button
                List<ElemDibujo> list_p_buttons = new List<ElemDibujo>();
                // Collects every P_BUTTON on the drawing surface. A non-null Selector shows which
                // of them are currently selected.
                GestionDibujos.ObtenElementosEnCanvas(GetActivePage().drSurface, list_p_buttons, true, GestionDibujos.EsDeTipo, Tool.P_BUTTON);
                foreach (ElemDibujo item_on_canvas in list_p_buttons)
                {
                    if (item_on_canvas.Selector != null)
                        RemoveItemFromSelectionGroup(GetActivePage(), item_on_canvas.elem);
                }

                // Elimina selector de tipo pass page button
                List<ElemDibujo> list_pass_page_buttons = new List<ElemDibujo>();
                GestionDibujos.ObtenElementosEnCanvas(GetActivePage().drSurface, list_pass_page_buttons, true, GestionDibujos.EsDeTipo, Tool.PASS_PAGE_BUTTON);
                foreach (ElemDibujo item_on_canvas in list_pass_page_buttons)
                {
                    if (item_on_canvas.Selector != null)
                        RemoveItemFromSelectionGroup(GetActivePage(), item_on_canvas.elem);
                }

                // After copying, selections are cleared with false, so the copied elements stay on
                // the page.
                copyPasteManager.CopySelectedItems2ClipBoard(GetActivePage(), false);
                RemoveAllSelections(GetActivePage(), false);
            }
        }
        /// <summary>
        /// Same exclusion of page buttons as Copy, but the selection is then removed with true and
        /// the page is saved, so the copied elements leave the page.
        /// </summary>
        private void cbBtnCut(object sender, RoutedEventArgs args)
        {
            if (superBlockPagesList.IsAnyActivePage)
            {
                // Elimina selector de tipo p_button
                List<ElemDibujo> list_p_buttons = new List<ElemDibujo>();
                GestionDibujos.ObtenElementosEnCanvas(GetActivePage().drSurface, list_p_buttons, true, GestionDibujos.EsDeTipo, Tool.P_BUTTON);
                foreach (ElemDibujo item_on_canvas in list_p_buttons)
                {
                    if (item_on_canvas.Selector != null)
                        RemoveItemFromSelectionGroup(GetActivePage(), item_on_canvas.elem);
                }

                // Elimina selector de tipo pass page button
                List<ElemDibujo> list_pass_page_buttons = new List<ElemDibujo>();
                GestionDibujos.ObtenElementosEnCanvas(GetActivePage().drSurface, list_pass_page_buttons, true, GestionDibujos.EsDeTipo, Tool.PASS_PAGE_BUTTON);
                foreach (ElemDibujo item_on_canvas in list_pass_page_buttons)
                {
                    if (item_on_canvas.Selector != null)
                        RemoveItemFromSelectionGroup(GetActivePage(), item_on_canvas.elem);
                }

                copyPasteManager.CopySelectedItems2ClipBoard(GetActivePage(), false);
                RemoveAllSelections(GetActivePage(), true);
                superBlockPagesList.SaveAllModifiedPagesActiveBlock2GlobalData();
            }
        }

        /// <summary>
        /// On panel pages only special objects are pasted, and only into the first PassButton2Page
        /// whose edition has not been initialised; the loop stops at that first match.
        /// </summary>
        private void cbBtnPaste(object sender, RoutedEventArgs args)
        {
            if (superBlockPagesList.IsAnyActivePage)
            {
                // If passPage, then paste should paste only special elements (the extend part)
                if (GetActivePage().pageType == TipoDePagina.tipo_PANEL)
                {
                    for (int i = 0; i < GetActivePage().drSurface.Children.Count; i++)
                        if ((GetActivePage().drSurface.Children[i]) is PassButton2Page) 
                        {
                            PassButton2Page ppbtn = (GetActivePage().drSurface.Children[i]) as PassButton2Page;
                            if (ppbtn.IsEditionInitialized == false)
                            {
                                // If no such button exists, nothing is pasted, but the save below
                                // still runs.
                                copyPasteManager.PasteSpecialObjectsFromClipBoard(GetActivePage(), GetActivePage().drSurface.Children[i], false);
                                break;
                            }
                        }

                    superBlockPagesList.SaveAllModifiedPagesActiveBlock2GlobalData();
                }
                else
                {
                    // On other pages, clipboard items are pasted at point (0, 0) with an empty
                    // string argument.
                    copyPasteManager.PasteItemsFromClipBoard(GetActivePage(), new System.Windows.Point(0, 0), false, "");

                    // Save by hand, copyPasteManager must be independent of the Editorconsola
                    superBlockPagesList.SaveAllModifiedPagesActiveBlock2GlobalData();
                }
            }
        }
        /// <summary>
        /// Flips the warning-button state stored for the active page. The canvas receives the
        /// negated state, so when the state becomes true the icons are hidden (false is passed),
        /// and when it becomes false they are shown.
        /// </summary>
        private void cbBtnChangeWarning(object sender, RoutedEventArgs args)
        {
            if (IsCanvasActive())
            {
                if(superBlockPagesList.ActiveBlockPage.ActivePageButStat.ToggleWarningButtonStat == false)
                    superBlockPagesList.ActiveBlockPage.ActivePageButStat.ToggleWarningButtonStat = true;
                else 
                    superBlockPagesList.ActiveBlockPage.ActivePageButStat.ToggleWarningButtonStat = false;

                GestionDibujos.ShowWarningIconsAtCanvas(GetActivePage().drSurface, !superBlockPagesList.ActiveBlockPage.ActivePageButStat.ToggleWarningButtonStat);
            }
        }
        /// <summary>
        /// Toggles the page background and the ruler colours together, so the ruler stays readable
        /// on either background, and then flips the stored button state to match.
        /// </summary>
        private void cbBtnChangeBackGround(object sender, RoutedEventArgs args)
        {
            if (IsCanvasActive())
            {
                superBlockPagesList.ActiveBlockPage.ActivePage.ToggleBackGroundColor();
                superBlockPagesList.ActiveBlockPage.ActivePageRuler.ToggleColors();

                if (superBlockPagesList.ActiveBlockPage.ActivePageButStat.ToggleBkButtonStat == false)
                    superBlockPagesList.ActiveBlockPage.ActivePageButStat.ToggleBkButtonStat = true;
                else
                   superBlockPagesList.ActiveBlockPage.ActivePageButStat.ToggleBkButtonStat = false;
            }
        }

        /// <summary>
        /// Shows or hides the background grid and records the state per page. RemoveGrid is told
        /// whether snap is on. With no active canvas, the toggle button is unchecked again so it
        /// never shows a grid that does not exist.
        /// </summary>
        private void cbBtnToggleGrid(object sender, RoutedEventArgs args)
        {
            if (IsCanvasActive())
            {
                if (superBlockPagesList.ActiveBlockPage.ActivePageGrid.IsGrid())
                {
                    superBlockPagesList.ActiveBlockPage.ActivePageGrid.RemoveGrid(ButtonSnap2Grid.IsChecked == true);
                    superBlockPagesList.ActiveBlockPage.ActivePageButStat.GridButtonStat = false;
                }
                else
                {
                    superBlockPagesList.ActiveBlockPage.ActivePageGrid.DrawGrid();
                    superBlockPagesList.ActiveBlockPage.ActivePageButStat.GridButtonStat = true;
                }
            }
            else
            {
                ToggleButton tb = sender as ToggleButton;
                tb.IsChecked = false;
            }
        }
        /// <summary>
        /// Enlarges the grid spacing. The status bar text, such as "Grid: 20 px", is refreshed only
        /// while snap or the grid button is on, because only then is grid information shown.
        /// </summary>
        private void cbBtnIncGrid(object sender, RoutedEventArgs args)
        {
            if (IsCanvasActive())
            {
                superBlockPagesList.ActiveBlockPage.ActivePageGrid.IncGridDeFondo();
                if (ButtonSnap2Grid.IsChecked == true || SelectGridButton.IsChecked == true )
                    statView.UpdateGridInfoAtStatus(Translation.UITextLookupConverter.Traduccion("Grid") + ": " + superBlockPagesList.ActiveBlockPage.ActivePageGrid.gridSpace.ToString() + " px");
            }
        }
        /// <summary>
        /// Shrinks the grid spacing, with the same status-bar rule as cbBtnIncGrid.
        /// </summary>
        private void cbBtnDecGrid(object sender, RoutedEventArgs args)
        {
            if (IsCanvasActive())
            {
                superBlockPagesList.ActiveBlockPage.ActivePageGrid.DecGridDeFondo();
                if (ButtonSnap2Grid.IsChecked == true || SelectGridButton.IsChecked == true)
                    statView.UpdateGridInfoAtStatus(Translation.UITextLookupConverter.Traduccion("Grid") + ": " + superBlockPagesList.ActiveBlockPage.ActivePageGrid.gridSpace.ToString() + " px");
            }
        }

        /// <summary>
        /// Turning snap on applies the grid spacing to the page and shows the spacing in the status
        /// bar. Turning it off resets the spacing and clears the status text, unless the grid
        /// button still needs it shown.
        /// </summary>
        private void cbBtnSnapToTheGrid(object sender, RoutedEventArgs args)
        {
            if (IsCanvasActive())
            {
                if (ButtonSnap2Grid.IsChecked == true)
                {
                    GridDeFondoMngr.SetGridSpacingToPage(superBlockPagesList.ActiveBlockPage.ActivePageGrid);
                    superBlockPagesList.ActiveBlockPage.ActivePageButStat.Snap2GridButtonStat = true;
                    statView.UpdateGridInfoAtStatus(Translation.UITextLookupConverter.Traduccion("Grid") + ": " + superBlockPagesList.ActiveBlockPage.ActivePageGrid.gridSpace.ToString() + " px");
                }
                else
                {
                    GridDeFondoMngr.ResetGridSpacingFromPage(superBlockPagesList.ActiveBlockPage.ActivePageGrid);
                    superBlockPagesList.ActiveBlockPage.ActivePageButStat.Snap2GridButtonStat = false;
                    if (SelectGridButton.IsChecked != true)
                        statView.ClearGridInfoAtStatus();
                }
            }
            else
            {
                // Without an active canvas, the snap button is forced back to unchecked.
                ToggleButton tb = sender as ToggleButton;
                tb.IsChecked = false;
            }
        }

        /// <summary>
        /// Shows the ruler sized to the page's drawingSize, or hides it, and keeps the per-page
        /// ruler state in step; with no canvas the button is unchecked again.
        /// </summary>
        private void cbBtnToggleRuler(object sender, RoutedEventArgs args)
        {
            if (IsCanvasActive())
            {
                if (superBlockPagesList.ActiveBlockPage.ActivePageRuler.IsShown())
                {
                    superBlockPagesList.ActiveBlockPage.ActivePageRuler.Hide();
                    superBlockPagesList.ActiveBlockPage.ActivePageButStat.RulerButtonStat = false;
                }
                else
                {
                    superBlockPagesList.ActiveBlockPage.ActivePageRuler.Show(GetActivePage().drawingSize);
                    superBlockPagesList.ActiveBlockPage.ActivePageButStat.RulerButtonStat = true;
                }
                
            }
            else
            {
                ToggleButton tb = sender as ToggleButton;
                tb.IsChecked = false;
            }
        }
        /// <summary>
        /// IsChecked is a nullable bool, so reading Value requires the button to hold true or false
        /// rather than null.
        /// </summary>
        public bool IsRulerOn()
        {
            return SelectRulerButton.IsChecked.Value;
        }
        private void cbBtnLineThicknessInc(object sender, RoutedEventArgs args)
        {
            if (IsCanvasActive())
            {
                // The limit is the last item of the combo box, so the index never steps past the
                // end of the list.
                if (LineThicknessCBox.SelectedIndex < LineThicknessCBox.Items.Count - 1)
                    LineThicknessCBox.SelectedIndex = LineThicknessCBox.SelectedIndex + 1;
            }
        }
        /// <summary>
        /// The index stops at 0, the first item. Like the increment, changing SelectedIndex raises
        /// SelectionChanged, which applies the new thickness to the selection.
        /// </summary>
        private void cbBtnLineThicknessDec(object sender, RoutedEventArgs args)
        {
            if (IsCanvasActive())
            {
                if (LineThicknessCBox.SelectedIndex > 0)
                    LineThicknessCBox.SelectedIndex = LineThicknessCBox.SelectedIndex - 1;
            }
        }
        /// <summary>
        /// Only the first selected element gets the new thickness, and only when it is a line,
        /// ellipse, rectangle or path.
        /// </summary>
        private void cbCBoxLineThicknessSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (IsCanvasActive())
            {
                if (IsLineSelected() || IsElipseSelected() || IsRectanguloSelected() || IsPathSelected())
                {
                    UpdatBorderLineThickness(GetElementFromSelectionAtIndex(0));
                }
            }
        }
        
        /// <summary>
        /// Sets a shape's stroke thickness from lineThicknessList at the combo's index and records
        /// an undo step with the old and new values. For example, going from 2 to 4 stores prev 2
        /// and new 4. If the value is unchanged, no undo, selector update or save happens.
        /// </summary>
        public void UpdatBorderLineThickness(FrameworkElement fmElem)
        {
            double prevLineSize = 0.0;

            // Non-Shape elements have no StrokeThickness, so they are only traced.
            if(fmElem is Shape == false)
            { 
                TracerScreen.WriteLine("UpdatBorderLineThickness() y no Shape??"); return; 
            }

            Shape sp = fmElem as Shape;
            ElemDibujo cDibujo = fmElem.Tag as ElemDibujo;

            prevLineSize = sp.StrokeThickness;
            sp.StrokeThickness = lineThicknessList[LineThicknessCBox.SelectedIndex];

            // Registers UnDo
            if (prevLineSize != sp.StrokeThickness)
            {
                GetActivePage().undoObject.InsertInUnDoRedoForBorderThicknessChange(
                    prevLineSize, sp.StrokeThickness, cDibujo, 1);

                // A thicker stroke changes the rendered size, so selector 0 is rebuilt from the
                // Canvas position and the ActualWidth and ActualHeight of selection index 0.
                UpdateSelector(0, new System.Windows.Point(System.Windows.Controls.Canvas.GetLeft(GetElementFromSelectionAtIndex(0)),
                                                            System.Windows.Controls.Canvas.GetTop(GetElementFromSelectionAtIndex(0))), new System.Windows.Size(GetElementFromSelectionAtIndex(0).ActualWidth, 
                                                            GetElementFromSelectionAtIndex(0).ActualHeight));
                // Thickness has changed! -> Save in page.
                superBlockPagesList.SaveAllModifiedPagesActiveBlock2GlobalData();
            }
        }
        /// <summary>
        /// Returns the thickness at the combo index, or 2 when nothing is selected in the combo
        /// (index -1).
        /// </summary>
        public double GetSelectedLineSizeFromCBox()
        {
            if (LineThicknessCBox.SelectedIndex != -1)
                return lineThicknessList[LineThicknessCBox.SelectedIndex];
            return 2;
        }

        private void SetToolBarStatus(object sender, RoutedEventArgs args)
        {
        }

        /// <summary>
        /// Loads a selected path's stroke into the toolbar. It enables the thickness controls and
        /// selects the combo entry equal to the path's StrokeThickness, then sets the border colour
        /// picker.
        /// </summary>
        public void SetPathButtonsProperties(FrameworkElement elSelected)
        {
            Path p = elSelected as Path;
            LineThicknessCBox.IsEnabled = true;
            IncLineThicknessButton.IsEnabled = true;
            DecLineThicknessButton.IsEnabled = true;
            int i = 0;
            // The scan stops at the first negative entry, so lineThicknessList must end with a
            // negative value. If no entry matches, the combo index is left as it was; if several
            // match, the last one wins.
            while (lineThicknessList[i] >= 0)
            {
                // Setting the index fires SelectionChanged, which writes the same thickness back.
                // Because the value is unchanged, UpdatBorderLineThickness records no undo.
                if (p.StrokeThickness == lineThicknessList[i])
                    LineThicknessCBox.SelectedIndex = i;
                i++;
            }

            SetColorBordeAtCBox(elSelected);
        }

        /// <summary>
        /// Buttons get the thickness controls enabled and both colour pickers loaded, but the
        /// thickness combo index is not changed here.
        /// </summary>
        public void SetButtonButtonsProperties(FrameworkElement elSelected)
        {
            LineThicknessCBox.IsEnabled = true;
            IncLineThicknessButton.IsEnabled = true;
            DecLineThicknessButton.IsEnabled = true;
            SetColorBordeAtCBox(elSelected);
            SetColorFondoAtCBox(elSelected);
        }

        /// <summary>
        /// Copies font family, size, bold, italic and underline from the selected text element into
        /// the font controls, along with both colours. Elements that are not ExtendedTextBlock are
        /// ignored.
        /// </summary>
        public void SetTextButtonsProperties(FrameworkElement elSelected)
        {
            if (elSelected is ExtendedTextBlock)
            {
                ExtendedTextBlock et = elSelected as ExtendedTextBlock;
                SetFontFamilySt(et.FontFamily.ToString());
                SetFontSizeSt(et.FontSize);
                SetBoldSelectedSt(et.FontWeight == FontWeights.Bold);
                SetItalicSelectedSt(et.FontStyle == FontStyles.Italic);
                SetUnderscoreSelectedSt(et.TextDecorations == TextDecorations.Underline);
                SetColorBordeAtCBox(elSelected);
                SetColorFondoAtCBox(elSelected);
            }
        }

    }
}
