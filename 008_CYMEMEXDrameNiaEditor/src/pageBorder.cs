using System;
using System.Windows;

namespace CYMEMEX.DrameNia.Editor
{
    /// <summary>
    /// The header border of a page: whether the page has one and how wide it is on each side.
    /// The drawing surface is the page size less this thickness.
    /// </summary>
    public class pageBorder
    {
        public Boolean borderStat { get; private set; }
        public Thickness borderThickness { get; private set; }

        public pageBorder(Boolean hasBorder, Thickness thickness)
        {
            borderStat = hasBorder;
            borderThickness = thickness;
        }
    }
}
