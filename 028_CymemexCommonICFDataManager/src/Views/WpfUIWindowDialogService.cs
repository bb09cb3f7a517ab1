using System;
using System.Windows;
using Cymemex.Common.ICFDataManager.Views.CustomDialogs;

namespace Cymemex.Common.ICFDataManager.Views
{
    /// <summary>
    /// Shows the dialogs named by DialogTypes in a tool window owned by the main window, with the
    /// given title and data context.
    /// </summary>
    public class WpfUIWindowDialogService : IUIWindowDialogService
    {
        public Boolean? ShowDialog(DialogTypes type, string title, object datacontext)
        {
            return CreateWindow(type, title, datacontext, true).ShowDialog();
        }

        public void Show(DialogTypes type, string title, object datacontext)
        {
            CreateWindow(type, title, datacontext, false).Show();
        }

        private static Window CreateWindow(DialogTypes type, string title, object datacontext, bool modal)
        {
            FrameworkElement content;
            switch (type)
            {
                case DialogTypes.UsedReferencesDialog:
                    content = new UsedReferencesView(modal);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }

            var window = new Window
            {
                Title = title,
                Content = content,
                DataContext = datacontext,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStyle = WindowStyle.ToolWindow,
                ShowInTaskbar = false,
            };
            // Before the main window exists (start-up) the dialog has no owner.
            Window owner = Application.Current?.MainWindow;
            if (owner != null && owner.IsLoaded)
            {
                window.Owner = owner;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            return window;
        }
    }
}
