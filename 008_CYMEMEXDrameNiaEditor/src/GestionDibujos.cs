/*
 * Static helpers for the editor's WPF drawing surfaces. Each on-canvas FrameworkElement carries an
 * ElemDibujo in its Tag, and most methods start from that Tag to read the element's scale, tool
 * type, data object or selection state. The type and selectability tests feed the recursive
 * ObtenElementosEnCanvas walkers, which collect ElemDibujo items by predicate; the IED,
 * connection, visibility and deletion routines then work on the lists those walkers return.
 * Placement and removal routines add or remove an element together with its accessories (label,
 * side image and warning indicator), register or unregister its data object with the page SVG, and
 * record undo steps. Offset routines move the element first and then shift its accessories and
 * selector by the offset that was actually applied after clamping to the page.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.CentralError;
using Cymemex.Common.TracerScreen;
using Cymemex.Common.ResourceLibrary;
using static Cymemex.Common.ResourceLibrary.Constants;
using Cymemex.Common.ResourceLibrary.SVG;
using Cymemex.Common.ResourceLibrary.Translation;

namespace CYMEMEX.DrameNia.Editor
{
    internal static class GestionDibujos
    {
        #region Scale Element
        /// <summary>
        /// Reads the horizontal factor stored on the ElemDibujo held in Tag; an element whose Tag
        /// is null or of another type reports 1, meaning unscaled.
        /// </summary>
        public static double GetScaleX(FrameworkElement testElement)
        {
            if (testElement.Tag != null)
                if (testElement.Tag is ElemDibujo)
                    return (testElement.Tag as ElemDibujo).escalaX;

            return 1;
        }
        /// <summary>
        /// Counterpart of GetScaleX for the vertical factor, with the same fallback of 1 for
        /// untagged elements.
        /// </summary>
        public static double GetScaleY(FrameworkElement testElement)
        {
            if (testElement.Tag != null)
                if (testElement.Tag is ElemDibujo)
                    return (testElement.Tag as ElemDibujo).escalaY;

            return 1;
        }

        /// <summary>
        /// Convenience overload for callers that do not need the previous factors; the full
        /// overload overwrites both ref locals anyway.
        /// </summary>
        public static bool SetScale2FrameWorkElement(FrameworkElement testElement, double newScaleX, double newScaleY)
        {
            double orgScaleX = 1;
            double orgScaleY = 1;
            return SetScale2FrameWorkElement(testElement, newScaleX, newScaleY, ref orgScaleX,ref orgScaleY);
        }

        /// <summary>
        /// Applies a new scale in a different way for each of three concrete element types and
        /// reports, through the ref parameters, the scale that was in force before. For any other
        /// type it returns false and leaves the element untouched; the ref values are reset to 1
        /// first, so a false return still reports 1 and 1.
        /// </summary>
        public static bool SetScale2FrameWorkElement(FrameworkElement testElement, double newScaleX,double newScaleY, ref double orgScaleX, ref double orgScaleY)
        {
            ElemDibujo testElemDibujo = null;
            orgScaleX = 1;
            orgScaleY= 1;

            if (testElement is Cymemex.Common.ResourceLibrary.SVG.AnyGraphFigure)
            {
                Cymemex.Common.ResourceLibrary.SVG.AnyGraphFigure auxAGF = testElement as Cymemex.Common.ResourceLibrary.SVG.AnyGraphFigure;

                // AnyGraphFigure exposes one uniform Scale, so the previous Y factor mirrors X and
                // only newScaleX is applied; newScaleY has no effect on this branch.
                orgScaleX = auxAGF.Scale;
                orgScaleY = orgScaleX;

                auxAGF.Scale = newScaleX;
                
                // Changing Scale alters how the figure draws, so a new render pass is requested
                // explicitly.
                testElement.InvalidateVisual();

                testElemDibujo = auxAGF.Tag as ElemDibujo;
                // Only the combined escala field is written here; escalaX and escalaY on the
                // ElemDibujo keep their old values.
                testElemDibujo.escala = newScaleX;

                return true;
            }
            else if (testElement is Image)
            {
                Image testElemImg = testElement as Image;
                testElemDibujo = testElemImg.Tag as ElemDibujo;

                // Images keep their factors in the ElemDibujo rather than in a transform, so the
                // previous scale is read from there and must be non-zero for the division below.
                orgScaleX = testElemDibujo.escalaX;
                orgScaleY = testElemDibujo.escalaY;

                // Rescales relative to the currently rendered size. For example, ActualWidth 200
                // at old scale 2 with new scale 3 gives 200 * 3 / 2 = 300.
                testElemImg.Width = testElemImg.ActualWidth * newScaleX / orgScaleX;
                testElemImg.Height = testElemImg.ActualHeight * newScaleY / orgScaleY;

                testElemDibujo.escala = newScaleX;

                return true;
            }
            else if (testElement is Path)
            {
                Path testElemPath = null;

                testElemPath = testElement as Path;
                // Any RenderTransform that is not a plain ScaleTransform, including none at all,
                // is reported as a previous scale of 1.
                System.Windows.Media.ScaleTransform myScTrans = testElemPath.RenderTransform as System.Windows.Media.ScaleTransform;
                if (myScTrans == null)
                {
                    orgScaleX = 1;
                    orgScaleY = 1;
                }
                else
                {
                    orgScaleX = myScTrans.ScaleX;
                    orgScaleY = myScTrans.ScaleY;
                }
                // The old transform is replaced rather than combined. Width and Height follow the
                // geometry bounds so that layout size matches the scaled drawing: bounds of 40x20
                // at scale 2 give 80x40.
                testElemPath.RenderTransform = new System.Windows.Media.ScaleTransform(newScaleX, newScaleY);                                
                testElemPath.Width = testElemPath.Data.Bounds.Width * newScaleX;
                testElemPath.Height = testElemPath.Data.Bounds.Height * newScaleY;

                testElemDibujo = testElemPath.Tag as ElemDibujo;
                testElemDibujo.escala = newScaleX;
                return true;
            }
            else
                return false;
        }



        #endregion
        #region Can Scale
        /// <summary>
        /// Devuelve true en caso de que el svg pueda modificar este elemento
        /// </summary>
        /// <param name="svg"></param>
        /// <param name="fm"></param>
        /// <returns></returns>
        public static bool CanObjectBeScaled(SVG svg, FrameworkElement fm)
        {
            // Scaling is allowed only on position SVGs, and only for AnyGraphFigure and Image
            // elements. Path elements can be scaled by SetScale2FrameWorkElement, but this check
            // does not admit them.
            if (svg.IsPosition &&
                 (fm is Cymemex.Common.ResourceLibrary.SVG.AnyGraphFigure ||
                  fm is Image)
                )
                return true;
            else
                return false;
        }
        #endregion
        #region Is element selected
        /// <summary>
        /// Devuelve true si el elemento seleccionado no esta en un "grupo"
        /// </summary>
        /// <param name="testElement"></param>
        /// <returns></returns>
        public static bool IsItemSelected(FrameworkElement testElement)
        {

            // Selection is recorded by attaching a Selector to the element's ElemDibujo, so a
            // non-null Selector is the whole test.
            if (testElement.Tag != null)
                if (testElement.Tag is ElemDibujo)
                {
                    if ((testElement.Tag as ElemDibujo).Selector != null)
                        return true;
                }
            return false;
        }
        /// <summary>
        /// Devuelve verdadero si el elemento "ya" está seleccionado
        /// </summary>
        /// <param name="testElement"></param>
        /// <returns></returns>
        public static bool EsDegrupoSeleccionado(FrameworkElement testElement)
        {
            // IsItemSelectable guarantees that Tag is an ElemDibujo owning this exact element, so
            // the cast that follows yields an object.
            if (IsItemSelectable(testElement) == false)
                return false;
            ElemDibujo testElemDibujo;
            testElemDibujo = (testElement.Tag as ElemDibujo);
            if (testElemDibujo.Selector != null)
                return true;

            // When the element itself is not selected, the container returned by SelectorMngr is
            // checked as well, so an element inside a selected group counts as selected. That
            // container's Tag must be an ElemDibujo.
            FrameworkElement contenedor = SelectorMngr.ObtenContenedorMaximo(testElement);
            testElemDibujo = (contenedor.Tag as ElemDibujo);
            if (testElemDibujo.Selector != null)
                return true;
            return false;
        }

        /// <summary>
        /// Connectors are recognised by a non-null con_node on their comsConn; non-selectable
        /// elements never qualify.
        /// </summary>
        public static bool EsConector(FrameworkElement testElement)
        {
            if (IsItemSelectable(testElement) == false)
                return false;
            ElemDibujo testElemDibujo;
            testElemDibujo = (testElement.Tag as ElemDibujo);

            if (testElemDibujo.comsConn.con_node != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Compares tipo_elem against the requested tool. It also serves as the condicion_fe_tool
        /// predicate for the tool-filtered canvas walker, so that walker inherits its selectability
        /// filter from here.
        /// </summary>
        public static bool EsDeTipo(FrameworkElement testElement, Tool tool)
        {
            if (IsItemSelectable(testElement) == false)
                return false;
            ElemDibujo testElemDibujo;
            testElemDibujo = (testElement.Tag as ElemDibujo);
            if (testElemDibujo.tipo_elem == tool)
                return true;

            return false;
        }

        /// <summary>
        /// Needs no ElemDibujo: it checks the control's concrete type PassButton2Page and then
        /// compares its ButType directly.
        /// </summary>
        public static bool EsBotonDeTipo(FrameworkElement elem, BotonPasoA buttonType)
        {
            if (elem is PassButton2Page == false)
                return false;
            PassButton2Page pb2p = elem as PassButton2Page;
            if (pb2p.ButType == buttonType)
                return true;
            return false;
        }

        /// <summary>
        /// Any element that is not selectable yields Tool.None, so callers can switch on the result
        /// without a separate check.
        /// </summary>
        public static Tool GetTipo(FrameworkElement testElement)
        {
            if (IsItemSelectable(testElement) == false)
                return Tool.None;
            ElemDibujo testElemDibujo;
            testElemDibujo = testElement.Tag as ElemDibujo;
            return testElemDibujo.tipo_elem;
        }
        #endregion
        #region Tests
        /// <summary>
        /// An element counts as selectable only when it is non-null, its Tag is an ElemDibujo, and
        /// that ElemDibujo's elem is this same element. Other controls that share the tag but are
        /// not the primary element fail the identity check. Tags of type Glifo or LedBlockPage, and
        /// any other Tag type, are rejected.
        /// </summary>
        public static bool IsItemSelectable(FrameworkElement testElement)
        {
            if (testElement == null)
                return false;

            if (testElement.Tag == null)
            {
                return false;
            }
            else if (testElement.Tag is ElemDibujo)
            {
                ElemDibujo testElemDibujo = testElement.Tag as ElemDibujo;
                if (testElemDibujo.elem == testElement)
                    return true;

                // A tagged element that fails the identity check is traced with its canvas
                // position to help diagnosis; Rectangle elements are not traced.
                if (testElement is System.Windows.Shapes.Rectangle == false)
                {
                    TracerScreen.WriteLine("!(testElement is Rectangle)!!    testElement.x={0},testElement.y={1}",
                        Canvas.GetLeft(testElement),
                        Canvas.GetTop(testElement)
                        );
                }
                
                return false;

            }
            else if (testElement.Tag is Glifo)
            {
                return false;
            }
            else if (testElement.Tag is LedBlockPage)
            {
                return false;
            }
            return false;
        }

        public static bool IsLabel(FrameworkElement testElement)
        {
            // The check uses only the element's Name; a Tag is not required.
            if (testElement.Name == "LABEL")
                return true;
            
            return false;
        }


        /// <summary>
        /// True only for elements whose ElemDibujo is flagged isDataObject; untagged elements and
        /// other Tag types give false.
        /// </summary>
        public static bool IsDataObject(FrameworkElement testElement)
        {
            if (testElement.Tag == null)
                return false;
            if (testElement.Tag is ElemDibujo)
            {
                ElemDibujo testElemDibujo = testElement.Tag as ElemDibujo;
                if (testElemDibujo.isDataObject)
                    return true;
            }
            return false;
        }


        /// <summary>
        /// A data object counts as labelled when its "Label" attribute exists and has Show set, or
        /// when TestStereotype accepts its stereotype for "tTEXT" even without a visible label.
        /// </summary>
        public static bool IsDataObjectWithLabel(FrameworkElement testElement)
        {
            if (testElement.Tag == null)
                return false;
            if (testElement.Tag is ElemDibujo)
            {
                ElemDibujo testElemDibujo = testElement.Tag as ElemDibujo;
                if (testElemDibujo.isDataObject)
                {
                    Object en = HMIDataObjMngr.GetAttribByName(testElemDibujo.dataObject, "Label");
                    if (en != null && en is Attrib)
                    {
                        if ((en as Attrib).Show)
                            return true;
                    }

                    if (HMIDataObjMngr.TestStereotype(testElemDibujo.dataObject.Stereotype, "tTEXT"))
                        return true;
                }
            }
            return false;
        }

        public static bool IsAlarmDataObject(FrameworkElement testElement)
        {
            if (testElement.Tag == null)
                return false;
            if (testElement.Tag is ElemDibujo)
            {
                ElemDibujo testElemDibujo = testElement.Tag as ElemDibujo;
                if (testElemDibujo.isDataObject)
                {
                    // String.Compare with two arguments is case-sensitive, so only these three
                    // spellings of the alarm stereotypes match.
                    if (String.Compare(testElemDibujo.dataObject.Stereotype, "tALARM") == 0 ||
                        String.Compare(testElemDibujo.dataObject.Stereotype, "tALARMWITHBLINK") == 0 ||
                        String.Compare(testElemDibujo.dataObject.Stereotype, "tALARMWITHOUTBLINK") == 0
                        )
                        return true;
                }
            }
            return false;
        }        
        public static bool IsBusBarDataObject(FrameworkElement testElement)
        {
            if (testElement.Tag == null)
                return false;
            if (testElement.Tag is ElemDibujo)
            {
                ElemDibujo testElemDibujo = testElement.Tag as ElemDibujo;
                if (testElemDibujo.isDataObject)
                {
                    // Exact, case-sensitive stereotype match; "tBUSBARREF" elements do not satisfy
                    // this check and are handled by IsBusBarRefDataObject.
                    if (String.Compare(testElemDibujo.dataObject.Stereotype, "tBUSBAR") == 0)
                        return true;
                }
            }
            return false;
        }
        public static bool IsBusBarRefDataObject(FrameworkElement testElement)
        {
            if (testElement.Tag == null)
                return false;
            if (testElement.Tag is ElemDibujo)
            {
                ElemDibujo testElemDibujo = testElement.Tag as ElemDibujo;
                if (testElemDibujo.isDataObject)
                {
                    if (String.Compare(testElemDibujo.dataObject.Stereotype, "tBUSBARREF") == 0)
                        return true;
                }
            }
            return false;
        }
        public static bool IsTextDataObject(FrameworkElement testElement)
        {
            if (testElement.Tag == null)
                return false;
            if (testElement.Tag is ElemDibujo)
            {
                ElemDibujo testElemDibujo = testElement.Tag as ElemDibujo;
                if (testElemDibujo.isDataObject)
                {
                    // This uses plain string equality on the stereotype, unlike
                    // IsDataObjectWithLabel, which goes through HMIDataObjMngr.TestStereotype.
                    if (testElemDibujo.dataObject.Stereotype == "tTEXT")
                        return true;
                }
            }
            return false;
        }
        /// <summary>
        /// This method and the IsX wrappers below delegate to EsDeTipo, so each one also requires
        /// the element to be selectable.
        /// </summary>
        public static bool IsText(FrameworkElement fm)
        {
            if (EsDeTipo(fm, Tool.Text))
                return true;
            else
                return false;
        }
        public static bool IsLine(FrameworkElement fm)
        {
            if (EsDeTipo(fm, Tool.Linea))
                return true;
            else
                return false;
        }

        public static bool IsRectangulo(FrameworkElement fm)
        {
            if (EsDeTipo(fm, Tool.Rectangulo))
                return true;
            else
                return false;
        }

        public static bool IsElipse(FrameworkElement fm)
        {
            if (EsDeTipo(fm, Tool.Elipse))
                return true;
            else
                return false;
        }

        public static bool IsPassButton(FrameworkElement fm)
        {
            if (EsDeTipo(fm, Tool.PassButton))
                return true;
            else
                return false;
        }

        public static bool IsLedBlock(FrameworkElement fm)
        {
            // The && short-circuits, so the LedBlock cast runs only after the tool type has
            // matched; a LedBlock that reports IsEmpty is not counted.
            if (EsDeTipo(fm, Tool.LedBlock) == true && (fm as LedBlock).IsEmpty==false)
                return true;
            else
                return false;
        }

        public static bool IsLedLine(FrameworkElement fm)
        {
            if (EsDeTipo(fm, Tool.LedLine))
                return true;
            else
                return false;
        }

        public static bool IsPath(FrameworkElement fm)
        {
            // Groups together the tools whose elements are drawn as paths: free forms,
            // quadrilaterals, triangles, connections and the SLD figure type.
            if (EsDeTipo(fm, Tool.FreeForm) || 
                EsDeTipo(fm, Tool.Quadrilater) || 
                EsDeTipo(fm, Tool.Triangle) || 
                EsDeTipo(fm, Tool.Connection) ||
                EsDeTipo(fm, Tool.SldAnyGraphFigure)
                )
                return true;
            else
                return false;
        }
        /// <summary>
        /// Horizontal means the two Y endpoints are exactly equal as doubles, so Y1 = 10.0 and Y2 =
        /// 10.0000001 is not horizontal.
        /// </summary>
        public static bool IsHorizontalLine(FrameworkElement testElement)
        {
            if (EsDeTipo(testElement, Tool.Linea))
            {
                Line aux = testElement as Line;
                if (aux.Y1 == aux.Y2)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Vertical means exactly equal X endpoints, with the same exact double comparison as
        /// IsHorizontalLine.
        /// </summary>
        public static bool IsVerticalLine(FrameworkElement testElement)
        {
            if (EsDeTipo(testElement, Tool.Linea))
            {
                Line aux = testElement as Line;
                if (aux.X1 == aux.X2)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns null for untagged elements and for other Tag types; a tagged element without a
        /// data object also yields whatever null dataObject it holds.
        /// </summary>
        public static HMIDataObject GetDataObject(FrameworkElement testElement)
        {
            if (testElement.Tag == null)
                return null;
            if (testElement.Tag is ElemDibujo)
            {
                ElemDibujo testElemDibujo = testElement.Tag as ElemDibujo;
                return testElemDibujo.dataObject;
            }
        
            return null;
        }

        public static ElemDibujo GetElemDibujo(FrameworkElement testElement)
        {
            if (testElement.Tag == null)
                return null;
            if (testElement.Tag is ElemDibujo)
            {
                return testElement.Tag as ElemDibujo;
            }

            return null;
        }

        /// <summary>
        /// linkedEBD is the model object attached by SetLinkElemDibujoElemSVG; a null ElemDibujo
        /// gives null instead of throwing.
        /// </summary>
        public static ElementoBaseDibujo GetElementoBaseDibujo(ElemDibujo testElement)
        {
            if (testElement == null)
                return null;

            return testElement.linkedEBD;
        }

        /// <summary>
        /// Chains the Tag lookup with the link lookup, so an untagged element yields null from
        /// either step.
        /// </summary>
        public static ElementoBaseDibujo GetElementoBaseDibujo(FrameworkElement testElement)
        {
            ElemDibujo elemDibujo;

            elemDibujo = GetElemDibujo(testElement);
            return GetElementoBaseDibujo(elemDibujo);
        }

        /// <summary>
        /// Finds the definition whose Stereotype equals the element's, among the definitions
        /// supported by the active block page of the element's editor, and returns the first match.
        /// Any exception is reported as a developer error and null is returned.
        /// </summary>
        public static HMIDataObjectDef GetDataObjectDef(ElemDibujo testElement)
        {

            if (testElement == null || testElement.isDataObject == false)
                return null;
            try
            {

                // The active block page of the editor is used, which is not necessarily the page
                // holding the element.
                IEnumerable<HMIDataObjectDef> supObjs = HMIDataObjMngr.GetAllSupportedHMIObjects(testElement.mainEditor.superBlockPagesList.ActiveBlockPage.GetPageSupHMIObjects());
                if (supObjs == null)
                    return null;

                foreach (HMIDataObjectDef sup in supObjs)
                {

                    // Null entries in the supported list are skipped instead of ending the search.
                    if (sup == null) 
                        continue;

                    String stereotype = sup.Stereotype;
                    if (testElement.dataObject.Stereotype == stereotype)
                    {
                        return sup;
                    }
                }
            }
            catch (Exception e)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("GetDataObjectDef  " + e.Message);
            }
            return null;
        }

        /// <summary>
        /// Tag-based wrapper; an untagged element, or a Tag of another type, returns null without
        /// searching.
        /// </summary>
        public static HMIDataObjectDef GetDataObjectDef(FrameworkElement testElement)
        {
            if (testElement.Tag == null)
                return null;

            try
            {
                if (testElement.Tag is ElemDibujo)
                {
                    ElemDibujo testElemDibujo = testElement.Tag as ElemDibujo;
                    return GetDataObjectDef(testElemDibujo);
                    
                }
            }
            catch (Exception e)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("GetDataObjectDef  " + e.Message);
            }
        
            return null;
        }

        /// <summary>
        /// Always-true predicate; the three-argument ObtenElementosEnCanvas passes it so that every
        /// selectable element is collected.
        /// </summary>
        public static Boolean todos(FrameworkElement testElement)
        {
            return true;
        }
        #endregion
        #region ChangeVisibility

        /// <summary>
        /// Change el ed y sus accesorios, únicamente si inUse están en uso!!!
        /// </summary>
        /// <param name="ed"></param>
        /// <param name="newVisibility"></param>
        public static void ChangeVisibility(ElemDibujo ed, Visibility newVisibility)
        {
            // Label and side image follow the element whenever they exist; elem must be set.
            ed.elem.Visibility = newVisibility;
            if (ed.elemLabel != null )
                ed.elemLabel.Visibility = newVisibility;
            if (ed.sideImg != null)
                ed.sideImg._img.Visibility = newVisibility;
            if(ed.warningIndic!=null)
                if(ed.warningIndic.inUse)
                {
                    // An in-use warning indicator that is currently Hidden stays Hidden; only
                    // visible or collapsed indicators take the new visibility.
                    if(ed.warningIndic.Visibility!=Visibility.Hidden)
                        ed.warningIndic.Visibility = newVisibility;
                }

        }
        #endregion
        #region Aux function
        /// <summary>
        /// Borra el ied que se apoya en un determinado DrawingPage
        /// </summary>
        /// <param name="dp"></param>
        /// <param name="s_ied"></param>
        public static void BorraIed(DrawingPage dp, String s_ied)
        {
            // Searches the whole page, nested canvases included, for the first IED whose
            // comsConn.Name equals s_ied; nothing changes if none matches.
            List<ElemDibujo> lied = new List<ElemDibujo>();
            GestionDibujos.ObtenElementosEnCanvas(dp.drSurface, lied, true, GestionDibujos.EsDeTipo, Tool.Ied);

            bool encontrado = false;
            IED selIED = null;
            FrameworkElement testIED = null;
            for (int i = 0; i < lied.Count; i++)
            {
                if (lied[i].comsConn.Name == s_ied)
                {
                    selIED = lied[i].comsConn.ied;
                    testIED = lied[i].elem;
                    encontrado = true;
                    break;
                }
            }
            if (!encontrado)
                return;

            List<ElemDibujo> lconections = new List<ElemDibujo>();
            // The IED element is treated as a Canvas whose children include its connectors; each
            // connector that has an extremo refers to the connection attached to it.
            GestionDibujos.ObtenElementosEnCanvas(testIED as Canvas, lconections, true, GestionDibujos.EsConector);

            List<ElemDibujo> lelimpath = new List<ElemDibujo>();
            for (int i = 0; i < lconections.Count; i++)
            {
                if (lconections[i].comsConn.extremo != null)
                {
                    // Two connectors of the same IED can end the same connection, so duplicates
                    // are dropped before disconnecting.
                    if (!lelimpath.Contains(lconections[i].comsConn.extremo.e_conexion))
                        lelimpath.Add(lconections[i].comsConn.extremo.e_conexion);
                }
            }

            // Every attached connection is disconnected before any element is removed; the
            // connection elements are removed next and the IED itself last.
            for (int i = 0; i < lelimpath.Count; i++)
                EditorConsola.DesconectarConexion(lelimpath[i]);

            for (int i = 0; i < lelimpath.Count; i++)
                dp.drSurface.Children.Remove(lelimpath[i].elem);


            dp.drSurface.Children.Remove(testIED);            


        }
        public static void ObtenElementosEnCanvas(
            Canvas drSurface, 
            List<ElemDibujo> led,
            Boolean recursivo)
        {
            ObtenElementosEnCanvas(drSurface, led, recursivo, todos);
        }
        /// <summary>
        /// Counts the IEDs that GetIEDsSel reports as selected.
        /// </summary>
        public static int GetNumIEDsSel(DrawingPage dp)
        {
            List<ElemDibujo> led= GetIEDsSel(dp);
            return led.Count;
        }
        /// <summary>
        /// An IED is selected when its ElemDibujo has a Selector; nested canvases are searched too.
        /// </summary>
        public static List<ElemDibujo> GetIEDsSel(DrawingPage dp)
        {
            List<ElemDibujo> lied = new List<ElemDibujo>();
            GestionDibujos.ObtenElementosEnCanvas(dp.drSurface, lied, true, GestionDibujos.EsDeTipo, Tool.Ied);

            List<ElemDibujo> leDibujoSeleccionados = new List<ElemDibujo>();
            foreach (ElemDibujo ied in lied)
            {
                if (ied.Selector != null)
                    leDibujoSeleccionados.Add(ied);
            }

            return leDibujoSeleccionados;
        }
        /// <summary>
        /// Same selection filter as GetIEDsSel, applied to connection elements.
        /// </summary>
        public static List<ElemDibujo> GetConnectionsSel(DrawingPage dp)
        {
            List<ElemDibujo> lcd = new List<ElemDibujo>();
            GestionDibujos.ObtenElementosEnCanvas(dp.drSurface, lcd, true, GestionDibujos.EsDeTipo, Tool.Connection);

            List<ElemDibujo> leS = new List<ElemDibujo>();
            foreach (ElemDibujo cn in lcd)
            {
                if (cn.Selector != null)
                    leS.Add(cn);
            }

            return leS;
        }

        /// <summary>
        /// Returns every IED on the page, selected or not, including those inside nested canvases.
        /// </summary>
        public static List<ElemDibujo> GetAllIEDs(DrawingPage dp)
        {
            List<ElemDibujo> lied = new List<ElemDibujo>();
            GestionDibujos.ObtenElementosEnCanvas(dp.drSurface, lied, true, GestionDibujos.EsDeTipo, Tool.Ied);

            return lied;
        }

        /// <summary>
        /// Matches by reference on comsConn.ied and returns the first hit; entries without comsConn
        /// or without an ied are skipped.
        /// </summary>
        public static ElemDibujo GetIEDasElemDibujo(DrawingPage dp, IED relIED)
        {
            List<ElemDibujo> lied = new List<ElemDibujo>();
            GestionDibujos.ObtenElementosEnCanvas(dp.drSurface, lied, true, GestionDibujos.EsDeTipo, Tool.Ied);

            foreach (ElemDibujo ied in lied)
            {
                if (ied.comsConn != null && ied.comsConn.ied!=null)
                    if (ied.comsConn.ied == relIED) return ied;
            }

            return null;
        }
        


        /// <summary>
        /// Predicate shapes for the two canvas walkers: one tests only the element, the other also
        /// receives the tool to compare against.
        /// </summary>
        public delegate Boolean condicion_fe(FrameworkElement fe);
        public delegate Boolean condicion_fe_tool(FrameworkElement fe,Tool tool);
        /// <summary>
        /// Depth-first walk over drSurface.Children that appends the ElemDibujo of each selectable
        /// element the predicate accepts. With recursivo set it descends into every child Canvas,
        /// whether or not that canvas matched, so members of nested groups are found too. The list
        /// is appended to and never cleared.
        /// </summary>
        public static void ObtenElementosEnCanvas(Canvas drSurface, List<ElemDibujo> led,Boolean recursivo,condicion_fe condicion)
        {
                        
            UIElementCollection fmc = drSurface.Children;            

            // The foreach casts each child to FrameworkElement, so every child of the surface must
            // be one or the cast throws.
            foreach (FrameworkElement fm in fmc)
            {
                ElemDibujo elementoDibujado = null;
                if (IsItemSelectable(fm) == true)
                {
                    //Condicion para que aparezca en la lista de los seleccionados
                    if (condicion(fm) == true)
                    {                            
                        if (fm.Tag is ElemDibujo)
                        {
                            elementoDibujado = fm.Tag as ElemDibujo;
                            led.Add(elementoDibujado);
                        }
                    }
                }

                if (fm is Canvas && recursivo==true )
                {
                    ObtenElementosEnCanvas(fm as Canvas, led, recursivo, condicion);
                }
            }
        }


        /// <summary>
        /// Tool-filtered walker: the predicate is called on every child and carries the
        /// selectability check itself, as EsDeTipo and EsConector do. The Tag is converted with as,
        /// so a predicate that accepted an untagged element would add null.
        /// </summary>
        public static void ObtenElementosEnCanvas(Canvas drSurface, List<ElemDibujo> led, Boolean recursivo, condicion_fe_tool condicion,Tool tool)
        {

            UIElementCollection fmc = drSurface.Children;
            
            foreach (FrameworkElement fm in fmc)
            {
                ElemDibujo elementoDibujado = null;

                //Condicion para que aparezca en la lista de los seleccionados
                if (condicion(fm,tool) == true)
                {
                    elementoDibujado = fm.Tag as ElemDibujo;
                    led.Add(elementoDibujado);
                }

                if (fm is Canvas && recursivo == true)
                {
                    ObtenElementosEnCanvas(fm as Canvas, led, recursivo, condicion, tool);
                }
            }
        }


        /// <summary>
        /// Rebuilds the connector links of every connection path on the surface by hit-testing the
        /// canvas coordinates of each path's first and last point; surfaces without connections
        /// return early.
        /// </summary>
        public static void ReconectaConexiones(
            DrawingSurface drSurface 
            )
        {
            TracerScreen.WriteLine("Width={0},Height={1},drSurface.Children.Count={2}",
                    drSurface.Width,
                   drSurface.Height,
                   drSurface.Children.Count
                   );
            List<ElemDibujo> led = new List<ElemDibujo>();
            ObtenElementosEnCanvas(drSurface, led, true, GestionDibujos.EsDeTipo, Tool.Connection);
            if (led.Count == 0)
                return;

            List<ElemDibujo> leToSearch = new List<ElemDibujo>();
            ObtenElementosEnCanvas(drSurface, leToSearch, true);

            //Se intenta conectar este camino que se ha cargado
            
            foreach (ElemDibujo ed in led)
            {
                // Each connection must be a Path whose Data is a PathGeometry with at least one
                // figure whose last segment is a LineSegment; otherwise a cast or index throws.
                Path path = ed.elem as Path;
                PathGeometry pg = path.Data as PathGeometry;
                PathFigure myPathFigure_pl = pg.Figures[0];
                TracerScreen.WriteLine("myPathFigure_pl.StartPoint={0}",myPathFigure_pl.StartPoint);
                // Figure points are local to the path, so the path's canvas offset is added: Left
                // 100 and StartPoint.X 5 give an absolute X of 105.
                Point p_ini = new Point(Canvas.GetLeft(ed.elem) + myPathFigure_pl.StartPoint.X, Canvas.GetTop(ed.elem) + myPathFigure_pl.StartPoint.Y);

                TracerScreen.WriteLine("p_ini={0}", p_ini.ToString());

                LineSegment l_seg = (LineSegment)myPathFigure_pl.Segments[myPathFigure_pl.Segments.Count - 1];
                Point p_fin = new Point(Canvas.GetLeft(ed.elem) + l_seg.Point.X, Canvas.GetTop(ed.elem) + l_seg.Point.Y);
                TracerScreen.WriteLine("p_fin={0}", p_fin.ToString());
                bool match_ini=false;
                // The connector found under each end point becomes the origin or the destination
                // of the connection.
                ElemDibujo e_ini = EditorConsola.ObtenConectorDebajo(drSurface, p_ini,ref match_ini);
                ElemDibujo e_fin = EditorConsola.ObtenConectorDebajo(drSurface, p_fin, ref match_ini);                

                // A fresh Conectores replaces any previous links. The origin is assigned even when
                // null, while the destination is assigned only when a connector was found.
                ed.comsConn.conectores = new Conectores();                
                ed.comsConn.conectores.e_conector_origen = e_ini;                

                if (e_ini != null)
                {
                    // Back-links: each found connector gets an Extremo stating its role and the
                    // connection that ends on it; BorraIed follows these links.
                    e_ini.comsConn.extremo = new Extremo();
                    e_ini.comsConn.extremo.t_c = TipoConector.Origen;
                    e_ini.comsConn.extremo.e_conexion = ed;
                }
                if (e_fin != null)
                {
                    ed.comsConn.conectores.e_conector_destino = e_fin;
                    e_fin.comsConn.extremo = new Extremo();
                    e_fin.comsConn.extremo.t_c = TipoConector.Destino;
                    e_fin.comsConn.extremo.e_conexion = ed;
                }
            }
        }

        /// <summary>
        /// Tracing only: every connection on the surface, nested ones included, is passed to
        /// VerificaConexion and nothing is modified.
        /// </summary>
        public static void VerificaConexiones(Canvas drSurface)
        {
            TracerScreen.WriteLine("VerificaConexiones");
            List<ElemDibujo> led = new List<ElemDibujo>();
            ObtenElementosEnCanvas(drSurface, led, true, EsDeTipo, Tool.Connection);
            if (led.Count == 0)
                return;

            foreach (ElemDibujo ed in led)
                VerificaConexion(ed);

        }


        /// <summary>
        /// Traces the position, size and alias text of both end connectors of a connection. Tracing
        /// stops at the first end connector that is not set.
        /// </summary>
        public static void VerificaConexion(ElemDibujo conexion)
        {
            TracerScreen.WriteLine("\tVerificaConexion,L={0},T={1},W={2},H={3}",
                Canvas.GetLeft(conexion.elem),
                Canvas.GetTop(conexion.elem),
                conexion.elem.Width,
                conexion.elem.Height 
                );

            Conectores conectores = conexion.comsConn.conectores;
            ElemDibujo e_ini = conectores.e_conector_origen;            
            TracerScreen.WriteLine("\t\t Comprobamos conector origen!=null"); 
            if (e_ini == null)
                return;
            TracerScreen.WriteLine("\t\tconector origen,L={0},T={1},W={2},H={3}",
            Canvas.GetLeft(e_ini.elem),
            Canvas.GetTop(e_ini.elem),
            e_ini.elem.Width,
            e_ini.elem.Height 
            );
            // The alias text is read by casting alias.elem to ExtendedTextBlock, so the origin
            // connector must have an alias.
            TracerScreen.WriteLine("\t\tAlias={0}",(e_ini.comsConn.alias.elem as ExtendedTextBlock).Text);

            ElemDibujo e_fin = conectores.e_conector_destino;            
            TracerScreen.WriteLine("\t\t Comprobamos conector destino!=null");
            if (e_fin == null)
                return;
            TracerScreen.WriteLine("\t\tconector destino,L={0},T={1},W={2},H={3}",
                Canvas.GetLeft(e_fin.elem),
                Canvas.GetTop(e_fin.elem),
                e_fin.elem.Width,
                e_fin.elem.Height 
                );
            TracerScreen.WriteLine("\t\tAlias={0}", (e_fin.comsConn.alias.elem as ExtendedTextBlock).Text);

        }






        /// <summary>
        /// Visits only the direct children of drSurface. Showing copies the element's own
        /// visibility to the indicator, so a hidden element does not gain a visible indicator;
        /// hiding collapses it. Indicators not marked inUse are left alone.
        /// </summary>
        public static void ShowWarningIconsAtCanvas(Canvas drSurface,Boolean flgShow)
        {
            UIElementCollection fmc = drSurface.Children;

            foreach (FrameworkElement fm in fmc)
            {
                if (fm.Tag is ElemDibujo)
                {
                    ElemDibujo testElemDibujo = fm.Tag as ElemDibujo;
                    if (testElemDibujo.isDataObject)
                        if (testElemDibujo.warningIndic!=null)
                            if (testElemDibujo.warningIndic.inUse)
                            {
                                if(flgShow)
                                    testElemDibujo.warningIndic.Visibility = testElemDibujo.elem.Visibility;
                                else
                                    testElemDibujo.warningIndic.Visibility = Visibility.Collapsed;
                            }
                 }
            }
        }



        /// <summary>
        /// Creates the two-way link between the editor element and its SVG model object and records
        /// parentSVG as the owner on both sides.
        /// </summary>
        public static void SetLinkElemDibujoElemSVG(ElemDibujo ed, ElementoBaseDibujo ebd, SVG parentSVG)
        {
            ed.homeSVG=parentSVG;
            
            ebd.parentSVG = parentSVG;            
            
            ed.linkedEBD = ebd;
            ebd.linkedElemDibujo = ed;
        }

        /// <summary>
        /// Local data objects get a back-link to the element as well as the forward link.
        /// </summary>
        public static void SetLinkElemDibujo2LocalHMIDataObject(ElemDibujo ed, HMIDataObject hdo)
        {
            
            hdo.linkedElemDib = ed;
            ed.dataObject = hdo;
        }

        /// <summary>
        /// Only the forward link is set, so the remote data object's own linkedElemDib is left
        /// unchanged.
        /// </summary>
        public static void SetLinkElemDibujo2RemoteHMIDataObject(ElemDibujo ed, HMIDataObject hdo)
        {
            ed.dataObject = hdo;
        }

        /// <summary>
        /// Places a cloned element: negative coordinates are clamped to 0, so (-12, 30) becomes (0,
        /// 30). The element is added above the others in z-order, positioned, assigned to its
        /// position info, and then given its accessories.
        /// </summary>
        public static void SituaElementoAtCanvasClonnedFromPosition(EditorConsola editorHMI, DrawingPage drPage, ElemDibujo Element, HMIDataObject ElementDataObj, Point PosElem, string adtTooltip, PositionElementInfo posInfo)
        {
            if (Element != null)
            {
                Point PosTmp = new Point(PosElem.X, PosElem.Y);

                if (PosTmp.X < 0 || PosTmp.Y < 0)
                {
                    if (PosTmp.X < 0)
                        PosTmp.X = 0;
                    if (PosTmp.Y < 0)
                        PosTmp.Y = 0;
                }

                drPage.drSurface.Children.Add(Element.elem);
                drPage.drSurface.SetAtHighZIndex(Element.elem);
                drPage.SetLeft(Element.elem, PosTmp.X);
                drPage.SetTop(Element.elem, PosTmp.Y);

                // Forces a layout pass so measured sizes are current before the element is
                // assigned to its position and its accessories are built.
                drPage.drSurface.UpdateLayout();
                Element.homeSVG = drPage.Svg;
                PosMngr.AssignElement2Position(Element, posInfo);
                SituaAccesoriosDeElementoAtCanvas(editorHMI, drPage, Element, ElementDataObj, adtTooltip, posInfo);
            }
        }

 
        /// <summary>
        /// Builds the element's accessories through the editor, wires its tooltip, hides it when
        /// its position is not on the SLD, and refreshes its view when a data object is given.
        /// </summary>
        public static void SituaAccesoriosDeElementoAtCanvas(EditorConsola editorHMI, DrawingPage drPage, ElemDibujo Element, HMIDataObject ElementDataObj, string adtTooltip, PositionElementInfo posInfo)
        {
            if (Element != null)
            {
                editorHMI.BuildHMIObjectAccesories(drPage, ElementDataObj, Element);

                // Removing before adding keeps exactly one subscription when this runs again for
                // the same element; removing a handler that was never added has no effect.
                Element.elem.ToolTipOpening -= new ToolTipEventHandler(editorHMI.DataObject_ToolTipOpening);
                Element.elem.ToolTipOpening += new ToolTipEventHandler(editorHMI.DataObject_ToolTipOpening);

                // WPF raises ToolTipOpening only when ToolTip is non-null, so a placeholder is set
                // and the handler can supply the real content.
                Element.elem.ToolTip = "@";

                // Elements configured as not on the SLD stay in the visual tree but are hidden
                // along with their label, which must exist in this case.
                if (Element.positionConf != null)
                    if (Element.positionConf.OnSLD == false)
                    {
                        Element.elem.Visibility = Visibility.Hidden;
                        Element.elemLabel.Visibility = Visibility.Hidden;
                    }
                if(ElementDataObj!=null)
                    editorHMI.UpdateViewOfObjectElement(Element, ElementDataObj.isFullyConfig);    
            }
        }

        /// <summary>
        /// Registers the element's data object with the SVG and, for Canvas-tool elements, recurses
        /// into every child of the DrawingSurface. A null svg skips registration but the recursion
        /// still runs.
        /// </summary>
        public static void AddHMIDataObjectsInDeep(SVG svg, FrameworkElement elem)
        {
            HMIDataObject hdo = GestionDibujos.GetDataObject(elem);
            if (hdo != null)
                if (svg != null)
                    HMIDataObjMngr.AddHDO2Svg(hdo, svg);

            if (GestionDibujos.EsDeTipo(elem, Tool.Canvas))
            {
                for (int i = 0; i < (elem as DrawingSurface).Children.Count; i++)
                {
                    FrameworkElement fe = (elem as DrawingSurface).Children[i] as FrameworkElement;
                    if (fe != null)
                        AddHMIDataObjectsInDeep(svg, fe);
                }
            }
        }


        /// <summary>
        /// Mirror of AddHMIDataObjectsInDeep: unregisters data objects from the SVG, recursing
        /// through Canvas-tool elements.
        /// </summary>
        public static void RemoveHMIDataObjectsInDeep(SVG svg, FrameworkElement elem)
        {
            HMIDataObject hdo = GestionDibujos.GetDataObject(elem);
            if (hdo != null)
                if (svg != null)
                    HMIDataObjMngr.RemoveHDOFromSvg(hdo, svg);

            if (GestionDibujos.EsDeTipo(elem, Tool.Canvas))
            {
                for (int i = 0; i < (elem as DrawingSurface).Children.Count; i++)
                {
                    FrameworkElement fe = (elem as DrawingSurface).Children[i] as FrameworkElement;
                    if (fe != null)
                        RemoveHMIDataObjectsInDeep(svg,fe);
                }
            }
        }


        /// <summary>
        /// Re-adds the label, side image and indicator of the element and of every nested element;
        /// each accessory goes onto the drs given, not the child's own parent. Glyphs are removed
        /// at each level.
        /// </summary>
        public static void AddHMIDataAccesoriesInDeep(ElemDibujo elemDib,DrawingSurface drs)
        {
            if (elemDib == null)
                return;

            ShowLabel(elemDib, drs);
            ShowSideImage(elemDib,drs);
            ShowIndicator(elemDib,drs);

            GlifosMisc.QuitaGlifos(elemDib.elem);
           
            if (GestionDibujos.EsDeTipo(elemDib.elem, Tool.Canvas))
            {
                for (int i = 0; i < (elemDib.elem as DrawingSurface).Children.Count; i++)
                {
                    FrameworkElement fe = (elemDib.elem as DrawingSurface).Children[i] as FrameworkElement;
                    if (fe != null)
                        AddHMIDataAccesoriesInDeep(GetElemDibujo(fe), drs);
                }
            }
        }


        /// <summary>
        /// Mirror of the add routine. HideLabel and HideIndicator only detach from the tree and
        /// keep inUse, while HideSideImage also clears flgInUse, so a later
        /// AddHMIDataAccesoriesInDeep restores labels and indicators but not side images.
        /// </summary>
        public static void RemoveHMIDataAccesoriesInDeep(ElemDibujo elemDib, DrawingSurface drs)
        {
            if (elemDib == null)
                return;

            HideLabel(elemDib,drs);
            HideSideImage(elemDib,drs);
            HideIndicator(elemDib,drs);
            GlifosMisc.QuitaGlifos(elemDib.elem);

            if (GestionDibujos.EsDeTipo(elemDib.elem, Tool.Canvas))
            {
                for (int i = 0; i < (elemDib.elem as DrawingSurface).Children.Count; i++)
                {
                    FrameworkElement fe = (elemDib.elem as DrawingSurface).Children[i] as FrameworkElement;
                    if (fe != null)
                        RemoveHMIDataAccesoriesInDeep(GetElemDibujo(fe), drs);
                }
            }
        }

        /// <summary>
        /// Only data objects are refreshed, and the refresh goes through the element's editor.
        /// </summary>
        public static void UpdateView(ElemDibujo elemDib)
        {
            if (elemDib.isDataObject)
                elemDib.mainEditor.UpdateViewOfThisObjectElement(elemDib.dataObject);
        }



        /// <summary>
        /// Añade elementdibujo y sus accesorios en el surface, hace un updateLayout
        /// </summary>
        /// <param name="drPage"></param>
        /// <param name="ed"></param>
        public static void PutElementOnCanvas(DrawingPage drPage,ElemDibujo ed)
        {
            
            // A UIElement can have only one parent, so adding it again would throw; the Contains
            // check makes the add repeatable.
            if (drPage.drSurface.Children.Contains(ed.elem) == false)
                drPage.drSurface.Children.Add(ed.elem);

            // After the add, the element's parent is this surface, so the accessories land on the
            // same surface.
            ShowLabel(ed);
            ShowIndicator(ed);
            ShowSideImage(ed);

            if (ed.dataObject != null)
            {
                ed.mainEditor.CreateElementSideImageFlag(drPage, ed, ed.dataObject);
                // Without position config the data object always joins the page SVG. With position
                // config it joins unless positionPage is set and its Id differs from this page's
                // ID; PassButton2Page elements join regardless.
                if (ed.positionConf == null)
                    HMIDataObjMngr.AddHDO2Svg(ed.dataObject, drPage.Svg);
                else
                {
                    if (!((ed.positionConf.positionPage != null) && ((ed.positionConf.positionPage != null) && (string.Compare(ed.positionConf.positionPage.Id, drPage.pageID)!=0))) || (ed.elem is PassButton2Page))
                        HMIDataObjMngr.AddHDO2Svg(ed.dataObject, drPage.Svg);
                }
            }
            drPage.isModified = true;
            drPage.drSurface.UpdateLayout();
        }

        /// <summary>
        /// Elimina un ElementoDibujo del canvas y sus respectivos accesorios
        /// </summary>
        /// <param name="drPage"></param>
        /// <param name="ed"></param>
        public static bool RemoveElementFromCanvas(DrawingPage drPage, ElemDibujo ed,Boolean deleteLinkedElements, ref int idxDeletedElem)
        {
            // Undoable removal: callers pass idxDeletedElem >= 0 so that each removed item is
            // recorded as an undo step. The NoUndoable overloads pass -1 instead.
            return RemoveElementFromCanvasCheckButton(drPage, ed, deleteLinkedElements, ref idxDeletedElem,false);
        }

        public static bool RemoveElementFromCanvasNoUndoable(DrawingPage drPage, ElemDibujo ed,Boolean deleteLinkedElements)
        {
            Int32 idxDeletedElem = -1;
            return RemoveElementFromCanvasCheckButton(drPage, ed, deleteLinkedElements, ref idxDeletedElem,false);
        }

        public static bool RemoveElementFromCanvasNoUndoable(DrawingPage drPage, ElemDibujo ed, Boolean deleteLinkedElements,Boolean forceRemoveButton)
        {
            Int32 idxDeletedElem = -1;
            return RemoveElementFromCanvasCheckButton(drPage, ed, deleteLinkedElements, ref idxDeletedElem,forceRemoveButton);
        }

        /// <summary>
        /// Elimina un ElementoDibujo del canvas y sus respectivos accesorios
        /// </summary>
        /// <param name="drPage"></param>
        /// <param name="ed"></param>
        public static bool RemoveElementFromCanvasCheckButton(DrawingPage drPage, ElemDibujo ed, Boolean deleteLinkedElements, ref int idxDeletedElem,Boolean forceRemoveButton)
        {

            // A page-1 pass button linked to a page is protected: without forceRemoveButton the
            // method returns false and removes nothing.
            if (ed.elem is PassButton2Page && ((ed.elem as PassButton2Page).ButType==BotonPasoA.PasoAPagina1))
            {
                PassButton2Page pb = ed.elem as PassButton2Page ;
                if (!String.IsNullOrEmpty(pb.linkedPageId))
                    if (forceRemoveButton == false)
                        return false;
            }

            List<ElemDibujo> removedLinkedChainItems=null;
            List<Int32> idxChild = new List<Int32>();
            List<Int32> zIndChild = new List<Int32>();
            List<DrawingSurface> lchildDS = new List<DrawingSurface>();
            // When linked elements are deleted and the linked page's SVG is loaded, their WPF
            // objects are removed and returned with index, z-index and parent surface for undo.
            // Otherwise they are deleted straight from the SVG data and no undo information is
            // kept.
            if (deleteLinkedElements)
            {
                //si/no esta en una pagina no se borra el enlace
                if (ed.positionConf != null)
                {
                    if (ed.positionConf.positionPage !=null)
                    { 
                        if (DrawingPageMngr.IsSVGLoaded(ed.mainEditor, ed.positionConf.positionPage.Id))
                            removedLinkedChainItems = PosMngr.DeleteLinkedObjectsFromWPF(drPage, ed.positionConf,  idxChild,zIndChild,lchildDS);
                        else
                            DrawingPageMngr.DeleteLinkedObjectsFromSVG(ed.positionConf.positionPage, ed.positionConf);
                    }
                }
            }

            int idxRes=-1;
            int zIndRes = -1;
            // Accessories are removed while ed.elem still has its parent surface; after
            // Children.Remove the Parent would be null.
            GestionDibujos.RemoveHMIDataAccesoriesInDeep(ed, ed.elem.Parent as DrawingSurface);
            // Z-index and real child index are captured before removal so that undo can put the
            // element back in the same slot.
            zIndRes = Panel.GetZIndex(ed.elem);
            idxRes = CYMEMEX_Misc.GetChildRealIndex(drPage.drSurface, ed.elem);
            drPage.drSurface.Children.Remove(ed.elem);

            // Data objects of the element and its nested children are removed from the page SVG
            // after the element leaves the canvas.
            GestionDibujos.RemoveHMIDataObjectsInDeep(drPage.Svg, ed.elem);

            
            // Each removed item takes the next undo slot and the counter advances. Position pages
            // record the element before its linked chain, other pages after it. Starting at 3 on a
            // position page with two linked items: element at 4, linked items at 5 and 6, and the
            // counter ends at 6.
            if (idxDeletedElem >= 0)
            {
                if (drPage.isPosition)
                {
                    drPage.undoObject.InsertInUnDoRedoForDelete(ed, drPage.drSurface, zIndRes, idxRes, idxDeletedElem + 1);
                    idxDeletedElem++;
                }

                if (removedLinkedChainItems != null)
                {
                    for (int i = 0; i < removedLinkedChainItems.Count; i++, idxDeletedElem++)
                        drPage.undoObject.InsertInUnDoRedoForDelete(removedLinkedChainItems[i], lchildDS[i], idxChild[i], zIndChild[i], (idxDeletedElem + 1));
                }


                if (drPage.isPosition == false)
                {
                    drPage.undoObject.InsertInUnDoRedoForDelete(ed, drPage.drSurface, zIndRes, idxRes, (idxDeletedElem + 1));
                    idxDeletedElem++;
                }
            }
            else
            {

                // Non-undoable path: if the element belongs to an SVG, undo commands referring to
                // it are dropped from the page's undo object.
                if(ed.homeSVG!=null)
                {
                    if (drPage != null)
                    {
                        drPage.undoObject.RemoveCommand(ed);
                    }
                }


            }
            // Every removal that gets past the pass-button check marks the page modified and
            // returns true.
            drPage.isModified = true;
            return true;
        }

        /// <summary>
        /// Detaches only ed.elem from its DrawingSurface parent and leaves accessories untouched.
        /// If any guard fails, a developer resource error is recorded instead of throwing.
        /// </summary>
        public static void RemoveElemDibujoFromCanvas(ElemDibujo ed)
        {
            if (ed != null)
                if(ed.elem!=null)
                    if (ed.elem.Parent is DrawingSurface)
                        if ((ed.elem.Parent as DrawingSurface).Children.Contains(ed.elem))
                        {
                            (ed.elem.Parent as DrawingSurface).Children.Remove(ed.elem);
                            return;
                        }

            
            CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.RESOURCE_ERROR, CentralConsoleAndErrorManager.ErrorDetails.INVALID_RESOURCE, "RemoveElemDibujoFromCanvas: error trying to remove element from canvas" , null);

        }

        /// <summary>
        /// Copies only the tool type and the two scale factors; the element, links and accessories
        /// are not touched.
        /// </summary>
        public static void CloneInfoFrom(ElemDibujo ed,ElemDibujo ElemDibujo2BClonned)
        {
            ed.tipo_elem = ElemDibujo2BClonned.tipo_elem;
            ed.escalaX = ElemDibujo2BClonned.escalaX;
            ed.escalaY = ElemDibujo2BClonned.escalaY;
        }

        /// <summary>
        /// Sustituye en el elemento drawing el framework element fm_elem que tiene suevo y copia el resto de características del drawing al framework element
        /// </summary>
        /// <param name="ed"></param>
        /// <param name="fm_elem"></param>
        public static void ReplaceElem(ElemDibujo ed,FrameworkElement fm_elem)
        {
            // The tooltip handler moves from the old control to the new one, and the new control
            // is tagged with ed so that every Tag-based lookup in this class resolves to ed.
            ed.elem.ToolTipOpening -= new ToolTipEventHandler(ed.mainEditor.DataObject_ToolTipOpening);
            ed.elem = fm_elem;            
            ed.elem.ToolTipOpening += new ToolTipEventHandler(ed.mainEditor.DataObject_ToolTipOpening);
            ed.elem.ToolTip = "@";
            
            fm_elem.Tag=ed;
            
            ed.elem.SnapsToDevicePixels=true;

        }
        
        /// <summary>
        /// Actualiza el fm_elem en el canvas del elemento drawing que lo contiene
        /// </summary>
        /// <param name="ed"></param>
        /// <param name="fm_elem"></param>
        public static void ReplaceElemAtCanvas(ElemDibujo ed, FrameworkElement fm_elem)
        {
            // Swaps the control in place, keeping the same child index, z-index and canvas
            // position, then rebinds ed to it. Nothing happens if the current control has no
            // DrawingSurface parent.
            if (fm_elem == null)
                return;

            DrawingSurface ds = ed.elem.Parent as DrawingSurface;
            if (ds != null)
            {
                Point pos = new Point(Canvas.GetLeft(ed.elem), Canvas.GetTop(ed.elem));
                int idx = ds.Children.IndexOf(ed.elem);
                int zidx = Panel.GetZIndex(ed.elem);

                ds.Children.Remove(ed.elem);
                // Removing the old child shifts later children down by one, so inserting at the
                // captured index puts the new control exactly where the old one was.
                ds.Children.Insert(idx, fm_elem);
                Panel.SetZIndex(fm_elem, zidx);
                Canvas.SetLeft(fm_elem, pos.X);
                Canvas.SetTop(fm_elem, pos.Y);
                ds.UpdateLayout();

                ReplaceElem(ed, fm_elem);
                fm_elem.UpdateLayout();

                if (ds.drPage != null)
                    ds.drPage.isModified = true;
            }
        }


        #endregion
        #region Accesorios

        #region Size
        /// <summary>
        /// Actualiza la escala de un elemento
        /// </summary>
        /// <param name="ed"></param>
        /// <param name="newScale"></param>
        public static void UpdateScale(ElemDibujo ed, double newScale,bool force = false)
        {
            // The factor overloads store the new values on ed and then apply them through
            // UpdateScale(ed, force).
            ed.escalaX = newScale;
            ed.escalaY = newScale;

            UpdateScale(ed, force);
        }
        public static void UpdateScale(ElemDibujo ed, double newScaleX, double newScaleY,bool force = false)
        {
            ed.escalaX = newScaleX;
            ed.escalaY = newScaleY;

            UpdateScale(ed, force);
        }

        /// <summary>
        /// Applies the stored factors according to the tool type. Without force, factors of exactly
        /// 1 and 1 skip all work. Freeform, triangle, quadrilateral, connection and line elements
        /// are not changed here.
        /// </summary>
        public static void UpdateScale(ElemDibujo ed, bool force = false)
        {
            if (!force)
            {
                if (ed.escalaX == 1 && ed.escalaY == 1)
                    return;                
            }

            switch (ed.tipo_elem)
            {
                case Tool.FreeForm:
                case Tool.Triangle:
                case Tool.Quadrilater:
                case Tool.Connection:
                case Tool.Linea:
                    break;
                case Tool.Image:
                    {
                        Image myImage = ed.elem as Image;
                        // Uses the rendered size when layout has run and otherwise the assigned
                        // Width and Height. The result multiplies the current size, so applying it
                        // twice compounds: 120 at 1.5 gives 180, then 270.
                        if (myImage.ActualWidth != 0 && myImage.ActualHeight != 0)
                        {
                            myImage.Width = myImage.ActualWidth * ed.escalaX;
                            myImage.Height = myImage.ActualHeight * ed.escalaY;
                        }
                        else
                        {
                            myImage.Width = myImage.Width * ed.escalaX;
                            myImage.Height = myImage.Height * ed.escalaY;
                        }
                        myImage.UpdateLayout();
                        break;
                    }
                case Tool.ElipseFigure:
                case Tool.RectanguloFigure:
                    {
                        // Width and Height are rescaled only when a measured size exists; Scale
                        // ends up holding escalaY, since that assignment comes last.
                        Cymemex.Common.ResourceLibrary.SVG.AnyGraphFigure rect = ed.elem as Cymemex.Common.ResourceLibrary.SVG.AnyGraphFigure;
                        if (rect.ActualWidth != 0 && rect.ActualHeight != 0)
                        {
                            rect.Width = rect.ActualWidth * ed.escalaX;
                            rect.Height = rect.ActualHeight * ed.escalaY;
                        }
                        
                        rect.Scale = ed.escalaX;
                        rect.Scale = ed.escalaY;

                        break;
                    }
                case Tool.Text:
                    ExtendedTextBlock etb = ed.elem as ExtendedTextBlock;
                    // RenderTransform changes only rendering, not layout size, so the text block's
                    // measured size stays unscaled.
                    etb.RenderTransform = new ScaleTransform(ed.escalaX, ed.escalaY);
                    break;
            }
        }
        
        #endregion
        #region Offset
        /// <summary>
        /// Mueve el elemento hasta Offset
        /// </summary>
        /// <param name="ed"></param>
        /// <param name="offset"></param>
        public static void MoveElementOffsetAtCanvas(ElemDibujo ed, Double offsetX, Double offsetY)
        {
            // Moves the element and its label together.
            MoveElementOffsetAtCanvas(ed, offsetX, offsetY, true, true);
        }
        /// <summary>
        /// Mueve el elemento hasta Offset
        /// </summary>
        /// <param name="ed"></param>
        /// <param name="offset"></param>
        public static void MoveElementOffsetAtCanvas(ElemDibujo ed, Double offsetX, Double offsetY, Boolean moveElem, Boolean moveLabel = true)
        {
            Size mySize;

            // The active page's size bounds the move on the right and bottom edges.
            mySize = ed.mainEditor.GetActivePage().pageSize;            
            

            if (offsetX != 0)
            {
                // Each axis is handled on its own. A data object whose definition fixes X is not
                // moved horizontally, and neither are its accessories.
                HMIDataObjectDef hmidod = GestionDibujos.GetDataObjectDef(ed.elem);
                if (hmidod == null || hmidod.fixedX == false)
                {
                    if (moveElem)
                    {
                        double elemX = Canvas.GetLeft(ed.elem);

                        // The right-hand clamp uses only the left edge: page width 800, left 780
                        // and offset 50 become an offset of 20, ending at 800. There is no clamp
                        // at 0 on the left.
                        if (mySize.Width < (elemX + offsetX ))
                            offsetX =  mySize.Width - elemX;
 
                        Canvas.SetLeft(ed.elem, elemX + offsetX);
                        // The offset is re-read from the canvas so accessories follow the
                        // element's real movement. With moveElem false, the raw offset goes
                        // straight to the accessories.
                        offsetX = Canvas.GetLeft(ed.elem) - elemX;

                    }
                    if (moveLabel)
                        MoveLabelOffsetX(ed, offsetX);
                    MoveSideImageOffsetX(ed, offsetX);
                    MoveIndicatorOffsetX(ed, offsetX);
                    SelectorMngr.MoveSelectorOffsetX(ed, offsetX);
                }

                offsetX = 0;
            }

            if (offsetY != 0)
            {
                HMIDataObjectDef hmidod = GetDataObjectDef(ed.elem);
                if (hmidod == null || hmidod.fixedY == false)
                {
                    if (moveElem)
                    {
                        double elemY = Canvas.GetTop(ed.elem);

                        // The bottom clamp includes the rendered height: page height 600, top 550,
                        // height 40 and offset 30 give 600 - 590 = 10.
                        if (mySize.Height < (elemY + offsetY + ed.elem.ActualHeight))
                            offsetY = mySize.Height - (elemY + ed.elem.ActualHeight);

                        Canvas.SetTop(ed.elem, elemY + offsetY);
                        offsetY = Canvas.GetTop(ed.elem) - elemY;
                    }
                    if (moveLabel)
                        MoveLabelOffsetY(ed, offsetY);
                    MoveSideImageOffsetY(ed, offsetY);
                    MoveIndicatorOffsetY(ed, offsetY);
                    SelectorMngr.MoveSelectorOffsetY(ed, offsetY);
                }

                offsetY = 0;
            }


            // Glyphs are repositioned from the element's new location once both axes are done.
            GlifosMisc.PosicionaGlifos(ed);
            GlifosMisc.MueveConexiones(ed.elem, new Point(offsetX, offsetY));


            // Children of a group canvas are positioned relative to it and move with it, so for
            // them only accessories are shifted, through a moveElem=false call.
            if (EsDeTipo(ed.elem, Tool.Canvas))
                MoveChildrenAccesoriesOffset(ed, offsetX, offsetY);


        }

        /// <summary>
        /// Handles one level per call; nested groups are reached because MoveElementOffsetAtCanvas
        /// calls back here for each child that is itself a canvas.
        /// </summary>
        public static void MoveChildrenAccesoriesOffset(ElemDibujo ed, Double offsetX, Double offsetY)
        {
            if (ed.elem is DrawingSurface)
            {
                DrawingSurface ds = ed.elem as DrawingSurface;
                                for (int chid = 0; chid < ds.Children.Count; chid++)
                {
                    if (ds.Children[chid] is FrameworkElement)
                        if ((ds.Children[chid] as FrameworkElement).Tag is ElemDibujo)
                            MoveElementOffsetAtCanvas((ds.Children[chid] as FrameworkElement).Tag as ElemDibujo, offsetX, offsetY, false, true);

                }
            }

        }

        #endregion
        #region Label
        public static void SetLabelAtPosition(ElemDibujo ed, double posX, double posY)
        {
            SetLabelAtPositionX(ed, posX);
            SetLabelAtPositionY(ed, posY);            
        }
        
        /// <summary>
        /// A non-negative posX is stored as given. A negative one keeps the stored X unless that is
        /// also unset (negative); then the label goes 10 px right of the element: left 50 and width
        /// 100 give 160.
        /// </summary>
        public static void SetLabelAtPositionX(ElemDibujo ed, double posX)
        {
            if (posX >= 0)
                ed.elemLabel.posLabel.X = posX;
            else
            {
                //Por defecto ponemos el texto en la posición: actual + (ACTUAL + 10)
                if (ed.elemLabel.posLabel.X < 0)
                    ed.elemLabel.posLabel.X = Canvas.GetLeft(ed.elem) + ed.elem.ActualWidth + 10;
            }
            Canvas.SetLeft(ed.elemLabel, ed.elemLabel.posLabel.X);
        }

        /// <summary>
        /// A non-negative posY is stored as given; a negative one with no stored Y puts the label
        /// level with the element's top.
        /// </summary>
        public static void SetLabelAtPositionY(ElemDibujo ed, double posY)
        {
            if (posY >= 0)
                ed.elemLabel.posLabel.Y = posY;
            else
            {
                //Por defecto ponemos el texto en la posición: actual inicial
                if (ed.elemLabel.posLabel.Y < 0)
                    ed.elemLabel.posLabel.Y = Canvas.GetTop(ed.elem);
            }
            Canvas.SetTop(ed.elemLabel, ed.elemLabel.posLabel.Y);
        }
        

        /// <summary>
        /// Absorbe los cambios que ha podido sufrir la posición del Label en un cambio en su relación con la posición del elemento
        /// </summary>
        /// <param name="ed"></param>
        public static void SyncLabelRelativePosition(ElemDibujo ed)
        {
            // relPosLabel stores element minus label, so it is negative when the label is right of
            // or below the element: element X 100 and label X 160 give -60.
            double labelX = Canvas.GetLeft(ed.elemLabel);
            double labelY = Canvas.GetTop(ed.elemLabel);

            double elemX = Canvas.GetLeft(ed.elem);
            double elemY = Canvas.GetTop(ed.elem);

            ed.elemLabel.relPosLabel.X = elemX - labelX;
            ed.elemLabel.relPosLabel.Y = elemY - labelY;
        }
        /// <summary>
        /// Coloca elemLabel en relación con elem la posición PosX,PosY(en pixeles) de distancia relativos a esquina superior izquierda de elem
        /// </summary>
        /// <param name="ed"></param>
        /// <param name="posX"></param>
        /// <param name="posY"></param>
        public static void SetLabelAtRelativePosition(ElemDibujo ed, double posX, double posY)
        {
            // Adds the offset to the element's corner: element (100, 40) and offset (60, 0) put
            // the label at (160, 40). A resulting negative coordinate falls into
            // SetLabelAtPosition's default branch.
            Point myPoint;

            myPoint = new Point();
            myPoint.X = Canvas.GetLeft(ed.elem);
            myPoint.Y = Canvas.GetTop(ed.elem);
            myPoint.X += posX;
            myPoint.Y += posY;

            SetLabelAtPosition(ed, myPoint.X, myPoint.Y);
        }

        public static void SetLabelColor(ElemDibujo ed, Brush bkColor, Brush fgColor)
        {
            // Null brushes fall back to black for the background and cyan for the foreground.
            if (bkColor == null)
                bkColor = Brushes.Black;

            if (fgColor == null)
                fgColor = Brushes.Cyan;

            ed.elemLabel.Background = bkColor;
            ed.elemLabel.Foreground = fgColor;
        }

        public static void SetLabelColorBk(ElemDibujo ed, Brush bkColor)
        {
            if (bkColor == null)
                bkColor = Brushes.Black;

            ed.elemLabel.Background = bkColor;
        }

        public static void SetLabelColorFg(ElemDibujo ed, Brush fgColor)
        {
            if (fgColor == null)
                fgColor = Brushes.Cyan;

            ed.elemLabel.Foreground = fgColor;
        }

        public static void MoveLabelOffset(ElemDibujo ed, double offsetX, double offsetY)
        {            
            if(ed.elemLabel!=null)
            {
                // posLabel is recomputed from the label's current canvas position plus the offset,
                // which keeps the stored position in sync with the screen.
                ed.elemLabel.posLabel.X = Canvas.GetLeft(ed.elemLabel) + offsetX;
                Canvas.SetLeft(ed.elemLabel, ed.elemLabel.posLabel.X);
                ed.elemLabel.posLabel.Y = Canvas.GetTop(ed.elemLabel) + offsetY;
                Canvas.SetTop(ed.elemLabel, ed.elemLabel.posLabel.Y);
            }
        }

        public static void MoveLabelOffsetX(ElemDibujo ed, double offsetX)
        {
            if (ed.elemLabel != null)
            {
                ed.elemLabel.posLabel.X = Canvas.GetLeft(ed.elemLabel) + offsetX;
                Canvas.SetLeft(ed.elemLabel, ed.elemLabel.posLabel.X);
            }
        }

        public static void MoveLabelOffsetY(ElemDibujo ed, double offsetY)
        {
            if (ed.elemLabel != null)
            {
                ed.elemLabel.posLabel.Y = Canvas.GetTop(ed.elemLabel) + offsetY;
                Canvas.SetTop(ed.elemLabel, ed.elemLabel.posLabel.Y);
            }
        }

        /// <summary>
        /// Puts the label just past the rendered text width. The gap is 7 px on position SVGs or
        /// when the text is not on a DrawingSurface, and 5 px otherwise: left 20 and width 80 on a
        /// position page give 107.
        /// </summary>
        public static void SyncLabel2TextXPos(ElemDibujo ed)
        {
            if (ed.elemLabel != null && ed.elem!=null)
            {
                if (ed.elem is ExtendedTextBlock)
                {
                    ExtendedTextBlock etb = ed.elem as ExtendedTextBlock;

                    Point startPos = new Point();
                    startPos.X = Canvas.GetLeft(etb);
                    startPos.Y = Canvas.GetTop(etb);


                    Size sz = CYMEMEX_HMI.GetTextSize(etb.Text,
                        etb.FontFamily.ToString(), etb.FontSize,
                        Brushes.Black
                        );
                    
                    if (etb.Parent is DrawingSurface)
                    {

                        if ((etb.Parent as DrawingSurface).drPage.Svg.IsPosition)
                            ed.elemLabel.posLabel.X = startPos.X + sz.Width + 7;
                        else
                            ed.elemLabel.posLabel.X = startPos.X + sz.Width + 5;
                    }
                    else
                        ed.elemLabel.posLabel.X = startPos.X + sz.Width + 7;
                    Canvas.SetLeft(ed.elemLabel, ed.elemLabel.posLabel.X);
                }
            }
        }

        /// <summary>
        /// Works from model data rather than a control: font size and x are parsed from the text
        /// element and the width of newVal is measured. Non-text elements, or an SVG that is
        /// neither Position nor SLD, return 0; when both flags are set, the SLD gap applies because
        /// it is assigned last.
        /// </summary>
        public static double GetLabelXPos(ElementoBaseDibujo ebd, String newVal)
        {
            double ret = 0;
            try
            {

                if (ebd is textElement)
                {
                    textElement te = ebd as textElement;

                    double fs = 0;
                    CYMEMEX_HMI_Parse.GetDouble(te._FontSize, ref fs);

                    double tx = 0;
                    CYMEMEX_HMI_Parse.GetDouble(te._x, ref tx);

                    Size sz = CYMEMEX_HMI.GetTextSize(newVal,
                        te._FontFamily, fs,
                        Brushes.Black
                        );


                    if (ebd.parentSVG.IsPosition)
                        ret = tx + sz.Width + 7;

                    if (ebd.parentSVG.IsSLD)
                        ret = tx + sz.Width + 5;


                }
            }
            catch (Exception ee)
            {
                // Exceptions are recorded against the element's objId, and the value computed so
                // far is returned.
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.CORE_EXCEPTION, CentralConsoleAndErrorManager.ErrorDetails.DATA_LOGIC_ERROR, "GetLabelXPos: exception <" + ee.Message.ToString() + "> working with ElementoBaseDibujo id <" + ebd.objId + ">", null);
            }
            return ret;
        }

        /// <summary>
        /// Muestra el label en el mismo canvas que el elemento con las características que tenga
        /// </summary>
        /// <param name="ed"></param>
        public static void ShowLabel(ElemDibujo ed)
        {
            ShowLabel(ed, ed.elem.Parent as DrawingSurface);
        }
        /// <summary>
        /// Muestra el label en el canvas con las características que tenga
        /// </summary>
        /// <param name="ed"></param>
        /// <param name="ds"></param>
        public static void ShowLabel(ElemDibujo ed, DrawingSurface ds)
        {
            // Re-adds only labels already marked inUse, and only if absent, so repeated calls are
            // harmless.
            if (ds == null || ed.elemLabel == null)
                return;

            if (ed.elemLabel.inUse && !ds.Children.Contains(ed.elemLabel))
                ds.Children.Add(ed.elemLabel);
        }

        /// <summary>
        /// Muestra/quita de pantalla en el mismo canvas que el elemento 
        /// </summary>
        /// <param name="ed"></param>
        /// <param name="flgShow"></param>
        public static void ShowLabel(ElemDibujo ed, Boolean flgShow)
        {
            ShowLabel(ed, flgShow, null, null, -1, -1);
        }
        /// <summary>
        /// Muestra/quita de pantalla en el mismo canvas que el elemento 
        /// </summary>
        /// <param name="ed"></param>
        /// <param name="flgShow"></param>
        public static void ShowLabel(ElemDibujo ed, Boolean flgShow, Brush bkColor, Brush fgColor, double posX, double posY)
        {

            // Showing sets inUse and adds the label to the element's parent, so both the label and
            // that parent must exist. Passing -1 positions means default placement. The side image
            // is resynced because it sits after the label.
            DrawingSurface ds = ed.elem.Parent as DrawingSurface;

            if (flgShow)
            {
                if (!ed.elemLabel.inUse)
                {
                    ed.elemLabel.inUse = true;
                    ds.Children.Add(ed.elemLabel);
                }
                SetLabelAtPosition(ed, posX, posY);
                SyncSideImg2TextXPos(ed);
                if (bkColor != null)
                    ed.elemLabel.Background = bkColor;
                if (fgColor != null)
                    ed.elemLabel.Foreground = fgColor;
            }
            else
            {
                // Hiding clears inUse and removes the label, so ShowLabel(ed, ds) will not bring
                // it back.
                if (ed.elemLabel != null)
                    if (ed.elemLabel.inUse)
                    {
                        ed.elemLabel.inUse = false;                        
                        if(ds!=null)
                            if(ds.Children != null )
                                if(ds.Children.Contains(ed.elemLabel))
                                    ds.Children.Remove(ed.elemLabel);
                    }
            }
        }


        /// <summary>
        /// Oculta el label en el mismo canvas que el elemento
        /// </summary>
        /// <param name="ed"></param>
        public static void HideLabel(ElemDibujo ed)
        {
            HideLabel(ed, ed.elem.Parent as DrawingSurface);
        }
        /// <summary>
        /// Oculta el label en el canvas indicado
        /// </summary>
        /// <param name="ed"></param>
        /// <param name="ds"></param>
        public static void HideLabel(ElemDibujo ed, DrawingSurface ds)
        {
            // Removes the label from the tree but keeps inUse, unlike ShowLabel(ed, false), so
            // ShowLabel(ed, ds) can restore it later.
            if (ds == null || ed.elemLabel == null)
                return;

            if (ds.Children.Contains(ed.elemLabel))
                ds.Children.Remove(ed.elemLabel);
        }


        /// <summary>
        /// Moves the label on one axis per call and keeps the other. For CenteredX, element left
        /// 100 and width 80 with label width 40 give 120. An unknown alignment returns without
        /// change.
        /// </summary>
        public static void AlignLabel(ElemDibujo ed, PrgDef.Align align)
        {
            double x, y;

            x = Canvas.GetLeft(ed.elemLabel);
            y = Canvas.GetTop(ed.elemLabel);
            switch (align)
            {
                case PrgDef.Align.Left:
                    x = Canvas.GetLeft(ed.elem);
                    break;
                case PrgDef.Align.CenteredX:
                    x = Canvas.GetLeft(ed.elem) + (ed.elem.ActualWidth - ed.elemLabel.ActualWidth) / 2;
                    break;
                case PrgDef.Align.Right:
                    x = Canvas.GetLeft(ed.elem) + ed.elem.ActualWidth - ed.elemLabel.ActualWidth;
                    break;
                case PrgDef.Align.Top:
                    y = Canvas.GetTop(ed.elem);
                    break;
                case PrgDef.Align.CenteredY:
                    y = Canvas.GetTop(ed.elem) + (ed.elem.ActualHeight - ed.elemLabel.ActualHeight) / 2;
                    break;
                case PrgDef.Align.Bottom:
                    y = Canvas.GetTop(ed.elem) + ed.elem.ActualHeight - ed.elemLabel.ActualHeight;
                    break;
                default:
                    return;
            }
            SetLabelAtPosition(ed, x, y);
        }

        /// <summary>
        /// Crea un TextBlock auxiliar y lo añade a la lista dummy del elemento
        /// </summary>
        /// <param name="ed"></param>
        public static TextBlock AddDummyTextBlock(ElemDibujo ed)
        {
            // The TextBlock is only stored in ed.dummy and returned; it is not added to any
            // surface here.
            TextBlock tb = new TextBlock();
            
            ed.dummy.Add(tb);

            return tb;
        }

        #endregion
        #region sideImg
        public static void ShowSideImage(ElemDibujo ed)
        {
            ShowSideImage(ed, ed.elem.Parent as DrawingSurface);
        }

        /// <summary>
        /// Same rule as ShowLabel(ed, ds): only an image already flagged in use is re-added, and
        /// only if absent.
        /// </summary>
        public static void ShowSideImage(ElemDibujo ed, DrawingSurface ds)
        {
            if (ds == null || ed.sideImg == null)
                return;

            if (ed.sideImg._img == null)
                return;


            if(ed.sideImg.flgInUse && !ds.Children.Contains(ed.sideImg._img))
                ds.Children.Add(ed.sideImg._img);
        }

        public static void ShowSideImage(ElemDibujo ed, Boolean flgShow)
        {
            ShowSideImage(ed, flgShow, null, null, -1, -1);
        }

        /// <summary>
        /// Same flag-driven pattern as the label. Showing needs a parent surface; the image must
        /// exist before ed.sideImg is dereferenced.
        /// </summary>
        public static void ShowSideImage(ElemDibujo ed, Boolean flgShow, Brush bkColor, Brush fgColor, double posX, double posY)
        {

            DrawingSurface ds = ed.elem.Parent as DrawingSurface;

            if (ed.sideImg._img == null)
                return;

            if (flgShow)
            {
                if (!ed.sideImg.flgInUse)
                {
                    ed.sideImg.flgInUse = true;
                    ds.Children.Add(ed.sideImg._img);
                }
                SetSideImageAtPosition(ed, posX, posY);
            }
            else
            {
                if (ed.sideImg != null)
                    if (ed.sideImg.flgInUse)
                    {
                        ed.sideImg.flgInUse = false;
                        ds.Children.Remove(ed.sideImg._img);
                    }
            }
        }

        public static void HideSideImage(ElemDibujo ed)
        {
            HideSideImage(ed, ed.elem.Parent as DrawingSurface);
        }

        /// <summary>
        /// Unlike HideLabel and HideIndicator, this also clears flgInUse, so ShowSideImage(ed, ds)
        /// will not re-add the image.
        /// </summary>
        public static void HideSideImage(ElemDibujo ed, DrawingSurface ds)
        {
            if (ds == null || ed.sideImg == null)
                return;

            if (ed.sideImg._img == null)
                return;

            if (ds.Children.Contains(ed.sideImg._img))
            {
                ds.Children.Remove(ed.sideImg._img);
                ed.sideImg.flgInUse = false;
            }
        }

        public static Boolean IsSideImageOn(ElemDibujo ed)
        {
            return ed.sideImg.flgInUse;
        }

        
        /// <summary>
        /// X is taken as given when non-negative; otherwise it goes after the label if one is in
        /// use, or after the element, with a gap of 7 on position SVGs and 5 otherwise. Y is
        /// centred on the element: top 50, height 20 and image height 12 give 54.
        /// </summary>
        public static void SetSideImageAtPosition(ElemDibujo ed, double posX, double posY)
        {
            Size sz;

            if (ed.elem is ExtendedTextBlock)
            {
                sz = MiscText.GetTextSize(ed.elem as ExtendedTextBlock);
                // For text, the font baseline is subtracted from the measured height before
                // centring.
                sz.Height = sz.Height - (ed.elem as ExtendedTextBlock).FontFamily.Baseline;
            }
            else
                sz = new Size(ed.elem.ActualWidth, ed.elem.ActualHeight);

            if (posX >= 0)
                ed.sideImg._posSideElem.X = posX;
            else
            {
                double offsetX = 5;
                if(ed.elem.Parent is DrawingSurface)
                    if ((ed.elem.Parent as DrawingSurface).drPage.Svg.IsPosition)
                        offsetX = 7;

                if (ed.elemLabel != null && ed.elemLabel.inUse )
                {
                    Size szLabel = MiscText.GetTextSize(ed.elemLabel);
                    ed.sideImg._posSideElem.X = Canvas.GetLeft(ed.elemLabel) + szLabel.Width + offsetX;
                }
                else
                    ed.sideImg._posSideElem.X = Canvas.GetLeft(ed.elem)  + sz.Width + offsetX;
            }

            if (posY >= 0)
                ed.sideImg._posSideElem.Y = posY;
            else
            {
                // A layout pass makes the image's Height current before it is used for vertical
                // centring.
                ed.sideImg._img.UpdateLayout();
                ed.sideImg._posSideElem.Y = Canvas.GetTop(ed.elem) + (sz.Height - ed.sideImg.Height) / 2;
            }

            Canvas.SetLeft(ed.sideImg._img, ed.sideImg._posSideElem.X);
            Canvas.SetTop(ed.sideImg._img, ed.sideImg._posSideElem.Y);

            ed.sideImg._img.UpdateLayout();
        }
        
        /// <summary>
        /// Measures the text about to be shown instead of the label's current content. With no
        /// label it uses ed.elem.Width, the assigned width, rather than the ActualWidth used by
        /// SetSideImageAtPosition.
        /// </summary>
        public static void SyncSideImg2TextXPos(ElemDibujo ed,String LabelTxt)
        {
            if (ed.elem != null)
            {
                double offsetX = 5;
                if (ed.elem.Parent is DrawingSurface)
                    if ((ed.elem.Parent as DrawingSurface).drPage.Svg.IsPosition)
                        offsetX = 7;

                if (ed.elemLabel != null && ed.elemLabel.inUse)
                {
                    Size szLabel = CYMEMEX_HMI.GetTextSize(LabelTxt,
                        ed.elemLabel.FontFamily.ToString(), ed.elemLabel.FontSize,
                        Brushes.Black
                        );

                    ed.sideImg._posSideElem.X = Canvas.GetLeft(ed.elemLabel) + szLabel.Width + offsetX;
                }
                else
                    ed.sideImg._posSideElem.X = Canvas.GetLeft(ed.elem)  + ed.elem.Width + offsetX;
                Canvas.SetLeft(ed.sideImg._img, ed.sideImg._posSideElem.X);
            }
        }
        /// <summary>
        /// Same rule as the overload above, but measures the label's current content; only X
        /// changes.
        /// </summary>
        public static void SyncSideImg2TextXPos(ElemDibujo ed)
        {
            if (ed.elem != null)
            {
                double offsetX = 5;
                if (ed.elem.Parent is DrawingSurface)
                    if ((ed.elem.Parent as DrawingSurface).drPage.Svg.IsPosition)
                        offsetX = 7;

                if (ed.elemLabel != null && ed.elemLabel.inUse)
                {
                    Size szLabel = MiscText.GetTextSize(ed.elemLabel);
                    
                    ed.sideImg._posSideElem.X = Canvas.GetLeft(ed.elemLabel) + szLabel.Width + offsetX;
                }
                else
                    ed.sideImg._posSideElem.X = Canvas.GetLeft(ed.elem)  + ed.elem.Width + offsetX;
                Canvas.SetLeft(ed.sideImg._img, ed.sideImg._posSideElem.X);
            }
        }

        /// <summary>
        /// Offsets accumulate on _posSideElem instead of being read back from the canvas, as the
        /// label routines do, so _posSideElem must match the image's real position.
        /// </summary>
        public static void MoveSideImageOffsetX(ElemDibujo ed, double offsetX)
        {
            if(ed.sideImg!=null)
            {
                if (ed.sideImg._img != null)
                {
                    ed.sideImg._posSideElem.X += offsetX;

                    Canvas.SetLeft(ed.sideImg._img, ed.sideImg._posSideElem.X);
                }
            }
        }
        public static void MoveSideImageOffsetY(ElemDibujo ed, double offsetY)
        {
            if (ed.sideImg != null)
            {
                if (ed.sideImg._img != null)
                {
                    ed.sideImg._posSideElem.Y += offsetY;

                    Canvas.SetTop(ed.sideImg._img, ed.sideImg._posSideElem.Y);
                }
            }
        }
        public static void MoveSideImageOffset(ElemDibujo ed, double offsetX, double offsetY)
        {            
            if (ed.sideImg != null)
            {
                if (ed.sideImg._img != null)
                {
                    ed.sideImg._posSideElem.X += offsetX;

                    Canvas.SetLeft(ed.sideImg._img, ed.sideImg._posSideElem.X);
                    
                    ed.sideImg._posSideElem.Y += offsetY;

                    Canvas.SetTop(ed.sideImg._img, ed.sideImg._posSideElem.Y);
                }
            }
        }


        #endregion
        #region warningIcon
        /// <summary>
        /// Muestra Indicador en el mismo canvas que el elemento
        /// </summary>
        /// <param name="ed"></param>
        public static void ShowIndicator(ElemDibujo ed)
        {
            ShowIndicator(ed, ed.elem.Parent as DrawingSurface);
        }

        /// <summary>
        /// Muestra Indicador en el canvas seleccionado, usando la posición establecida en Iniciar Indicador
        /// </summary>
        /// <param name="ed"></param>
        public static void ShowIndicator(ElemDibujo ed, DrawingSurface ds)
        {
            // Re-adds only an indicator already marked inUse, and only if absent.
            if (ds == null || ed.warningIndic == null)
                return;

            if (ed.warningIndic.inUse && !ds.Children.Contains(ed.warningIndic))
                ds.Children.Add(ed.warningIndic);
        }

        /// <summary>
        /// Muestra Indicador/Lo oculta en el mismo canvas que el elemento. 
        /// Utiliza la posición establecida en Iniciar Indicador
        /// </summary>
        public static void ShowIndicator(ElemDibujo ed, Boolean flgShow)
        {
            // The default position sits 10 px in from the element's bottom-right corner: element
            // (100, 50) with size 40x30 gives (130, 70).
            DrawingSurface ds = ed.elem.Parent as DrawingSurface;
            if (ds == null)
                return;

            Point p = new Point(Canvas.GetLeft(ed.elem), Canvas.GetTop(ed.elem));
            Size s = new Size(ed.elem.ActualWidth, ed.elem.ActualHeight);
            p.X = p.X + s.Width - 10;
            p.Y = p.Y + s.Height - 10;

            ShowIndicator(ed, flgShow, p);

        }
        /// <summary>
        /// Muestra Indicador/Lo oculta en el mismo canvas que el elemento con la posición "pos"
        /// </summary>
        /// <param name="ed"></param>
        /// <param name="flgShow"></param>
        /// <param name="pos"></param>
        public static void ShowIndicator(ElemDibujo ed, Boolean flgShow, Point pos)
        {
            DrawingSurface ds = ed.elem.Parent as DrawingSurface;
            if (ds == null)
                return;

            if (flgShow)
            {
                // The indicator is created on first use. Position, z-index, tooltip and click
                // handler are applied only when it changes to in use; later shows while it is
                // already in use do not move it.
                if (ed.warningIndic == null)
                    ed.warningIndic = new WarningIndicator(ed);

                if (!ed.warningIndic.inUse)
                {
                    ed.warningIndic.inUse = true;
                    ds.Children.Add(ed.warningIndic);
                    Canvas.SetLeft(ed.warningIndic, pos.X);
                    Canvas.SetTop(ed.warningIndic, pos.Y);
                    Panel.SetZIndex(ed.warningIndic, 32747);
                    ed.warningIndic.ToolTip = UITextLookupConverter.Traduccion("WarningConfigNotFinished");
                    ed.warningIndic.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(warningIndic_MouseLeftButtonDown);
                }
            }
            else
            {
                // Clears inUse and removes the indicator; an element that never had one is left
                // alone.
                if (ed.warningIndic != null)
                    if (ed.warningIndic.inUse)
                    {
                        ed.warningIndic.inUse = false;
                        ds.Children.Remove(ed.warningIndic);
                    }
            }
        }

        /// <summary>
        /// Oculta el indicador en el mismo canvas que el elemento
        /// </summary>
        /// <param name="ed"></param>
        public static void HideIndicator(ElemDibujo ed)
        {
            HideIndicator(ed, ed.elem.Parent as DrawingSurface);
        }

        /// <summary>
        /// Oculta el indicador en el canvas pasado por parametros
        /// </summary>
        /// <param name="ed"></param>
        /// <param name="ds"></param>
        public static void HideIndicator(ElemDibujo ed, DrawingSurface ds)
        {
            // Removes the indicator from the tree but keeps inUse, so ShowIndicator(ed, ds) and
            // ShowWarningIconsAtCanvas still treat it as active.
            if (ds == null || ed.warningIndic == null)
                return;

            if (ds.Children.Contains(ed.warningIndic))
                ds.Children.Remove(ed.warningIndic);
        }

        public static void SetIndicatorAtPosition(ElemDibujo ed, double posX, double posY)
        {
            if (ed.warningIndic != null)
            {
                Canvas.SetLeft(ed.warningIndic, posX);
                Canvas.SetTop(ed.warningIndic, posY);
            }
        }

        /// <summary>
        /// Moves the indicator by reading its current canvas position and adding the offset; an
        /// element without an indicator is skipped.
        /// </summary>
        public static void MoveIndicatorOffsetX(ElemDibujo ed, double offsetX)
        {
            if (ed.warningIndic != null)
            {
                double aux = Canvas.GetLeft(ed.warningIndic) + offsetX;
                 Canvas.SetLeft(ed.warningIndic, aux);
            }
        }
        public static void MoveIndicatorOffsetY(ElemDibujo ed, double offsetY)
        {
            if (ed.warningIndic != null)
            {
                double aux = Canvas.GetTop(ed.warningIndic) + offsetY;
                Canvas.SetTop(ed.warningIndic, aux);
            }
        }
        public static void MoveIndicatorOffset(ElemDibujo ed, double offsetX, double offsetY)
        {
            if (ed.warningIndic != null)
            {
                double aux = Canvas.GetLeft(ed.warningIndic) + offsetX;
                Canvas.SetLeft(ed.warningIndic, aux);
                aux = Canvas.GetTop(ed.warningIndic) + offsetY;
                Canvas.SetTop(ed.warningIndic, aux);
            }
        }


        #endregion
        #region Events
               

        public static void warningIndic_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }


        #endregion
        #endregion
    }
}
