/*
 * Supplies the editor's shared selection support: z-index bounds, a tag name, static checks on a
 * caller-supplied list of selected FrameworkElements, and a selection holder with a bounding box.
 * SelectorMngr answers questions about a selection list, such as whether exactly one element of a
 * given Tool type is selected. It also climbs from a clicked element to its outermost group-like
 * container and moves an ElemDibujo's Selector on its canvas. ListaObjetosGraficos owns one such
 * list plus a parallel list of positions, and widens its top-left and bottom-right corners as
 * items are added. Its size is derived from those corners, and Clear resets them to the starting
 * state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows;
using Cymemex.Common.TracerScreen;
using Cymemex.Common.CentralError;
using Cymemex.Common.ResourceLibrary.SVG;
using System.ComponentModel;
using System.IO;
using Xceed.Wpf.Toolkit;

namespace CYMEMEX.DrameNia.Editor
{
    public class PrgConst
    {

        public enum Posicion
        {
            Izquierda, Derecha
        }

        public enum Save2
        {
            File, Memory
        }

        public enum Grow
        {
            Horizontally, Vertically
        }

        public enum ListColor
        {
            background, fill, stroke
        }

        public const int AbsMinZIndex = -32767; //No se puede bajar de este numero (en un canvas);
        public const int AbsMaxZIndex = 32766; //No se puede subir de este numero (en un canvas);

        //Generic z-indexes for the application's elements;
        public const int AppMinZIndex = -32747;
        /// <summary>
        /// The application range sits 20 inside the absolute canvas range on each side. The
        /// reserved layers take the gap in order: Grid -32750 &lt; Rulers -32749 &lt; Selector
        /// -32748 &lt; AppMinZIndex -32747 at the bottom, and Warning 32747 just above AppMaxZIndex
        /// 32746 at the top.
        /// </summary>
        public const int AppMaxZIndex = 32746;
        public const int AppDefZIndex = 0;
        public const int Selector_ZIndex = -32748;
        public const int Rulers_ZIndex = -32749;
        public const int Grid_ZIndex = -32750;
        public const int Warning_ZIndex = 32747;
    }

    public class PrgTags
    {
        /// <summary>
        /// Static but not const, so the tag name can be reassigned at runtime and every later read
        /// sees the new value.
        /// </summary>
        public static string ledLineAssociatedSignal = "AssociatedSignal";
    }

    /// <summary>
    /// Every method taking a list works on the caller's list directly and throws on a null list,
    /// except GetElementFromSelectionAtIndex. The single-type checks return true only when the list
    /// holds exactly one element.
    /// </summary>
    public static class SelectorMngr
    {
        //
        //Methods to check what is being pointed at;
        //
        public static bool IsAnyItemSelected(System.Collections.Generic.List<FrameworkElement> _listaElementosSeleccionados)
        {
            // An empty list gives false.
            if (_listaElementosSeleccionados.Count > 0) return true;
            else return false;
        }

        public static int GetNumberOfSelectedItems(System.Collections.Generic.List<FrameworkElement> _listaElementosSeleccionados)
        {
            return _listaElementosSeleccionados.Count;
        }

        public static bool IsTextSelected(System.Collections.Generic.List<FrameworkElement> _listaElementosSeleccionados)
        {
            if ((_listaElementosSeleccionados.Count == 1) && GestionDibujos.EsDeTipo(_listaElementosSeleccionados[0], Tool.DefText)) return true;
            else return false;
        }

        public static bool IsAnyLineSelected()
        {
            return true;
        }

        public static bool IsAnyLineSelected(System.Collections.Generic.List<FrameworkElement> _listaElementosSeleccionados)
        {
            // Unlike IsLineSelected, any element of type Line counts, whatever the selection size;
            // an empty list falls through to false.
            foreach (FrameworkElement item in _listaElementosSeleccionados)
            {
                if (GestionDibujos.EsDeTipo(item, Tool.Line)) return true;
            }
            return false;
        }

        public static bool IsLineSelected(System.Collections.Generic.List<FrameworkElement> _listaElementosSeleccionados)
        {
            if ((_listaElementosSeleccionados.Count == 1) && GestionDibujos.EsDeTipo(_listaElementosSeleccionados[0], Tool.Line)) return true;
            else return false;
        }

        public static bool IsRectanguloSelected(System.Collections.Generic.List<FrameworkElement> _listaElementosSeleccionados)
        {
            if ((_listaElementosSeleccionados.Count == 1) && GestionDibujos.EsDeTipo(_listaElementosSeleccionados[0], Tool.Rectangle)) return true;
            else return false;
        }

        public static bool IsElipseSelected(System.Collections.Generic.List<FrameworkElement> _listaElementosSeleccionados)
        {
            if ((_listaElementosSeleccionados.Count == 1) && GestionDibujos.EsDeTipo(_listaElementosSeleccionados[0], Tool.Ellipse)) return true;
            else return false;
        }

        public static bool IsPassButtonSelected(System.Collections.Generic.List<FrameworkElement> _listaElementosSeleccionados)
        {
            if ((_listaElementosSeleccionados.Count == 1) && GestionDibujos.EsDeTipo(_listaElementosSeleccionados[0], Tool.PassButton)) return true;
            else return false;
        }

        public static bool IsLedBlockSelected(System.Collections.Generic.List<FrameworkElement> _listaElementosSeleccionados)
        {
            if ((_listaElementosSeleccionados.Count == 1) && GestionDibujos.EsDeTipo(_listaElementosSeleccionados[0], Tool.PinMappingLeds) && !(_listaElementosSeleccionados[0] as LedBlock).IsEmpty) return true; //Block can't be empty to be selected
            else return false;
        }

        public static bool IsLedLineSelected(System.Collections.Generic.List<FrameworkElement> _listaElementosSeleccionados)
        {
            if ((_listaElementosSeleccionados.Count == 1) && GestionDibujos.EsDeTipo(_listaElementosSeleccionados[0], Tool.PinMappingLedMatrix)) return true;
            else return false;
        }

        public static bool IsPathSelected(System.Collections.Generic.List<FrameworkElement> _listaElementosSeleccionados)
        {
            // True for a single selected element of any one of the five path-like tools: MSH,
            // Ortoline, Polygon, Polyline or PolylineBus.
            if ((_listaElementosSeleccionados.Count == 1) && 
                (GestionDibujos.EsDeTipo(_listaElementosSeleccionados[0], Tool.MSH)
                || GestionDibujos.EsDeTipo(_listaElementosSeleccionados[0], Tool.Ortoline)
                || GestionDibujos.EsDeTipo(_listaElementosSeleccionados[0], Tool.Polygon)
                || GestionDibujos.EsDeTipo(_listaElementosSeleccionados[0], Tool.Polyline)
                || GestionDibujos.EsDeTipo(_listaElementosSeleccionados[0], Tool.PolylineBus))
               )
                return true;
            else return false;
        }

        /// <summary>
        /// Returns the outermost container of an element by walking up Parent. It stops and returns
        /// the current element when the parent is missing, isn't a FrameworkElement, is a canvas,
        /// or has no ElemDibujo Tag.
        /// </summary>
        public static FrameworkElement ObtenContenedorMaximo(FrameworkElement testElement)
        {
            ElemDibujo _elem;
            _elem = testElement.Tag as ElemDibujo;
            if ( (testElement.Parent is null) || !(testElement.Parent is FrameworkElement)) return testElement;
            FrameworkElement _parent = testElement.Parent as FrameworkElement;
            if (CYMEMEX_Misc.IsCanvas(_parent)) return testElement;
            ElemDibujo _parentElem = _parent.Tag as ElemDibujo;
            if (_parentElem == null) return testElement;
            // Only these five container types keep the climb going, and it continues from the
            // element stored in the parent's ElemDibujo rather than from the parent object itself.
            // For example, a line inside a Group that sits on the canvas returns the group's
            // element.
            if ( (_parentElem.tipo_elem == Tool.Group) || 
                 (_parentElem.tipo_elem == Tool.IED) || 
                 (_parentElem.tipo_elem == Tool.PassButton) || 
                 (_parentElem.tipo_elem == Tool.PinMappingLeds) ||
                 (_parentElem.tipo_elem == Tool.PinMappingLedMatrix)
               ) return ObtenContenedorMaximo(_parentElem.elem);
            return testElement;
        }

        //
        //Methods to get selected elements;
        //
        public static FrameworkElement GetElementFromSelectionAtIndex(System.Collections.Generic.List<FrameworkElement> _listaElementosSeleccionados, int idx)
        {
            // A null list or an index outside 0..Count-1 gives null instead of throwing.
            if ((_listaElementosSeleccionados != null) && (idx >= 0) && (idx < _listaElementosSeleccionados.Count)) return _listaElementosSeleccionados[idx];
            return null;
        }

        public static int GetIndexOfElement(System.Collections.Generic.List<FrameworkElement> _listaElementos, FrameworkElement elem)
        {
            // Returns -1 when the element isn't in the list; FrameworkElement equality is by
            // reference, so only the same instance matches.
            return _listaElementos.IndexOf(elem);
        }

        public static void Insert(System.Collections.Generic.List<FrameworkElement> _listaElementos, int idx, FrameworkElement elem)
        {
            // idx equal to Count appends; a negative idx or one greater than Count throws
            // ArgumentOutOfRangeException.
            _listaElementos.Insert(idx, elem);
        }

        public static void SetSelectorAtPosition(ElemDibujo ed, double posX, double posY)
        {

            // Elements without a Selector are skipped silently; the same guard is in every Move
            // method below.
            if (ed.Selector != null)
            {
                Canvas.SetLeft(ed.Selector, posX);
                Canvas.SetTop(ed.Selector, posY);
            }
        }

        public static void MoveSelectorOffsetX(ElemDibujo ed, double offsetX)
        {
            if (ed.Selector != null)
            {
                // Canvas.GetLeft returns NaN when Left was never set, and NaN plus any offset
                // stays NaN. The selector therefore has to be placed with SetSelectorAtPosition
                // before it is moved by offsets.
                double rdo = Canvas.GetLeft(ed.Selector) + offsetX;
                Canvas.SetLeft(ed.Selector, rdo);
            }
        }

        public static void MoveSelectorOffsetY(ElemDibujo ed, double offsetY)
        {
            if (ed.Selector != null)
            {
                double rdo = Canvas.GetTop(ed.Selector) + offsetY;
                Canvas.SetTop(ed.Selector, rdo);
            }
        }

        public static void MoveSelectorOffset(ElemDibujo ed, double offsetX, double offsetY)
        {
            if (ed.Selector != null)
            {
                // Both axes are shifted in one call; this is equivalent to calling
                // MoveSelectorOffsetX and then MoveSelectorOffsetY.
                double rdo = Canvas.GetLeft(ed.Selector) + offsetX;
                Canvas.SetLeft(ed.Selector, rdo);
                rdo = Canvas.GetTop(ed.Selector) + offsetY;
                Canvas.SetTop(ed.Selector, rdo);
            }
        }

    }

    /// <summary>
    /// Selected elements and their positions are kept in two lists indexed together, with the
    /// selection's bounding box as two corners. Entry i of the position list belongs to entry i of
    /// the element list.
    /// </summary>
    public class ListaObjetosGraficos
    {
        private System.Collections.Generic.List<FrameworkElement> _ListaElementosSeleccionados;
        //Holds a list of all the elements that are currently selected, listed as FrameworkElements;

        private System.Collections.Generic.List<Point> _ListaPosicElementosSel;
        //Holds a position of all the elements that are currently selected, as points;

        private Point _PosListSeleccion; //Top left corner of the selection;
        private Point _BottonRightSeleccion; //Bottom right corner of the selection;
        /// <summary>
        /// Scratch struct reused and returned by the SizListSeleccion getter; it is also read by
        /// that property's setter.
        /// </summary>
        private Size _tmpSize;

        public int numElementos
        {
            get { return _ListaElementosSeleccionados.Count; }
        }

        public Size SizListSeleccion
        {
            get
            {
                // After Clear or construction the top-left corner is Double.MaxValue, so
                // subtracting it would give a huge negative size; an empty selection reports 0 x 0
                // instead.
                if (numElementos == 0)
                {
                    _tmpSize.Width = 0;
                    _tmpSize.Height = 0;
                    return _tmpSize;
                }
                try
                {
                    // Size is the span between the corners; for example, top-left (10,20) and
                    // bottom-right (110,70) give 100 x 50.
                    _tmpSize.Width = _BottonRightSeleccion.X - _PosListSeleccion.X;
                    _tmpSize.Height = _BottonRightSeleccion.Y - _PosListSeleccion.Y;
                }
                catch
                {
                    _tmpSize.Width = _BottonRightSeleccion.X;
                    _tmpSize.Height = _BottonRightSeleccion.Y;
                    CentralConsoleAndErrorManager.AddErrorDeveloper
                        (CentralConsoleAndErrorManager.ErrorType.NonCriticalError, CentralConsoleAndErrorManager.ErrorDetails.Error_Misconfiguration,
                        "SizListSeleccion size cannot be negative: BR("+ _BottonRightSeleccion.X + " "+ _BottonRightSeleccion.Y + ") TL(" + _PosListSeleccion.X + " " + _PosListSeleccion.Y + ")",this);
                }
                return _tmpSize;
            }

            set
            {
                // With no elements both corners collapse to the origin.
                if (numElementos < 1)
                {
                    _PosListSeleccion.X = _BottonRightSeleccion.X = 0;
                    _PosListSeleccion.Y = _BottonRightSeleccion.Y = 0;
                }
                else
                {
                    _BottonRightSeleccion.X = _tmpSize.Width + _PosListSeleccion.X;
                    _BottonRightSeleccion.Y = _tmpSize.Height + _PosListSeleccion.Y;
                }
            }
        }

        public Point PosGrpSeleccion
        {
            get { return _PosListSeleccion; }
            set { _PosListSeleccion = value; }
        }

        public Point BottonRightSeleccion
        {
            get { return _BottonRightSeleccion; }
            set { _BottonRightSeleccion = value; }
        }

        public ListaObjetosGraficos()
        {
            _ListaElementosSeleccionados = new System.Collections.Generic.List<FrameworkElement>();
            _ListaPosicElementosSel = new System.Collections.Generic.List<Point>();
            _tmpSize = new Size(0, 0);
            _BottonRightSeleccion = new Point(0, 0);
            // The top-left starts at Double.MaxValue so the first added position always replaces
            // it. The bottom-right starts at (0,0), so it only moves once an item's far edge is
            // past zero.
            _PosListSeleccion = new Point(Double.MaxValue, Double.MaxValue);
        }

        public bool IsAnyItemSelected()
        {
            return SelectorMngr.IsAnyItemSelected(_ListaElementosSeleccionados);
        }

        public FrameworkElement GetItemIdx(int idx)
        {
            return SelectorMngr.GetElementFromSelectionAtIndex(_ListaElementosSeleccionados, idx);
        }

        public bool IsGroup(int idx)
        {
            try
            {
                // Negative and out-of-range indices both end in false, either through this count
                // check or through the catch; IsIed and IsButton behave the same way.
                if (_ListaElementosSeleccionados.Count < idx)
                {
                    return false;
                }
                if (GestionDibujos.EsDeTipo(_ListaElementosSeleccionados[idx], Tool.Group)) return true;
                return false;
            }
            catch { return false; }
        }

        public bool IsIed(int idx)
        {
            try
            {
                if (_ListaElementosSeleccionados.Count < idx)
                {
                    return false;
                }
                if (GestionDibujos.EsDeTipo(_ListaElementosSeleccionados[idx], Tool.IED)) return true;
                return false;
            }
            catch { return false; }
        }
        public bool IsButton(int idx)
        {
            try
            {
                if (_ListaElementosSeleccionados.Count < idx)
                {
                    return false;
                }
                if (GestionDibujos.EsDeTipo(_ListaElementosSeleccionados[idx], Tool.PassButton)) return true;
                return false;
            }
            catch { return false; }
        }

        public Point GetPosItemIdx(int idx)
        {
            // An index at or past the end yields (0,0); a negative index throws.
            if (_ListaPosicElementosSel.Count<=idx)return new Point(0,0);
            return _ListaPosicElementosSel[idx];
        }

        public void CloneListElem(System.Collections.Generic.List<FrameworkElement> newList)
        {
            // Appends to the current selection rather than replacing it, and leaves the stored
            // corners unchanged. GetPosItemIdx pairs positions with elements by index, so
            // CloneListPos has to receive a list of matching length.
            _ListaElementosSeleccionados.AddRange(newList);
        }

        public void CloneListPos(System.Collections.Generic.List<Point> newList)
        {
            _ListaPosicElementosSel.AddRange(newList);
        }

        /// <summary>
        /// Restores the same state the constructor sets up, including the Double.MaxValue top-left
        /// sentinel.
        /// </summary>
        public void Clear()
        {
            _ListaElementosSeleccionados.Clear();
            _ListaPosicElementosSel.Clear();
            _tmpSize.Width = 0;
            _tmpSize.Height = 0;
            _BottonRightSeleccion.X = 0;
            _BottonRightSeleccion.Y = 0;
            _PosListSeleccion.X = Double.MaxValue;
            _PosListSeleccion.Y = Double.MaxValue;
        }

        /// <summary>
        /// The element is appended before its position so that both lists end with the same index.
        /// </summary>
        public void AddItem2ListaSelectionGroup(FrameworkElement SelectedItem, double initXpos, double initYpos)
        {
            _ListaElementosSeleccionados.Add(SelectedItem);

            Add2ListaPosicionAndSizeList(SelectedItem, initXpos, initYpos);
        }

        public void Add2ListaPosicionAndSizeList(FrameworkElement SelectedItem, double initXpos, double initYpos)
        {
            _ListaPosicElementosSel.Add(new Point(initXpos, initYpos));
            // Reads the just-added point at the last index of the element list, which matches the
            // position list only when the element was added first, as AddItem2ListaSelectionGroup
            // does.
            int iIndice = _ListaElementosSeleccionados.Count - 1;
            // Example: starting from the sentinel, an item at (30,40) sized 20 x 10 gives top-left
            // (30,40) and bottom-right (50,50). A second item at (10,60) sized 5 x 5 widens this
            // to top-left (10,40) and bottom-right (50,65).
            if (_PosListSeleccion.X > _ListaPosicElementosSel[iIndice].X)
                _PosListSeleccion.X = _ListaPosicElementosSel[iIndice].X;
            if (_PosListSeleccion.Y > _ListaPosicElementosSel[iIndice].Y)
                _PosListSeleccion.Y = _ListaPosicElementosSel[iIndice].Y;
            // WPF leaves Width and Height as NaN when they were never set; the comparison is then
            // false, so that item doesn't move the bottom-right corner.
            if (_BottonRightSeleccion.X < _ListaPosicElementosSel[iIndice].X + SelectedItem.Width)
                _BottonRightSeleccion.X = _ListaPosicElementosSel[iIndice].X + SelectedItem.Width;
            if (_BottonRightSeleccion.Y < _ListaPosicElementosSel[iIndice].Y + SelectedItem.Height)
                _BottonRightSeleccion.Y = _ListaPosicElementosSel[iIndice].Y + SelectedItem.Height;
        }

        public void AddItem2ListaSelectionGroup(FrameworkElement SelectedItem, double initXpos, double initYpos, double sizX, double sizY)
        {
            _ListaElementosSeleccionados.Add(SelectedItem);

            Add2ListaPosicionAndSizeList(initXpos, initYpos, sizX, sizY);
        }

        /// <summary>
        /// Same corner update as the overload above, but with explicit sizes, so it doesn't depend
        /// on element list indexes or on the element's Width and Height.
        /// </summary>
        public void Add2ListaPosicionAndSizeList(double initXpos, double initYpos, double sizX, double sizY)
        {
            _ListaPosicElementosSel.Add(new Point(initXpos, initYpos));
            if (_PosListSeleccion.X > initXpos)
                _PosListSeleccion.X = initXpos;
            if (_PosListSeleccion.Y > initYpos)
                _PosListSeleccion.Y = initYpos;
            if (_BottonRightSeleccion.X < initXpos + sizX)
                _BottonRightSeleccion.X = initXpos + sizX;
            if (_BottonRightSeleccion.Y < initYpos + sizY)
                _BottonRightSeleccion.Y = initYpos + sizY;
        }
    }
}
