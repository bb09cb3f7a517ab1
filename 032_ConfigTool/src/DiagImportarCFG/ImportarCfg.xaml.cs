using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using ConfigToolCommons;
using Cymemex.Common.CentralError;
using Cymemex.Common.ICFDataManager;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.Translation;
using Forms = System.Windows.Forms;

namespace DiagImportarCFG
{
    /// <summary>
    /// Lógica de interacción para ventImportarCFG.xaml
    /// </summary>
    public partial class ventImportarCFG : Window
    {
        private Dictionary<string, string> Perfiles;

        /// <summary>
        /// Static, so the last confirmed folder survives between instances and seeds the folder
        /// browser next time. Only ClickOK updates it.
        /// </summary>
        private static string importPath = "";

        public bool ExistePerfilUCS;

        /// <summary>
        /// Getter del perfil seleccionado
        /// </summary>
        public string Perfil
        {
            get
            {
                // Returns "" when no profiles are loaded or nothing is selected. SelectionBoxItem
                // is the selected item's Content, which is the profile key.
                if ((Perfiles != null) && (Perfiles.Count > 0) && (ComboListaPerfil.SelectedIndex >= 0))
                {
                    return ComboListaPerfil.SelectionBoxItem as string;
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Getter de la ruta de importacion
        /// </summary>
        public string Path
        {
            get
            {
                return CajaRuta.Text;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ventImportarCFG"/> class.
        /// </summary>
        public ventImportarCFG()
        {
            Owner = Application.Current.MainWindow;
            /* Carga de XAML y como tal de la ventana */
            this.InitializeComponent();
            this.ExistePerfilUCS = false;
            try
            {
                this.Perfiles = Cymemex.Common.ICFDataManager.Operators.ProfilesFunctions.ProfilesPathsDicco;
                if (this.Perfiles != null)
                {
                    if (this.Perfiles.Count > 0)
                    {
                        // Set when any profile exists, even if none passes the template test
                        // below, so the combo can be empty while this is true.
                        this.ExistePerfilUCS = true;
                    }

                    // Profiles are listed in key order, and only those for which a CFG template is
                    // found.
                    foreach (KeyValuePair<string, string> pair in this.Perfiles.OrderBy(pr => pr.Key))
                    {
                        if (!string.IsNullOrEmpty(Cymemex.Common.ICFDataManager.Operators.ProfilesFunctions.TestExistanceOfTemplateFromIDFName("CFG", pair.Key, false)))
                        {
                            ComboBoxItem comboBoxItem = new ComboBoxItem();
                            comboBoxItem.Content = pair.Key;
                            this.ComboListaPerfil.Items.Add(comboBoxItem);
                        }
                    }

                    // Load is enabled only while the path box has text. If Perfiles is null, or an
                    // exception is thrown before this point, the binding is never set and Load
                    // keeps its XAML default.
                    Binding bind = new Binding("Text");
                    bind.Source = this.CajaRuta;
                    bind.Mode = BindingMode.OneWay;
                    bind.Converter = new Str2EnableConverter();
                    this.BotLoad.SetBinding(Button.IsEnabledProperty, bind);
                }
            }
            catch (Exception e)
            {
                // The window is still constructed after an error. The user sees a translated
                // message, and the developer log gets the message and stack trace.
                CentralConsoleAndErrorManager.ThrowError(UITextLookupConverter.Traduccion("ExceptionImportFailed"));
                string Error = "ImportarCFG - Excepcion en la inicialización de la clase VentImportarCFG : " + e.Message + "\r\n" + e.StackTrace;
                CentralConsoleAndErrorManager.ThrowErrorDeveloper(Error);
            }
        }

        /// <summary>
        /// Guarda el estado, cierra la ventana y realiza los comandos de salida
        /// </summary>
        /// <param name="sender">Lógico.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void ClickOK(object sender, RoutedEventArgs e)
        {
            importPath = this.Path;
            // Setting DialogResult closes a window opened with ShowDialog, and throws if the
            // window was opened with Show.
            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// Método para el buscador de carpetas.
        /// </summary>
        /// <param name="sender">Lógico.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void BotCarpeta_Click(object sender, RoutedEventArgs e)
        {
            Forms.FolderBrowserDialog folderBrowser = new Forms.FolderBrowserDialog();
            folderBrowser.ShowNewFolderButton = true;

            if (string.IsNullOrEmpty(importPath))
            {
                folderBrowser.SelectedPath = Constants.RutaConfigFiles;
            }
            else
            {
                folderBrowser.SelectedPath = importPath;
            }

            // The dialog result is not checked. On cancel SelectedPath keeps its starting value,
            // so the box receives the start folder.
            folderBrowser.ShowDialog();
            this.CajaRuta.Text = folderBrowser.SelectedPath;
        }

        /// <summary>
        /// Devuelve el estado a <c>false</c> y cierra la ventana.
        /// </summary>
        /// <param name="sender">Lógico.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void ClickCancel(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }

    [ValueConversion(typeof(bool), typeof(string))]
    public class Str2EnableConverter : IValueConverter
    {
        /// <summary>
        /// Convierte un <see cref="string"/> a un <see cref="bool"/>, de manera que será <c>true</c>, cuando el <see cref="string"/> no sea vacío
        /// </summary>
        /// <param name="value">El <see cref="string"/> que convertir a <see cref="bool"/></param>
        /// <param name="targetType">Parámetro nulo</param>
        /// <param name="parameter">Parámetro nulo</param>
        /// <param name="culture">Parámetro nulo</param>
        /// <returns>Resultado en <see cref="bool"/> del <see cref="string"/></returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // True only for a non-null, non-empty string; whitespace counts as text.
            if ((value as string is string) && (!string.IsNullOrEmpty(value as string)))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Convierte de un <see cref="bool"/> a un <see cref="string"/>. No se usa.
        /// </summary>
        /// <param name="value">Parámetro nulo</param>
        /// <param name="targetType">Parámetro nulo</param>
        /// <param name="parameter">Parámetro nulo</param>
        /// <param name="culture">Parámetro nulo</param>
        /// <returns>Parámetro nulo</returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }
}
