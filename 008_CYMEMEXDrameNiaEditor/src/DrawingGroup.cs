/*
 * Gathers drawing elements into a nested drawing surface so they act as one, and can later spread
 * them back onto a page. Add2Group records each element's canvas offset, z-index and child index
 * and widens a bounding box. SetGroup then moves the elements into the inner surface at offsets
 * relative to that box. GroupAtCanvas wraps the surface as a group element placed at the box's
 * corner. Ungroup2Canvas reverses this by adding the group's own position back onto each child
 * offset.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Collections.Generic;
using Cymemex.Common.ResourceLibrary.SVG;

namespace CYMEMEX.DrameNia.Editor
{
    public class DrawingGroup
    {
        /// <summary>
        /// Inner surface that receives the grouped elements; SetFMEasCanvas can swap in an existing
        /// group surface.
        /// </summary>
        DrawingSurface canvasGrpElementos;
        Size siz;
        Point position;
        public string Name;
        List<FrameworkElement> grouped = new List<FrameworkElement>();
        /// <summary>
        /// Canvas Left/Top of each element before grouping, in page coordinates, at the same index
        /// as in grouped.
        /// </summary>
        List<Point> orgGroupPoints = new List<Point>();
        /// <summary>
        /// Child index on the source canvas, kept ascending so grouped follows the original
        /// stacking order.
        /// </summary>
        List<int> orgIndexAtCanvas = new List<int>();
        List<int> orgZIndex = new List<int>();
        EditorConsola editor;

        public FrameworkElement canvas
        { get { return canvasGrpElementos; } }

        public DrawingGroup(EditorConsola _editor)
        {
            canvasGrpElementos = new DrawingSurface();
            editor = _editor;
            siz = new Size(0, 0);
            // Starting at Int32.MaxValue lets the first added element's corner become the minimum.
            position = new Point(Int32.MaxValue, Int32.MaxValue);
        }
        public void EmptyGroup()
        {
            // Removes the first grouped.Count children of the inner surface, which SetGroup filled
            // from grouped.
            canvasGrpElementos.Children.RemoveRange(0, grouped.Count);
            grouped.Clear();
            orgGroupPoints.Clear();
            orgIndexAtCanvas.Clear();
            orgZIndex.Clear();
            siz = new Size(0, 0);
            position = new Point(Int32.MaxValue, Int32.MaxValue);
        }
        public void Add2Group(FrameworkElement elemento, int idxChild)
        {
            //
            // Keep them in the original order, possibly avoiding overlapping
            //
            int idxAtGroup = 0;
            // Finds the first entry with a larger original index; with stored indices 2 and 5,
            // idxChild 4 stops at slot 1, giving 2, 4, 5. An equal index goes after the existing
            // one.
            for (; idxAtGroup < grouped.Count; idxAtGroup++)
            {
                if (idxChild < orgIndexAtCanvas[idxAtGroup])
                {
                    break;
                }
            }
            grouped.Insert(idxAtGroup, elemento);
            orgGroupPoints.Insert(idxAtGroup, new Point(Canvas.GetLeft(elemento), Canvas.GetTop(elemento)));
            orgZIndex.Insert(idxAtGroup, Panel.GetZIndex(elemento));
            orgIndexAtCanvas.Insert(idxAtGroup, idxChild);
            //
            // Update margins
            //
            if (position.X > orgGroupPoints[idxAtGroup].X)
                position.X = orgGroupPoints[idxAtGroup].X;
            if (position.Y > orgGroupPoints[idxAtGroup].Y)
                position.Y = orgGroupPoints[idxAtGroup].Y;
            if (siz.Width < (orgGroupPoints[idxAtGroup].X + elemento.ActualWidth))
                siz.Width = orgGroupPoints[idxAtGroup].X + elemento.ActualWidth;
            if (siz.Height < (elemento.ActualHeight + orgGroupPoints[idxAtGroup].Y))
                siz.Height = elemento.ActualHeight + orgGroupPoints[idxAtGroup].Y;
        }
        public void SetGroup()
        {
            //
            // Transpose elements and set margins
            //
            if (siz.Width > position.X) siz.Width = siz.Width - position.X;
            if (siz.Height > position.Y) siz.Height = siz.Height - position.Y; ;
            for (int ii = 0; ii < grouped.Count; ii++)
            {
                // A WPF element can have only one parent panel, so each element must already be
                // off its source canvas when this runs.
                canvasGrpElementos.Children.Add(grouped[ii]);
                canvasGrpElementos.SetAtZIndex(grouped[ii], orgZIndex[ii]);
                Canvas.SetLeft(grouped[ii], orgGroupPoints[ii].X - position.X);
                Canvas.SetTop(grouped[ii], orgGroupPoints[ii].Y - position.Y);
                // Each member's label, side image, indicator and glyphs are hidden while it is
                // grouped.
                ElemDibujo elBuscado = GestionDibujos.GetElemDibujo(grouped[ii]);
                GestionDibujos.HideLabel(elBuscado);
                GestionDibujos.HideSideImage(elBuscado);
                GestionDibujos.HideIndicator(elBuscado);
                GlifosMisc.QuitaGlifos(grouped[ii]);
            }
            CYMEMEX_Misc.SortChildrenByZIndex(canvasGrpElementos);
            canvasGrpElementos.Background = Brushes.Transparent;
            canvasGrpElementos.VerticalAlignment = VerticalAlignment.Stretch;
            canvasGrpElementos.HorizontalAlignment = HorizontalAlignment.Stretch;
            canvasGrpElementos.Height = siz.Height;
            canvasGrpElementos.Width = siz.Width;
            canvasGrpElementos.ClipToBounds = true;	// So the selectors don't overshot the element
        }
        public FrameworkElement GetElement(int i)
        {
            // Element at group, the original one + 1
            //
            if (i > 0)
                return grouped[i - 1];
            else
                return null;
        }
        /// <summary>
        /// The as-cast yields null for any other element type, and Ungroup2Canvas then returns
        /// early.
        /// </summary>
        public void SetFMEasCanvas(FrameworkElement fmGroup)
        {
            // When reading from sure an element is already a drawing group
            //
            canvasGrpElementos = fmGroup as DrawingSurface;
        }
        public int GetNumElements()
        {
            return grouped.Count;
        }
        public List<FrameworkElement> GetListElements()
        {
            // Returns the live list, so changes made by a caller alter the group.
            return grouped;
        }
        public Point GetPos()
        {
            return position;
        }
        public Size GetSize()
        {
            return siz;
        }
        public void GroupAtCanvas(DrawingSurface drawingPlace)
        {
            SetGroup();

            // Wraps the inner surface in a new drawing element of the group tool and places it at
            // the box's top-left, which keeps members at their former page positions. Position
            // info is created only when the page has isPosition set and the element has none.
            ElemDibujo nuevoElemDibujo = new ElemDibujo(editor, Tool.DRAWINGGROUP, canvasGrpElementos);
            drawingPlace.Children.Add(nuevoElemDibujo.elem);
            Canvas.SetTop(nuevoElemDibujo.elem, position.Y);
            Canvas.SetLeft(nuevoElemDibujo.elem, position.X);
            if (drawingPlace.drPage.isPosition)
                if (nuevoElemDibujo.positionConf == null)
                    nuevoElemDibujo.positionConf = new PositionElementInfo(drawingPlace.drPage.Svg, nuevoElemDibujo);
        }
        public void Unselect()
        {
        }
        public void Ungroup2Canvas(DrawingSurface drawingPlace)
        {
            // Rebuilds the member list from the surface's actual children rather than from
            // Add2Group state, so it also works for a surface set through SetFMEasCanvas.
            grouped.Clear();
            orgGroupPoints.Clear();
            orgZIndex.Clear();
            if (canvasGrpElementos == null)
                return;
            // The group's page offset, added back to each child offset below.
            Point pos = new Point(Canvas.GetLeft(canvasGrpElementos), Canvas.GetTop(canvasGrpElementos));
            for (int ii = 0; ii < canvasGrpElementos.Children.Count; ii++)
            {
                grouped.Add(canvasGrpElementos.Children[ii] as FrameworkElement);
                orgGroupPoints.Add(new Point(Canvas.GetLeft(canvasGrpElementos.Children[ii]), Canvas.GetTop(canvasGrpElementos.Children[ii])));
            }
            // Children must leave the inner surface before they can be added to drawingPlace.
            canvasGrpElementos.Children.Clear();
            for (int ii = 0; ii < grouped.Count; ii++)
            {
                drawingPlace.Children.Add(grouped[ii]);
                grouped[ii].IsEnabled = true;
                Canvas.SetLeft(grouped[ii], orgGroupPoints[ii].X + pos.X);
                Canvas.SetTop(grouped[ii], orgGroupPoints[ii].Y + pos.Y);
            }
            drawingPlace.Children.Remove(canvasGrpElementos);
        }
    }
}
