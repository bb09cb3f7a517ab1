/*
 * Draws a background grid of lines on a page's drawing surface and changes its spacing. When
 * snapping is on, the page's snap step follows that spacing. The constructor and reset snap the
 * spacing to a multiple of the increment step through FixGrid2Step. The line count also serves as
 * the on/off flag, so DrawGrid draws only from an empty state and ReDrawGrid removes the old lines
 * first. GridDeFondoMngr ties the page step to the grid spacing or releases it.
 */
#region Using directives

using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Controls;
using System.Collections.Generic;
using Cymemex.Common.ResourceLibrary.Translation;

#endregion


namespace CYMEMEX.DrameNia.Editor
{
    public class GridDeFondo
    {
        /// <summary>
        /// Distance in pixels between neighbouring lines.
        /// </summary>
        private int _GridSpace = 25;
        private int _GridIncDecStep = 5;
        /// <summary>
        /// Number of lines currently on the surface; zero means no grid is shown.
        /// </summary>
        private int _NumGridLines = 0;
        private DrawingPage _drPage = null;
        public int gridSpace
        {
            get { return this._GridSpace; }
            set { this._GridSpace = value; }
        }
        public int numGridLines
        {
            get { return this._NumGridLines; }
        }
        public int gridIncDecStep
        {
            get { return this._GridIncDecStep; }
        }
        public DrawingPage drPage
        {
            get { return _drPage; }
        }

        
        public GridDeFondo(int defaultGridStep, DrawingPage useDrPage)
        {
            _drPage = useDrPage;
            _GridIncDecStep = defaultGridStep;
            // With step 10 the default 25 becomes 20; with step 5 it stays 25.
            _GridSpace = (int)GridDeFondoMngr.FixGrid2Step(_GridSpace, _GridIncDecStep);
        }
        public void ResetGridDeFondo()
        {
            _GridSpace = (int)GridDeFondoMngr.FixGrid2Step(25, _GridIncDecStep);
            if (IsGrid()) ReDrawGrid();
        }
        public void IncGridDeFondo()
        {
            _GridSpace += _GridIncDecStep;
            // Caps the spacing at half the larger surface dimension, snapped down. On an 800x600
            // surface with step 5, a spacing of 405 exceeds 400 and becomes 400.
            double MaxMargen = Math.Max(_drPage.drSurface.Width, _drPage.drSurface.Height);
            // Limitar estamos XX puntos de hacer caso omiso al grid
            //
            if (_GridSpace > (MaxMargen / 2))
            {
                _GridSpace = (int)GridDeFondoMngr.FixGrid2Step((MaxMargen / 2), _GridIncDecStep);
            }
            if (IsGrid()) ReDrawGrid();
            // Keeps the snap step equal to the visible spacing.
            if (drPage.snap2Grid)
                drPage.Step = _GridSpace;
        }
        public void DecGridDeFondo()
        {
            _GridSpace -= _GridIncDecStep;
            // The spacing cannot fall below one step here, so it stays positive.
            if (_GridSpace < _GridIncDecStep) _GridSpace = _GridIncDecStep;
            if (IsGrid()) ReDrawGrid();
            if (drPage.snap2Grid)
                drPage.Step = _GridSpace;
        }
        public void ReDrawGrid()
        {
            RemoveGrid(false);
            DrawGrid();
        }
        public void DrawGrid()
        {
            // An existing grid is left as it is; ReDrawGrid removes it first so a new spacing
            // takes effect.
            if (_NumGridLines != 0) return;

            // Lines start at 0 and stop before the edge, so spacing 25 on a surface 100 wide gives
            // x = 0, 25, 50, 75.
            for (double i = 0; i < _drPage.drSurface.Width; i += _GridSpace)
            {
                // Draw vertical lines
                // Linea vertical de reglilla
                //
                Line vLine = new Line();
                vLine.SnapsToDevicePixels = true;
                vLine.X1 = i;
                vLine.Y1 = 0;
                vLine.X2 = i;
                vLine.Y2 = _drPage.drSurface.Height;
                vLine.Stroke = Brushes.DarkGray;
                vLine.StrokeThickness = 1;
                vLine.Name = "VGRID";
                vLine.Opacity = 0.7;
                vLine.Focusable = false;
                _drPage.drSurface.Children.Add(vLine);
                // The very low z-index keeps lines behind the drawing elements.
                Panel.SetZIndex(vLine, -32750);
                _NumGridLines++;
            }

            for (double j = 0; j < _drPage.drSurface.Height; j += _GridSpace)
            {
                // Draw horizontal lines
                // Linea horizontal de reglilla
                //
                Line hLine = new Line();
                hLine.SnapsToDevicePixels = true;
                hLine.X1 = 0;
                hLine.Y1 = j;
                hLine.X2 = _drPage.drSurface.Width;
                hLine.Y2 = j;
                hLine.Stroke = Brushes.DarkGray;
                hLine.StrokeThickness = 1;
                hLine.Name = "HGRID";
                hLine.Opacity = 0.7;
                hLine.Focusable = false;
                _drPage.drSurface.Children.Add(hLine);
                Panel.SetZIndex(hLine, -32750);
                _NumGridLines++;
            }
            EditorConsola.statView.UpdateGridInfoAtStatus(UITextLookupConverter.Traduccion("Grid") + ": " + _GridSpace.ToString() + " px");
        }
        public void RemoveGrid(bool snap2GridActive)
        {
            // Remove all grid lines from the surface
            //
            if (_NumGridLines == 0) return;

            // Lines are collected first and removed afterwards, because removing from Children
            // during the foreach would break the enumeration.
            FrameworkElement[] gridLineElement = new FrameworkElement[_NumGridLines];
            int idx = 0;
            foreach (UIElement element in _drPage.drSurface.Children)
            {
                FrameworkElement fwElement = element as FrameworkElement;
                if (CYMEMEX_Misc.IsGrid(fwElement))
                {
                    gridLineElement[idx] = fwElement;
                    idx++;
                }
            }
            idx = 0;
            for (; idx < _NumGridLines; idx++)
                _drPage.drSurface.Children.Remove(gridLineElement[idx]);
            _NumGridLines = 0;
            // Passing true leaves the grid status text in place.
            if (!snap2GridActive)
                EditorConsola.statView.ClearGridInfoAtStatus();
        }
        public bool IsGrid()
        {
            // There are grid lines or not
            //
            if (_NumGridLines == 0) return false;
            else return true;
        }
    }

    public static class GridDeFondoMngr
    {
        public static void SetGridSpacingToPage(GridDeFondo grid)
        {
            // Makes the page step equal the spacing and turns snapping on;
            // ResetGridSpacingFromPage restores the container's default step.
            grid.drPage.Step = grid.gridSpace;
            grid.drPage.snap2Grid = true;
        }
        public static void ResetGridSpacingFromPage(GridDeFondo grid)
        {
            grid.drPage.Step = grid.drPage.parentTabPage.homePagesContainer.DefaultStep;
            grid.drPage.snap2Grid = false;
        }
        public static double FixGrid2Step(double gridVal, double newStep)
        {
            // Truncates toward zero to a multiple of newStep and uses newStep as the minimum. With
            // step 5, 27 gives 25, while 3 gives 0 and so 5.
            double outVal = newStep * ((int)(gridVal / newStep));
            if (outVal <= 0)
                outVal = newStep;
            return outVal;
        }
    }
}
