using System.Windows.Input;

namespace Cymemex.Common.Infrastructure.UIHelpers
{
    /// <summary>
    /// State of the modifier keys at the moment it is read.
    /// </summary>
    public static class KeyboardStatus
    {
        /// <summary>
        /// True while either Ctrl key is held.
        /// </summary>
        public static bool CtrlDown
        {
            get { return (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control; }
        }
    }
}
