using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Documents;
using System.Windows.Shapes;
using System.ComponentModel;

using Cymemex.Common.ICFDataManager;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.CentralError;
using Microsoft.Practices.Unity;
using Xceed.Wpf.Toolkit;
using System.Windows.Interop;
using System.Windows.Controls.Primitives;
using Microsoft.Win32;
using System.Xml.Linq;
using Cymemex.Common.XMLLibrary;
using System.Windows.Markup;
using System.Windows.Threading;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.SVG;
using System.Media;
using Cymemex.Common.ResourceLibrary.Translation;

namespace CYMEMEX.DrameNia.Editor {
    public partial class EditorConsola : UserControl {
#if false // repeat of superBlockPagesList in EditorConsola.cs (that copy compiles)
        public BlockPagesContainer superBlockPagesList;
#endif


        private Boolean OrderPagesAtHMI() {
            if (GetActivePage().Svg.Parent is HMI) {
                // Only the HMI branch compacts order values after a change; single-line and
                // graphical-diagram blocks instead renumber from 0 when the page's device is a
                // relay and from 1 otherwise.
                if (OrderPagesAtPageBlock((GetActivePage().Svg.Parent as HMI).SVGs)) (GetActivePage().Svg.Parent as HMI).CompactSVGOrderValues();
                return true;
            } else if (GetActivePage().Svg.Parent is SLDiagram) {
                if (OrderPagesAtPageBlock((GetActivePage().Svg.Parent as SLDiagram).SVGs)) (GetActivePage().Svg.Parent as SLDiagram).ReorderSVGOs(DataOperators.IsRelay(GetActivePage().Svg.getIED()) ? 0 : 1);
                return true;
            } else if (GetActivePage().Svg.Parent is GraphicalDiagrams) {
                if (OrderPagesAtPageBlock((GetActivePage().Svg.Parent as GraphicalDiagrams).SVGs)) (GetActivePage().Svg.Parent as GraphicalDiagrams).ReorderSVGOs(DataOperators.IsRelay(GetActivePage().Svg.getIED()) ? 0 : 1);
                return true;
            }
            // A page whose parent is none of the three block types is left untouched, yet the
            // result is still true.
            return true;
        }

        public bool OrderSLDiagramsAtHMI(List<SLDiagram> SLDs) {
            bool OrderChanges = false;
            List<ElementDataOrder> listElemDataOrder = new List<ElementDataOrder>();

            for (int idx = 0; idx < SLDs.Count; idx++) {
                ElementDataOrder element = new ElementDataOrder(SLDs[idx].Order, "", UITextLookupConverter.Traduccion(SLDs[idx].GrpName), UITextLookupConverter.Traduccion(SLDs[idx].GrpDesc), UITextLookupConverter.Traduccion("Unifilar"), true);
                // The dialog rows are matched back to diagrams by hash code, so this code must
                // stay stable while the dialog is open.
                element.Code = SLDs[idx].GetHashCode();
                listElemDataOrder.Add(element);
            }

            // The dialog writes the new order into the ElementDataOrder rows; the diagrams change
            // only once it is accepted.
            ElementOrder dialog = new ElementOrder("MenuItemOrderUnifilares", listElemDataOrder, Brushes.White, true, true, true);
            dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            if (dialog.ShowDialog() == true) {
                //Recupera los datos del diálogo
                for (int idx = 0; idx < SLDs.Count; idx++) {
                    int Code = SLDs[idx].GetHashCode();
                    for (int idxDlg = 0; idxDlg < listElemDataOrder.Count; idxDlg++) {
                        if (listElemDataOrder[idxDlg].Code == Code) {
                            if (SLDs[idx].Order != listElemDataOrder[idxDlg].Order) {
                                SLDs[idx].Order = listElemDataOrder[idxDlg].Order;
                                OrderChanges = true;
                            }
                            break;
                        }
                    }
                }
                return OrderChanges;
            }
            return false;
        }

