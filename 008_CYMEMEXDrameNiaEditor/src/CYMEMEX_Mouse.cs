/*
 * Clamps a pointer position to the drawing page and rounds it to whole pixels, and reports whether
 * the raw point was on the page. GetMouseFilteredPosition passes in the live pointer position,
 * measured relative to the page's drawing surface.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace CYMEMEX.DrameNia.Editor
{
    static class CYMEMEX_Mouse
    {
        public static bool GetFilteredPosition(DrawingPage drPage, ref Point mousePosition)
        {
            // A clamp on either axis sets this to false; a value exactly at the width or height
            // also counts as outside and stays at that edge.
            bool withinPage = true;
            if (mousePosition.X < 0)
            {
                mousePosition.X = 0;
                withinPage = false;
            }
            if (mousePosition.Y < 0)
            {
                mousePosition.Y = 0;
                withinPage = false;
            }
            if (mousePosition.X >= drPage.drawingSize.Width)
            {
                mousePosition.X = drPage.drawingSize.Width;
                withinPage = false;
            }
            if (mousePosition.Y >= drPage.drawingSize.Height)
            {
                mousePosition.Y = drPage.drawingSize.Height;
                withinPage = false;
            }

            //
            // Set original coordinates
            //
            mousePosition.X = Math.Round(mousePosition.X);
            // Math.Round rounds midpoints to even by default, so 12.5 becomes 12 and 13.5 becomes
            // 14.
            mousePosition.Y = Math.Round(mousePosition.Y);

            return withinPage;
        }
        public static bool GetMouseFilteredPosition(DrawingPage drPage, out Point mousePosition)
        {
            mousePosition = Mouse.GetPosition(drPage.drSurface);
            return GetFilteredPosition(drPage, ref mousePosition);
        }
    }
}
