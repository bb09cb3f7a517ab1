using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Cymemex.Common.ResourceLibrary.Translation;

namespace SelectIdentifier
{
    /// <summary>
    /// Asks for the name and identifier of an IED that clashes with others. Accept checks the
    /// values through the callback and closes only when it agrees; the other buttons close with
    /// their result. userResult stays cancel when the window is closed otherwise.
    /// </summary>
    public partial class winSelectIdentifier : Window
    {
        private Func<winSelectIdentifier, object, object, object, object, bool> callback;
        private object atrName, atrIdentifier, pseudoClonICF, workingIED;
        private int maxVal = int.MaxValue;
        private readonly Brush normalBorder;

        public result userResult = result.cancel;

        public string iedName
        {
            get { return TxtName.Text; }
        }

        public string iedIdentifier
        {
            get { return TxtIdentifier.Text; }
        }

        public winSelectIdentifier()
        {
            InitializeComponent();
            normalBorder = TxtName.BorderBrush;
            LblName.SetBinding(ContentControl.ContentProperty, UITextLookupConverter.CreateBinding("Name"));
            LblIdentifier.SetBinding(ContentControl.ContentProperty, UITextLookupConverter.CreateBinding("Identifier"));
        }

        public void SetCallback(Func<winSelectIdentifier, object, object, object, object, bool> check, object name, object identifier, object pseudoClonICFActual, object workingIEDobj)
        {
            callback = check;
            atrName = name;
            atrIdentifier = identifier;
            pseudoClonICF = pseudoClonICFActual;
            workingIED = workingIEDobj;
        }

        public void SetTitle(string title)
        {
            Title = title;
        }

        /// <summary>
        /// The highest identifier accepted; the lowest is 1.
        /// </summary>
        public void SetMaxVal(int max)
        {
            maxVal = max;
        }

        public void SetButtonLabels(string accept, string omit, string cancel, string updateIED)
        {
            BtnAccept.Content = accept;
            BtnOmit.Content = omit;
            BtnCancel.Content = cancel;
            BtnUpdateIED.Content = updateIED;
        }

        public void SetName(string name, bool wrong)
        {
            TxtName.Text = name;
            SetName(wrong);
        }

        public void SetName(bool wrong)
        {
            TxtName.BorderBrush = wrong ? Brushes.Red : normalBorder;
        }

        public void SetIdentifier(string identifier, bool wrong)
        {
            TxtIdentifier.Text = identifier;
            SetIdentifier(wrong);
        }

        public void SetIdentifier(bool wrong)
        {
            TxtIdentifier.BorderBrush = wrong ? Brushes.Red : normalBorder;
        }

        public void SetMsg(string msg)
        {
            TxtMsg.Text = msg;
        }

        public void EnableUpdateIED()
        {
            BtnUpdateIED.IsEnabled = true;
        }

        public void DisableUpdateIED()
        {
            BtnUpdateIED.IsEnabled = false;
        }

        private void BtnAccept_Click(object sender, RoutedEventArgs e)
        {
            int id;
            if (!int.TryParse(iedIdentifier, out id) || id < 1 || id > maxVal)
            {
                SetIdentifier(true);
                SetMsg(UITextLookupConverter.Traduccion("IdentifierValidNumbers"));
                return;
            }
            if (callback != null && !callback(this, atrName, atrIdentifier, pseudoClonICF, workingIED))
            {
                return;
            }
            CloseWith(result.acept);
        }

        private void BtnOmit_Click(object sender, RoutedEventArgs e)
        {
            CloseWith(result.omit);
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            CloseWith(result.cancel);
        }

        private void BtnUpdateIED_Click(object sender, RoutedEventArgs e)
        {
            CloseWith(result.updateIED);
        }

        private void CloseWith(result res)
        {
            userResult = res;
            Close();
        }
    }
}
