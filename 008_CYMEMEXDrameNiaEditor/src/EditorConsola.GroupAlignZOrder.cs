using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Win32;
using Cymemex.Common.ResourceLibrary.SVG;
using Cymemex.Common.ResourceLibrary.Translation;

using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Operators;
using Xceed.Wpf.Toolkit;
using CentralError = Cymemex.Common.CentralError;
using System.IO.Ports;
using System.Xml.Linq;
using System.Timers;
using ConfigToolCommons;
using System.Runtime.Versioning;
using System.Net.NetworkInformation;

namespace CYMEMEX.DrameNia.Editor
{
    public partial class EditorConsola : UserControl
    {
        #region SELECCION_ELEMENTOS

        public void RemoveAllSelections(DrawingPage drPage, bool deleteElements, bool deleteLinkedElements, bool flgIsUndoable)
        {
            RemoveAllSelections(drPage, deleteElements, deleteLinkedElements, flgIsUndoable, false);
        }

        //Esta función requiere la página para poder reorganizar los identificadores de los elementos eliminados.
        public void RemoveAllSelections(DrawingPage drPage, bool deleteElements, bool deleteLinkedElements, bool flgIsUndoable, bool forceRemoveButton)
        {
            // The confirmation dialog only appears when elements are really being deleted together
            // with their linked ones and at least one selected element has links. If the user
            // declines, nothing is deselected or deleted.
            if (deleteElements && deleteLinkedElements)
            if (CheckLinkedElements())
            if (!PosMngr.GetLinkedElemsDeleteConfirmation())
                return;

            bool notElementsDeleted = false;
            int indexDeleted = 0;
            // Goes from the last marker back to the first, so the marker index i stays paired with
            // the same index in the selected-element list while each one is handled.
            for (int i = ListaMarcadores.Count - 1; i >= 0; i--)
            {
                // Markers with no tag are skipped, but they are still removed from the list by the
                // Clear below.
                if (ListaMarcadores[i].Tag == null) continue;

                ElemDibujo elDib = ListaMarcadores[i].Tag as ElemDibujo;
                elDib.Selector = null;
                GlifosMisc.QuitaGlifos(elDib.elem);

                if (ListaMarcadores[i].Parent != null && ListaMarcadores[i].Parent is Canvas)
                    (ListaMarcadores[i].Parent as Canvas).Children.Remove(ListaMarcadores[i]);

                // SVG file elements only lose their selection glyphs. They are never deleted and
                // UpdateView is never called on them, even when deleteElements is true.
                if (elDib.tipo_elem == Tool.SvgFile)
                {
                    GlifosMisc.QuitaGlifos(GetElementFromSelectionAtIndex(i));    //Eliminamos borde selección en los SVG de Windows también.
                    continue;
                }

                if (deleteElements)
                {
                    // A connection is disconnected from its endpoints before it is removed, so no
                    // element keeps a reference to a connection that is gone.
                    if (elDib.tipo_elem == Tool.Connection)
                        DesconectarConexion(elDib);

                    if (flgIsUndoable)
                    {
                        // indexDeleted is shared by reference across the whole loop, so each
                        // undoable removal sees the count left by the removals before it.
                        if (!GestionDibujos.RemoveElementFromCanvasCheckButton(drPage, elDib,
                                deleteLinkedElements, ref indexDeleted, forceRemoveButton))
                            notElementsDeleted = true;
                    }
                    else
                    {
                        if (!GestionDibujos.RemoveElementFromCanvasNoUndoable(drPage, elDib,
                                deleteLinkedElements, forceRemoveButton))
                            notElementsDeleted = true;
                    }
                }

                GestionDibujos.UpdateView(elDib);
            }

            // All four parallel selection lists are cleared together. Other methods index them
            // with the same i, so they have to stay the same length.
            ListaMarcadores.Clear();
            ClearSelectedElementList();
            listaIndexAtCanvas.Clear();
            listaPosicElementosSel.Clear();

            AdjustToolBarAndStatusBar2SelectedElements(GetListOfSelectedElements());
            Comm2PropertiesView.ClearPropertiesView();

            // drPage may be null only when no deletion needs the page, since the removal calls
            // above receive it.
            if (drPage != null)
                drPage.UpdateIEDList();

            // A single warning is shown after the loop, however many elements refused to be
            // removed.
            if (notElementsDeleted)
            {
                MessageBoxResult messageBoxResult = Xceed.Wpf.Toolkit.MessageBox.Show(Application.Current.MainWindow,
                    UITextLookupConverter.Traduccion("MsgElemsNotDeleted"),
                    "",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
            }
        }

        public void RemoveItem(DrawingPage drPage, FrameworkElement ele2Remove)
        {
            int indexDeleted = 0;
            if (ele2Remove != null)
                if (ele2Remove.Tag is ElemDibujo)
                    GestionDibujos.RemoveElementFromCanvas(drPage, ele2Remove.Tag as ElemDibujo, true, ref indexDeleted);

            return;
        }

        //Retorna TRUE si alguno de los elementos a eliminar tiene elementos asociados
        public bool CheckLinkedElements()
        {
            //Recorremos los seleccionados y comprobamos
            for (int i = 0; i < GetNumberOfSelectedItems(); i++)
            {
                if (GetElementFromSelectionAtIndex(i).Tag == null) continue;
                if (GetElementFromSelectionAtIndex(i).Tag is ElemDibujo)
                {
                    ElemDibujo el = GetElementFromSelectionAtIndex(i).Tag as ElemDibujo;
                    if (PosMngr.HasLinkedElements(el))
                        return true;
                }
            }
            return false;
        }
        #endregion

        #region GRUPOS_ELEMENTOS
        // PURPOSE  : @Grouping and ungrouping selected elements

        private bool GroupSelectedItems(DrawingPage drPage)
        {
            // Grouping needs at least two selected elements. With one or none it does nothing and
            // returns false.
            if (GetNumberOfSelectedItems() <= 1) return false;
            
            DrawingGroup grp = new DrawingGroup(this);
            
            //Creamos el grupo a partir del canvas de la página actual
            for (int i = 0; i < GetNumberOfSelectedItems(); i++)
            {
                // Each element's canvas index is read before it is removed, so the group can
                // remember the original stacking position of every member.
                GetElementFromSelectionAtIndex(i).IsEnabled = true; //Para poder agruparlos y moverlos
                grp.Add2Group(GetElementFromSelectionAtIndex(i), drPage.drSurface.Children.IndexOf(GetElementFromSelectionAtIndex(i)));
                drPage.drSurface.Children.Remove(GetElementFromSelectionAtIndex(i));
            }
            grp.GroupAtCanvas(drPage.drSurface);
            
            CustomizeFrameworkElementAccesories(drPage.pageType, grp.canvas, false);

            //Registramos la operación en la página actual.
            drPage.undoObject.InsertInUnDoRedoForGroupUngroup('G', grp, GetListOfSelectedElements(), grp.GetPos());

            // Markers are cleared without deleting anything, because the members now live inside
            // the group canvas. The group itself then becomes the only selected element.
            RemoveAllSelections(drPage, false);

            AddItem2SelectionGroup(drPage.drSurface, grp.canvas, grp.GetPos().X, grp.GetPos().Y);
            return true;
        }

        
        /// <summary>
        /// Wraps the existing group canvas, moves its members back onto the page surface, and
        /// records the ungroup with the group's old position so it can be undone.
        /// </summary>
        private DrawingGroup UnGroupDrawingGroup(DrawingPage drPage, FrameworkElement elemGrupo, Point grpPos)
        {
            DrawingGroup dG = new DrawingGroup(this);
            dG.SetFMEasCanvas(elemGrupo);

            dG.Ungroup2Canvas(drPage.drSurface);
            //Registramos la operación en la página actual.
            drPage.undoObject.InsertInUnDoRedoForGroupUngroup('U', dG, dG.GetListElements(), grpPos);

            return dG;
        }
        

       

        private bool UnGroupSelectedItems(DrawingPage drPage)
        {
            bool res = false;
            //Validar que estamos en una página activa y en edición

            if (!superBlockPagesList.ActiveBlockPage.IsAnyActivePage)
                return false;

            // Goes backwards because the matching entries are removed at index i. Going forwards
            // would skip the element that shifts into that slot.
            for (int i = GetNumberOfSelectedItems() - 1; i >= 0; i--)
            {
                if (GestionDibujos.EsDeTipo(GetElementFromSelectionAtIndex(i), Tool.Group))
                {
                    DrawingGroup dG = UnGroupDrawingGroup(drPage, GetElementFromSelectionAtIndex(i), listaPosicElementosSel[i]);
                    // Group elements are counted from 1 up to GetNumElements inclusive.
                    for (int j = 1; j <= dG.GetNumElements(); j++)
                        CustomizeFrameworkElementAccesories(drPage.pageType, dG.GetElement(j), false);


                    //Eliminamos la selección de la fig. del grupo
                    ElemDibujo elemD = ListaMarcadores[i].Tag as ElemDibujo;
                    elemD.Selector = null;
                    GlifosMisc.QuitaGlifos(elemD.elem);
                    drPage.drSurface.Children.Remove(ListaMarcadores[i]);
                    // The selection list, the markers, the positions and the canvas indexes are
                    // all removed at the same i, to keep the parallel lists aligned.
                    RemovetElementFromListByIndex(i);
                    ListaMarcadores.RemoveAt(i);

                    listaPosicElementosSel.RemoveAt(i);
                    listaIndexAtCanvas.RemoveAt(i);
                    res = true;
                }
            }
            return res;
        }
#endregion

#region ALINEAR_ELEMENTOS
        /// <summary>
        /// Only an alignment the switch recognises marks the page as modified and saves the active
        /// block. The default case returns without saving.
        /// </summary>
        private void SelectedItemsAlignment(DrawingPage drPage, PrgDef.Align alignMent, bool abs)
        {
            switch (alignMent)
            {
                case PrgDef.Align.Left:
                    AlignSelectedItems2Left(drPage, abs);
                    break;
                case PrgDef.Align.CenteredX:
                    AlignSelectedItems2CenterHor(drPage, abs);
                    break;
                case PrgDef.Align.Right:
                    AlignSelectedItems2Right(drPage, abs);
                    break;
                case PrgDef.Align.Top:
                    AlignSelectedItems2Top(drPage, abs);
                    break;
                case PrgDef.Align.Bottom:
                    AlignSelectedItems2Bottom(drPage, abs);
                    break;
                case PrgDef.Align.CenteredY:
                    AlignSelectedItems2CenterVert(drPage, abs);
                    break;
                default:
                    return;
            }

            drPage.isModified = true;
            superBlockPagesList.SaveAllModifiedPagesActiveBlock2GlobalData();
        }


        public void AlignSelectedItems2Top(DrawingPage drPage, bool abs)
        {
            int idx = -1;
            double minPos = double.MaxValue;
            try
            {
                // With abs set, elements line up to the extreme of the whole selection. Otherwise
                // they line up to the first selected object, and that object is skipped because
                // its offset would be zero.
                if (abs)
                {
                    for (int i = 0; i < GetNumberOfSelectedItems(); i++)
                    {
                        if (this.listaPosicElementosSel[i].Y < minPos)
                            minPos = this.listaPosicElementosSel[i].Y;
                    }
                }
                else
                {
                    FrameworkElement parentItem = FirstSelectedObject();
                    if(parentItem!=null)
                    {
                        minPos = Canvas.GetTop(parentItem);
                        idx = GetIndexOfElement(parentItem);
                    }
                }

                ElemDibujo elDib;
                double offSet;
                for (int i = 0; i < GetNumberOfSelectedItems(); i++)
                {
                    // idx stays -1 when there is no reference object, so then every element is
                    // moved. In relative mode that means moving them against the starting minPos
                    // of double.MaxValue.
                    if (idx == i) continue;

                    // Offsets come from the stored selection positions, not live canvas values, so
                    // UpdateAllSelectionsPosition must refresh those positions afterwards.
                    offSet = minPos - listaPosicElementosSel[i].Y;
                    elDib = GetElementFromSelectionAtIndex(i).Tag as ElemDibujo;
                    GestionDibujos.MoveElementOffsetAtCanvas(elDib, 0, offSet);
                }

                UpdateAllSelectionsPosition(drPage);
            }
            catch (Exception ex)
            {
            	//Ha habido algún error al alinear
                CentralError.CentralConsoleAndErrorManager.ThrowErrorDeveloper("AlignSelectedItems2Top: " + ex.Message);
            } 
        }

        public void AlignSelectedItems2Bottom(DrawingPage drPage, bool abs)
        {
            int idx = -1;
            // maxPos starts at 0, so with abs set, bottoms at negative coordinates never become
            // the target.
            double maxPos = 0;
            try
            {
                if (abs)
                {
                    for (int i = 0; i < GetNumberOfSelectedItems(); i++)
                    {
                        // The bottom edge is the stored Y plus ActualHeight. For example, Y 40
                        // with height 30 gives a bottom of 70.
                        if (this.listaPosicElementosSel[i].Y + (GetElementFromSelectionAtIndex(i).ActualHeight) > maxPos)
                            maxPos = this.listaPosicElementosSel[i].Y + (GetElementFromSelectionAtIndex(i).ActualHeight);
                    }
                }
                else
                {
                    FrameworkElement parentItem = FirstSelectedObject();
                    if (parentItem != null)
                    {
                        maxPos = Canvas.GetTop(parentItem) + parentItem.ActualHeight;
                        idx = GetIndexOfElement(parentItem);
                    }
                }

                ElemDibujo elDib;
                double offSet;
                for (int i = 0; i < GetNumberOfSelectedItems(); i++)
                {
                    if (i == idx) continue;

                    double tmpPos = maxPos - (GetElementFromSelectionAtIndex(i).ActualHeight);
                    offSet = tmpPos - listaPosicElementosSel[i].Y;
                    elDib = GetElementFromSelectionAtIndex(i).Tag as ElemDibujo;
                    GestionDibujos.MoveElementOffsetAtCanvas(elDib, 0, offSet);
                }

                UpdateAllSelectionsPosition(drPage);
            }
            catch (Exception ex)
            {
                CentralError.CentralConsoleAndErrorManager.ThrowErrorDeveloper("AlignSelectedItems2Bottom: " + ex.Message);
            } 
        }

        public void AlignSelectedItems2CenterVert(DrawingPage drPage, bool abs)
        {
            int idx = -1;
            double midPos = 0;
            try
            {
                if (abs)
                {
                    for (int i = 0; i < GetNumberOfSelectedItems(); i++)
                        midPos += this.listaPosicElementosSel[i].Y + (GetElementFromSelectionAtIndex(i).ActualHeight / 2);
                    
                    // The target is the mean of the centres. For example, centres at 50 and 110
                    // give 80. With no selection this divides by zero and gives NaN.
                    midPos = midPos / GetNumberOfSelectedItems();
                }
                else
                {
                    FrameworkElement parentItem = FirstSelectedObject();
                    if (parentItem != null)
                    {
                        midPos = Canvas.GetTop(parentItem) + (parentItem.ActualHeight / 2);
                        idx = GetIndexOfElement(parentItem);
                    }
                }

                ElemDibujo elDib;
                double offSet;
                for (int i = 0; i < GetNumberOfSelectedItems(); i++)
                {
                    if (idx == i) continue;

                    // The new top is the centre minus half the height. A centre of 80 with height
                    // 20 gives 70.
                    double tmpPos = midPos - (GetElementFromSelectionAtIndex(i).ActualHeight / 2);
                    offSet = tmpPos - listaPosicElementosSel[i].Y;
                    elDib = GetElementFromSelectionAtIndex(i).Tag as ElemDibujo;
                    GestionDibujos.MoveElementOffsetAtCanvas(elDib, 0, offSet);
                }
                UpdateAllSelectionsPosition(drPage);
            }
            catch (Exception ex)
            {
                CentralError.CentralConsoleAndErrorManager.ThrowErrorDeveloper("AlignSelectedItems2CenterVert: " + ex.Message);
            }
        }

        public void AlignSelectedItems2Left(DrawingPage drPage, bool abs)
        {
            int idx = -1;
            double minPos = double.MaxValue;
            try
            {
                // Selected connections are deselected before a horizontal alignment, so they are
                // not moved as ordinary boxes. The vertical alignments do not do this.
                QuitarConexionesAAlinear(drPage);
                
                if (abs)
                {
                    for (int i = 0; i < GetNumberOfSelectedItems(); i++)
                    {
                        if (this.listaPosicElementosSel[i].X < minPos)
                            minPos = this.listaPosicElementosSel[i].X;
                    }
                }
                else
                {
                    FrameworkElement parentItem = FirstSelectedObject();
                    if (parentItem != null)
                    {
                        minPos = Canvas.GetLeft(parentItem);
                        idx = GetIndexOfElement(parentItem);
                    }
                }

                ElemDibujo elDib;
                double offSet;
                for (int i = 0; i < GetNumberOfSelectedItems(); i++)
                {
                    if (idx == i) continue;

                    offSet = minPos - listaPosicElementosSel[i].X;
                    elDib = GetElementFromSelectionAtIndex(i).Tag as ElemDibujo;
                    GestionDibujos.MoveElementOffsetAtCanvas(elDib, offSet, 0);
                }

                UpdateAllSelectionsPosition(drPage);
            }
            catch (Exception ex)
            {
                CentralError.CentralConsoleAndErrorManager.ThrowErrorDeveloper("AlignSelectedItems2Left: " + ex.Message);
            }   
        }

        public void AlignSelectedItems2Right(DrawingPage drPage, bool abs)
        {
            int idx = -1;
            double maxPos = 0;
            try
            {
                QuitarConexionesAAlinear(drPage);

                if (abs)
                {
                    for (int i = 0; i < GetNumberOfSelectedItems(); i ++)
                    {
                        if (this.listaPosicElementosSel[i].X + GetElementFromSelectionAtIndex(i).ActualWidth > maxPos)
                            maxPos = this.listaPosicElementosSel[i].X + GetElementFromSelectionAtIndex(i).ActualWidth;
                    }
                }
                else
                {
                    FrameworkElement parentItem = FirstSelectedObject();
                    if (parentItem != null)
                    {
                        maxPos = Canvas.GetLeft(parentItem) + parentItem.ActualWidth;
                        idx = GetIndexOfElement(parentItem);
                    }
                }

                ElemDibujo elDib;
                double offSet;
                for (int i = 0; i < GetNumberOfSelectedItems(); i++)
                {
                    if (idx == i) continue;

                    // The new left is the right edge minus the width. A right edge of 200 with
                    // width 50 gives 150.
                    double tmpPos = maxPos - (GetElementFromSelectionAtIndex(i).ActualWidth);
                    offSet = tmpPos - listaPosicElementosSel[i].X;
                    elDib = GetElementFromSelectionAtIndex(i).Tag as ElemDibujo;
                    GestionDibujos.MoveElementOffsetAtCanvas(elDib, offSet, 0);
                }
                
                UpdateAllSelectionsPosition(drPage);
            }
            catch (Exception ex)
            {
                CentralError.CentralConsoleAndErrorManager.ThrowErrorDeveloper("AlignSelectedItems2Right: " + ex.Message);
            }
        }

        public void AlignSelectedItems2CenterHor(DrawingPage drPage, bool abs)
        {
            int idx = -1;
            double midPos = 0;
            try
            {
                if (abs)
                {
                    for (int i = 0; i < GetNumberOfSelectedItems(); i ++)
                        midPos += this.listaPosicElementosSel[i].X + (GetElementFromSelectionAtIndex(i).ActualWidth / 2);

                    midPos = midPos / GetNumberOfSelectedItems();
                }
                else
                {
                    FrameworkElement parentItem = FirstSelectedObject();
                    if (parentItem != null)
                    {
                        midPos = Canvas.GetLeft(parentItem) + parentItem.ActualWidth / 2;
                        idx = GetIndexOfElement(parentItem);
                    }
                }

                ElemDibujo elDib;
                double offSet;
                for (int i = 0; i < GetNumberOfSelectedItems(); i ++)
                {
                    if (idx == i) continue;
                    double tmpPos = midPos - (GetElementFromSelectionAtIndex(i).ActualWidth / 2);
                    offSet = tmpPos - listaPosicElementosSel[i].X;
                    elDib = GetElementFromSelectionAtIndex(i).Tag as ElemDibujo;
                    GestionDibujos.MoveElementOffsetAtCanvas(elDib, offSet, 0);
                }
                
                UpdateAllSelectionsPosition(drPage);
            }
            catch (Exception ex)
            {
                CentralError.CentralConsoleAndErrorManager.ThrowErrorDeveloper("AlignSelectedItems2CenterHor: " + ex.Message);
            }            
        }

        /// <summary>
        /// Removes from the selection every connection on the page that currently has a selector.
        /// </summary>
        private void QuitarConexionesAAlinear(DrawingPage drPage)
        {
            List<ElemDibujo> listConections = new List<ElemDibujo>();
            GestionDibujos.ObtenElementosEnCanvas(drPage.drSurface, listConections, true, GestionDibujos.EsDeTipo, Tool.Connection);

            foreach (ElemDibujo el in listConections)
            {
                if (el.Selector != null)
                    RemoveItemFromSelectionGroup(drPage, el.elem);
            }
        }
#endregion

#region ZAXIS_ELEMENTOS

#region BACK
        public bool SendSelectedElements2Back(DrawingPage drPage)
        {
            //Enviar los Objetos Seleccionados a atrás
            if (GetNumberOfSelectedItems() < 1)
                return false;

            // Each selected element is sent back on its own, in selection order. Its index is
            // passed on for undo.
            for (int i = 0; i < GetNumberOfSelectedItems(); i++)
                SendElement2Back(drPage, GetElementFromSelectionAtIndex(i), i);

            drPage.isModified = true;
            return true;
        }

        public void SendElement2Back(DrawingPage drPage, FrameworkElement elem, int idx, bool toUndoRedo = true)
        {
            try
            {
                ElemDibujo currElem = (ElemDibujo)elem.Tag;
                Dictionary<string, int> zAxisDict = StypeToZaxisDictionary(drPage);
                int currZ = zAxisDict[currElem.dataObject.Stereotype];

                // Recoge una lista con los objetos que estan en el canvas y que no son marcadores
                // de selección, en el orden del canvas
                // por algún antiquísimo bug que desconozco a veces hay repetidos y no se sabe por
                // que, eso el Distinct lo arregla

                List<ElemDibujo> orderedElements = drPage.drSurface.Children.OfType<FrameworkElement>().Where(ch => CYMEMEX_Misc.IsRealObject(ch) && ch.Tag is ElemDibujo).
                    Select(ch => (ElemDibujo)ch.Tag).Where(elDib => elDib.dataObject != null).Distinct().ToList();
                int currTagGroupIdx = orderedElements.IndexOf(currElem);

                FrameworkElement backElement = null;
                foreach (ElemDibujo fe in orderedElements)
                {
                    // Reaching the current element first means nothing in front of it has a z-axis
                    // at or above its own, so there is nowhere further back to move it and nothing
                    // is recorded for undo.
                    if (fe == currElem) return;
                    int zAxis = zAxisDict[fe.dataObject.Stereotype];
                    // Stereotypes are ranked by their z-axis value. The element moves just behind
                    // the first element, scanning from the back, whose rank is equal to or higher
                    // than its own. For example, with current z 2 and earlier elements at z 1 then
                    // z 3, it goes behind the z 3 element, so it never slips behind a lower-ranked
                    // stereotype.
                    if (zAxis >= currZ)
                    {   // si el zaxis elemento actual es menor o igual que otro elemento sustituimos ese top por el actual y salimos
                        // The first drawn element of that object is the anchor. This puts the
                        // moved element in front of the whole multi-part object, not inside it.
                        backElement = fe.GetDrawnElements(drPage).First();
                        drPage.drSurface.SetChildAtPosition(elem, backElement, false);
                        break;
                    }
                }
                // Seleccionamos el interior del grupo anterior en vez del top del grupo
                FrameworkElement underElement = orderedElements[currTagGroupIdx - 1].GetDrawnElements(drPage).Last();

                // Undo keeps idx + 1 rather than idx, so the position it records is counted from
                // one.
                if (toUndoRedo) drPage.undoObject.InsertInUnDoRedoForZIndexChange(underElement, backElement, elem, false, idx + 1);
            }
            catch (Exception ex)
            {
                CentralError.CentralConsoleAndErrorManager.ThrowErrorDeveloper("SendElement2Back: " + ex.Message);
            }
        }
#endregion

#region FRONT
        public bool BringSelectedElements2Front(DrawingPage drPage)
        {            
            //Enviar los Objetos Seleccionados a delante
            if (GetNumberOfSelectedItems() < 1)
                return false;

            for (int i = 0; i < GetNumberOfSelectedItems(); i++)
                BringElement2Front(drPage, GetElementFromSelectionAtIndex(i), i);
            
            drPage.isModified = true;
            return true;
        }

        public void BringElement2Front(DrawingPage drPage, FrameworkElement elem, int idx, bool toUndoRedo = true)
        {
            try
            {
                ElemDibujo currElem = (ElemDibujo)elem.Tag;
                Dictionary<string, int> zAxisDict = StypeToZaxisDictionary(drPage);
                int currZ = zAxisDict[currElem.dataObject.Stereotype];

                // Recoge un lista con los objetos que están en el canvas a lo que no se les ha puesto 
                // marcadores de selección, en orden inverso al del canvas.
                // El Distinct quita los repetidos.

                List<ElemDibujo> reverseOrderedElements = drPage.drSurface.Children.OfType<FrameworkElement>().Where(ch => CYMEMEX_Misc.IsRealObject(ch) && ch.Tag is ElemDibujo).
                    Reverse().Select(ch => (ElemDibujo)ch.Tag).Where(elDib => elDib.dataObject != null).Distinct().ToList();
                int currTagGroupIdx = reverseOrderedElements.IndexOf(currElem);
                FrameworkElement frontElement = null;
                foreach (ElemDibujo fe in reverseOrderedElements)
                {
                    // If the element itself is reached before any lower-or-equal rank, it is
                    // already as far forward as its rank allows, so it returns without recording
                    // undo.
                    if (fe == currElem) return;
                    int zAxis = zAxisDict[ fe.dataObject.Stereotype];
                    // The element moves in front of the first element, scanning from the top,
                    // whose z-axis rank is at or below its own. Higher-ranked stereotypes stay
                    // above it.
                    if (zAxis <= currZ)
                    {   // si el zaxis elemento actual es mayor o igual que otro elemento sustituimos ese top por el actual y salimos
                        // The last drawn part is used, so the element lands above every part of
                        // that object.
                        frontElement = fe.GetDrawnElements(drPage).Last();
                        drPage.drSurface.SetChildAtPosition(elem, frontElement, true);  
                        break;
                    }
                }
                // Seleccionamos el interior del grupo superior en vez del top del grupo
                FrameworkElement overElement = reverseOrderedElements[currTagGroupIdx-1].GetDrawnElements(drPage).First();

                if (toUndoRedo) drPage.undoObject.InsertInUnDoRedoForZIndexChange(overElement, frontElement, elem, true, idx + 1);
            }
            catch (Exception ex)
            {
                CentralError.CentralConsoleAndErrorManager.ThrowErrorDeveloper("BringElement2Front: " + ex.Message);
            }           
        }
#endregion
        // Devuelve un diccionario con el orden del stereotype de tipo, para que sea rápida la clasificación
        private static Dictionary<string, int> StypeToZaxisDictionary(DrawingPage drPage)
        {
            SupportedHMIObjects supHmiObjs = drPage.parentTabPage.homePagesContainer.GetPageSupHMIObjects();
            Dictionary<string, int> zAxisDict = new Dictionary<string, int>();
            foreach (var unit in HMIDataObjMngr.GetAllSupportedHMIObjects(supHmiObjs))
            {
                if (!zAxisDict.ContainsKey(unit.Stereotype))
                    zAxisDict.Add(unit.Stereotype, unit.zAxis);
            }
            return zAxisDict;
        }

        // creación de botones que no tienen validez en el programa, cuando se toque un botón genérico nombrarlo aquí
        public void AddDummyToolBar(ToolBarTray homeTray)
        {
            // Un ToolBar para contener botones de prueba
            DummyToolbar = new ToolBar();
            homeTray.ToolBars.Add(DummyToolbar);

            Button btnDummy1 = CreateNewButton("Dummy1", "Dummy1", "dummy1.png");
            btnDummy1.Click += new RoutedEventHandler(cbBtnDummy1_Click);
            btnDummy1.Tag = this;
            DummyToolbar.Items.Add(btnDummy1);

            Button btnDummy2 = CreateNewButton("Dummy2", "Dummy2", "dummy2.png");
            btnDummy2.Click += new RoutedEventHandler(cbBtnDummy2_Click);
            btnDummy2.Tag = this;
            DummyToolbar.Items.Add(btnDummy2);
        }

        private void cbBtnDummy1_Click(object sender, RoutedEventArgs e)
        {
            HMI currentHMI = ((sender as Button).Tag as EditorConsola).superBlockPagesList.ActiveBlockPage._hmi;
        }

        #region DISPOSITIVOS_ESPECIALES
        //Metodo comun para añadir ficheros SVG tipo POWER/POSITION de un recloser
        public HMIDataObject FilterSVGs(SVG newSLDSVG, SVG newPosSVG, string stereotype)
        {
            HMIDataObject newHMIObject = null;
            // Returns null when both SVGs are missing. When both are given, the position SVG takes
            // priority.
            if (newSLDSVG == null && newPosSVG == null) return null;
            if (newPosSVG != null)
                newHMIObject = SVGManager.AddHMIDataObject(newPosSVG, stereotype);
            else
                newHMIObject = SVGManager.AddHMIDataObject(newSLDSVG, stereotype);

            return newHMIObject;
        }

        //Añadir el Tipo recloser en el editor.
        //NOTE: En el futuro probablemente puede que los tipos objetos HMI sean una tabla leida en tiempo de ejecución en lugar 
        //de estar hardcoded
        //INTERNAL: El tratamiento de los ficheros SVG es una poco "especial" pues tienen que existir dos: uno dibujo común 
        //para el diagrama en si y otro para el mimico de actualización de posición.
        //Ambos estan interrelacionados (tienen las mismas llaves e id's para los elementos comunes).
        public void AddRecloser(SVG newSLDSVG, SVG newPosSVG, graphPos gpSLD, graphPos gpPos, string refer)
        {
            // FilterSVGs can return null here, and that result goes on to SetAttribValueByName.
            HMIDataObject newHMIObject = FilterSVGs(newSLDSVG, newPosSVG, "tRECLOSER");
            HMIDataObjMngr.SetAttribValueByName(newHMIObject, "Label", "tRECLOSER");

            HMIDataObjMngr.InsertDataObjectIntoPage(newHMIObject, newSLDSVG, newPosSVG, gpSLD, gpPos);
        }

        //Añadir el Tipo FUSE en el editor.
        //NOTE: En el futuro probablemente puede que los tipos objetos HMI sean una tabla leida en tiempo de ejecución en lugar 
        //de estar hardcoded
        //INTERNAL: El tratamiento de los ficheros SVG es una poco "especial" pues tienen que existir dos: uno dibujo común 
        //para el diagrama en si y otro para el mimico de actualización de posición.
        //Ambos estan interrelacionados (tienen las mismas llaves e id's para los elementos comunes).
        public void AddFuse(SVG newSLDSVG, SVG newPosSVG, graphPos gpSLD, graphPos gpPos)
        {
            // Only the position SVG is used to create the object, so the SLD SVG does not affect
            // its attributes.
            HMIDataObject newHMIObject = SVGManager.AddHMIDataObject(newPosSVG, "tFUSE");
            HMIDataObjMngr.SetAttribValueByName(newHMIObject, "Label", "FUSIBLE");
            HMIDataObjMngr.SetAttribValueByName(newHMIObject, "Image", "image:file:transformer1.svg");

            HMIDataObjMngr.InsertDataObjectIntoPage(newHMIObject, newSLDSVG, newPosSVG, gpSLD, gpPos);
        }

        //Añadir el Tipo interruptor automático en el editor.
        //NOTE: En el futuro probablemente puede que los tipos objetos HMI sean una tabla leida en tiempo de ejecución en lugar 
        //de estar hardcoded
        //INTERNAL: El tratamiento de los ficheros SVG es una poco "especial" pues tienen que existir dos: uno dibujo común 
        //para el diagrama en si y otro para el mimico de actualización de posición.
        //Ambos estan interrelacionados (tienen las mismas llaves e id's para los elementos comunes).
        public void AddCBR(SVG newSLDSVG, SVG newPosSVG, graphPos gpSLD, graphPos gpPos, string refer)
        {
            HMIDataObject newHMIObject = FilterSVGs(newSLDSVG, newPosSVG, "tHMICBR_1I");
            HMIDataObjMngr.SetAttribValueByName(newHMIObject, "Label", "CBR1");

            HMIDataObjMngr.InsertDataObjectIntoPage(newHMIObject, newSLDSVG, newPosSVG, gpSLD, gpPos);
        }

        //Añadir el Tipo interruptor automático 2I en el editor.
        //NOTE: En el futuro probablemente puede que los tipos objetos HMI sean una tabla
        //leida en tiempo de ejecución en lugar de estar hardcoded
        //INTERNAL: El tratamiento de los ficheros SVG es una poco "especial" pues tienen que existir dos: uno dibujo común 
        //para el diagrama en si y otro para el mimico de actualización de posición.
        //Ambos estan interrelacionados (tienen las mismas llaves e id's para los elementos comunes).
        public void AddCBR2I(SVG newSLDSVG, SVG newPosSVG, graphPos gpSLD, graphPos gpPos, string refer)
        {
            HMIDataObject newHMIObject = SVGManager.AddHMIDataObject(newPosSVG, "tHMICBR_2I");
            HMIDataObjMngr.SetAttribValueByName(newHMIObject, "Label", "CBR2");
            HMIDataObjMngr.SetAttribValueByName(newHMIObject, "Color_CBROpen", refer);

            HMIDataObjMngr.InsertDataObjectIntoPage(newHMIObject, newSLDSVG, newPosSVG, gpSLD, gpPos);
        }

        //Añadir el Tipo alarma con Blink en el editor.
        //NOTE: En el futuro probablemente puede que los tipos objetos HMI sean una tabla leida en tiempo de ejecución en lugar 
        //de estar hardcoded
        //INTERNAL: El tratamiento de los ficheros SVG es una poco "especial" pues tienen que existir dos: uno dibujo común 
        //para el diagrama en si y otro para el mimico de actualización de posición.
        //Ambos estan interrelacionados (tienen las mismas llaves e id's para los elementos comunes).
        public void AddAlarmWithBlink(SVG newSLDSVG, SVG newPosSVG, graphPos gpSLD, graphPos gpPos)
        {

            HMIDataObject newHMIObject = FilterSVGs(newSLDSVG, newPosSVG, "tALARMWITHBLINK");
            if (newHMIObject == null) return;

            // The size is zeroed on both the SLD and the position placement, which leaves the
            // alarm without a fixed size.
            if (gpSLD != null) { gpSLD.sizX = 0; gpSLD.sizY = 0; }
            if (gpPos != null) { gpPos.sizX = 0; gpPos.sizY = 0; }
            HMIDataObjMngr.SetAttribValueByName(newHMIObject, "Label", "conblink");
            HMIDataObjMngr.InsertDataObjectIntoPage(newHMIObject, newSLDSVG, newPosSVG, gpSLD, gpPos);

        }

        //Añadir el Tipo alarma sin Blink en el editor.
        //NOTE: En el futuro probablemente puede que los tipos objetos HMI sean una tabla leida en tiempo de
        //ejecución en lugar de estar hardcoded
        //INTERNAL: El tratamiento de los ficheros SVG es una poco "especial" pues tienen que existir dos: 
        //uno dibujo común para el diagrama en si y otro para el mimico de actualización de posición.
        //Ambos estan interrelacionados (tienen las mismas llaves e id's para los elementos comunes).
        public void AddAlarm(SVG newSLDSVG, SVG newPosSVG, graphPos gpSLD, graphPos gpPos)
        {
            HMIDataObject newHMIObject = FilterSVGs(newSLDSVG, newPosSVG, "tALARMWITHOUTBLINK");
            if (newHMIObject == null) return;

            if (gpSLD != null) { gpSLD.sizX = 0; gpSLD.sizY = 0; }
            if (gpPos != null) { gpPos.sizX = 0; gpPos.sizY = 0; }

            HMIDataObjMngr.SetAttribValueByName(newHMIObject, "Label", "sinblink");

            HMIDataObjMngr.InsertDataObjectIntoPage(newHMIObject, newSLDSVG, newPosSVG, gpSLD, gpPos); ;
        }

        //Añadir el Tipo automatismo H en el editor.
        //NOTE: En el futuro probablemente puede que los tipos objetos HMI sean una tabla leida en tiempo de
        //ejecución en lugar de estar hardcoded
        //INTERNAL: El tratamiento de los ficheros SVG es una poco "especial" pues tienen que existir dos: uno dibujo común 
        //para el diagrama en si y otro para el mimico de actualización de posición.
        //Ambos estan interrelacionados (tienen las mismas llaves e id's para los elementos comunes).
        public void AddAutoH(SVG newSLDSVG, SVG newPosSVG, graphPos gpSLD, graphPos gpPos)
        {
            HMIDataObject newHMIObject = FilterSVGs(newSLDSVG, newPosSVG, "tAUTOMATISMOH");
            if (newHMIObject == null) return;

            // No position placement is passed, so this object is inserted only with its SLD
            // placement.
            HMIDataObjMngr.InsertDataObjectIntoPage(newHMIObject, newSLDSVG, newPosSVG, gpSLD, null);
        }
        #endregion
    }

#endregion
}
