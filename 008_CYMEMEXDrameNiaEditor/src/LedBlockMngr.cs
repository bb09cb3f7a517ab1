/*
 * Static helpers that report whether an EditableTextBlock label is in edit mode and take it out of
 * edit mode, calling TestTextValue first.
 */
using System.Windows;
using System.Windows.Controls;


namespace CYMEMEX.DrameNia.Editor
    {
    static public class LedBlockMngr
        {
        public static void DisableEdition(EditableTextBlock label)
            {
            if (label.IsInEditMode)
                {
                label.TestTextValue();
                label.IsInEditMode = false;
                }
            }


        public static bool IsInEdition(EditableTextBlock label)
            {
            return label.IsInEditMode;
            }
        }
    }
