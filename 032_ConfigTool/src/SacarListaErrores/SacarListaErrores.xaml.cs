using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Cymemex.Common.CentralError;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.Translation;

namespace SacarListaErrores
{
    /// <summary>
    /// Lógica de interacción para VentSacarErrores.xaml
    /// </summary>
    public partial class ventSacarErrores : Window
    {
        /// <summary>
        /// Both flags start false, matching the initial UI: a range export of the System View log.
        /// ClickAllEvents and ListaErrorSelec keep them in step with the controls.
        /// </summary>
        public bool SacarTodosLosEventos = false;   // Si debe sacar la lista de errores completa
        public bool SacarDeveloper = false;         // Si debe sacar la lista de errores de Developer

        public ventSacarErrores(bool ShowDevelper)
        {
            Owner = Application.Current.MainWindow;
            InitializeComponent();
            // With the combo disabled, the developer log cannot be chosen, so exports stay on the
            // System View log.
            if(ShowDevelper == false)
            {
                ComboListaErr.IsEnabled = false;
            }
        }

        private void MoveWindowMgr(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, which is why it is hooked to
            // MouseLeftButtonDown in XAML.
            DragMove();
        }

        private void WinMinimizeButton_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void AppCloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Guarda la lista de errores seleccionada en un archivo de texto
        /// </summary>
        /// <param name="sender">Lógico.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void ClickSave(object sender, RoutedEventArgs e)
        {
            string archivoSeleccionado = "";
            // If the save dialog is cancelled, nothing else happens and the window stays open.
            bool SeLeyoArchivo = CYMEMEXFileMngr.SaveAsDialog(ref archivoSeleccionado, ".txt", Constants.DialgoFileFormats_TXT);
            try
            {
                if (SeLeyoArchivo == true)
                {
                    if (SacarTodosLosEventos == true)
                    {
                        if (SacarDeveloper == false)
                        {
                            // A false result from any copy becomes an exception, so every failure
                            // ends in the catch below. There a developer log entry and a
                            // translated message are written, and the window stays open for
                            // another try.
                            if (CentralConsoleAndErrorManager.CopiarErrorFile(archivoSeleccionado) == false)
                            {
                                throw new Exception();
                            }
                        }
                        else
                        {

                            if (CentralConsoleAndErrorManager.CopiarErrorDevFile(archivoSeleccionado) == false)
                            {
                                throw new Exception();
                            }
                        }
                    }
                    else
                    {
                        if (SacarDeveloper == false)
                        {
                            // From and To text is passed exactly as typed; nothing here parses or
                            // checks it.
                            if (CentralConsoleAndErrorManager.CopiarErrorFileRango(archivoSeleccionado, CajaDesde.Text, CajaHasta.Text) == false)
                            {
                                throw new Exception();
                            }
                        }
                        else
                        {
                            if (CentralConsoleAndErrorManager.CopiarErrorDevFileRango(archivoSeleccionado, CajaDesde.Text, CajaHasta.Text) == false)
                            {
                                throw new Exception();
                            }
                        }
                    }
                    // Reached only when the copy succeeded.
                    Close();
                    CentralConsoleAndErrorManager.ToConsoleTimeStamp(UITextLookupConverter.Traduccion("ErrorListSaved") + " : " + archivoSeleccionado);
                }
            }
            catch (Exception exep)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("SacarListaErrores - ClickSave - Excepcion : " + exep.Message);
                CentralConsoleAndErrorManager.ThrowError(UITextLookupConverter.Traduccion("FailedToSaveErrorList"));
            }
        }

        /// <summary>
        /// Cierra la ventana sin guardar
        /// </summary>
        /// <param name="sender">Lógico.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void ClickCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Botón de imprimir, sin acción
        /// </summary>
        /// <param name="sender">Lógico.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void ClickPrint(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Método para hacer el click en el checkbox de "All Events", se desabilitan los campos de "Desde" y "Hasta"
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ClickAllEvents(object sender, RoutedEventArgs e)
        {
            // Assumes sender is the CheckBox wired in XAML; any other sender gives a null
            // reference here.
            CheckBox objeto = sender as CheckBox;
            if(objeto.IsChecked == true)
            {
                // The box text is kept but ignored while SacarTodosLosEventos is true.
                CajaDesde.IsEnabled = false;
                CajaHasta.IsEnabled = false;
                SacarTodosLosEventos = true;
            }
            else
            {
                CajaDesde.IsEnabled = true;
                CajaHasta.IsEnabled = true;
                SacarTodosLosEventos = false;
            }
        }

        /// <summary>
        /// Método para hacer el cambio en el combo box de SystemView o Eventos con desarrollador
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ListaErrorSelec(object sender, RoutedEventArgs e)
        {
            ComboBox objeto = sender as ComboBox;
            // Every index other than 0 selects the developer log.
            if (objeto.SelectedIndex == 0)
            {
                SacarDeveloper = false;
                CajaDesde.IsEnabled = true;
                CajaHasta.IsEnabled = true;
                CheckBox.IsChecked = false;
                CheckBox.IsEnabled = true;
                SacarTodosLosEventos = false;
            }
            else
            {
                // The developer log is always exported whole: both range boxes are cleared and
                // locked, and "All Events" is forced on and disabled until System View is picked
                // again.
                SacarDeveloper = true;
                CajaDesde.Text = "";
                CajaDesde.IsEnabled = false;
                CajaHasta.Text = "";
                CajaHasta.IsEnabled = false;
                CheckBox.IsChecked = true;
                CheckBox.IsEnabled = false;
                SacarTodosLosEventos = true;
            }
        }
    }
}
