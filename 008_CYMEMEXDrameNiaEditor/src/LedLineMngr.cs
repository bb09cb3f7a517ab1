/*
 * Static helpers over a LedLine's TextEditor: they read its edit mode and leave edit mode after
 * TestTextValue, as LedBlockMngr does for block labels. They also scan a list of elements for any
 * LedLine.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace CYMEMEX.DrameNia.Editor
    {
    static public class LedLineMngr
        {
        public static void DisableEdition(LedLine ledline)
            {
            if (ledline.TextEditor.IsInEditMode)
                {
                ledline.TextEditor.TestTextValue();
                ledline.TextEditor.IsInEditMode = false;
                }
            }

        public static bool IsInEdition(LedLine ledline)
            {
            return ledline.TextEditor.IsInEditMode;
            }


        /// <summary>
        /// Returns false for a null or empty list and stops at the first LedLine found.
        /// </summary>
        public static bool IsAnyLedLineInList (List<FrameworkElement> list)
            {
            if (list != null)
                {
                for (int i = 0; i < list.Count; i++)
                    {
                    if (list[i] is LedLine)
                        return true;
                    }
                }

            return false;
            }
        }
    }
