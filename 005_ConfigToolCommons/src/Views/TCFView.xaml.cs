using System;
using System.Windows;
using ConfigToolCommons.ViewModels;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.Translation;

namespace ConfigToolCommons.Views
{
    /// <summary>
    /// Window that creates or updates a TCF (total configuration file) from the files chosen in
    /// its TCFVM.
    /// </summary>
    public partial class TCFView : Window
    {
        public TCFView(TCFVM tcfVm)
        {
            Owner = GlobalVariables.MainWindow;
            DataContext = tcfVm;
            InitializeComponent();
            Title = UITextLookupConverter.Traduccion(tcfVm.IsCreateTCF ? "CreateTCF" : "UpdateTCF");
            TCFVM.TCFView = this;
            Closed += (s, e) => { if (TCFVM.TCFView == this) TCFVM.TCFView = null; };
        }

        /// <summary>Closes the window once its TCF has been written.</summary>
        public void CloseAction()
        {
            Close();
        }
    }
}
