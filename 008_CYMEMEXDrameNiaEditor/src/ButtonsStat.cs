using System;

namespace CYMEMEX.DrameNia.Editor
{
    /// <summary>
    /// The state of the page's toggle buttons (snap to grid, grid, background, warnings, ruler),
    /// kept per page so the toolbar shows each page as it was left. All start off.
    /// </summary>
    public class ButtonsStat
    {
        public Boolean Snap2GridButtonStat { get; set; }
        public Boolean GridButtonStat { get; set; }
        public Boolean ToggleBkButtonStat { get; set; }
        public Boolean ToggleWarningButtonStat { get; set; }
        public Boolean RulerButtonStat { get; set; }
    }
}
