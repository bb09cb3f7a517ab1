/*
 * Keeps a drawing element on a position page and its copies on linked SLD pages in step, in both
 * the WPF surfaces and the SVG model. A single PositionElementInfo ties them together: refElemDib
 * and refElemBaseDib hold the element on the position page, lnkElemDib and lnkElemBaseDib hold the
 * copies, and the visibility, colour and delete methods walk those fields. Pages are linked by two
 * ID lists, linkedPosList on an SLD SVG and linkingPagesList on a position SVG, which the add and
 * remove helpers update. Many paths branch on DrawingPageMngr.IsSVGLoaded: open pages are changed
 * through their WPF children, and the others only through SVG objects.
 * ClonePositionsWithDataMapping copies a whole position into another diagram and rewrites its
 * signal references with SplitRef, GetAllIEDsAndUsedIEDs and ReplaceIEDRefs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO.Packaging;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Xml.Serialization;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ResourceLibrary.Translation;
using Cymemex.Common.ResourceLibrary;
using Xceed.Wpf.Toolkit;
using Cymemex.Common.ResourceLibrary.SVG;
using Cymemex.Common.CentralError;
using System.Windows.Media;
using Cymemex.Common.TracerScreen;
using static Cymemex.Common.ICFDataManager.Operators.DataOperators;

namespace CYMEMEX.DrameNia.Editor
{
    /// <summary>
    /// Has no fields; its static methods keep their state in the pages, SVGs and
    /// PositionElementInfo objects they are given.
    /// </summary>
    public static class PosMngr
    {
        /// <summary>
        /// Reports whether ed takes part in a position link. An element with positionConf set
        /// counts as linked, except when it is the position's own reference element (refElemDib)
        /// and lnkElemDib is empty. A copy on an SLD page returns true even when the lists are
        /// empty, and no positionConf gives false.
        /// </summary>
        public static bool HasLinkedElements(ElemDibujo ed)
        {
            PositionElementInfo posInfo = ed.positionConf;
            if (posInfo != null)
            {
                if (posInfo.refElemDib == ed)
                {
                    if (posInfo.lnkElemDib.Count == 0)
                        return false;
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Asks the user, over the main window, whether to go on when linked elements will be
        /// deleted; the text is two translated strings joined by a new line. Only a Yes answer
        /// returns true, so a No or any other result gives false.
        /// </summary>
        public static bool GetLinkedElemsDeleteConfirmation()
        {
            MessageBoxResult resultadoAccion = Xceed.Wpf.Toolkit.MessageBox.Show(Application.Current.MainWindow, UITextLookupConverter.Traduccion("MsgLinkedElemsWillBeRemoved") + Constants.NewLineString + UITextLookupConverter.Traduccion("QueryContinue"), "", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (resultadoAccion == MessageBoxResult.Yes)
                return true;
            else
                return false;
        }
        /// <summary>
        /// Scans the peer page's surface children in order and returns the first one whose Tag is
        /// an ElemDibujo sharing the very same PositionElementInfo instance (reference equality,
        /// not equal contents). It returns null when nothing matches, and children with other tags
        /// are passed over.
        /// </summary>
        public static ElemDibujo GetPeerElement(DrawingPage peerPage, PositionElementInfo commonElemDibujoPosConf)
        {
            for (int i = 0; i < peerPage.drSurface.Children.Count; i++)
            {
                if ((peerPage.drSurface.Children[i] as FrameworkElement).Tag is ElemDibujo)
                {
                    ElemDibujo peerDib = (peerPage.drSurface.Children[i] as FrameworkElement).Tag as ElemDibujo;
                    if (peerDib.positionConf == commonElemDibujoPosConf)
                        return peerDib;
                }
            }
            return null;
        }
        /// <summary>
        /// Finds, in the position SVG, the ElementoBaseDibujo that corresponds to miEBD. objId is
        /// split into an owner reference and an object description. The owner names the position
        /// SVG, looked up through the HMI of the element's home SVG, and the description finds the
        /// base element there. parentSVG is set on the result so callers can reach its page. When
        /// the split gives no owner, null is returned. miEBD.linkedElemDibujo must be an
        /// ElemDibujo.
        /// </summary>
        public static ElementoBaseDibujo GetLinkedElementoBaseDibujoInPos(ElementoBaseDibujo miEBD)
        {
            string ownerRef = "";
            string objDesc = "";
            CYMEMEX_HMI_Misc.SplitHMIDOReference(miEBD.objId, ref ownerRef, ref objDesc);
            if (!string.IsNullOrEmpty(ownerRef))
            {
                SVG posSVG = (miEBD.linkedElemDibujo as ElemDibujo).homeSVG.getHMI().GetSVGByID(ownerRef);
                ElementoBaseDibujo peerEBDInPos = HMIDataObjMngr.GetElementoBaseDibujoByRefOBJ(posSVG, objDesc);
                peerEBDInPos.parentSVG = posSVG;
                return peerEBDInPos;
            }
            return null;
        }
        /// <summary>
        /// Re-applies visibility for the two sides of a position link. A side is re-applied when
        /// its stored flag on posInfo differs from the passed value, or when forceChange is set.
        /// The value written comes from posInfo.OnSLD and posInfo.OnPosition, not from the
        /// parameters, which serve here as the change test. Afterwards the flags are stored on the
        /// reference SVG element, and the position page's drawing page, if present, is marked
        /// modified. posInfo must not be null.
        /// </summary>
        public static void UpdateVisibility(DrawingPage drPage, ElemDibujo eDib, bool visibleAtSLD, bool visibleAtPos, bool forceChange = false)
        {
            PositionElementInfo posInfo = eDib.positionConf;
            if (posInfo.OnSLD != visibleAtSLD || forceChange)
                ChangeVisibility2ObjectAtLinkedPages(posInfo);
            if (posInfo.OnPosition != visibleAtPos || forceChange)
                ChangeVisibility2ObjectAtPosition(posInfo);
            //update visibility params at SVG
            UpdateElementoBaseVisibilityParamsAtSVG(posInfo.refElemBaseDib, posInfo.OnSLD, posInfo.OnPosition);
            if (posInfo.positionPage != null)
                if (posInfo.positionPage.linkedDrPage != null)
                    (posInfo.positionPage.linkedDrPage as DrawingPage).isModified = true;
        }
        /// <summary>
        /// Applies the stored flag that belongs to the page kind: OnPosition on a position page,
        /// OnSLD otherwise. Elements without a position config, and background elements (per
        /// SVGManager.isBackGround on linkedEBD), are left as they are.
        /// </summary>
        public static void UpdateElemDibujoVisibilityAtDrawingPage(DrawingPage drPage, ElemDibujo eDib)
        {
            PositionElementInfo posInfo = eDib.positionConf;
            if (posInfo != null)
            {
                if (!SVGManager.isBackGround(eDib.linkedEBD))
                {
                    if (drPage.isPosition)
                        UpdateElemDibujoVisibility(eDib, posInfo.OnPosition);
                    else
                        UpdateElemDibujoVisibility(eDib, posInfo.OnSLD);
                }
            }
        }
        /// <summary>
        /// false maps to Collapsed rather than Hidden, so the element also gives up its layout
        /// space. GestionDibujos.ChangeVisibility makes the change itself.
        /// </summary>
        public static void UpdateElemDibujoVisibility(ElemDibujo eDib, bool visibility)
        {
            if (visibility)
                GestionDibujos.ChangeVisibility(eDib, Visibility.Visible);
            else
                GestionDibujos.ChangeVisibility(eDib, Visibility.Collapsed);
        }
        /// <summary>
        /// Writes the flags into the SVG model as the lowercase strings "true" and "false". A null
        /// element is ignored, so callers can pass a missing refElemBaseDib.
        /// </summary>
        public static void UpdateElementoBaseVisibilityParamsAtSVG(ElementoBaseDibujo eDib, bool onSLD, bool onPos)
        {
            if (eDib == null)
                return;
            if (onSLD) eDib.onSLD = "true";
            else eDib.onSLD = "false";
            if (onPos) eDib.onPos = "true";
            else eDib.onPos = "false";
        }
        /// <summary>
        /// Sets the SVG visibility attribute to "visible" or "collapse". Unlike the method above
        /// there is no null test, so callers skip null entries themselves.
        /// </summary>
        public static void UpdateElementoBaseDibujoVisibilityAtSVG(ElementoBaseDibujo eDib, bool visibility)
        {
            if (visibility) eDib._visibility = "visible";
            else eDib._visibility = "collapse";
        }
        /// <summary>
        /// Pushes OnSLD to the copies on linked pages: first to the SVG elements in lnkElemBaseDib,
        /// then to the WPF elements in lnkElemDib. The two lists are walked independently, so
        /// differing lengths do no harm, and null entries are skipped in both.
        /// </summary>
        public static void ChangeVisibility2ObjectAtLinkedPages(PositionElementInfo posInfo)
        {
            for (int i = 0; i < posInfo.lnkElemBaseDib.Count; i++)
            {
                if (posInfo.lnkElemBaseDib[i] != null)
                    UpdateElementoBaseDibujoVisibilityAtSVG(posInfo.lnkElemBaseDib[i], posInfo.OnSLD);
            }
            for (int i = 0; i < posInfo.lnkElemDib.Count; i++)
            {
                if (posInfo.lnkElemDib[i] != null)
                    UpdateElemDibujoVisibility(posInfo.lnkElemDib[i], posInfo.OnSLD);
            }
        }
        /// <summary>
        /// Pushes OnPosition to the reference element on the position page: to its SVG element and
        /// to its WPF element, each only when present.
        /// </summary>
        public static void ChangeVisibility2ObjectAtPosition(PositionElementInfo posInfo)
        {
            if (posInfo.refElemBaseDib != null)
                UpdateElementoBaseDibujoVisibilityAtSVG(posInfo.refElemBaseDib, posInfo.OnPosition);
            if (posInfo.refElemDib != null)
                UpdateElemDibujoVisibility(posInfo.refElemDib, posInfo.OnPosition);
        }
        /// <summary>
        /// Removes the counterparts of a positioned element from other pages and returns the
        /// removed ElemDibujo objects. For each removal, three values are appended to the caller's
        /// lists at the same index: its z-index, its real index among the surface children, and the
        /// surface it came from. An undo can then put it back where it was. Which counterparts go
        /// depends on drPage: from a position page, the linked copies on SLD pages; from an SLD
        /// page, the reference element on the position page.
        /// </summary>
        public static List<ElemDibujo> DeleteLinkedObjectsFromWPF(DrawingPage drPage, PositionElementInfo posInfo, List<int> idxZList, List<int> idxOrgChildList, List<DrawingSurface> dsList)
        {
            List<ElemDibujo> lstRet = new List<ElemDibujo>();
            if (drPage.isPosition)
            {
                // Position page: each linked SVG element is visited. Where one has a WPF element,
                // that element is removed from its page, and the SVG element is then dropped from
                // its parent SVG list.
                for (int j = 0; j < posInfo.lnkElemBaseDib.Count; j++)
                {
                    if (posInfo.lnkElemBaseDib[j] != null)
                    {
                        if (posInfo.lnkElemBaseDib[j].linkedElemDibujo != null)
                        {
                            // Z-index and child index are read before DeleteObjectFromDrawingPage,
                            // because neither can be read back once the element leaves the
                            // surface. The sibling page's undo object gets RemoveCommand for the
                            // element before it goes.
                            int zIndex = Panel.GetZIndex((posInfo.lnkElemBaseDib[j].linkedElemDibujo as ElemDibujo).elem);
                            int orgIndex = CYMEMEX_Misc.GetChildRealIndex((posInfo.lnkElemBaseDib[j].parentSVG.linkedDrPage as DrawingPage).drSurface, (posInfo.lnkElemBaseDib[j].linkedElemDibujo as ElemDibujo).elem);
                            DrawingPage siblingDrPage = posInfo.lnkElemBaseDib[j].parentSVG.linkedDrPage as DrawingPage;
                            if (siblingDrPage != null)
                            {
                                siblingDrPage.undoObject.RemoveCommand(posInfo.lnkElemBaseDib[j].linkedElemDibujo as ElemDibujo);
                            }
                            DeleteObjectFromDrawingPage(posInfo.lnkElemBaseDib[j].linkedElemDibujo as ElemDibujo, posInfo.lnkElemBaseDib[j].parentSVG.linkedDrPage as DrawingPage);
                            lstRet.Add(posInfo.lnkElemBaseDib[j].linkedElemDibujo as ElemDibujo);
                            idxZList.Add(zIndex);
                            idxOrgChildList.Add(orgIndex);
                            dsList.Add((posInfo.lnkElemBaseDib[j].parentSVG.linkedDrPage as DrawingPage).drSurface);
                        }
                    }
                    // The SVG element is removed whether or not it had a WPF element. A null entry
                    // or a missing parentSVG is reported as a developer error, and the loop goes
                    // on.
                    if (posInfo.lnkElemBaseDib[j] != null && posInfo.lnkElemBaseDib[j].parentSVG != null)
                        posInfo.lnkElemBaseDib[j].parentSVG.svgListElements.Remove(posInfo.lnkElemBaseDib[j]);
                    else
                        CentralConsoleAndErrorManager.AddErrorDeveloper(
                                   CentralConsoleAndErrorManager.ErrorType.Error,
                                   CentralConsoleAndErrorManager.ErrorDetails.ShowErrorDialog,
                                   "posInfo.lnkElemBaseDib[j] or posInfo.lnkElemBaseDib[j].parentSVG null");
                }
            }
            // SLD page: the reference element on the position page is removed, then its SVG
            // element and its data object.
            if (!drPage.isPosition)
            {
                SVG drPageSvgTemporal = null;
                if (posInfo.refElemDib != null)
                {
                    if (posInfo.positionPage != null && posInfo.positionPage.linkedDrPage is DrawingPage)
                    {
                        // When the position SVG is not loaded, it is activated in the active block
                        // page and the thread pauses for half a second before the indexes below
                        // are read from its drawing surface.
                        if (!DrawingPageMngr.IsSVGLoaded(posInfo.refElemDib.mainEditor, (posInfo.positionPage.linkedDrPage as DrawingPage).Svg.Id))
                        {
                            drPageSvgTemporal = posInfo.refElemDib.mainEditor.GetActivePage().Svg;

                            SVG positionSVG = posInfo.refElemDib.mainEditor.GetActivePage().Hmi.GetSVGByID(posInfo.positionPage.Id);
                            posInfo.refElemDib.mainEditor.FuncActivatePageinBlock(posInfo.refElemDib.mainEditor.GetActiveBlockPage(), positionSVG, null);
                            Thread.Sleep(500);
                        }
                    }
                    // Same bookkeeping as in the position branch; the surface recorded is the one
                    // of the position page's drawing page.
                    int zIndex = Panel.GetZIndex(posInfo.refElemDib.elem);
                    int orgIndex = CYMEMEX_Misc.GetChildRealIndex((posInfo.positionPage.linkedDrPage as DrawingPage).drSurface, posInfo.refElemDib.elem);
                    DeleteObjectFromDrawingPage(posInfo.refElemDib, posInfo.positionPage.linkedDrPage as DrawingPage);
                    lstRet.Add(posInfo.refElemDib);
                    idxZList.Add(zIndex);
                    idxOrgChildList.Add(orgIndex);
                    dsList.Add((posInfo.positionPage.linkedDrPage as DrawingPage).drSurface);
                }
                if (posInfo.refElemBaseDib != null)
                {
                    // The data object whose ID equals the reference element's objId is taken out
                    // of the position SVG, when found, before the base element itself is removed
                    // from svgListElements, so neither is left behind in the position SVG.
                    HMIDataObject linkedDataObj = HMIDataObjMngr.GetHMIDataObjectWithThisID(posInfo.positionPage, posInfo.refElemBaseDib.objId);
                    if (linkedDataObj != null)
                        HMIDataObjMngr.RemoveHDOFromSvg(linkedDataObj, posInfo.positionPage);
                    posInfo.positionPage.svgListElements.Remove(posInfo.refElemBaseDib);
                    // mark the position page as modified
                    if (posInfo.positionPage.linkedDrPage != null)
                        if (posInfo.positionPage.linkedDrPage is DrawingPage)
                        {
                            (posInfo.positionPage.linkedDrPage as DrawingPage).isModified = true;
                            (posInfo.positionPage.linkedDrPage as DrawingPage).Svg.linkingPagesList.Clear(); // WARNING: ANY ADDITIONAL REMARK MUST BE DONE BEFORE THIS
                        }
                }
            }
            return lstRet;
        }
        /// <summary>
        /// Hides the label, indicator and side image through GestionDibujos first, then removes
        /// only the main elem from the surface. The ElemDibujo object stays intact, so callers can
        /// return it for undo as DeleteLinkedObjectsFromWPF does.
        /// </summary>
        public static void DeleteObjectFromDrawingPage(ElemDibujo edb, DrawingPage drPage)
        {
            GestionDibujos.ShowLabel(edb, false);
            GestionDibujos.ShowIndicator(edb, false);
            GestionDibujos.ShowSideImage(edb, false);
            drPage.drSurface.Children.Remove(edb.elem);
        }
        /// <summary>
        /// Recolours the text of a TextBlock element and of its position counterparts. mibr starts
        /// as Purple and is replaced by GetBrush. When the colour string cannot be parsed, the
        /// method returns with nothing changed.
        /// </summary>
        public static void UpdateTextColors(DrawingPage drPage, ElemDibujo eDib, string color, Constants.ColorOpts colorOp, bool flgUndoRedo)
        {
            PositionElementInfo posInfo = eDib.positionConf;
            Brush mibr = Brushes.Purple;
            if (!CYMEMEX_HMI_Parse.GetBrush(color, ref mibr))
                return;

            // Only Background and Foreground change anything. Other ColorOpts values, such as
            // Both, fall to the default and leave the text as it is.
            switch (colorOp)
            {
                case Constants.ColorOpts.Background:
                    // Without a position config, only this element changes. Otherwise the
                    // reference element is recoloured directly when the position SVG is loaded and
                    // refElemDib exists; if not, the colour goes into the stored SVG through
                    // UpdateColorInRemoteElements. Each linked copy is then recoloured, and its
                    // page is marked modified.
                    if (posInfo == null)
                        (eDib.elem as TextBlock).Background = mibr;
                    else
                    {
                        if (DrawingPageMngr.IsSVGLoaded(eDib.mainEditor, posInfo.positionPage.Id) && posInfo.refElemDib != null)
                        {
                            (posInfo.refElemDib.elem as TextBlock).Background = mibr;
                            (posInfo.refElemDib.elem as TextBlock).UpdateLayout();
                        }
                        else
                            UpdateColorInRemoteElements(eDib.mainEditor, eDib.linkedEBD, color, Constants.ColorOpts.Background.ToString());
                        for (int i = 0; i < posInfo.lnkElemDib.Count; i++)
                        {
                            (posInfo.lnkElemDib[i].elem as TextBlock).Background = mibr;
                            (posInfo.lnkElemDib[i].elem as TextBlock).UpdateLayout();
                            (posInfo.lnkElemDib[i].homeSVG.linkedDrPage as DrawingPage).isModified = true;
                        }
                    }
                    break;
                // Mirror of the Background case, setting Foreground instead.
                case Constants.ColorOpts.Foreground:
                    if (posInfo == null)
                        (eDib.elem as TextBlock).Foreground = mibr;
                    else
                    {
                        if (DrawingPageMngr.IsSVGLoaded(eDib.mainEditor, posInfo.positionPage.Id) && posInfo.refElemDib != null)
                        {
                            (posInfo.refElemDib.elem as TextBlock).Foreground = mibr;
                            (posInfo.refElemDib.elem as TextBlock).UpdateLayout();
                        }
                        else
                            UpdateColorInRemoteElements(eDib.mainEditor, eDib.linkedEBD, color, Constants.ColorOpts.Foreground.ToString());
                        for (int i = 0; i < posInfo.lnkElemDib.Count; i++)
                        {
                            (posInfo.lnkElemDib[i].elem as TextBlock).Foreground = mibr;
                            (posInfo.lnkElemDib[i].elem as TextBlock).UpdateLayout();
                            (posInfo.lnkElemDib[i].homeSVG.linkedDrPage as DrawingPage).isModified = true;
                        }
                    }
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Recolours the label of an element and of its position counterparts, following the same
        /// three-way pattern as UpdateTextColors but on elemLabel. For a busbar data object, the
        /// colour is first sent to the busbar label references on the SLD's linked position pages.
        /// Here the reference element's page is marked modified as well.
        /// </summary>
        public static void UpdateLabelColors(DrawingPage drPage, ElemDibujo eDib, string color, Constants.ColorOpts colorOp, bool flgUndoRedo)
        {
            PositionElementInfo posInfo = eDib.positionConf;
            Brush mibr = Brushes.Purple;
            if (!CYMEMEX_HMI_Parse.GetBrush(color, ref mibr))
                return;
            // The busbar step uses a reference string built from the element's data object and its
            // home SVG's IED, which UpdateBusBarLabelColorsAtLinkedPages hands to
            // SVGManager.GetHDOFromSVG together with the linked-ID attribute name.
            if (GestionDibujos.IsBusBarDataObject(eDib.elem))
            {
                HMIDataObject miLabelNameHdo = eDib.dataObject;
                string busbarLabelNameRef = DataOperators.GetReferenceToElement(miLabelNameHdo, eDib.homeSVG.getIED());
                UpdateBusBarLabelColorsAtLinkedPages(eDib.mainEditor, drPage.Svg, busbarLabelNameRef, color, colorOp);
            }
            switch (colorOp)
            {
                case Constants.ColorOpts.Background:
                    if (posInfo == null)
                        eDib.elemLabel.Background = mibr;
                    else
                    {
                        // When the position page is not loaded, the label colour is written into
                        // its SVG through the peer base element that
                        // GetLinkedElementoBaseDibujoInPos finds.
                        if (DrawingPageMngr.IsSVGLoaded(eDib.mainEditor, posInfo.positionPage.Id) && posInfo.refElemDib != null)
                        {
                            posInfo.refElemDib.elemLabel.Background = mibr;
                            posInfo.refElemDib.elemLabel.UpdateLayout();
                            (posInfo.refElemDib.homeSVG.linkedDrPage as DrawingPage).isModified = true;
                        }
                        else
                        {
                            ElementoBaseDibujo peerEBDInPos = PosMngr.GetLinkedElementoBaseDibujoInPos(eDib.linkedEBD);
                            SVGManager.SetColorInLabelSVG(peerEBDInPos, color, Constants.ColorOpts.Background.ToString());
                        }
                        for (int i = 0; i < posInfo.lnkElemDib.Count; i++)
                        {
                            posInfo.lnkElemDib[i].elemLabel.Background = mibr;
                            posInfo.lnkElemDib[i].elemLabel.UpdateLayout();
                            (posInfo.lnkElemDib[i].homeSVG.linkedDrPage as DrawingPage).isModified = true;
                        }
                    }
                    break;
                // Mirror of the Background case, setting Foreground on the labels instead.
                case Constants.ColorOpts.Foreground:
                    if (posInfo == null)
                        eDib.elemLabel.Foreground = mibr;
                    else
                    {
                        if (DrawingPageMngr.IsSVGLoaded(eDib.mainEditor, posInfo.positionPage.Id) && posInfo.refElemDib != null)
                        {
                            posInfo.refElemDib.elemLabel.Foreground = mibr;
                            posInfo.refElemDib.elemLabel.UpdateLayout();
                            (posInfo.refElemDib.homeSVG.linkedDrPage as DrawingPage).isModified = true;
                        }
                        else
                        {
                            ElementoBaseDibujo peerEBDInPos = PosMngr.GetLinkedElementoBaseDibujoInPos(eDib.linkedEBD);
                            SVGManager.SetColorInLabelSVG(peerEBDInPos, color, Constants.ColorOpts.Foreground.ToString());
                        }
                        for (int i = 0; i < posInfo.lnkElemDib.Count; i++)
                        {
                            posInfo.lnkElemDib[i].elemLabel.Foreground = mibr;
                            posInfo.lnkElemDib[i].elemLabel.UpdateLayout();
                            (posInfo.lnkElemDib[i].homeSVG.linkedDrPage as DrawingPage).isModified = true;
                        }
                    }
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Sets busbar label colours on the position pages listed in drPageSVG.linkedPosList. A
        /// null SVG, an empty reference or an empty colour is reported as a developer error and
        /// changes nothing. A missing linkedPosList just returns.
        /// </summary>
        public static void UpdateBusBarLabelColorsAtLinkedPages(EditorConsola ec, SVG drPageSVG, string ref2Obj, string color, Constants.ColorOpts colorOp)
        {
            if (drPageSVG == null || string.IsNullOrEmpty(ref2Obj) || string.IsNullOrEmpty(color))
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(
                    CentralConsoleAndErrorManager.ErrorType.Error,
                    CentralConsoleAndErrorManager.ErrorDetails.ShowErrorDialog,
                    "UpdateBusBarLabelColorsAtLinkedPages. unsupported option <" + colorOp.ToString() + ">");
                return;
            }
            try
            {
                if (drPageSVG.linkedPosList == null)
                    return;
                // For each listed position ID whose SVG exists, GetHDOFromSVG is asked for
                // tBUSBARREF data objects by the linked-ID attribute and ref2Obj. IDs without an
                // SVG are skipped.
                for (int i = 0; i < drPageSVG.linkedPosList.Count; i++)
                {
                    SVG lpSVG = drPageSVG.getHMI().GetSVGByID(drPageSVG.linkedPosList[i]);
                    if (lpSVG == null)
                        continue;
                    List<HMIDataObject> lstlinkLabelNameDO = SVGManager.GetHDOFromSVG(lpSVG, "tBUSBARREF", Constants.TagAttrib_linkedID, ref2Obj);
                    for (int j = 0; j < lstlinkLabelNameDO.Count(); j++)
                    {
                        ElementoBaseDibujo peerEBD = HMIDataObjMngr.GetElementoBaseDibujoByRefOBJ(lpSVG, lstlinkLabelNameDO[j].Id);
                        // The WPF label is recoloured only when that position page is loaded. The
                        // SVG lineElement label colour, converted with StringColor2StringSVG, is
                        // set whenever the peer base element is found, so unloaded pages keep the
                        // change in their SVG.
                        switch (colorOp)
                        {
                            case Constants.ColorOpts.Background:
                                if (DrawingPageMngr.IsSVGLoaded(ec, drPageSVG.linkedPosList[i]))
                                    GestionDibujos.SetLabelColorBk(lstlinkLabelNameDO[j].linkedElemDib as ElemDibujo, CYMEMEX_HMI_Converters.GetBrushFromString(color));
                                if (peerEBD != null)
                                    (peerEBD as lineElement).label_bgcolor = CYMEMEX_HMI_Converters.StringColor2StringSVG(color);
                                break;

                            case Constants.ColorOpts.Foreground:
                                if (DrawingPageMngr.IsSVGLoaded(ec, drPageSVG.linkedPosList[i]))
                                    GestionDibujos.SetLabelColorFg(lstlinkLabelNameDO[j].linkedElemDib as ElemDibujo, CYMEMEX_HMI_Converters.GetBrushFromString(color));
                                if (peerEBD != null)
                                    (peerEBD as lineElement).label_fgcolor = CYMEMEX_HMI_Converters.StringColor2StringSVG(color);
                                break;

                            // Values other than Background and Foreground report an error for each
                            // data object and change nothing.
                            default:
                                CentralConsoleAndErrorManager.AddErrorDeveloper(
                                    CentralConsoleAndErrorManager.ErrorType.Error,
                                    CentralConsoleAndErrorManager.ErrorDetails.ShowErrorDialog,
                                    "UpdateBusBarLabelColorsAtLinkedPages. unsupported option <" + colorOp.ToString() + ">");
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception stops the walk, and pages handled before it keep their new colours.
                CentralConsoleAndErrorManager.AddErrorDeveloper(
                    CentralConsoleAndErrorManager.ErrorType.Error,
                    CentralConsoleAndErrorManager.ErrorDetails.ShowErrorDialog,
                    "UpdateBusBarLabelColorsAtLinkedPages. Exception:" + ex.Message);
            }
        }
        /// <summary>
        /// Spreads a colour from a local element to elements on other pages whose attributes bind
        /// to it. The binding string is the IED reference of the home SVG with its last character
        /// dropped, then a dot, the data object's ID and a percent sign. For a reference of %A.B%
        /// and ID 7, it is %A.B.7%. The whole HMI tree is scanned for Attrib values equal to that
        /// string. Each match whose parent is a data object has its base element recoloured in the
        /// SVG and, when it has a WPF element, in WPF too.
        /// </summary>
        public static void SetColorsInLinkedElements(object miObjElemDib, object objValue, string info)
        {
            // Calls with anything other than an ElementoBaseDibujo and a string colour do nothing.
            if (miObjElemDib is ElementoBaseDibujo && objValue is string)
            {
                try
                {
                    ElementoBaseDibujo localEBD = miObjElemDib as ElementoBaseDibujo;
                    SVG localSVG = (localEBD.linkedElemDibujo as ElemDibujo).homeSVG;
                    IED localIED = localSVG.getIED();
                    string localIEDRef = DataOperators.GetReferenceToElement(localSVG, localIED);
                    string remoteAtribBindStr = localIEDRef.Substring(0, localIEDRef.Length - 1) + "." + (localEBD.linkedElemDibujo as ElemDibujo).dataObject.Id + "%";
                    Attrib[] lstAttribs = localSVG.getHMI().GetAllChildrenDeep().Where(child => child is Attrib).Cast<Attrib>().Where(attrib => attrib._value == remoteAtribBindStr).ToArray();
                    for (int i = 0; i < lstAttribs.Count(); i++)
                    {
                        if (lstAttribs[i].Parent is HMIDataObject)
                        {
                            SVG remoteSVG = ((lstAttribs[i].Parent as HMIDataObject).Parent as SVG);
                            ElementoBaseDibujo remoteEBD = HMIDataObjMngr.GetElementoBaseDibujoByRefOBJ(remoteSVG, (lstAttribs[i].Parent as HMIDataObject).Id);
                            SVGManager.SetColorInSVG(remoteEBD, objValue, info);
                            if (remoteEBD.linkedElemDibujo != null)
                                SetColorInWPF(remoteEBD.linkedElemDibujo, objValue, info);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Failures are reported as fatal developer errors, and matches processed
                    // before the failure keep their colour.
                    CentralConsoleAndErrorManager.AddErrorDeveloper(
                        CentralConsoleAndErrorManager.ErrorType.Error,
                        CentralConsoleAndErrorManager.ErrorDetails.FatalError,
                        "SetColorsInLinkedElements - Exception : " + ex.Message);
                }
            }
        }
        /// <summary>
        /// Writes a colour into the stored SVG of the position page that owns a local element, but
        /// only while that page is not loaded. When the page is loaded, UpdateTextColors recolours
        /// it through WPF instead. The owner page comes from splitting objId. An objId without an
        /// owner part, a value that is not an ElementoBaseDibujo, or a colour that is not a string
        /// leaves everything unchanged.
        /// </summary>
        public static void UpdateColorInRemoteElements(EditorConsola ed, object miObjElemDib, object objValue, string info, bool force = false)
        {
            string ownerRef = "";
            string objDesc = "";
            if (miObjElemDib is ElementoBaseDibujo && objValue is string)
            {
                ElementoBaseDibujo localEBD = miObjElemDib as ElementoBaseDibujo;
                CYMEMEX_HMI_Misc.SplitHMIDOReference(localEBD.objId, ref ownerRef, ref objDesc);
                if (!string.IsNullOrEmpty(ownerRef))
                {
                    SVG remotePosPage = (localEBD.linkedElemDibujo as ElemDibujo).homeSVG.getHMI().GetSVGByID(ownerRef);
                    if (!DrawingPageMngr.IsSVGLoaded(ed, remotePosPage.PageId))
                    {
                        ElementoBaseDibujo remoteEBD = HMIDataObjMngr.GetElementoBaseDibujoByRefOBJ(remotePosPage, objDesc);
                        if (remoteEBD != null)
                            SVGManager.SetColorInSVG(remoteEBD, objValue, info);
                    }

                }
            }
        }
        /// <summary>
        /// Applies a colour string to a WPF shape, choosing the properties by shape type and by
        /// info, which is compared case-sensitively with the ColorOpts names. A Line takes the
        /// colour as Stroke whatever info says. Rectangle and Ellipse map Foreground to Stroke and
        /// Background to Fill, and ExtendedTextBlock maps them to its Foreground and Background;
        /// Both sets the pair. Other element types are left unchanged.
        /// </summary>
        public static void SetColorInWPF(object miObjElemDib, object objValue, string info)
        {
            if (miObjElemDib is ElemDibujo && objValue is string)
            {
                ElemDibujo remoteElemDibujo = miObjElemDib as ElemDibujo;
                string objColorStr = objValue as string;
                if (remoteElemDibujo.elem is Line)
                {
                    (remoteElemDibujo.elem as Line).Stroke = CYMEMEX_HMI_Converters.GetBrushFromString(objColorStr);
                }
                else if (remoteElemDibujo.elem is Rectangle)
                {
                    if (string.Compare(info, Constants.ColorOpts.Foreground.ToString()) == 0 || string.Compare(info, Constants.ColorOpts.Both.ToString()) == 0)
                        (remoteElemDibujo.elem as Rectangle).Stroke = CYMEMEX_HMI_Converters.GetBrushFromString(objColorStr);
                    if (string.Compare(info, Constants.ColorOpts.Background.ToString()) == 0 || string.Compare(info, Constants.ColorOpts.Both.ToString()) == 0)
                        (remoteElemDibujo.elem as Rectangle).Fill = CYMEMEX_HMI_Converters.GetBrushFromString(objColorStr);
                }
                else if (remoteElemDibujo.elem is Ellipse)
                {
                    if (string.Compare(info, Constants.ColorOpts.Foreground.ToString()) == 0 || string.Compare(info, Constants.ColorOpts.Both.ToString()) == 0)
                        (remoteElemDibujo.elem as Ellipse).Stroke = CYMEMEX_HMI_Converters.GetBrushFromString(objColorStr);
                    if (string.Compare(info, Constants.ColorOpts.Background.ToString()) == 0 || string.Compare(info, Constants.ColorOpts.Both.ToString()) == 0)
                        (remoteElemDibujo.elem as Ellipse).Fill = CYMEMEX_HMI_Converters.GetBrushFromString(objColorStr);
                }
                else if (remoteElemDibujo.elem is ExtendedTextBlock)
                {
                    if (string.Compare(info, Constants.ColorOpts.Foreground.ToString()) == 0 || string.Compare(info, Constants.ColorOpts.Both.ToString()) == 0)
                        (remoteElemDibujo.elem as ExtendedTextBlock).Foreground = CYMEMEX_HMI_Converters.GetBrushFromString(objColorStr);
                    if (string.Compare(info, Constants.ColorOpts.Background.ToString()) == 0 || string.Compare(info, Constants.ColorOpts.Both.ToString()) == 0)
                        (remoteElemDibujo.elem as ExtendedTextBlock).Background = CYMEMEX_HMI_Converters.GetBrushFromString(objColorStr);
                }
            }
        }
        /// <summary>
        /// Links a position page to an SLD page and copies its content there. It returns false and
        /// does nothing when the position cannot accept a new link. Otherwise the SLD ID is added
        /// to the position's linkingPagesList, and each surface child tagged with an ElemDibujo is
        /// cloned at its own canvas left/top onto the SLD page. Clones refused by
        /// CloneObjectFromPosition are skipped without notice. The SLD's linkedPosList is not
        /// touched here.
        /// </summary>
        public static bool InsertPositionAtSLD(EditorConsola editor, SVG posSVG, SVG sldSVG, Point insertPoint)
        {
            DrawingPage posDrPage = posSVG.linkedDrPage as DrawingPage;
            DrawingPage sldDrPage = sldSVG.linkedDrPage as DrawingPage;
            if (!posSVG.canAcceptNewLink)
                return false;
            posSVG.linkingPagesList.Add(sldSVG.Id);
            foreach (FrameworkElement child in posDrPage.drSurface.Children)
                if (child.Tag is ElemDibujo)
                    CloneObjectFromPosition(editor, posDrPage, child.Tag as ElemDibujo, new Point(Canvas.GetLeft(child), Canvas.GetTop(child)), sldDrPage);
            sldDrPage.isModified = true;
            return true;
        }
        /// <summary>
        /// Copies a newly placed position element onto each SLD page linked to the position and
        /// returns the clones. linkingPagesList is filled first if empty, and pages with no drawing
        /// page are skipped. The element's current canvas left/top is used as its position on the
        /// SLD.
        /// </summary>
        public static List<ElemDibujo> InsertElementAtLinkedSLDs(EditorConsola editor, DrawingPage orgPage, ElemDibujo orgElemDibujo, HMIDataObjectDef dataObjDef, Point orgPoint)
        {
            List<ElemDibujo> elLst = new List<ElemDibujo>();
            SVGManager.FillLinkingPageIfEmpty(orgPage.Svg);
            for (int i = 0; i < orgPage.Svg.linkingPagesList.Count; i++)
            {
                HMI miHMI = orgPage.Svg.getHMI();
                SVG remotePosPage = miHMI.GetSVGByID(orgPage.Svg.linkingPagesList[i]);
                if (remotePosPage.linkedDrPage == null)
                    continue;
                DrawingPage remoteSLD = remotePosPage.linkedDrPage as DrawingPage;
                // Filter by page subtype: when onPages is set, the SLD's subtype must appear in
                // onPages or in onLinks. When dataObjDef or onPages is null, no subtype filter
                // applies. For example, onPages {A}, onLinks null and subtype B skip the page.
                if (dataObjDef != null)
                {
                    if (dataObjDef.onPages != null)
                    {
                        if (!dataObjDef.onPages.Contains(remoteSLD.pageSubType))
                            if (dataObjDef.onLinks == null || !dataObjDef.onLinks.Contains(remoteSLD.pageSubType))
                                continue;
                    }
                }
                ElemDibujo re = CloneObjectFromPosition(editor, orgPage, orgElemDibujo, new Point(Canvas.GetLeft(orgElemDibujo.elem), Canvas.GetTop(orgElemDibujo.elem)), remoteSLD);
                // Only successful clones are returned, and only their pages are marked modified.
                if (re != null)
                {
                    elLst.Add(re);
                    remoteSLD.isModified = true;
                }
            }
            return elLst;
        }
        /// <summary>
        /// Builds a copy of a position element on insertionDrPage, taking the WPF type of the copy
        /// from the original's. A data object whose stereotype is not allowed on the target page's
        /// subtype gives null, as does an unknown element type. Each branch clones the visual, then
        /// hands the copy to SituaElementoAtCanvasClonnedFromPosition with the origin page name and
        /// the original's positionConf. The data object's colour bindings are rebuilt for
        /// rectangles, ellipses, lines and text blocks, but not for paths, figures, images or
        /// surfaces.
        /// </summary>
        public static ElemDibujo CloneObjectFromPosition(EditorConsola editorHMI, DrawingPage orgPage, ElemDibujo orgDibujo, Point orgPoint, DrawingPage insertionDrPage)
        {
            ElemDibujo reDibujo = null;
            HMIDataObject hdo = null;
            if (orgDibujo.isDataObject)
            {
                hdo = orgPage.GetDataObject(orgDibujo.elem);
                if (!HMIDataObjMngr.IsStereotypeAllowed(insertionDrPage.Hmi.HMIDataObjectsDesc, hdo.Stereotype, insertionDrPage.pageSubType))
                    return null;
            }
            if (orgDibujo.elem is Rectangle)
            {
                reDibujo = new ElemDibujo(editorHMI, Tool.Rectangulo, new Rectangle());
                // A Size list attribute with an SLD entry that parses as an integer overrides both
                // width and height. An SLD size of 20 therefore makes a 20 by 20 rectangle on the
                // SLD page.
                CYMEMEX_Misc.CloneRectangle(orgDibujo.elem as Rectangle, reDibujo.elem as Rectangle, true);
                // set SLD size if defined
                ListComplexAttrib sizeAttrib = HMIDataObjMngr.GetListComplexAttribByName(hdo, "Size") as ListComplexAttrib;
                if (sizeAttrib != null)
                {
                    Attrib attrib = HMIDataObjMngr.GetAttribByNameFromListComplexAttrib(sizeAttrib, "SLD") as Attrib;
                    if (attrib != null)
                    {
                        int intsize = 0;
                        if (CYMEMEX_HMI_Parse.GetInt(attrib.Value.ToString(), ref intsize))
                        {
                            (reDibujo.elem as Rectangle).Width = intsize;
                            (reDibujo.elem as Rectangle).Height = intsize;
                        }
                    }
                }
                GestionDibujos.SituaElementoAtCanvasClonnedFromPosition(editorHMI, insertionDrPage, reDibujo, hdo, orgPoint, orgPage.pageName, orgDibujo.positionConf);

                // hdo is null for elements that are not data objects, so the condition in the loop
                // header also skips binding creation for them.
                for (int i = 0; hdo != null && i < hdo.attrBindingList.Count; i++)      //add color bindings
                    editorHMI.CreateColorPresentationBinding(reDibujo, hdo, hdo.attrBindingList.ElementAt(i).Key, hdo.attrBindingList.ElementAt(i).Value);

                return reDibujo;
            }
            else if (orgDibujo.elem is Ellipse)
            {
                reDibujo = new ElemDibujo(editorHMI, Tool.Elipse, new Ellipse());
                CYMEMEX_Misc.CloneEllipse(orgDibujo.elem as Ellipse, reDibujo.elem as Ellipse);
                GestionDibujos.SituaElementoAtCanvasClonnedFromPosition(editorHMI, insertionDrPage, reDibujo, hdo, orgPoint, orgPage.pageName, orgDibujo.positionConf);

                for (int i = 0; hdo != null && i < hdo.attrBindingList.Count; i++)      //add color bindings
                    editorHMI.CreateColorPresentationBinding(reDibujo, hdo, hdo.attrBindingList.ElementAt(i).Key, hdo.attrBindingList.ElementAt(i).Value);

                return reDibujo;
            }
            else if (orgDibujo.elem is Line)
            {
                reDibujo = new ElemDibujo(editorHMI, Tool.Linea, new Line());
                CYMEMEX_Misc.CloneLine(orgDibujo.elem as Line, reDibujo.elem as Line, true);
                // Lines of stereotype tLINE, compared case-insensitively, are drawn 3.0 thick on
                // the SLD page whatever the original thickness.
                if (hdo != null && string.Compare(hdo.Stereotype, "tLINE", true) == 0)
                    (reDibujo.elem as Line).StrokeThickness = 3.0;
                GestionDibujos.SituaElementoAtCanvasClonnedFromPosition(editorHMI, insertionDrPage, reDibujo, hdo, orgPoint, orgPage.pageName, orgDibujo.positionConf);

                for (int i = 0; hdo != null && i < hdo.attrBindingList.Count; i++)      //add color bindings
                    editorHMI.CreateColorPresentationBinding(reDibujo, hdo, hdo.attrBindingList.ElementAt(i).Key, hdo.attrBindingList.ElementAt(i).Value);

                return reDibujo;
            }
            else if (orgDibujo.elem is ExtendedTextBlock)
            {
                reDibujo = new ElemDibujo(editorHMI, Tool.TextBlock, new ExtendedTextBlock());
                CYMEMEX_Misc.CloneTextBlock(orgDibujo.elem as ExtendedTextBlock, reDibujo.elem as ExtendedTextBlock);
                // Font family, size and weight come from the target SVG. If the helper leaves them
                // unchanged, the size stays 11.0, the weight Normal and the family null. The
                // block's size is recalculated after the font is set and before placement.
                double escala = 11.0;
                FontFamily fontfamily = null;
                double sscC = 1;
                double sscR = 1;
                FontWeight fontweight = FontWeights.Normal;
                SVGManager.GetFontFamilyAndSizeForSVGPage(insertionDrPage.Svg, ref fontfamily, ref escala, ref sscC, ref sscR, ref fontweight);
                (reDibujo.elem as ExtendedTextBlock).FontSize = escala;
                (reDibujo.elem as ExtendedTextBlock).FontFamily = fontfamily;
                (reDibujo.elem as ExtendedTextBlock).FontWeight = fontweight;
                CYMEMEX_Misc.UpdateTextBlockSize(reDibujo.elem as ExtendedTextBlock);

                GestionDibujos.SituaElementoAtCanvasClonnedFromPosition(editorHMI, insertionDrPage, reDibujo, hdo, orgPoint, orgPage.pageName, orgDibujo.positionConf);

                for (int i = 0; hdo != null && i < hdo.attrBindingList.Count; i++)      //add color bindings
                    editorHMI.CreateColorPresentationBinding(reDibujo, hdo, hdo.attrBindingList.ElementAt(i).Key, hdo.attrBindingList.ElementAt(i).Value);

                return reDibujo;
            }
            else if (orgDibujo.elem is System.Windows.Shapes.Path)
            {
                reDibujo = new ElemDibujo(editorHMI, Tool.Path, new System.Windows.Shapes.Path());
                CYMEMEX_Misc.ClonePath(orgDibujo.elem as System.Windows.Shapes.Path, reDibujo.elem as System.Windows.Shapes.Path, true);
                GestionDibujos.SituaElementoAtCanvasClonnedFromPosition(editorHMI, insertionDrPage, reDibujo, hdo, orgPoint, orgPage.pageName, orgDibujo.positionConf);
                return reDibujo;
            }
            else if (orgDibujo.elem is AnyGraphFigure)
            {
                AnyGraphFigure orgImage = orgDibujo.elem as AnyGraphFigure;
                // A fresh figure is drawn on the target surface from the original's figure
                // definition, using the target's background, entry 0 of the active block page's
                // stroke colour list, and its monochrome flag. Its scale comes from the target
                // page definition for the page subtype, or 1.0 without one, and is copied to
                // escala.
                reDibujo = new ElemDibujo(editorHMI, orgDibujo.tipo_elem, insertionDrPage.drSurface.DrawNewAnyGraphFigure(orgImage.DefFigure, insertionDrPage.drSurface.Background
                    , CYMEMEX_HMI_Converters.GetBrushFromString(editorHMI.superBlockPagesList.ActiveBlockPage.GetListAvailableColors(PrgConst.ListColor.stroke, 0))
                    , editorHMI.superBlockPagesList.ActiveBlockPage.IsMonoChrome));
                ScreenDef pageDef = insertionDrPage.ObtenPageDef();
                if (pageDef != null)
                    (reDibujo.elem as AnyGraphFigure).Scale = pageDef.GetPageDefImageScale(insertionDrPage.pageSubType);
                else
                    (reDibujo.elem as AnyGraphFigure).Scale = 1.0;
                reDibujo.escala = (reDibujo.elem as AnyGraphFigure).Scale;
                GestionDibujos.SituaElementoAtCanvasClonnedFromPosition(editorHMI, insertionDrPage, reDibujo, hdo, orgPoint, orgPage.pageName, orgDibujo.positionConf);
                return reDibujo;
            }
            else if (orgDibujo.elem is Image)
            {
                // Images take escala from the target page definition, or 1.0 without one, and
                // UpdateScale applies it before placement.
                reDibujo = new ElemDibujo(editorHMI, Tool.Imagen, new Image());
                Image orgImage = orgDibujo.elem as Image;
                Image newImage = reDibujo.elem as Image;
                CYMEMEX_Misc.CloneImage(orgImage, newImage);
                ScreenDef pageDef = insertionDrPage.ObtenPageDef();
                if (pageDef != null)
                    reDibujo.escala = pageDef.GetPageDefImageScale(insertionDrPage.pageSubType);
                else
                    reDibujo.escala = 1.0;
                GestionDibujos.UpdateScale(reDibujo, false);

                GestionDibujos.SituaElementoAtCanvasClonnedFromPosition(editorHMI, insertionDrPage, reDibujo, hdo, orgPoint, orgPage.pageName, orgDibujo.positionConf);

                return reDibujo;
            }
            else if (GestionDibujos.EsDeTipo(orgDibujo.elem, Tool.TextBox) || GestionDibujos.EsDeTipo(orgDibujo.elem, Tool.WorkAreaObject))
            {
                reDibujo = new ElemDibujo(editorHMI, orgDibujo.tipo_elem, new DrawingSurface());
                DrawingSurface drSurfaceOrgOK = orgDibujo.elem as DrawingSurface;
                CYMEMEX_Misc.CloneDrawingSurface(editorHMI, editorHMI.superBlockPagesList.ActiveBlockPage, drSurfaceOrgOK, reDibujo.elem as DrawingSurface, insertionDrPage.drSurface.Background);
                GestionDibujos.SituaElementoAtCanvasClonnedFromPosition(editorHMI, insertionDrPage, reDibujo, hdo, orgPoint, orgPage.pageName, orgDibujo.positionConf);
                return reDibujo;
            }
            else
                return null;
        }
        /// <summary>
        /// Tells whether drPage already holds an element sharing posInfo, using the same reference
        /// match as GetPeerElement; the answer equals GetPeerElement(drPage, posInfo) != null.
        /// </summary>
        public static bool Try2Find(DrawingPage drPage, FrameworkElement orgFMElem, PositionElementInfo posInfo)
        {
            //found by reference
            for (int i = 0; i < drPage.drSurface.Children.Count; i++)
            {
                if ((drPage.drSurface.Children[i] as FrameworkElement).Tag is ElemDibujo)
                {
                    ElemDibujo peerDib = (drPage.drSurface.Children[i] as FrameworkElement).Tag as ElemDibujo;
                    if (peerDib.positionConf == posInfo)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Drops the first occurrence of referedPage's ID from the position's linkingPagesList. A
        /// missing ID does nothing, and exceptions, such as from a null list or page, are
        /// swallowed.
        /// </summary>
        public static void RemovePageFromLinkedList(SVG posPage, SVG referedPage)
        {
            try { posPage.linkingPagesList.Remove(referedPage.Id); }
            catch { }
        }
        /// <summary>
        /// Adds the element offset to the insertion point: (10,5) and (3,4) give (13,9).
        /// </summary>
        public static Point RecalculatePosition(Point insPoint, Point elPoint)
        {
            Point newPos = new Point(insPoint.X + elPoint.X, insPoint.Y + elPoint.Y);
            return newPos;
        }
        /// <summary>
        /// Deletes from an SLD page the elements belonging to position posId and unlinks the
        /// position. The selection call fills the editor's selection, and the caller's list is read
        /// after it, so it has to be that same list for numElems and pb to describe the position.
        /// pb receives the first PassButton2Page found and stays as passed when there is none. The
        /// selected items are then removed, undoable per flgIsUndoable, and both link lists are
        /// updated.
        /// </summary>
        public static void RemovePositionFromSLDPage(EditorConsola editor, DrawingPage drPage, List<FrameworkElement> listaElementosSeleccionados, string posId, ref int numElems, ref PassButton2Page pb, bool flgIsUndoable = true)
        {
            editor.SelectItemsBelongsToPosition(drPage, PrgDef.select.Position, posId, true);
            numElems = listaElementosSeleccionados.Count;
            for (int k = 0; k < listaElementosSeleccionados.Count; k++)
            {
                if (listaElementosSeleccionados[k] is PassButton2Page)
                {
                    pb = listaElementosSeleccionados[k] as PassButton2Page;
                    break;
                }
            }
            editor.RemoveAllSelections(drPage, true, false, flgIsUndoable, true);
            RemovePositionFromLinkedList(posId, drPage);
            drPage.isModified = true;
        }
        /// <summary>
        /// Records posPage in the SLD's linkedPosList, creating the list on first use. Duplicates
        /// are not checked, so linking twice leaves two entries and needs two removals.
        /// </summary>
        public static void AddPosition2LinkedList(DrawingPage posPage, DrawingPage sldPage)
        {
            if (sldPage.Svg.linkedPosList == null)
                sldPage.Svg.linkedPosList = new List<string>();
            sldPage.Svg.linkedPosList.Add(posPage.pageID);
        }
        /// <summary>
        /// Unlinks in both directions: the position ID leaves the SLD's linkedPosList, and the
        /// SLD's ID leaves the position's linkingPagesList. The search compares case-insensitively
        /// and stops after the first match, so at most one entry is removed per call. Null or empty
        /// input, a page without an SVG, or a missing list returns at once.
        /// </summary>
        public static void RemovePositionFromLinkedList(string positionID, DrawingPage drPage)
        {
            if (string.IsNullOrEmpty(positionID) || drPage == null || drPage.Svg == null || drPage.Svg.linkedPosList == null)
                return;
            for (int i = 0; i < drPage.Svg.linkedPosList.Count; i++)
            {
                if (string.Compare(positionID, drPage.Svg.linkedPosList[i], true) == 0)
                {
                    drPage.Svg.linkedPosList.Remove(positionID);
                    SVG posPage = drPage.Svg.getHMI().GetSVGByID(positionID);
                    if (posPage != null && posPage.linkingPagesList != null)
                        posPage.linkingPagesList.Remove(drPage.Svg.Id);
                    break;
                }
            }
        }
        /// <summary>
        /// Reverse of AddPosition2LinkedList: records sldPage in the position's linkingPagesList,
        /// creating the list when null; duplicates are allowed.
        /// </summary>
        public static void AddPage2LinkingList(DrawingPage sldPage, DrawingPage posPage)
        {
            if (posPage.Svg.linkingPagesList == null)
                posPage.Svg.linkingPagesList = new List<string>();
            posPage.Svg.linkingPagesList.Add(sldPage.pageID);
        }
        /// <summary>
        /// Mirror of RemovePositionFromLinkedList from the position side. A null list returns
        /// early, but an empty one is first passed to FillLinkingPageIfEmpty, so the SLD ID can be
        /// found in a list rebuilt there.
        /// </summary>
        public static void RemovePageFromLinkingList(string sldID, DrawingPage drPage)
        {
            if (string.IsNullOrEmpty(sldID) || drPage == null || drPage.Svg == null || drPage.Svg.linkingPagesList == null)
                return;
            SVGManager.FillLinkingPageIfEmpty(drPage.Svg);
            for (int i = 0; i < drPage.Svg.linkingPagesList.Count; i++)
            {
                if (string.Compare(sldID, drPage.Svg.linkingPagesList[i], true) == 0)
                {
                    drPage.Svg.linkingPagesList.Remove(sldID);
                    SVG sldPage = drPage.Svg.getHMI().GetSVGByID(sldID);
                    if (sldPage != null && sldPage.linkedPosList != null)
                        sldPage.linkedPosList.Remove(drPage.Svg.Id);
                    break;
                }
            }
        }
        /// <summary>
        /// Attaches ed to a position as its single linked element. After the call, lnkElemDib holds
        /// just ed, and ed.linkedEBD is appended to lnkElemBaseDib. lnkElemBaseDib is cleared only
        /// when lnkElemDib had entries, so any entries it held while lnkElemDib was empty stay in
        /// place.
        /// </summary>
        public static void AssignElement2Position(ElemDibujo ed, PositionElementInfo positionRef)
        {
            ed.positionConf = positionRef;
            if (positionRef.lnkElemDib.Count > 0)
            {
                positionRef.lnkElemDib.Clear();
                positionRef.lnkElemBaseDib.Clear();
            }
            if (!positionRef.lnkElemDib.Contains(ed))
            {
                positionRef.lnkElemDib.Add(ed);
                positionRef.lnkElemBaseDib.Add(ed.linkedEBD);
            }
        }
        /// <summary>
        /// Detaches ed from its position: ed leaves lnkElemDib and positionConf is set to null. An
        /// exception, such as from a null positionConf, is swallowed. lnkElemBaseDib is not changed
        /// here.
        /// </summary>
        public static void RemoveElementFromPosition(ElemDibujo ed)
        {
            try { ed.positionConf.lnkElemDib.Remove(ed); }
            catch { }
            ed.positionConf = null;
        }
        /// <summary>
        /// Duplicates a whole position into an SLDiagram chosen by the user and rewrites its signal
        /// references. The steps are: collect used and available names from the original position;
        /// show ClonePositionOrButtonWin with them and the map dictionary; clone the position SVG
        /// into the chosen diagram; link the clone to that diagram's first SLD SVG; remap
        /// references with the pairs in map; copy the position's drawing objects; and record one
        /// undo entry. Returns canceled if the dialog is not confirmed, error if cloning fails or
        /// no SLD SVG exists, warning if remapping failed, otherwise ok.
        /// </summary>
        public static Constants.extendedResult ClonePositionsWithDataMapping(EditorConsola mainEd, PagesContainer blockPage, DrawingPage drpage, PositionElementInfo posele)
        {
            bool remapingOK = true;
            bool cloned2LinkingPage = false;
            SubStationSignalRefList usedIEDNames = null;
            SubStationSignalRefList allIEDNames = null;
            Dictionary<string, string> map = new Dictionary<string, string>();

            TracerScreen.WriteLine("+ClonePositionsWithDataMapping()");
            // usedIEDNames and allIEDNames are filled from the original position here.
            // PositionOrButtonRemaping reuses them on the clone, so the clone's references are
            // matched against the original's names.
            PosMngr.PreparePositionOrButtonRemaping(posele.positionPage, out usedIEDNames, out allIEDNames);
            List<string> usedNamesNoRep = usedIEDNames.GetAllUsedNames();
            List<string> allNamesNoRep = allIEDNames.GetAllUsedNames();
            TracerScreen.WriteLine("usedNamesNoRep:");
            TracerScreen.WriteLine("===============");
            foreach (string mydasa in usedNamesNoRep)
                TracerScreen.WriteLine("\t{0}", mydasa);
            TracerScreen.WriteLine("allNamesNoRep:");
            TracerScreen.WriteLine("==============");
            foreach (string mydasa in allNamesNoRep)
                TracerScreen.WriteLine("\t{0}", mydasa);
            IED linkedBlockIED = DataOperators.GetIEDReferencedByID_FromICF(blockPage.IED_ID);
            SLDiagram relatedSLD = drpage.Svg.getUsedSLDiagram();
            object clonnedPosOrButtonPanel = null;
            TracerScreen.WriteLine("posele.positionPage.Name={0}", posele.positionPage.Name);
            TracerScreen.WriteLine("posele.positionPage.Desc={0}", posele.positionPage.Desc);
            ClonePositionOrButtonWin sel = new ClonePositionOrButtonWin(drpage.Hmi, relatedSLD, posele.positionPage.Name, posele.positionPage.Desc, usedNamesNoRep, allNamesNoRep, map, true);
            bool? result = sel.ShowDialog();
            // A dialog result of false or null ends the operation before anything is cloned.
            if (!(result == true))
                return Constants.extendedResult.canceled;
            relatedSLD = sel.SelectedSLDiagram;

            if ((Misc.CloneAndInsert(posele.positionPage, relatedSLD, out clonnedPosOrButtonPanel)) == false)
            {
                return Constants.extendedResult.error;
            }
            else
            {
                // ReorderSVGOs takes 0 when the block page's IED is a relay and 1 otherwise.
                relatedSLD.ReorderSVGOs(DataOperators.IsRelay(linkedBlockIED) ? 0 : 1);
                SVG miCloned = clonnedPosOrButtonPanel as SVG;
                miCloned.Name = sel.name;
                miCloned.Desc = sel.desc;
                SVG linkedSLD = null;
                // The first SVG in the diagram flagged IsSLD becomes the link target. The clone is
                // added to its linkedPosList, and the hierarchy of its HMI is set again.
                for (int i = 0; i < relatedSLD.SVGs.Count; i++)
                {
                    if (relatedSLD.SVGs[i].IsSLD)
                    {
                        linkedSLD = relatedSLD.SVGs[i];
                        break;
                    }
                }
                if (linkedSLD == null)
                    return Constants.extendedResult.error;
                if (linkedSLD.linkedPosList == null)
                    linkedSLD.linkedPosList = new List<string>();
                linkedSLD.linkedPosList.Add(miCloned.Id);
                DataOperators.SetHierarchy(linkedSLD.getHMI());
                // When the source page is not that SLD, the clone's linkingPagesList entry equal
                // to the source page ID is replaced by the new SLD's ID. Replace on a string equal
                // to pageID yields just linkedSLD.Id, and only the first such entry changes.
                if (string.Compare(drpage.pageID, linkedSLD.Id) != 0)
                {
                    cloned2LinkingPage = true;
                    SVGManager.FillLinkingPageIfEmpty(miCloned);
                    for (int i = 0; i < miCloned.linkingPagesList.Count(); i++)
                    {
                        if (string.Compare(miCloned.linkingPagesList[i], drpage.pageID) == 0)
                        {
                            miCloned.linkingPagesList[i] = miCloned.linkingPagesList[i].Replace(drpage.pageID, linkedSLD.Id);
                            break;
                        }
                    }
                }
                // Remapping applies the names captured from the original to the cloned SVG. Its
                // result only decides between ok and warning at the end.
                remapingOK = PosMngr.PositionOrButtonRemaping(miCloned, usedIEDNames, allIEDNames, map);

                // The original position's items on drpage are selected so that they can be copied
                // to the clone.
                string posIDToPaste = posele.positionPage.PageId;
                mainEd.SelectItemsBelongsToPosition(drpage, PrgDef.select.Position, posIDToPaste, true);
                // When the SLD is open in a drawing page, the copy goes through the clipboard:
                // copy the selection, clear it, paste onto the SLD page under the clone's ID, then
                // select the pasted items there.
                if (linkedSLD.linkedDrPage != null)
                {
                    // clone the rest of objects in the position
                    mainEd.copyPasteManager.CopySelectedItems2ClipBoard(drpage, true);
                    // redo the selection
                    mainEd.RemoveAllSelections(drpage, false);
                    DrawingPage linkedDr = linkedSLD.linkedDrPage as DrawingPage;
                    // so far, it support positions at the left/top screen corner
                    Point displacementFromPosToSLD = new Point(3, 3);
                    mainEd.copyPasteManager.PasteItemsFromClipBoard(linkedDr, displacementFromPosToSLD, true, miCloned.Id);
                    mainEd.SelectItemsBelongsToPosition(linkedDr, PrgDef.select.Position, miCloned.Id, false);
                    // The undo entry counts the clone plus the copied objects, so four copied
                    // objects give a count of 5. All modified pages of all blocks are then saved
                    // to global data.
                    drpage.undoObject.InsertInUnDoRedoForClonePosition(mainEd, blockPage, linkedSLD, miCloned, posele, 1 + mainEd.copyPasteManager.GetNumberOfObjectsCopied());
                    linkedDr.isModified = true;
                    mainEd.superBlockPagesList.SaveAllModifiedPagesAllBlocks2GlobalData();
                }
                else
                {
                    // clone the rest of objects in the position
                    int copiedObjects = CopySelectedObjectsInWPF2SVG(mainEd, drpage, linkedSLD, posele.positionPage, miCloned);
                    // In this branch the selected objects were copied straight into the SLD's SVG
                    // model by the call above. The selection is then cleared, and the undo count
                    // is built as in the other branch.
                    mainEd.RemoveAllSelections(drpage, false);
                    drpage.undoObject.InsertInUnDoRedoForClonePosition(mainEd, blockPage, linkedSLD, miCloned, posele, 1 + copiedObjects);
                }
                if (remapingOK)
                    return Constants.extendedResult.ok;
                return Constants.extendedResult.warning;
            }
        }
        /// <summary>
        /// Copies the editor's selected elements into svgTo's element list without going through
        /// WPF, and returns how many were selected. Each element's base element is cloned. If its
        /// objId contains the old position's ID, the ID is rewritten to the clone's, so POS1.x
        /// becomes POS2.x for IDs POS1 and POS2. Otherwise its data object is cloned, takes the ID
        /// from GetNextID (shared with the base element), is added to svgTo, and has its linked-ID
        /// attribute pointed at the cloned position.
        /// </summary>
        public static int CopySelectedObjectsInWPF2SVG(EditorConsola mainEd, DrawingPage drpage, SVG svgTo, SVG oldPositionSVG, SVG clonnedPositionSVG)
        {
            List<FrameworkElement> listaElementosSeleccionados = mainEd.GetListOfSelectedElements();
            if (svgTo.svgListElements == null)
                svgTo.svgListElements = new ArrayList();
            // The first Defs entry of svgTo, if any, receives extra graphic data for elements that
            // keep the position ID.
            Defs miDefs = null;
            for (int i = 0; i < svgTo.svgListElements.Count; i++)
            {
                if (svgTo.svgListElements[i] is Defs)
                {
                    miDefs = svgTo.svgListElements[i] as Defs;
                    break;
                }
            }
            for (int j = 0; j < listaElementosSeleccionados.Count; j++)
            {
                ElementoBaseDibujo clonedEBD = Misc.Clone(GestionDibujos.GetElementoBaseDibujo(listaElementosSeleccionados[j])) as ElementoBaseDibujo;
                HMIDataObject hdo = null;
                // now ElemDibujo don't have any linked EBD nor HDO, set it
                if (clonedEBD.objId.Contains(oldPositionSVG.Id))
                {
                    clonedEBD.objId = clonedEBD.objId.Replace(oldPositionSVG.Id, clonnedPositionSVG.Id);
                    if (miDefs != null)
                        DataObj2Store.ExtractAdditionalGraphsData2List(EditorConsola.ComponentCatalog, GestionDibujos.GetDataObject(listaElementosSeleccionados[j]), miDefs.elemComp);
                }
                else
                {
                    // clone the DataObject from GetDataObject(listaElementosSeleccionados[j])
                    hdo = GestionDibujos.GetDataObject(listaElementosSeleccionados[j]).Clone();
                    hdo.Id = clonedEBD.objId = DataOperators.GetNextID(svgTo);
                    HMIDataObjMngr.AddHDO2Svg(hdo, svgTo);
                    // change its position refs
                    Attrib linkedIDAttrib = HMIDataObjMngr.GetAttribByName(hdo, Constants.TagAttrib_linkedID) as Attrib;
                    if (linkedIDAttrib != null)
                        linkedIDAttrib.Value = DataOperators.GetReferenceToElement(clonnedPositionSVG, drpage.Svg.getIED());
                }
                // Each cloned base element is appended to svgTo and gets its own undo record,
                // numbered 1 + j.
                svgTo.svgListElements.Add(clonedEBD);
                drpage.undoObject.InsertInUnDoRedoForInsertInSVG(mainEd, svgTo, clonedEBD, hdo, 1 + j);
            }
            return listaElementosSeleccionados.Count;
        }
        /// <summary>
        /// Collects the linking attributes of a position or button panel SVG and removes the
        /// LED-line data objects reached through the parent attributes. It then builds two name
        /// lists: usedIEDNames with the signals actually referenced, and allIEDNames with the
        /// children under each referenced base.
        /// </summary>
        public static void PreparePositionOrButtonRemaping(SVG svg, out SubStationSignalRefList usedIEDNames, out SubStationSignalRefList allIEDNames)
        {
            List<Attrib> lstAttribsFromParent = new List<Attrib>();
            List<Attrib> listaAttribs = HMIDataObjMngr.GetListLinkingAttribsFromHDO(svg, ref lstAttribsFromParent);
            RemoveEmptyReferencedHDOFromButtonPanel(lstAttribsFromParent); // positions support linking attr from MMS tag, but button panels not
            usedIEDNames = new SubStationSignalRefList();
            allIEDNames = new SubStationSignalRefList();
            PosMngr.GetAllIEDsAndUsedIEDs(svg.getIED(), listaAttribs, usedIEDNames, allIEDNames);
        }
        /// <summary>
        /// Applies each original-to-new name pair from mappingNames to the SVG's linking
        /// attributes. A pair that fails sets the result to false, but later pairs are still tried.
        /// ReplaceIEDRefs removes rewritten attributes from the shared list. So with pairs A to B
        /// and B to C, when A to B is applied first, an attribute moved from A is not moved on to
        /// C. The LED-line clean-up then runs on the parent attributes.
        /// </summary>
        public static bool PositionOrButtonRemaping(SVG svg, SubStationSignalRefList usedIEDNames, SubStationSignalRefList allIEDNames, Dictionary<string, string> mappingNames)
        {
            bool retOK = true;
            List<Attrib> lstAttribsFromParent = new List<Attrib>();
            List<Attrib> listaAttribs = HMIDataObjMngr.GetListLinkingAttribsFromHDO(svg, ref lstAttribsFromParent);
            foreach (KeyValuePair<string, string> pair in mappingNames)
            {
                if (!PosMngr.ReplaceIEDRefs(svg.getIED(), listaAttribs, usedIEDNames, allIEDNames, pair.Key, pair.Value))
                    retOK = false;
            }
            RemoveEmptyReferencedHDOFromButtonPanel(lstAttribsFromParent); // positions support linking attr from MMS tag, but button panels not
            return retOK;
        }
        /// <summary>
        /// For each attribute, the nearest HMIDataObject ancestor is found. When it has the
        /// LED-line stereotype, it is detached from its parent if that parent is a data object. A
        /// null list does nothing.
        /// </summary>
        public static void RemoveEmptyReferencedHDOFromButtonPanel(List<Attrib> listAttribsNulled)
        {
            if (listAttribsNulled != null)
            {
                for (int i = 0; i < listAttribsNulled.Count; i++)
                {
                    HMIDataObject miHDO = (ExtMethodsForDataunit.GetParent<HMIDataObject>(listAttribsNulled[i]));
                    if (miHDO.Stereotype == Constants.LedLineStereotype)
                    {
                        HMIDataObject hdoLedLine = miHDO.Parent as HMIDataObject;
                        if (hdoLedLine != null)
                            HMIDataObjMngr.RemoveHDOFromHDO(miHDO, hdoLedLine);
                    }
                }
            }
        }
        /// <summary>
        /// Adds every child of du to the list under baseRef, keyed by the child's Id and Tag with
        /// an empty signal ID and index, and skips children already listed. ReplaceIEDRefs later
        /// looks up new IDs among these entries.
        /// </summary>
        public static void AppendReferencedIEDs2List(string baseRef, DataUnit du, SubStationSignalRefList usedIEDNames)
        {
            for (int i = 0; i < du.getAllChildren.Count(); i++)
            {
                string iedOId = du.getAllChildren.ElementAt(i).Id;
                string iedOTag = du.getAllChildren.ElementAt(i).Tag;//index
                string iedITId = "";
                string iedITTag = "";
                if (!usedIEDNames.Contains(baseRef, iedOId, iedOTag, iedITId))
                    usedIEDNames.Add(baseRef, iedOId, iedOTag, iedITId, iedITTag);
            }
        }
        /// <summary>
        /// Walks the linking attributes once, skipping values that SplitRef rejects. Each full
        /// value is resolved in ied. When it is an Item, its parent's Tag, the signal ID and its
        /// index attribute go into usedIEDNames unless already there. The first time a baseRef is
        /// seen, %baseRef% is resolved and its children are added to allIEDNames. doneBaseRefs
        /// keeps later attributes with the same base from repeating that lookup, though their used
        /// entries are still recorded. For %S.B.I1.G%, the used entry is (S.B, I1, tag, G, index)
        /// and the lookup is %S.B%.
        /// </summary>
        public static void GetAllIEDsAndUsedIEDs(IED ied, List<Attrib> listaAttribs, SubStationSignalRefList usedIEDNames, SubStationSignalRefList allIEDNames)
        {
            string baseRef = "";
            string iedId = "";
            string signalId = "";
            int i = 0;
            object dataObj;
            List<string> doneBaseRefs = new List<string>();
            while (i < listaAttribs.Count)
            {
                baseRef = "";
                iedId = "";
                signalId = "";
                if (!SplitRef(listaAttribs[i]._value, ref baseRef, ref iedId, ref signalId))
                {
                    i++;
                    continue;
                }
                object aux = DataOperators.GetReferencedElement(listaAttribs[i]._value, ied, false, true);
                if (aux != null && aux is Item)
                {
                    string signalTag = (aux as Item).Parent.Tag;//index;
                    string signalIndex = HMIDataObjMngr.GetAttributeIndexValue(aux as DataUnit);
                    if (!usedIEDNames.Contains(baseRef, iedId, signalTag, signalId))
                        usedIEDNames.Add(baseRef, iedId, signalTag, signalId, signalIndex);
                    if (doneBaseRefs.Contains(baseRef))
                    {
                        i++;
                        continue;
                    }
                    dataObj = DataOperators.GetReferencedElement("%" + baseRef + "%", ied, false, true);
                    if (dataObj != null && dataObj is DataUnit)
                    {
                        AppendReferencedIEDs2List(baseRef, dataObj as DataUnit, allIEDNames);
                        doneBaseRefs.Add(baseRef);
                    }
                }
                i++;
            }
        }
        /// <summary>
        /// Moves the attributes that point at orgIEDName onto newIEDName under the same base
        /// reference. The first pass picks attributes whose ied part equals the ID that allIEDNames
        /// holds for orgIEDName. The second pass removes each one from listaAttribs and rebuilds
        /// its value from the new ID and the child whose index matches the old signal's index;
        /// attributes that cannot be rebuilt are emptied. The last pass detaches the LED-line data
        /// objects of emptied attributes. Returns false only when the new base %baseRef.newId%
        /// cannot be resolved.
        /// </summary>
        public static bool ReplaceIEDRefs(IED ied, List<Attrib> listaAttribs, SubStationSignalRefList usedIEDNames, SubStationSignalRefList allIEDNames, string orgIEDName, string newIEDName)
        {
            bool ret = true;
            string baseRef;
            string iedId;
            string signalId;
            List<Attrib> removeWrongRef = new List<Attrib>();
            int i = 0;
            string aux;
            while (i < listaAttribs.Count)
            {
                baseRef = "";
                iedId = "";
                signalId = "";
                // The SplitRef result is not checked here. A value it rejects keeps empty parts
                // and is looked up with an empty baseRef.
                SplitRef(listaAttribs[i]._value, ref baseRef, ref iedId, ref signalId);
                aux = allIEDNames.GetSignalId(baseRef, orgIEDName);
                if (string.IsNullOrEmpty(aux))
                {
                    i++;
                    continue;
                }
                if (string.Compare(iedId, aux) != 0)
                {
                    i++;
                    continue;
                }
                removeWrongRef.Add(listaAttribs[i]);
                i++;
            }
            List<Attrib> lstAttribsNulled = new List<Attrib>();
            for (i = 0; i < removeWrongRef.Count; i++)
            {
                listaAttribs.Remove(removeWrongRef[i]); // to avoid endless loops
                baseRef = "";
                iedId = "";
                signalId = "";
                SplitRef(removeWrongRef[i]._value, ref baseRef, ref iedId, ref signalId);
                // The old signal's index links old and new. With baseRef S.B, new ID I2 and index
                // 3, the children of %S.B.I2% are searched for index 3, and a matching child H
                // yields %S.B.I2.H%.
                string iedIndex = usedIEDNames.GetSignalIndex(baseRef, orgIEDName, signalId);
                string newIEDId = allIEDNames.GetSignalId(baseRef, newIEDName);
                // When the new name has no ID under this base, the attribute is emptied without an
                // error message or a false result.
                if (string.IsNullOrEmpty(newIEDId))
                {
                    removeWrongRef[i]._value = "";
                    lstAttribsNulled.Add(removeWrongRef[i]);
                    continue;
                }
                string searchData = "%" + baseRef + "." + newIEDId + "%";
                object dataObj = DataOperators.GetReferencedElement(searchData, ied, false, true);
                if (dataObj == null)
                {
                    removeWrongRef[i]._value = "";
                    lstAttribsNulled.Add(removeWrongRef[i]);
                    CentralConsoleAndErrorManager.AddErrorDeveloper(
                        CentralConsoleAndErrorManager.ErrorType.Error,
                        CentralConsoleAndErrorManager.ErrorDetails.ShowErrorDialog,
                        "ReplaceIEDRefs. Signal <" + searchData + "> not found!");
                    ret = false;
                    continue;
                }
                string newRef = "";
                DataUnit childParent = (dataObj as DataUnit);
                // The first child with an equal index wins. With no match, newRef stays empty and
                // the attribute is emptied below.
                for (int j = 0; j < childParent.getAllChildren.Count(); j++)
                {
                    DataUnit child = childParent.getAllChildren.ElementAt(j);

                    string iedOIndex = (HMIDataObjMngr.GetAttributeIndexValue(child));
                    if (string.Compare(iedOIndex, iedIndex) != 0)
                        continue;
                    newRef = "%" + baseRef + "." + newIEDId + "." + child.Id + "%";
                    break;
                }
                removeWrongRef[i]._value = newRef;
                if (removeWrongRef[i]._value == "")
                    lstAttribsNulled.Add(removeWrongRef[i]);
            }
            // remove useless linking attrib
            for (i = 0; i < lstAttribsNulled.Count; i++)
            {

                // Only LED-line data objects are removed. Other emptied attributes stay in their
                // data object with an empty value.
                HMIDataObject miHDO = (ExtMethodsForDataunit.GetParent<HMIDataObject>(lstAttribsNulled[i]));
                if (miHDO.Stereotype == Constants.LedLineStereotype)
                {
                    HMIDataObject hdoLedLine = miHDO.Parent as HMIDataObject;
                    HMIDataObjMngr.RemoveHDOFromHDO(miHDO, hdoLedLine);
                }
            }
            return ret;
        }
        /// <summary>
        /// Splits a signal reference into base, ied and signal parts. Every percent sign is
        /// removed, and the rest is split on dots with empty pieces dropped. Fewer than three
        /// pieces returns false and leaves the ref outputs untouched. The last piece is the signal,
        /// the one before it the ied, and the rest joined by dots is the base. So %A.B.C.D% gives
        /// A.B, C and D, while %A..B% has two pieces and fails.
        /// </summary>
        public static bool SplitRef(string fullRef, ref string baseRef, ref string iedId, ref string signalId)
        {
            if (string.IsNullOrEmpty(fullRef))
                return false;
            string auxIedRef = fullRef.Replace("%", "");
            char[] sep = { '.' };
            string[] fullRefParts = auxIedRef.Split(sep, StringSplitOptions.RemoveEmptyEntries);
            int numparts = fullRefParts.Length;
            if (numparts < 3)
                return false;
            signalId = fullRefParts[numparts - 1];
            iedId = fullRefParts[numparts - 2];
            baseRef = fullRefParts[0];
            for (int i = 1; i < numparts - 2; i++)
                baseRef = baseRef + "." + fullRefParts[i];
            return true;
        }
    }
}
