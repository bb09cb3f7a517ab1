/*
 * Keeps an editor clipboard with two separate stores and pastes either one back into drawing
 * pages. Selected graphic items are cloned into listaObjs with their positions, and each item's
 * HMI data object is cloned into listaDataObjects, keyed by the hash code of the cloned element.
 * Pass buttons, LED blocks and LED lines are cloned into genericObj instead, with a linked page
 * kept in genericObjList. PasteItemsFromClipBoard fits the selection onto the page through
 * TestSizeAndPosition, then rebuilds each item through PutDataObjectIntoPage and
 * SituaElementoAtCanvas, or places it directly. The paste offsets persist between calls, so
 * repeated pastes at the default position are stepped down and to the right.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Text;


using Cymemex.Common.ResourceLibrary.SVG;

using Cymemex.Common.Infrastructure;

using Xceed.Wpf.Toolkit;
using Cymemex.Common.CentralError;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.ICFDataManager.Models;
using static Cymemex.Common.ICFDataManager.Models.Misc;
using Cymemex.Common.TracerScreen;
using static Cymemex.Common.ICFDataManager.Models.OnTrigger;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.Translation;
using Cymemex.Comon.XMLLibrary;

namespace CYMEMEX.DrameNia.Editor
{
    /// <summary>
    /// A UserControl, so that this.UpdateLayout can be called between placing an element and
    /// reading its canvas position for the selection group.
    /// </summary>
    public class CutCopyPaste : UserControl
    {
        /// <summary>
        /// Editor that owns the pages, the current selection, avatar building and the selection
        /// group that pasted items are added to.
        /// </summary>
        EditorConsola refEditorHMI;

        /// <summary>
        /// Clones of the copied FrameworkElements, their positions, and the top-left corner and
        /// size of the selection that paste offsets are measured from.
        /// </summary>
        ListaObjetosGraficos    listaObjs;
        /// <summary>
        /// Clone of each copied HMI data object, keyed by the GetHashCode of the clipboard element
        /// it belongs to, so paste can tell data-object items apart from plain shapes.
        /// </summary>
        Dictionary<int, object> listaDataObjects;

        /// <summary>
        /// Page type and subtype at copy time; paste copies the original scale only when the
        /// destination page has the same pair.
        /// </summary>
        PrgDef.TipoDePagina orgPageType;
        string              orgPageSubType;
        /// <summary>
        /// Special clipboard entry: a cloned PassButton2Page, a cloned LedLine or a
        /// List&lt;LedLine&gt;. It is null after a normal selection copy, which makes
        /// PasteSpecialObjectsFromClipBoard a no-op.
        /// </summary>
        object              genericObj;
        /// <summary>
        /// Holds the cloned SVG page linked to a copied pass button at index 0, and is read only
        /// when that button HasLink.
        /// </summary>
        List<object>        genericObjList;
        
        /// <summary>
        /// Next default paste position on each axis. TestSizeAndPosition uses and rewrites it, and
        /// each paste then advances it by syncStep or minPasteOffset.
        /// </summary>
        double  offsetPosXPaste;
        double  offsetPosYPaste;

        /// <summary>
        /// Default cascade step in canvas units; each copy resets both offsets to it, so the first
        /// paste at the default position lands 8 units from the page corner.
        /// </summary>
        const double minPasteOffset = 8;

        /// <summary>
        /// Starts with empty stores and zero offsets; orgPageType keeps its default until the first
        /// copy.
        /// </summary>
        public CutCopyPaste(EditorConsola editor)
        {
            refEditorHMI    = editor;
            offsetPosXPaste = 0;
            offsetPosYPaste = 0;
            genericObj      = null;
            genericObjList  = new List<object>();
            listaObjs       = new ListaObjetosGraficos();
            listaDataObjects = new Dictionary<int, object>();
        }

        /// <summary>
        /// Copies one special object for the special paste. Only PassButton2Page, LedBlock and
        /// LedLine are recognised, and any other type leaves the clipboard unchanged.
        /// </summary>
        public void CopySpecialObjects2ClipBoard(DrawingPage drPage, object el2Copy)
        {
            if (el2Copy is PassButton2Page)
            {
                PassButton2Page actPBOri = el2Copy as PassButton2Page;
                PassButton2Page currPBOri = actPBOri.GetClon();
                // Clearing here drops a linked page from an earlier copy, so index 0 can only hold
                // the page of this button.
                genericObjList.Clear();
                if (actPBOri.HasLink)
                {
                    // The linked page is looked up by its id and cloned together with its parent.
                    // The clone must be exactly one SVG; otherwise the method returns before
                    // genericObj and the origin page are updated.
                    SVG actSVG = drPage.Hmi.GetSVGByID(actPBOri.linkedPageId);
                    System.Collections.Generic.IList<DataUnit> duClone = DataOperators.CloneDataUnit(actSVG, actSVG.Parent);
                    if (duClone == null || duClone.Count != 1 || !(duClone[0] is SVG))
                        return;
                    genericObjList.Add(duClone[0]);
                }
                genericObj      = currPBOri;
                orgPageType     = drPage.pageType;
                orgPageSubType  = drPage.pageSubType;
            }
            else if (el2Copy is LedBlock)
            {
                // A block is stored as a list of cloned lines rather than as the block itself, so
                // that paste can add the lines into any destination LedBlock.
                LedBlock actBlockOri = el2Copy as LedBlock;
                List<LedLine> currLLLst = new List<LedLine>();
                for (int ii = 0; ii < actBlockOri.listItems.Count; ii++)
                    currLLLst.Add(actBlockOri.listItems[ii].GetClon());
                genericObj      = currLLLst;
                orgPageType     = drPage.pageType;
                orgPageSubType  = drPage.pageSubType;
            }
            else if (el2Copy is LedLine)
            {
                // The clone is taken at copy time so that later edits to the source line do not
                // change what gets pasted.
                LedLine actLLOri = el2Copy as LedLine;
                LedLine currLLOri = actLLOri.GetClon();
                genericObj      = currLLOri;
                orgPageType     = drPage.pageType;
                orgPageSubType  = drPage.pageSubType;
            }
        }

        /// <summary>
        /// Copies the editor's current multi-selection and does nothing when nothing is selected.
        /// clonningPos is passed on so that no-message pass buttons keep their data objects.
        /// </summary>
        public void CopySelectedItems2ClipBoard(DrawingPage drPage, bool clonningPos = false)
        {
            if (refEditorHMI.IsAnyItemSelected())
            {
                Point posGroupTopLeft   = refEditorHMI.PosGrpSeleccion;
                CopySelectedItems2ClipBoard(drPage, refEditorHMI.GetListOfSelectedElements(), refEditorHMI.GePosicionesGrupo(),
                                            posGroupTopLeft, refEditorHMI.BottomRightGrpSelection,
                                            clonningPos);
            }
        }

        /// <summary>
        /// Copies a single element as a one-item selection. Its canvas position is the group
        /// top-left, and Width/Height give the bottom-right: an element at (40,60) sized 100×20
        /// gives a corner of (140,80).
        /// </summary>
        public void CopyItem2ClipBoard(DrawingPage drPage, FrameworkElement el2Copy)
        {
            Point posGroupTopLeft   = new Point(Canvas.GetLeft(el2Copy), Canvas.GetTop(el2Copy));
            List<Point> posList     = new List<Point>();
            posList.Add(posGroupTopLeft);
            List<FrameworkElement> selElemList = new List<FrameworkElement>();
            selElemList.Add(el2Copy);
            CopySelectedItems2ClipBoard(drPage, selElemList, posList, posGroupTopLeft, new Point(posGroupTopLeft.X + el2Copy.Width, posGroupTopLeft.Y + el2Copy.Height), false);
        }

        /// <summary>
        /// Replaces the item clipboard with clones of the given elements and positions, and records
        /// the source page type. Clearing genericObj means a later special paste finds nothing.
        /// </summary>
        public void CopySelectedItems2ClipBoard(DrawingPage drPage, List<FrameworkElement> listaSelecc, List<Point> listaPos, Point TopLeftPoint, Point BottomRightPoint, bool clonningPos = false)
        {
            listaObjs.Clear();
            listaDataObjects.Clear();

            orgPageType     = drPage.pageType;
            orgPageSubType  = drPage.pageSubType;
            genericObj      = null;

            // Paste reads elements and positions by the same index ii, so listaSelecc and listaPos
            // must be in the same order.
            listaObjs.CloneListElem(listaSelecc);
            listaObjs.CloneListPos(listaPos);
            listaObjs.PosGrpSeleccion = TopLeftPoint;
            listaObjs.BottonRightSeleccion = BottomRightPoint;

            // Resets the cascade so that the first default-position paste of this copy starts at
            // (8,8) before TestSizeAndPosition adjusts it.
            offsetPosXPaste = minPasteOffset;
            offsetPosYPaste = minPasteOffset;
            for (int ii = 0; ii < listaSelecc.Count; ++ii)
            {
                // Pass buttons of the no-message kind get no data object entry unless a position
                // is being cloned. Paste then reports them as not pasted instead of rebuilding
                // them.
                if (GestionDibujos.EsBotonDeTipo(listaSelecc[ii], Constants.BotonPasoA.SINMENSAJE))
                {
                    if (!clonningPos)
                    {
                        continue;
                    }
                }
                
                // Items with a data object store a clone of it. Dictionary.Add throws if the same
                // hash code is already a key, so each clipboard element must hash uniquely.
                HMIDataObject ho = GestionDibujos.GetDataObject(listaSelecc[ii]);
                if (ho != null)
                {
                    // Syncs the label's relative position before cloning, so that paste can place
                    // the label from relPosLabel.
                    GestionDibujos.SyncLabelRelativePosition(listaSelecc[ii].Tag as ElemDibujo);
                    // The key is the hash of the clipboard clone at index ii, not of the selected
                    // element. Paste looks items up by the same clone.
                    listaDataObjects.Add(listaObjs.GetItemIdx(ii).GetHashCode(), ho.Clone());
                }
                else if (   GestionDibujos.EsDeTipo(listaSelecc[ii], Tool.GROUP) ||
                            GestionDibujos.EsDeTipo(listaSelecc[ii], Tool.IED))
                {
                    // Groups and IEDs carry no data object themselves, so the data objects of
                    // their children are collected recursively.
                    AddDataObjsFromGrp2DictSelectedItems2ClipBoard(listaSelecc[ii] as DrawingSurface, listaDataObjects);
                }
            }
        }

        /// <summary>
        /// Walks a group or IED surface. Each child with a data object stores a clone keyed by that
        /// child's hash code, and child groups or IEDs are entered recursively to any depth.
        /// </summary>
        public void AddDataObjsFromGrp2DictSelectedItems2ClipBoard(DrawingSurface drGrp_o_Ied, Dictionary<int, object> dictDataObjs)
        {
            for (int jj = 0; jj < drGrp_o_Ied.Children.Count; ++jj)
            {
                HMIDataObject ho = GestionDibujos.GetDataObject(drGrp_o_Ied.Children[jj] as FrameworkElement);
                if (ho != null)
                {
                    listaDataObjects.Add(drGrp_o_Ied.Children[jj].GetHashCode(), ho.Clone());
                }
                else
                {
                    FrameworkElement formulario = (drGrp_o_Ied.Children[jj] as FrameworkElement);
                    // Only children that are again a group or an IED are recursed into; other
                    // children without a data object are skipped.
                    if (    (GestionDibujos.EsDeTipo(formulario, Tool.GROUP) || 
                            GestionDibujos.EsDeTipo(formulario, Tool.IED)) || 
                            GestionDibujos.EsDeTipo(formulario, Tool.GROUP)
                        )
                    {
                        AddDataObjsFromGrp2DictSelectedItems2ClipBoard(drGrp_o_Ied.Children[jj] as DrawingSurface, dictDataObjs);
                    }
                }
            }
        }

        /// <summary>
        /// Pastes the special clipboard entry onto a destination object. remapeando suppresses the
        /// overwrite question for linked pass buttons and is handed to the rename dialog.
        /// </summary>
        public void PasteSpecialObjectsFromClipBoard(DrawingPage drPage, object destObj, bool remapeando)
        {
            TracerScreen.WriteLine("PasteSpecialObjectsFromClipBoard()");
            // No special copy, or no target, means there is nothing to paste.
            if (genericObj == null) return;
            if (destObj == null) return;
            TracerScreen.WriteLine("\tgenericObj={0}, destObj={1}", genericObj.GetType().ToString(), destObj.GetType().ToString());
            // An LED line or list of lines may go into a LedBlock; every other pairing needs
            // exactly the same runtime type, so a LedLine onto a PassButton2Page is ignored.
            if (genericObj is LedLine || genericObj is List<LedLine>)
            {
                if (!(destObj is LedBlock))
                {
                    if (genericObj.GetType() != destObj.GetType()) return;
                }
            }
            else
            {
                if (genericObj.GetType() != destObj.GetType()) return;
            }

            if (genericObj is PassButton2Page)
            {
                PassButton2Page actPBOri = genericObj as PassButton2Page;
                PassButton2Page actPBEnd = destObj as PassButton2Page;
                // Buttons of different kinds are left untouched. Only the with-page kind does any
                // work, but the page is marked modified for any matching kind.
                if (actPBOri.ButType == actPBEnd.ButType)
                {
                    switch (actPBOri.ButType)
                    {
                        case Constants.BotonPasoA.CONPAGINA:
                            // A destination button that already links a page is overwritten only
                            // after the user confirms, unless a remap is in progress.
                            if (actPBEnd.HasLink && !remapeando)
                            {
                                MessageBoxResult result = Xceed.Wpf.Toolkit.MessageBox.Show(Application.Current.MainWindow, 
                                                        UITextLookupConverter.Traduccion("QueryOverwriteData"), 
                                                        "",
                                                        MessageBoxButton.YesNo, 
                                                        MessageBoxImage.Question);
                                if (result != MessageBoxResult.Yes)
                                {
                                    return;
                                }
                            }
                            // These hold the names used inside the linked page before the paste,
                            // and the old-to-new mapping that the rename dialog fills in.
                            List<string>                    origPosRefNames;
                            List<string>                    origPBTutRefNames;
                            SubStationSignalRefList         imagesList;
                            SubStationSignalRefList         PBTutoList;
                            Dictionary<string, string>      remapedNamesDict;
                            // With a linked page, the position and button references in the stored
                            // SVG copy are collected. Without one, empty lists are used so the
                            // dialog still asks for a name.
                            if (actPBOri.HasLink)
                            {
                                SVG srcLinkedSVG = ((SVG) genericObjList[0]);
                                PosMngr.PreparePositionOrButtonRemaping(srcLinkedSVG, out imagesList, out PBTutoList);
                                origPosRefNames = imagesList.GetAllUsedNames();
                                origPBTutRefNames = PBTutoList.GetAllUsedNames();
                            }
                            else 
                            {
                                imagesList = new SubStationSignalRefList();
                                PBTutoList = new SubStationSignalRefList();
                                origPosRefNames = new List<string>();
                                origPBTutRefNames = new List<string>();
                            }
                            remapedNamesDict = new Dictionary<string, string>();
                            // The dialog fills remapedNamesDict and gives the new button name.
                            // Cancelling leaves the destination button unchanged.
                            ClonePositionOrButtonWin windowRenamer = new ClonePositionOrButtonWin(refEditorHMI,
                                                                     null, actPBOri.Text, null,
                                                                     origPosRefNames, 
                                                                     origPBTutRefNames, 
                                                                     remapedNamesDict, remapeando);
                            bool? result2 = windowRenamer.ShowDialog();
                            if (result2 != true) return;
                            // The destination's existing button is deleted before its text, label
                            // and options are replaced by those of the source.
                            refEditorHMI.DeleteThisButton(actPBEnd);
                            actPBEnd.Text = windowRenamer.name;
                            TracerScreen.WriteLine("===============");
                            TracerScreen.WriteLine("destPB.Text={0}", actPBEnd.Text);
                            TracerScreen.WriteLine("===============");
                            actPBEnd.bindingLabel.Text = windowRenamer.name;
                            actPBEnd.SetPassButtonOption(actPBOri.GetPassButtonOption());
                            actPBEnd.IsEditionInitialized = true;
                            if (actPBOri.HasLink)
                            {
                                SVG srcLinkedSVG = ((SVG) genericObjList[0]);
                                // The stored copy is cloned again for every paste, so each
                                // destination button gets its own page and the clipboard copy
                                // stays reusable.
                                System.Collections.Generic.IList<DataUnit> duClone = DataOperators.CloneDataUnit(srcLinkedSVG, srcLinkedSVG.Parent);
                                if (duClone == null || duClone.Count != 1 || !(duClone[0] is SVG))
                                    return;
                                // The link id and remapping are applied only if the cloned page
                                // was inserted into the page's SVG group.
                                if (Misc.Insert(duClone[0] as SVG, drPage.SVGsGroup))
                                {
                                    actPBEnd.linkedPageId = (duClone[0] as SVG).Id;
                                    // The new page takes the button's name, loses its description
                                    // and has its internal references renamed through
                                    // remapedNamesDict.
                                    SVG linkedSVGPage = refEditorHMI.GetActivePage().Hmi.GetSVGByID(actPBEnd.linkedPageId);
                                    if( linkedSVGPage != null)
                                    {
                                        linkedSVGPage.PageName  = actPBEnd.Text;
                                        linkedSVGPage.PageDesc  = null;
                                        bool resp3 = PosMngr.PositionOrButtonRemaping(linkedSVGPage, 
                                                                    imagesList, PBTutoList,
                                                                    remapedNamesDict);
                                    }
                                    actPBEnd.SetIconOn();
                                }
                            }
                            break;
                        default:
                            break;
                    }
                    drPage.isModified = true;
                }
            }
            else if (genericObj is List<LedLine>)
            {
                // Each line in the list is cloned again, attached to the destination block and
                // page, and given a new id. The block must first be able to make room for all of
                // them.
                if (destObj is LedBlock)
                {
                    List<LedLine> origLedLines  = genericObj as List<LedLine>;
                    LedBlock destPB             = destObj as LedBlock;
                    // If the block page cannot adapt its blocks to hold origLedLines.Count more
                    // elements, nothing is added.
                    if (!destPB.homeLedsBlockPage.AdaptBlocks2NewElements(destPB, origLedLines.Count))
                    {
                        return;
                    }
                    for (int ii = 0; ii < origLedLines.Count; ii++)
                    {
                        // A fresh clone per line keeps the clipboard list unchanged, so the same
                        // block copy can be pasted again.
                        LedLine currLedLine = origLedLines[ii].GetClon();
                        currLedLine.homeLedsBlock       = destPB;
                        currLedLine.homeLedsBlockPage   = destPB.homeLedsBlockPage;
                        // The line's data object is reparented to the block's HMI data object
                        // before UpdateID, so that the new id is built under the destination
                        // block.
                        currLedLine.dataObject.Parent   = destPB.relHMIDataObject;
                        if (currLedLine.dataObject != null)
                            currLedLine.dataObject.UpdateID();
                        // The block is resized only when the line was actually added.
                        if (destPB.AddElement(currLedLine))
                            destPB.AdaptBlock2NumberOfElements();
                    }
                    // A block that now holds lines is made visible, and the page composition is
                    // recalculated once after all additions.
                    if (!destPB.IsEmpty)
                        destPB.Show = true;
                    destPB.homeLedsBlockPage.AdjustComposition();
                    drPage.isModified = true;
                    // Returning here keeps the single-LedLine branch below from running for a list
                    // paste.
                    return;
                }
            }
            if (genericObj is LedLine)
            {
                LedLine actLLOri = genericObj as LedLine;
                // Cloning on each paste keeps the clipboard line reusable.
                LedLine currLLOri = actLLOri.GetClon();
                if (destObj is LedLine)
                {
                    // Pasting onto an existing line always asks before overwriting, whatever
                    // remapeando says.
                    MessageBoxResult result = Xceed.Wpf.Toolkit.MessageBox.Show(Application.Current.MainWindow,  
                                                                UITextLookupConverter.Traduccion("QueryOverwriteData"), 
                                                                "",
                                                                MessageBoxButton.YesNo, 
                                                                MessageBoxImage.Question);
                    if (result != MessageBoxResult.Yes)
                    {
                        return;
                    }
                    // The destination keeps its position in its block but takes the text, data
                    // item and data object of the clone. That data object is moved under the
                    // destination's block and given a new id.
                    LedLine actLLEnd            = destObj as LedLine;
                    actLLEnd.Text               = currLLOri.Text;
                    actLLEnd.dataItem           = currLLOri.dataItem;
                    actLLEnd.dataObject         = currLLOri.dataObject;
                    actLLEnd.dataObject.Parent  = actLLEnd.homeLedsBlock.relHMIDataObject;
                    if (actLLEnd.dataObject != null)
                        actLLEnd.dataObject.UpdateID();
                    // The lines of the destination block are compacted after the overwrite.
                    actLLEnd.homeLedsBlock.CompactLedLines();
                    drPage.isModified = true;
                }
                else if (destObj is LedBlock)
                {
                    // Pasting a single line into a block follows the same steps as the list paste
                    // with a count of 1, but the line's home block and page are set before the
                    // room check.
                    LedBlock actBlockEnd = destObj as LedBlock;
                    currLLOri.homeLedsBlock = actBlockEnd;
                    currLLOri.homeLedsBlockPage = actBlockEnd.homeLedsBlockPage;
                    if (!actBlockEnd.homeLedsBlockPage.AdaptBlocks2NewElements(actBlockEnd, 1))
                    {
                        return;
                    }
                    currLLOri.dataObject.Parent = actBlockEnd.relHMIDataObject;
                    if (currLLOri.dataObject != null)
                        currLLOri.dataObject.UpdateID();
                    if (actBlockEnd.AddElement(currLLOri))
                        actBlockEnd.AdaptBlock2NumberOfElements();
                    if (!actBlockEnd.IsEmpty) actBlockEnd.Show = true;
                    actBlockEnd.homeLedsBlockPage.AdjustComposition();
                    drPage.isModified = true;
                }
            }
        }

        /// <summary>
        /// Pastes the item clipboard into the given page through its SVG.
        /// </summary>
        public void PasteItemsFromClipBoard(DrawingPage drPage, Point p_sup_izq, bool clonnigPosition = false, string idClonningPos = "")
        {
            PasteItemsFromClipBoard(drPage.Svg, p_sup_izq, clonnigPosition, idClonningPos);
        }

        /// <summary>
        /// Pastes the item clipboard at p_sup_izq; (0,0) means the cascading default position. The
        /// destination DrawingPage is taken from the SVG's linkedDrPage, and its selection is
        /// cleared so that only pasted items end up selected.
        /// </summary>
        public void PasteItemsFromClipBoard(SVG drPageSVG, Point p_sup_izq, bool clonnigPosition = false, string idClonningPos = "")
        {
            double inStep = 1, outStep = 1;
            DrawingPage newPage = null;
            if (drPageSVG.linkedDrPage is DrawingPage)
            {
                newPage = drPageSVG.linkedDrPage as DrawingPage;
                refEditorHMI.RemoveAllSelections(newPage);
                // outStep is the destination page's grid step, and inStep stays 1 unless text is
                // pasted.
                outStep = newPage.Step;
            }

            int itemsCount = 0;
            if (listaObjs.numElementos < 1) return;
            // The first text item found sets the input step to the active block page's text step;
            // one text item is enough.
            for (int ii = 0; ii < listaObjs.numElementos; ii++)
            {
                if (listaObjs.GetItemIdx(ii) is ExtendedTextBlock)
                {
                    inStep = newPage.parentTabPage.homeBlockContainer.ActiveBlockPage.SettingRanges.textStep;
                    break;
                }
            }

            // GetSyncStep combines both steps into the grid used to snap the paste point and,
            // later, to advance the cascade.
            double syncStep = CYMEMEX_Utils.GetSyncStep(outStep, inStep);
            // A selection that cannot fit the page cancels the whole paste before anything is
            // placed.
            if (!TestSizeAndPosition(new Size(drPageSVG.Width, drPageSVG.Height), listaObjs, ref p_sup_izq, syncStep, clonnigPosition)) return;
            StringBuilder errorMsg = new StringBuilder();
            errorMsg.Append(UITextLookupConverter.Traduccion("MsgObjects") + ":\n");
            bool errorDetected = false;
            // Each clipboard item is rebuilt by kind. Items that cannot be pasted are added to
            // errorMsg, and the rest continue.
            for (int ii = 0; ii < listaObjs.numElementos; ii++)
            {
                ElemDibujo actEl = null;
                // No-message pass buttons are only pasted when cloning a position; otherwise their
                // description and text are reported and they are skipped.
                if (GestionDibujos.EsBotonDeTipo(listaObjs.GetItemIdx(ii), Constants.BotonPasoA.SINMENSAJE) && !clonnigPosition)
                {
                    ElemDibujo btnData = listaObjs.GetItemIdx(ii).Tag as ElemDibujo;
                    HMIDataObject btnHo = GestionDibujos.GetDataObject(btnData.elem);
                    errorMsg.Append(HMIDataObjMngr.GetDesc(btnHo));
                    errorMsg.Append(" ");
                    errorMsg.Append((btnData.elem as PassButton2Page).Text);
                    errorMsg.Append("\n");
                    errorDetected = true;
                    continue;
                }
                object actDataObj;
                // An item is a data-object item when its clone's hash was stored at copy time;
                // everything else falls through to the plain shape branches.
                int hashCurrObj = listaObjs.GetItemIdx(ii).GetHashCode();
                if (listaDataObjects.TryGetValue(hashCurrObj, out actDataObj))
                {
                    // Returns null when the destination page subtype does not allow or show the
                    // stereotype and no position is being cloned.
                    actEl = PutDataObjectIntoPage(actDataObj as HMIDataObject, newPage, ii, ref itemsCount, p_sup_izq, clonnigPosition, idClonningPos);
                    // The copied scale is reapplied only when source and destination share both
                    // page type and subtype.
                    if (    newPage.pageType == orgPageType &&
                            String.Compare(newPage.pageSubType, orgPageSubType) == 0)
                    {
                        FrameworkElement origEl = listaObjs.GetItemIdx(ii);
                        if (    origEl.Tag != null && 
                                origEl.Tag is ElemDibujo && 
                                actEl != null)
                        {
                            GestionDibujos.SetScale2FrameWorkElement( actEl.elem, (origEl.Tag as ElemDibujo).escalaX, (origEl.Tag as ElemDibujo).escalaY);
                        }
                    }
                    
                    // The error line names the object, plus the name of its owning SVG when that
                    // SVG is not the active page's.
                    if (actEl == null)
                    {
                        ElemDibujo data = listaObjs.GetItemIdx(ii).Tag as ElemDibujo;
                        HMIDataObject ho = GestionDibujos.GetDataObject(data.elem);
                        string tmp = HMIDataObjMngr.GetDesc(ho);
                        errorMsg.Append(tmp);
                        errorMsg.Append(" ");
                        if (ho.Parent is SVG)
                        {
                            if (refEditorHMI.GetActivePage().Svg != ho.Parent as SVG)
                                errorMsg.Append((ho.Parent as SVG).Name);
                        }
                        errorMsg.Append("\n");
                        errorDetected = true;
                    }
                }
                else if (listaObjs.GetItemIdx(ii) is AnyGraphFigure)
                {
                    AnyGraphFigure origElem = listaObjs.GetItemIdx(ii) as AnyGraphFigure;
                    // A figure is redrawn from its definition with the page background, the active
                    // block page's stroke colour and its monochrome setting, and then given the
                    // original scale.
                    actEl = new ElemDibujo(refEditorHMI,
                                            (origElem.Tag as ElemDibujo).tipo_elem,
                                            newPage.drSurface.DrawNewAnyGraphFigure(origElem.DefFigure,
                                                                                    newPage.drSurface.Background,
                                                                                    CYMEMEX_HMI_Converters.GetBrushFromString(refEditorHMI.superBlockPagesList.ActiveBlockPage.GetListAvailableColors(PrgConst.ListColor.stroke, 0)),
                                                                                    refEditorHMI.superBlockPagesList.ActiveBlockPage.IsMonoChrome)
                                            );
                    (actEl.elem as AnyGraphFigure).Scale = origElem.Scale;
                    actEl.escala = origElem.Scale;
                    // Plain shapes go through SituaElementoAtCanvas with no data object, which
                    // only adds them to the surface, positions them and registers undo.
                    SituaElementoAtCanvas(ref actEl, ref itemsCount, null, newPage, listaObjs.GetPosItemIdx(ii), p_sup_izq, false);
                }
                else if (listaObjs.GetItemIdx(ii) is Rectangle)
                {
                    // Rectangles, ellipses, lines, images, text and paths are each rebuilt as a
                    // new element of the matching tool and take the properties of the clipboard
                    // element.
                    actEl = new ElemDibujo(refEditorHMI, Tool.RECTANGLE, new Rectangle());
                    Rectangle origRectElem = listaObjs.GetItemIdx(ii) as Rectangle;
                    CYMEMEX_Misc.CloneRectangle(origRectElem, actEl.elem as Rectangle, true);
                    SituaElementoAtCanvas(ref actEl, ref itemsCount, null, newPage, listaObjs.GetPosItemIdx(ii), p_sup_izq, false);
                }
                else if (listaObjs.GetItemIdx(ii) is Ellipse)
                {
                    actEl = new ElemDibujo(refEditorHMI, Tool.ELLIPSE, new Ellipse());
                    Ellipse origElipseElem = listaObjs.GetItemIdx(ii) as Ellipse;
                    CYMEMEX_Misc.CloneEllipse(origElipseElem, actEl.elem as Ellipse);
                    SituaElementoAtCanvas(ref actEl, ref itemsCount, null, newPage, listaObjs.GetPosItemIdx(ii), p_sup_izq, false);
                }
                else if (listaObjs.GetItemIdx(ii) is Line)
                {
                    actEl = new ElemDibujo(refEditorHMI, Tool.LINE, new Line());
                    Line origLineaElem = listaObjs.GetItemIdx(ii) as Line;
                    CYMEMEX_Misc.CloneLine(origLineaElem, actEl.elem as Line, true);
                    SituaElementoAtCanvas(ref actEl, ref itemsCount, null, newPage, listaObjs.GetPosItemIdx(ii), p_sup_izq, false);
                }
                else if (listaObjs.GetItemIdx(ii) is System.Windows.Controls.Image)
                {
                    actEl = new ElemDibujo(refEditorHMI, Tool.IMAGE, new System.Windows.Controls.Image());
                    System.Windows.Controls.Image origImageElem = listaObjs.GetItemIdx(ii) as System.Windows.Controls.Image;
                    CYMEMEX_Misc.CloneImage(origImageElem, actEl.elem as System.Windows.Controls.Image);
                    // Images also take the original X and Y scale.
                    GestionDibujos.UpdateScale(actEl, GestionDibujos.GetScaleX(origImageElem), GestionDibujos.GetScaleY(origImageElem), false);
                    SituaElementoAtCanvas(ref actEl, ref itemsCount, null, newPage, listaObjs.GetPosItemIdx(ii), p_sup_izq, false);
                }
                else if (listaObjs.GetItemIdx(ii) is ExtendedTextBlock)
                {
                    actEl = new ElemDibujo(refEditorHMI, Tool.TEXT, new ExtendedTextBlock());
                    ExtendedTextBlock origTextElem = listaObjs.GetItemIdx(ii) as ExtendedTextBlock;
                    CYMEMEX_Misc.CloneTextBlock(origTextElem, actEl.elem as ExtendedTextBlock);
                    // When the font family name contains the Terminus name and the element is not
                    // a data object, WPF Display text formatting is set on the copy.
                    if (origTextElem.FontFamily.Source.Contains("Terminus (TTF) for Windows"))
                    {
                        if (!(listaObjs.GetItemIdx(ii).Tag as ElemDibujo).isDataObject)
                        {
                            TextOptions.SetTextFormattingMode(actEl.elem, TextFormattingMode.Display);
                        }
                    }
                    SituaElementoAtCanvas(ref actEl, ref itemsCount, null, newPage, listaObjs.GetPosItemIdx(ii), p_sup_izq, false);
                }
                else if (listaObjs.GetItemIdx(ii) is Path)
                {
                    actEl = new ElemDibujo(refEditorHMI, Tool.FREE_LINE, new Path());
                    Path origPathElem = listaObjs.GetItemIdx(ii) as Path;
                    CYMEMEX_Misc.ClonePath(origPathElem, actEl.elem as Path, true);
                    SituaElementoAtCanvas(ref actEl, ref itemsCount, null, newPage, listaObjs.GetPosItemIdx(ii), p_sup_izq, false);
                }
                else if (   listaObjs.IsGroup(ii)
                        ||  listaObjs.IsIed(ii))
                {
                    // Groups and IEDs are deep-cloned into a new DrawingSurface using the active
                    // block page and the destination background.
                    if (listaObjs.IsGroup(ii))
                        actEl = new ElemDibujo(refEditorHMI, Tool.GROUP, new DrawingSurface());
                    else if (listaObjs.IsIed(ii))
                        actEl = new ElemDibujo(refEditorHMI, Tool.IED, new DrawingSurface());

                    DrawingSurface origElem = listaObjs.GetItemIdx(ii) as DrawingSurface;
                    CYMEMEX_Misc.CloneDrawingSurface(   refEditorHMI, refEditorHMI.superBlockPagesList.ActiveBlockPage,
                                                    origElem,
                                                    (actEl.elem as DrawingSurface),
                                                    newPage.drSurface.Background);

                    // The group is placed directly and not through SituaElementoAtCanvas.
                    refEditorHMI.CustomizeFrameworkElementAccesories(newPage.pageType, actEl.elem, true);

                    Point posElec = listaObjs.GetPosItemIdx(ii);
                    newPage.drSurface.Children.Add(actEl.elem);
                    newPage.drSurface.SetAtHighZIndex(actEl.elem);
                    // offsetPosXPaste equals the snapped paste point at this moment, because
                    // TestSizeAndPosition ends by storing it. An element 30 units right of the
                    // group corner, pasted at X=200, therefore lands at 230.
                    newPage.SetLeft(actEl.elem, posElec.X - listaObjs.PosGrpSeleccion.X + offsetPosXPaste);
                    newPage.SetTop(actEl.elem, posElec.Y - listaObjs.PosGrpSeleccion.Y + offsetPosYPaste);
                    Panel.SetZIndex(actEl.elem, HMIDataObjMngr.GetZIndex(actEl.dataObject));
                    // The undo entry index is ii+1, the position of this item in the clipboard.
                    newPage.undoObject.InsertInUnDoRedoForInsert(actEl.elem, ii + 1, clonnigPosition, true);
                    // The layout is updated so that Canvas.GetLeft/GetTop return the new position
                    // when the element joins the selection group.
                    this.UpdateLayout();
                    refEditorHMI.AddItem2SelectionGroup(newPage.drSurface, actEl.elem, Canvas.GetLeft(actEl.elem), Canvas.GetTop(actEl.elem));
                }
            }
            // All skipped items are reported in one message, together with the destination page
            // subtype.
            if (errorDetected)
            {
                errorMsg.Append(UITextLookupConverter.Traduccion("MsgElemsNotPasted") + " " +
                                UITextLookupConverter.Traduccion(newPage.pageSubType) + "\n");
                System.Windows.MessageBox.Show(errorMsg.ToString());
            }
            // Advances the cascade for the next default paste. With syncStep 1 and a paste at
            // (8,8), the next one starts at (16,16).
            if (syncStep != 1)
            {
                offsetPosXPaste     += syncStep;
                offsetPosYPaste     += syncStep;
            }
            else
            {
                offsetPosXPaste += minPasteOffset;
                offsetPosYPaste += minPasteOffset;
            }
            
            // Marks the page modified even when errors were reported.
            newPage.isModified = true;
        }

        /// <summary>
        /// Decides whether a data-object item may be pasted into drPage and, if it may, builds its
        /// drawing through SituaElementoAtCanvas. idxInsertedElem is shared across the whole paste
        /// for undo numbering.
        /// </summary>
        private ElemDibujo PutDataObjectIntoPage(HMIDataObject ElementDataObj, DrawingPage drPage, int idxObj, ref int idxInsertedElem,
                                                 Point p_sup_izq, bool clonnigPosition, string idClonningPos)
        {
            ElemDibujo orig = listaObjs.GetItemIdx(idxObj).Tag as ElemDibujo;

            // The stereotype must be both allowed and visible for the destination subtype; cloning
            // a position skips both checks.
            if ((HMIDataObjMngr.IsStereotypeAllowed(refEditorHMI.superBlockPagesList.ActiveBlockPage.GetPageSupHMIObjects(),
                                                    ElementDataObj.Stereotype,
                                                    drPage.pageSubType) &&
                HMIDataObjMngr.IsStereotypeVisible(refEditorHMI.superBlockPagesList.ActiveBlockPage.GetPageSupHMIObjects(),
                                                    ElementDataObj.Stereotype,
                                                    drPage.pageSubType))
                ||
                clonnigPosition)
            {
                // A template ElemDibujo carries the original's info, label, clipboard element and
                // data object into SituaElementoAtCanvas. There it acts as the matrix whose look
                // is copied onto the rebuilt avatar.
                ElemDibujo actElementDrawing = new ElemDibujo(refEditorHMI, Tool.HMI_DATA_OBJECT, null);
                GestionDibujos.CloneInfoFrom(actElementDrawing, orig);
                actElementDrawing.elemLabel.CloneInfoFrom(orig.elemLabel);
                actElementDrawing.elem = listaObjs.GetItemIdx(idxObj);
                actElementDrawing.dataObject = orig.dataObject;
                // Element is passed by ref and is replaced by the newly built avatar, so
                // actElementDrawing refers to the pasted element afterwards.
                SituaElementoAtCanvas(ref actElementDrawing, ref idxInsertedElem, ElementDataObj, drPage, listaObjs.GetPosItemIdx(idxObj), p_sup_izq,
                                     clonnigPosition, idClonningPos);
                // When both the original and the new element have position settings, the
                // on-position and on-SLD flags are copied and the visibility is refreshed to
                // match.
                if (    actElementDrawing.positionConf != null && 
                        orig.positionConf != null)
                {
                    actElementDrawing.positionConf.OnPosition = orig.positionConf.OnPosition;
                    actElementDrawing.positionConf.OnSLD = orig.positionConf.OnSLD;
                    PosMngr.UpdateVisibility(drPage, actElementDrawing, actElementDrawing.positionConf.OnSLD, actElementDrawing.positionConf.OnPosition, true);
                }
                return actElementDrawing;
            }
            else return null;
        }

        /// <summary>
        /// Places one pasted element on drPage. With a data object it builds a new avatar, or
        /// reuses the object for a clone, and copies the matrix's look. Without one it just adds
        /// Element to the surface. Either way it selects the element, sets up its position link and
        /// records undo.
        /// </summary>
        private void SituaElementoAtCanvas(ref ElemDibujo Element, ref int idxInsertedElem,
                                           HMIDataObject ElementDataObj, DrawingPage drPage,
                                           Point PosElem, Point p_sup_izq,
                                           bool clonnigPosition = false, string idClonningPos = "")
        {
            HMIDataObject actHMIDataObject = null;

            string orgObjIdToReplace = "";
            // Offset of the paste point from the copied group's top-left. With the group at
            // (100,50), an element at (130,70) and a paste at (200,200), the element goes to
            // (230,220).
            double offsetX = p_sup_izq.X - listaObjs.PosGrpSeleccion.X;
            double offsetY = p_sup_izq.Y - listaObjs.PosGrpSeleccion.Y;

            // An object definition with fixedX or fixedY keeps the copied coordinate on that axis;
            // in the example, fixedY would give (230,70).
            HMIDataObjectDef dataObjectDef = GestionDibujos.GetDataObjectDef(Element);
            if (dataObjectDef != null)
            {
                if (dataObjectDef.fixedX)
                {
                    offsetX = 0;
                }
                if (dataObjectDef.fixedY)
                {
                    offsetY = 0;
                }
            }


            Point pointAtCanvas         = new Point(PosElem.X + offsetX, PosElem.Y + offsetY);
            List<ElemDibujo> insElement = null;
            if (ElementDataObj != null)
            {
                ElemDibujo matrizElement = Element;
                // Position cloning reuses the identity of the original object instead of making an
                // independent copy.
                if (clonnigPosition)
                {
                    orgObjIdToReplace = ElementDataObj.Id;
                    // A no-message button gets a new pass-button data unit in the page SVG, and
                    // its linked-id attribute is made read-only. Other objects are looked up by
                    // their original id in the SVG given by idClonningPos.
                    if (GestionDibujos.EsBotonDeTipo(Element.elem, Constants.BotonPasoA.SINMENSAJE))
                    {
                        actHMIDataObject = (HMIDataObject) DataOperators.AddDataUnit(drPage.Svg, HMIDataObject.TAG_POSPASSBUTTON);
                        Attrib id2page = (DataOperators.EvaluateRefAttribToShow(Constants.TagAttrib_linkedID, actHMIDataObject) as Attrib);
                        if (id2page != null)
                            id2page._valKind = Constants.READ_ONLY_ATTRIB;
                    }
                    else actHMIDataObject = HMIDataObjMngr.GetHMIDataObjectWithThisID(drPage.Hmi.GetSVGByID(idClonningPos), orgObjIdToReplace);
                }
                else
                {
                    // A normal paste clones the data object into the page SVG. If its constraints
                    // fail, the method returns before the element is placed, selected or added to
                    // undo.
                    HMIDataObjMngr.GetCloneFromHMIDataObj(ElementDataObj, out actHMIDataObject);
                    actHMIDataObject.Parent = drPage.Svg;
                    if (!actHMIDataObject.CheckConstraints()) return;
                    HMIDataObjMngr.AddHDO2Svg(actHMIDataObject, drPage.Svg);
                    actHMIDataObject.UpdateID();
                }
                // The avatar replaces Element; matrizElement still refers to the clipboard
                // template whose appearance is copied below.
                Element = refEditorHMI.BuildHMIDataObjectAvatar(drPage, actHMIDataObject, null, pointAtCanvas);
                // The button is pointed at the SVG identified by idClonningPos and takes its name,
                // id and a reference to it relative to the page's IED, then is resized to its new
                // text.
                if (GestionDibujos.EsBotonDeTipo(Element.elem, Constants.BotonPasoA.SINMENSAJE))
                {
                    PassButton2Page actPB   = Element.elem as PassButton2Page;
                    SVG refSVG              = drPage.Hmi.GetSVGByID(idClonningPos);
                    actPB.Text              = refSVG.Name;
                    actPB.linkedPageId      = refSVG.Id;
                    string refPage2Use      = DataOperators.GetReferenceToElement(refSVG, drPage.Svg.getIED());

                    Element.dataObject.SetAttribValueByName(Constants.TagAttrib_linkedID, refPage2Use);
                    actPB.UpdateLayout();
                    actPB.SetSize();
                }
                // The rebuilt avatar takes colours, line geometry, rectangle and ellipse
                // properties from the template, since building the avatar does not carry them
                // over.
                if (Element.elem is ExtendedTextBlock)
                {
                    (Element.elem as ExtendedTextBlock).Background = (matrizElement.elem as ExtendedTextBlock).Background;
                    Element.elemLabel.Background = (matrizElement.elem as ExtendedTextBlock).Background;
                    (Element.elem as ExtendedTextBlock).Foreground = (matrizElement.elem as ExtendedTextBlock).Foreground;
                    Element.elemLabel.Foreground = (matrizElement.elem as ExtendedTextBlock).Foreground;
                }
                // The line's second endpoint is taken from the matrix, then shifted by the X1/Y1
                // move between matrix and target, so the direction vector is kept.
                if (Element.elem is Line)
                {
                    // With the reference line (10,10)-(50,30) and the target starting at (110,60),
                    // the shift is (100,50) and the second endpoint becomes (150,80).
                    Line actLineTarget = Element.elem as Line, actLineRef = matrizElement.elem as Line;
                    Point relvec = new Point(actLineRef.X2 - actLineRef.X1, actLineRef.Y2 - actLineRef.Y1);
                    actLineTarget.X2 = actLineRef.X1 + relvec.X;
                    actLineTarget.Y2 = actLineRef.Y1 + relvec.Y;
                    Point offv = new Point(actLineTarget.X1 - actLineRef.X1, actLineTarget.Y1 - actLineRef.Y1);
                    actLineTarget.X2 += offv.X;
                    actLineTarget.Y2 += offv.Y;
                }
                if (Element.elem is Rectangle)
                {
                    Rectangle actRectRef = matrizElement.elem as Rectangle;
                    CYMEMEX_Misc.CloneRectangle(actRectRef, Element.elem as Rectangle, true);
                }
                if (Element.elem is Ellipse)
                {
                    Ellipse actEllipseRef = matrizElement.elem as Ellipse;
                    CYMEMEX_Misc.CloneEllipse(actEllipseRef, Element.elem as Ellipse);
                }
                // Bindings are created only after all appearance changes.
                refEditorHMI.CreateElementAvatarBindings(actHMIDataObject, Element, clonnigPosition);
                #region fixLabelRecolocation
                if (matrizElement != null)
                {
                    if (ElementDataObj.Stereotype != null)
                    {
                        String stereotype = ElementDataObj.Stereotype;
                        // For all other stereotypes the label is placed at the element position
                        // minus the template's relative label offset, and takes its colours.
                        // Measures, counters, settings and texts keep the label placement from the
                        // avatar.
                        if (stereotype != HMIDataObject.TAG_MEASURE    &&
                            stereotype != HMIDataObject.TAG_COUNTERS   &&
                            stereotype != HMIDataObject.TAG_SETTINGS   &&
                            stereotype != HMIDataObject.TAG_TEXTS)
                        {
                            GestionDibujos.SetLabelAtPosition(Element, pointAtCanvas.X - matrizElement.elemLabel.relPosLabel.X,
                                                                       pointAtCanvas.Y - matrizElement.elemLabel.relPosLabel.Y);
                            Element.elemLabel.Background = matrizElement.elemLabel.Background;
                            Element.elemLabel.Foreground = matrizElement.elemLabel.Foreground;
                        }
                    }
                }
                #endregion
                Element.elem.UpdateLayout();
            }
            else
            {
                // Without a data object there is nothing to build, so a missing element or missing
                // visual simply ends the call.
                if (Element == null)
                {
                    return;
                }
                if (Element.elem == null)
                {
                    return;
                }

                // A plain shape is added on top of the surface at the computed point, then its
                // z-index is set from its data object and page-type accessories are added.
                drPage.drSurface.Children.Add(Element.elem);
                drPage.drSurface.SetAtHighZIndex(Element.elem);
                drPage.SetLeft(Element.elem, pointAtCanvas.X);
                drPage.SetTop(Element.elem, pointAtCanvas.Y);
                Panel.SetZIndex(Element.elem, HMIDataObjMngr.GetZIndex(Element.dataObject));
                refEditorHMI.CustomizeFrameworkElementAccesories(drPage.pageType, Element.elem, true);
            }
            // The layout is updated so the selection group reads the element's final canvas
            // position.
            this.UpdateLayout();
            refEditorHMI.AddItem2SelectionGroup(drPage.drSurface, Element.elem, Canvas.GetLeft(Element.elem), Canvas.GetTop(Element.elem));
            GestionDibujos.UpdateView(Element);
            insElement = null;
            // On a position page, the element is tied to this page's SVG and also inserted into
            // the linked SLDs. Those insertions are returned for undo.
            if (drPage.isPosition)
            {
                if (Element.positionConf == null)
                    Element.positionConf = new PositionElementInfo(drPage.Svg, Element);
                else
                    Element.positionConf.positionPage = drPage.Svg;
                insElement = PosMngr.InsertElementAtLinkedSLDs(refEditorHMI, drPage, Element, null,
                                                                new Point(pointAtCanvas.X, pointAtCanvas.Y));
                refEditorHMI.CustomizeFrameworkElementAccesories(drPage.pageType, Element.elem, true);
            }
            else
            {
                // Outside position pages, only position cloning keeps a position link, which
                // points at the SVG given by idClonningPos; a normal paste drops any link.
                if (clonnigPosition)
                {
                    SVG refSVG          = drPage.Hmi.GetSVGByID(idClonningPos);
                    if (GestionDibujos.EsBotonDeTipo(Element.elem, Constants.BotonPasoA.SINMENSAJE))
                    {
                        // A no-message button gets a fresh position record with itself as the only
                        // linked drawing element.
                        Element.positionConf = new PositionElementInfo(refSVG, (ElemDibujo)null, false, true, 1.0);
                        Element.positionConf.lnkElemDib.Add(Element);
                    }
                    else
                    {
                        // Other elements get a position record built from the base drawing element
                        // that the replaced object id refers to. They stay hidden, label included,
                        // while the record is not on the SLD.
                        ElementoBaseDibujo refBaseObj       = HMIDataObjMngr.GetElementoBaseDibujoByRefOBJ(refSVG, orgObjIdToReplace);
                        Element.positionConf                = DrawingPageMngr.CreatePositionElementInfo(refSVG, refBaseObj);
                        if (Element.linkedEBD != null)
                            Element.positionConf.lnkElemBaseDib.Add(Element.linkedEBD);
                        Element.positionConf.lnkElemDib.Add(Element);

                        if (Element != null)
                        {
                            if (Element.positionConf != null)
                                if (!Element.positionConf.OnSLD)
                                {
                                    Element.elem.Visibility = Visibility.Hidden;
                                    Element.elemLabel.Visibility = Visibility.Hidden;
                                }
                            if (ElementDataObj != null)
                                refEditorHMI.UpdateViewOfObjectElement(Element, ElementDataObj.isFullyConfig);
                        }
                    }
                }
                else
                    Element.positionConf = null;
            }
            // The undo entries of linked-SLD copies come first, each with the next index, and the
            // element itself follows. idxInsertedElem is shared by ref, so the numbering runs
            // through the whole paste.
            if (insElement != null)
            {
                for (int jj = 0; jj < insElement.Count; ++jj, ++idxInsertedElem)
                    drPage.undoObject.InsertInUnDoRedoForInsert(insElement[jj].elem, 1 + idxInsertedElem, false);
            }
            drPage.undoObject.InsertInUnDoRedoForInsert(Element.elem, 1 + idxInsertedElem, clonnigPosition);
            idxInsertedElem++;
        }

        /// <summary>
        /// Snaps the paste point to elemsStep and makes sure the selection fits within pageSize. At
        /// a default position it may wrap an axis back to 0; returns false and tells the user when
        /// an explicit position does not fit.
        /// </summary>
        private bool TestSizeAndPosition(Size pageSize, ListaObjetosGraficos listaObjs2Test, ref Point p_sup_izq, double elemsStep,
                                         bool clonnigPosition)
        {
            bool posCurScr = false;

            // (0,0) is taken as "no position given", and the cascade offsets are used as the paste
            // point instead.
            if (p_sup_izq.X == 0 && p_sup_izq.Y == 0)
            {
                p_sup_izq.X = offsetPosXPaste;
                p_sup_izq.Y = offsetPosYPaste;
                posCurScr   = true;
            }
            p_sup_izq.X = CYMEMEX_Utils.Adjust2Step(p_sup_izq.X, elemsStep);
            p_sup_izq.Y = CYMEMEX_Utils.Adjust2Step(p_sup_izq.Y, elemsStep);
            // A default-position paste gets one chance to wrap; the second pass through the loop
            // takes the else branch.
            while ((p_sup_izq.X + listaObjs2Test.SizListSeleccion.Width > pageSize.Width) ||
                (p_sup_izq.Y + listaObjs2Test.SizListSeleccion.Height > pageSize.Height))
            {
                // The overflowing axis restarts at 0 with an offset of 8, or 0 if even 8 would
                // overflow. For a 300-wide selection at X=520 on an 800-wide page: 820>800, so X
                // becomes 0 and the loop exits because 300 fits.
                if (posCurScr)
                {
                    if (p_sup_izq.X + listaObjs2Test.SizListSeleccion.Width > pageSize.Width)
                    {
                        p_sup_izq.X         = 0;
                        offsetPosXPaste     = minPasteOffset;
                    }
                    if (p_sup_izq.Y + listaObjs2Test.SizListSeleccion.Height > pageSize.Height)
                    {
                        p_sup_izq.Y         = 0;
                        offsetPosYPaste     = minPasteOffset;
                    }
                    if (p_sup_izq.X + listaObjs2Test.SizListSeleccion.Width + offsetPosXPaste > pageSize.Width)
                        offsetPosXPaste = 0;
                    if (p_sup_izq.Y + listaObjs2Test.SizListSeleccion.Height + offsetPosYPaste > pageSize.Height)
                        offsetPosYPaste = 0;
                    posCurScr = false;
                }
                else
                {
                    // When cloning a position, a selection that does not fit is placed at (0,0)
                    // instead of being rejected.
                    if (clonnigPosition)
                    {
                        p_sup_izq.X = 0.0;
                        p_sup_izq.Y = 0.0;
                        break;
                    }
                    // Otherwise a developer warning is logged and the user is told the objects are
                    // out of bounds and the operation is cancelled.
                    CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.WARNING, CentralConsoleAndErrorManager.ErrorDetails.DataAccess, 
                        "PasteItemsFromClipBoard: Selection W:" + listaObjs2Test.SizListSeleccion.Width.ToString() + " H:" + pageSize.Height.ToString());
                    Xceed.Wpf.Toolkit.MessageBox.Show(Application.Current.MainWindow, 
                                UITextLookupConverter.Traduccion("MsgObjectsOutOfBoundaries") +
                                Constants.NewLineString + 
                                UITextLookupConverter.Traduccion("MsgOperationCancelled"),
                                "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
            }
            // The snapped point becomes the current offset. In the example X is 0 here, and the
            // caller then raises it to 8 for the next paste.
            offsetPosXPaste = p_sup_izq.X;
            offsetPosYPaste = p_sup_izq.Y;
            return true;
        }

        /// <summary>
        /// True only when the special clipboard holds a pass button of the with-page kind; other
        /// button kinds do not count.
        /// </summary>
        public bool IsAnyLedButtonCopied()
        {
            if (genericObj != null)
                if (genericObj is PassButton2Page)
                {
                    PassButton2Page actPB = (genericObj as PassButton2Page);
                    if (actPB.ButType == Constants.BotonPasoA.CONPAGINA)
                        return true;
                }
            return false;
        }

        /// <summary>
        /// A block copy is recognised by the special entry being a List&lt;LedLine&gt;.
        /// </summary>
        public bool IsAnyLedBlockCopied()
        {
            if (genericObj != null)
                if (genericObj is List<LedLine>)
                    return true;
            return false;
        }

        /// <summary>
        /// True only for a single copied line, not for a copied block.
        /// </summary>
        public bool IsAnyLedLineCopied()
        {
            if (genericObj != null)
                if (genericObj is LedLine)
                    return true;
            return false;
        }

        /// <summary>
        /// Counts only copied data objects, including those collected from inside groups; plain
        /// shapes and groups themselves are not counted.
        /// </summary>
        public int GetNumberOfObjectsCopied()
        {
            return listaDataObjects.Count;
        }
    }
}