        /// <summary>
        /// Lists the ordinary pages of a block in a dialog and writes back order and enabled state.
        /// Returns true only when some order changed; a change to the enabled flag alone returns
        /// false.
        /// </summary>
        public Boolean OrderPagesAtPageBlock(ObservableCollection<SVG> SVGList) {
            int idx;
            int staticPages = 0;
            int sldPages = 0;
            Boolean staticPageIsFirst = true;
            Boolean OrderChanges = false;

            // An empty block has no device to test, so it beeps and returns before SVGList[0] is
            // read.
            if (SVGList.Count == 0) {
                SystemSounds.Beep.Play();
                return false;
            }

            Boolean isSCU = DataOperators.IsSCU(SVGList[0].getIED());
            List<ElementDataOrder> listElemDataOrder = new List<ElementDataOrder>();
            for (idx = 0; idx < SVGList.Count; idx++) {
                // staticPageIsFirst is never cleared here, so this branch never fires and static
                // pages fall through to the SLD test or into the dialog list.
                if (SVGList[idx].IsStatic && !staticPageIsFirst) {
                    staticPages++;
                } else if (SVGList[idx].IsSLD) {
                    sldPages++;
                } else {
                    ElementDataOrder element = new ElementDataOrder(SVGList[idx].Order, "", UITextLookupConverter.Traduccion(SVGList[idx].Name), UITextLookupConverter.Traduccion(SVGList[idx].Desc), UITextLookupConverter.Traduccion(SVGList[idx]._screenType), SVGList[idx].IsEnabled);
                    element.Code = SVGList[idx].GetHashCode();
                    listElemDataOrder.Add(element);
                }
            }


            if (listElemDataOrder.Count > 0) {
                // For an SCU the dialog uses the positions caption and its last flag is set; for
                // other devices it orders and enables pages.
                ElementOrder dialog = new ElementOrder(isSCU ? "MenuItemOrderPosiciones" : "MenuItemOrderAndEnablePages", listElemDataOrder, Brushes.White, true, true, isSCU);
                dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                if (dialog.ShowDialog() == true) {
                    //Recupera los datos del diálogo
                    for (idx = 0; idx < SVGList.Count; idx++) {
                        int Code = SVGList[idx].GetHashCode();
                        for (int idxDlg = 0; idxDlg < listElemDataOrder.Count; idxDlg++) {
                            if (listElemDataOrder[idxDlg].Code == Code) {
                                if (SVGList[idx].Order != listElemDataOrder[idxDlg].Order) {
                                    SVGList[idx].Order = listElemDataOrder[idxDlg].Order;
                                    OrderChanges = true;
                                }
                                // The enabled flag is always copied from the row, even when the
                                // order did not change.
                                SVGList[idx].IsEnabled = listElemDataOrder[idxDlg].Enabled;
                                break;
                            }
                        }
                    }
                    return OrderChanges;
                }
            } else {
                // Reached when every page is a single-line diagram, so there is nothing to order.
                MessageBoxResult dialogRes;
                dialogRes = Xceed.Wpf.Toolkit.MessageBox.Show(Application.Current.MainWindow, UITextLookupConverter.Traduccion("ErrorMsgTheresNoPage2Order"), "",
                         MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            return false;
        }

        private void OrderPageElements(object sender, RoutedEventArgs args) {
            OrderPageElements();
        }

        /// <summary>
        /// Renumbers the active page's elements from a base that depends on page type and device,
        /// then opens the order dialog on top of that numbering.
        /// </summary>
        public void OrderPageElements() {
            if (superBlockPagesList.ActiveBlockPage.IsAnyActivePage) {
                //Without back element. 
                int baseOrderElementsAtSVG = Constants.baseOrderElementsAtSVGNoBackGround;

                if (GetActivePage().pageType == PrgDef.TipoDePagina.tipo_HMI)
                    if (DataOperators.IsRelay(GetActivePage().Svg.getIED()))
                        baseOrderElementsAtSVG = Constants.baseOrderElementsAtSVG;

                // This must run before the dialog is built so the orders shown are contiguous from
                // the chosen base.
                GetActivePage().Svg.ReorderHMIDataObjects(baseOrderElementsAtSVG);//Reorder out of all elements, 
                OrderElementsAtCurrentPage();//We open a dialog here
            }
        }

        //Obtener y ordenar los elementos del SVG actual
        public void OrderElementsAtCurrentPage() {
            string TextLangKey = "";
            string toolTipText = "";
            Image imageRepresentation = null;
            int additionalBaseOrderElementsAtSVG = 0;

            try {
                List<ElementDataOrder> listElemDataOrder = new List<ElementDataOrder>();
                foreach (HMIDataObject HMIDataObj in GetActivePage().Svg.HMIDataObjectList) {
                    // Order -1 marks the background, which is therefore always kept, while lower
                    // values are skipped.
                    if (HMIDataObj.Order > -2)//-1 is for Backgound, but not for elements
                    {
                        // Objects with no linked drawing element get no dialog row, but each one
                        // raises the offset added to the new orders so they keep slots below the
                        // listed elements.
                        if (HMIDataObj.linkedElemDib == null) {
                            additionalBaseOrderElementsAtSVG++;
                        } else if (HMIDataObj.linkedElemDib is ElemDibujo) {
                            // toolTipText is not reset inside the loop, so an element without a tooltip
                            // shows the tooltip of the previous one.
                            if ((HMIDataObj.linkedElemDib as ElemDibujo).elem.ToolTip != null)
                                toolTipText = (HMIDataObj.linkedElemDib as ElemDibujo).elem.ToolTip.ToString();

                            CYMEMEX_ImgMngr.ToImage(GetActivePage().drSurface, (HMIDataObj.linkedElemDib as ElemDibujo).elem, out imageRepresentation);

                            string elementName = toolTipText;
                            object signalRef = HMIDataObjMngr.GetSignalRefAttrib(HMIDataObj);
                            if (signalRef != null)
                                elementName = toolTipText + " : " + (signalRef as Attrib).Value?.ToString();

                            ElementDataOrder element = new ElementDataOrder(HMIDataObj.Order, "", elementName, TextLangKey, "", imageRepresentation);
                            element.Code = HMIDataObj.GetHashCode();
                            listElemDataOrder.Add(element);
                        }
                    }
                }

                // Keeps the final base from going negative, since negative orders are read as
                // background.
                if (Constants.baseOrderElementsAtSVG + additionalBaseOrderElementsAtSVG < 0)
                    additionalBaseOrderElementsAtSVG = 1;

                if (listElemDataOrder.Count > 0) {
                    Boolean isSCU = DataOperators.IsSCU(GetActivePage().Svg.getIED());
                    ElementOrder dialog = new ElementOrder("MenuItemOrderElements", listElemDataOrder, GetActivePage().drSurface.Background, false, isSCU);
                    dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    if (dialog.ShowDialog() == true) {
                        //Recupera los datos del diálogo
                        foreach (HMIDataObject HMIDataObj in GetActivePage().Svg.HMIDataObjectList) {
                            // Negative orders, the background included, keep their value and are
                            // never renumbered.
                            if (HMIDataObj.Order < 0) continue; //Elemento de fondo, no es tratado como estático directamente
                            for (int idxDlg = 0; idxDlg < listElemDataOrder.Count; idxDlg++) {
                                int Code = HMIDataObj.GetHashCode();
                                if (listElemDataOrder[idxDlg].Code == Code) {
                                    // Dialog orders are relative to the list; the stored order
                                    // adds the fixed base and the offset for unlinked objects. For
                                    // example, row order 2 with base 3 and offset 1 gives 6.
                                    HMIDataObj.Order = listElemDataOrder[idxDlg].Order + Constants.baseOrderElementsAtSVG + additionalBaseOrderElementsAtSVG;
                                    break;
                                }
                            }
                        }
                    }
                } else {
                    MessageBoxResult dialogRes;
                    dialogRes = Xceed.Wpf.Toolkit.MessageBox.Show(Application.Current.MainWindow, UITextLookupConverter.Traduccion("ErrorMsgTheresNoObjects2Order"), "",
                             MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
            } catch (Exception e) {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("Unabled to reorder objects " + e.Message);
            }
        }

        /// <summary>
        /// Rotates a text by changing the angle of its RotateTransform, then moves the selector and
        /// records an undo step with the old and new angle. A text without a RotateTransform is
        /// left as is.
        /// </summary>
        private void GirarTexto(ExtendedTextBlock tmpText, double angRad) {
            Point topLeft = new Point(0, 0);
            double newAngle = 0;
            RotateTransform tmpRotateTransform = tmpText.RenderTransform as RotateTransform;
            try {
                if (tmpRotateTransform == null) return;
                double oldAngle = tmpRotateTransform.Angle;
                // angRad is in radians and counted the other way from the WPF angle, hence the
                // subtraction. The % 360 keeps the sign, so e.g. 30 minus 90 degrees gives -60.
                newAngle = (tmpRotateTransform.Angle - (angRad * 180 / Math.PI)) % 360;
                tmpText.RenderTransform = new RotateTransform(newAngle);
                Size actualSize;
                // The rotated bounding box and top-left come from the new angle, and the selector
                // and list position follow them.
                Graph.CalculateTextSizeAndOffset(tmpText, newAngle, out actualSize, out topLeft);
                UpdateSelector(0, topLeft, actualSize);
                UpdateItemPositionAtList(tmpText, topLeft);

                ElemDibujo editedElem = tmpText.Tag as ElemDibujo;
                GetActivePage().undoObject.InsertInUnDoRedoForRotateText(editedElem, oldAngle, newAngle);
            } catch (Exception e) {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("Unabled to rotate text. " + e.Message);
            }
        }

        /// <summary>
        /// Variant used while rotating a group: it only changes the angle and takes no undo step,
        /// selector update or list update; drSurface, center and offset are not used.
        /// </summary>
        private void GirarTexto(ExtendedTextBlock tmpText, double angRad, DrawingSurface drSurface, Point center, Point offset) {
            Point topLeft = new Point(0, 0);
            double newAngle = 0;
            try {
                Size actualSize;
                if (tmpText.RenderTransform is RotateTransform) {
                    RotateTransform tmpRotateTransform = tmpText.RenderTransform as RotateTransform;
                    if (tmpRotateTransform == null) return;
                    newAngle = (tmpRotateTransform.Angle - (angRad * 180 / Math.PI)) % 360;
                    tmpText.RenderTransform = new RotateTransform(newAngle);
                } else {
                    // A text with no rotation yet gets its origin at the top-left corner so the
                    // first rotation turns about the same point as Canvas positioning.
                    tmpText.RenderTransformOrigin = new Point(0, 0);
                    newAngle = -(angRad * 180 / Math.PI);
                    tmpText.RenderTransform = new RotateTransform(newAngle);
                }
                Graph.CalculateTextSizeAndOffset(tmpText, newAngle, out actualSize, out topLeft);
            } catch (Exception e) {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("Unabled to rotate text. " + e.Message);
            }
        }
        
        /// <summary>
        /// Flips by swapping the Y coordinates of the two ends, leaving X and the Canvas position
        /// as they were, so the line mirrors inside its own box.
        /// </summary>
        private void FlipVertLinea(Line tmpLine) {
            if (tmpLine == null) return;
            Point oldSelectorPos = new Point(Canvas.GetLeft(tmpLine), Canvas.GetTop(tmpLine));
            Point topLeft = new Point(Canvas.GetLeft(tmpLine), Canvas.GetTop(tmpLine));
            Point oldP1 = new Point(tmpLine.X1, tmpLine.Y1);
            Point oldP2 = new Point(tmpLine.X2, tmpLine.Y2);


            Point newP1 = new Point(tmpLine.X1, tmpLine.Y2);
            Point newP2 = new Point(tmpLine.X2, tmpLine.Y1);
            tmpLine.X1 = newP1.X;
            tmpLine.Y1 = newP1.Y;
            tmpLine.X2 = newP2.X;
            tmpLine.Y2 = newP2.Y;
            try {
                Canvas.SetLeft(tmpLine, topLeft.X);
                Canvas.SetTop(tmpLine, topLeft.Y);
                tmpLine.UpdateLayout();
                GetActivePage().drSurface.UpdateLayout();
                // Both layouts must update first so ActualWidth and ActualHeight give the size of
                // the flipped line for the selector.
                UpdateSelector(0, oldSelectorPos, new Size(tmpLine.ActualWidth, tmpLine.ActualHeight));
                GlifosMisc.PosicionaGlifos(tmpLine.Tag as ElemDibujo);
                UpdateItemPositionAtList(tmpLine, oldSelectorPos);

                // The old and new position are equal here; undo only needs to restore the end
                // points.
                GetActivePage().undoObject.InsertInUnDoRedoForLineExtremes(tmpLine.Tag as ElemDibujo, oldSelectorPos, topLeft, oldP1, oldP2, newP1, newP2);
            } catch (Exception e) {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("Unabled to flip vertical line. " + e.Message);
            }
        }

        /// <summary>
        /// Horizontal mirror: the X coordinates of the two ends are swapped and the Y coordinates
        /// stay.
        /// </summary>
        private void FlipHorLinea(Line tmpLine) {
            if (tmpLine == null) return;
            Point oldSelectorPos = new Point(Canvas.GetLeft(tmpLine), Canvas.GetTop(tmpLine));
            Point topLeft = new Point(Canvas.GetLeft(tmpLine), Canvas.GetTop(tmpLine));
            Point oldP1 = new Point(tmpLine.X1, tmpLine.Y1);
            Point oldP2 = new Point(tmpLine.X2, tmpLine.Y2);
            Point newP1 = new Point(tmpLine.X2, tmpLine.Y1);
            Point newP2 = new Point(tmpLine.X1, tmpLine.Y2);
            tmpLine.X1 = newP1.X;
            tmpLine.Y1 = newP1.Y;
            tmpLine.X2 = newP2.X;
            tmpLine.Y2 = newP2.Y;
            try {
                Canvas.SetLeft(tmpLine, topLeft.X);
                Canvas.SetTop(tmpLine, topLeft.Y);
                tmpLine.UpdateLayout();
                GetActivePage().drSurface.UpdateLayout();
                UpdateSelector(0, oldSelectorPos, new Size(tmpLine.ActualWidth, tmpLine.ActualHeight));
                GlifosMisc.PosicionaGlifos(tmpLine.Tag as ElemDibujo);
                UpdateItemPositionAtList(tmpLine, oldSelectorPos);

                GetActivePage().undoObject.InsertInUnDoRedoForLineExtremes(tmpLine.Tag as ElemDibujo, oldSelectorPos, topLeft, oldP1, oldP2, newP1, newP2);
            } catch (Exception e) {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("Unabled to flip horizontal line. " + e.Message);
            }
        }

        /// <summary>
        /// Rotates a line about its own midpoint in canvas coordinates, then normalizes it so that
        /// the end points are relative again and the Canvas position is the new top-left.
        /// </summary>
        private void GirarLinea(Line tmpLine, double angRad) {
            if (tmpLine == null) return;
            try {
                Point topLeft = new Point(Canvas.GetLeft(tmpLine), Canvas.GetTop(tmpLine));
                Point p1 = new Point(tmpLine.X1, tmpLine.Y1);
                Point p2 = new Point(tmpLine.X2, tmpLine.Y2);

                Point lineCenter = new Point(topLeft.X + (p1.X + p2.X) / 2, topLeft.Y + (p1.Y + p2.Y) / 2);
                // End points are made absolute by adding the Canvas position, since RotatePoint
                // works about an absolute centre.
                Point np1 = CYMEMEX_Converters.RotatePoint(lineCenter, new Point(p1.X + topLeft.X, p1.Y + topLeft.Y), angRad);
                Point np2 = CYMEMEX_Converters.RotatePoint(lineCenter, new Point(p2.X + topLeft.X, p2.Y + topLeft.Y), angRad);

                tmpLine.X1 = np1.X;
                tmpLine.Y1 = np1.Y;
                tmpLine.X2 = np2.X;
                tmpLine.Y2 = np2.Y;

                // After the rotation X1..Y2 hold absolute coordinates; NormalizeLine has to run
                // before SetLeft/SetTop or the line is drawn displaced by its own position.
                Point NormalizePos = CYMEMEX_Misc.NormalizeLine(tmpLine);
                Canvas.SetLeft(tmpLine, NormalizePos.X);
                Canvas.SetTop(tmpLine, NormalizePos.Y);

                tmpLine.UpdateLayout();
                GetActivePage().drSurface.UpdateLayout();
                UpdateSelector(0, new Point(NormalizePos.X, NormalizePos.Y), new Size(tmpLine.ActualWidth, tmpLine.ActualHeight));
                GlifosMisc.PosicionaGlifos(tmpLine.Tag as ElemDibujo);
                UpdateItemPositionAtList(tmpLine, NormalizePos);

                // Undo stores the position and ends both before and after, because rotation
                // changes all of them.
                GetActivePage().undoObject.InsertInUnDoRedoForLineExtremes(tmpLine.Tag as ElemDibujo, topLeft, NormalizePos, p1, p2, 
                                                                                 new Point(tmpLine.X1, tmpLine.Y1), new Point(tmpLine.X2, tmpLine.Y2));
            } catch (Exception e) {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("Unabled to rotate line. " + e.Message);
            }
        }

        /// <summary>
        /// Group variant: rotates about the shared rotCenter and subtracts offset so the position
        /// is relative to the group's container. No selector, glyph or undo update.
        /// </summary>
        private void GirarLinea(Line tmpLine, double angRad, DrawingSurface drSurf, Point rotCenter, Point offset) {
            if (tmpLine == null) return;
            try {
                Point topLeft = new Point(Canvas.GetLeft(tmpLine), Canvas.GetTop(tmpLine));
                Point p1 = new Point(tmpLine.X1, tmpLine.Y1);
                Point p2 = new Point(tmpLine.X2, tmpLine.Y2);
                Point np1 = CYMEMEX_Converters.RotatePoint(rotCenter, new Point(p1.X + topLeft.X, p1.Y + topLeft.Y), angRad);
                Point np2 = CYMEMEX_Converters.RotatePoint(rotCenter, new Point(p2.X + topLeft.X, p2.Y + topLeft.Y), angRad);

                tmpLine.X1 = np1.X;
                tmpLine.Y1 = np1.Y;
                tmpLine.X2 = np2.X;
                tmpLine.Y2 = np2.Y;

                Point NormalizePos = CYMEMEX_Misc.NormalizeLine(tmpLine);
                Canvas.SetLeft(tmpLine, NormalizePos.X - offset.X);
                Canvas.SetTop(tmpLine, NormalizePos.Y - offset.Y);
                tmpLine.UpdateLayout();
            } catch (Exception e) {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("Unabled to rotate line. " + e.Message);
            }
        }

        /// <summary>
        /// Turns a rectangle or ellipse by a quarter turn: width and height swap and the top-left
        /// corner is rotated about the shape's centre.
        /// </summary>
        private void GirarElipseOrRectangle(FrameworkElement tmpRectangle, double angRad) {
            if (tmpRectangle == null) return;
            Size oldSize;
            Size newSize;            
            Point topLeft = new Point(0, 0);
            try {
                Point oldPos = new Point(Canvas.GetLeft(tmpRectangle), Canvas.GetTop(tmpRectangle));
                // The centre uses ActualWidth and ActualHeight from before the size swap.
                Point center = new Point(oldPos.X + tmpRectangle.ActualWidth / 2, oldPos.Y + tmpRectangle.ActualHeight / 2);

                oldSize = new Size(tmpRectangle.Width, tmpRectangle.Height);
                newSize = new Size(tmpRectangle.Height, tmpRectangle.Width);

                tmpRectangle.Height = newSize.Height;
                tmpRectangle.Width = newSize.Width;

                // The rotated old corner lands on a different corner of the new box; a positive
                // angle puts it at the bottom, so the height is taken off Y, otherwise the width
                // is taken off X.
                Point newOrigin = CYMEMEX_Converters.RotatePoint(center, oldPos, angRad);                
                if(angRad > 0)
                    newOrigin.Y = newOrigin.Y - tmpRectangle.Height;
                else
                    newOrigin.X = newOrigin.X - tmpRectangle.Width;
                Canvas.SetLeft(tmpRectangle, newOrigin.X);
                Canvas.SetTop(tmpRectangle, newOrigin.Y);
                this.UpdateLayout();

                UpdateSelector(0, newOrigin, newSize);
                UpdateItemPositionAtList(tmpRectangle, newOrigin);

                ElemDibujo editedElem = tmpRectangle.Tag as ElemDibujo;
                // Position and size are recorded together so one undo restores both.
                GetActivePage().undoObject.InsertInUnDoRedoForElemPosAndSizeChangeProperties(editedElem, oldPos, newOrigin, oldSize, newSize, 1);
            } catch (Exception e) {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("Unabled to rotate elipse or rectangle. " + e.Message);
            }
        }

        /// <summary>
        /// Group variant: rotates the corner about rotCenter and removes offset to make the
        /// position relative to the container. No undo or selector update.
        /// </summary>
        private void GirarElipseOrRectangle(FrameworkElement tmpRectElip, double angRad, DrawingSurface drSurf, Point rotCenter, Point offset) {
            if (tmpRectElip == null) return;
            Size oldSize;
            Size newSize;
            Point topLeft = new Point(0, 0);
            try {
                Point oldPos = new Point(Canvas.GetLeft(tmpRectElip), Canvas.GetTop(tmpRectElip));

                oldSize = new Size(tmpRectElip.Width, tmpRectElip.Height);
                newSize = new Size(tmpRectElip.Height, tmpRectElip.Width);

                tmpRectElip.Height = newSize.Height;
                tmpRectElip.Width = newSize.Width;

                Point newOrigin = CYMEMEX_Converters.RotatePoint(rotCenter, oldPos, angRad);
                if (angRad > 0) {
                    newOrigin.Y = newOrigin.Y - tmpRectElip.Height - offset.Y;
                    newOrigin.X = newOrigin.X - offset.X;
                } else {
                    newOrigin.X = newOrigin.X - tmpRectElip.Width - offset.X;
                    newOrigin.Y = newOrigin.Y - offset.Y;
                }
                Canvas.SetLeft(tmpRectElip, newOrigin.X);
                Canvas.SetTop(tmpRectElip, newOrigin.Y);
                this.UpdateLayout();
            } catch (Exception e) {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("Unabled to rotate elipse or rectangle. " + e.Message);
            }
        }
    }
}
