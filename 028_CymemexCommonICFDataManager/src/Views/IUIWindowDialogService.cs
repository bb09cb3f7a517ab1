/*
 * Opens a dialog of a DialogTypes kind; ShowDialog returns a nullable Boolean, while Show returns
 * nothing.
 */
using System;

namespace Cymemex.Common.ICFDataManager.Views
{
    public interface IUIWindowDialogService
    {
        Boolean? ShowDialog(DialogTypes type, string title, object datacontext);
        void Show(DialogTypes type, string title, object datacontext);
    }
}
