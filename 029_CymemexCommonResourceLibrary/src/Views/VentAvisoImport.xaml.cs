using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using Cymemex.Common.ResourceLibrary.Translation;

namespace Cymemex.Common.ResourceLibrary.Views
{
    /// <summary>
    /// Lists the notices of an operation (warnings, errors, progress). A list that raises
    /// collection changes is shown live, so a task may keep adding to it while the window is
    /// open. With withCancel the window also offers Cancel, and ShowDialog tells which was
    /// pressed (true for accept). Title and button texts are translated.
    /// </summary>
    public partial class VentAvisoImport : Window
    {
        private readonly ICollection<string> messages;

        public VentAvisoImport(string title, IEnumerable<string> messageList = null, bool withCancel = false, string acceptText = null)
        {
            InitializeComponent();
            Title = UITextLookupConverter.Traduccion(title);

            if (messageList is INotifyCollectionChanged && messageList is ICollection<string>)
            {
                messages = (ICollection<string>)messageList;
            }
            else
            {
                messages = messageList == null ? new ObservableCollection<string>() : new ObservableCollection<string>(messageList);
            }
            LstMessages.ItemsSource = messages;

            BtnAccept.Content = UITextLookupConverter.Traduccion(acceptText ?? "Accept");
            if (withCancel)
            {
                BtnCancel.Content = UITextLookupConverter.Traduccion("Cancel");
                BtnCancel.Visibility = Visibility.Visible;
            }
        }

        public void AddMessage(string message)
        {
            messages.Add(message);
        }

        private void BtnAccept_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
