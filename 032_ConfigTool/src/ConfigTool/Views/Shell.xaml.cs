/*
 * Main window code-behind that creates a ShellViewModel as its data context and subscribes to
 * aggregator events. These events show, hide or toggle the auto-hide state of the bottom docking
 * pane, refresh the title, show or hide the properties content and enable or disable the menu bar.
 * When GlobalVariables.Licensed is false, the constructor queues a translated notice unless in CLI
 * mode and appends "_Demo" to the title. Closing is cancelled while an opened configuration is
 * modified or its SCL checksums differ. Maximizing adjusts the frame margin and caps the size to
 * the screen's working area.
 */
#region Using directives
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using ConfigTool.ViewModels;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Unity;
using Cymemex.Common.CentralError;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.Translation;
using Cymemex.Common.TracerScreen;
using Cymemex.Common.Infrastructure.DependencyInjection;
using Cymemex.Common.Infrastructure.Interfaces;
using ConfigToolCommons;
using Xceed.Wpf.Toolkit;
using System.Windows.Forms;
using System.Windows.Interop;
#endregion

namespace ConfigTool.Views
{
    /// <summary>
    /// Interaction logic for Shell.xaml
    /// </summary>
    public partial class Shell : Window, IShell, IMainWindow
    {
        #region Constructors

        public Shell()
        {
            // Creates the named elements (BottomPane, StandardMenuBar, _PropertiesDockableContent,
            // statusBar1, WindowFrame) that the handlers and the AppStatusBar property below
            // reach.
            InitializeComponent();

            // Se le asocia un DataContext
            this.DataContext = new ShellViewModel();

            // Suscribe la vista a ShowOutputEvent.
            IEventAggregator eventAggregator = UnitySingleton.Container.Resolve<IEventAggregator>();
            // Subscriptions use Prism's default options, so each handler runs on the publisher's
            // thread; since they all touch WPF elements, these events need to be published from
            // the UI thread.
            eventAggregator.GetEvent<ShowOutputEvent>().Subscribe(this.MuestraAutoHide);
            eventAggregator.GetEvent<HideOutputEvent>().Subscribe(this.OcultaAutoHide);
            eventAggregator.GetEvent<ToggleOutputAutoHideEvent>().Subscribe(this.CambiaAutoHide);
            eventAggregator.GetEvent<AppOptionsChanged>().Subscribe(this.ActualizaBarraTitulo);
            // The lambda only forwards the published bool to SetPropertiesRegionStatus.
            eventAggregator.GetEvent<PropertiesRegionVisible>().Subscribe((param) => { SetPropertiesRegionStatus(param); });
            eventAggregator.GetEvent<HideMenuBarEvent>().Subscribe(this.HideMenuBar);


            // Mensaje info de versión básica de IntelliTool
            if (!GlobalVariables.Licensed)
            {
                // Builds a translated heading followed by four tab-indented "- " lines, each
                // ending in a line break, plus a trailing tab.
                string msg = UITextLookupConverter.Traduccion("MsgIntelliToolBasicInfo") + Constants.NewLineLineFeedString +
                             Constants.TabString + "- " + UITextLookupConverter.Traduccion("MsgUnlimitedNumberOfFB") + Constants.NewLineLineFeedString +
                             Constants.TabString + "- " + UITextLookupConverter.Traduccion("MsgAccesToHMIEditor") + Constants.NewLineLineFeedString +
                             Constants.TabString + "- " + UITextLookupConverter.Traduccion("MsgCPTConfigurationCapability") + Constants.NewLineLineFeedString +
                             Constants.TabString + "- " + UITextLookupConverter.Traduccion("MsgCnxToIEDsToSendConfiguration") + Constants.NewLineLineFeedString +
                             Constants.TabString;

                // Without braces this condition covers only the BeginInvoke call, so the "_Demo"
                // title below is set in CLI mode as well.
                if (!GlobalVariables.CLIMode)
                System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Send,
                    new Action(() =>
                    {
                        // BeginInvoke defers the box until the dispatcher runs the queued item, so
                        // the constructor returns first; the new topmost Form passed as owner
                        // keeps the box above other windows.
                        System.Windows.Forms.MessageBox.Show(new Form() { TopMost = true }, msg);
                    }));

                // Cambiar título de app
                (this.DataContext as ShellViewModel).ShellTitle = UITextLookupConverter.Traduccion("AppTitle") + "_Demo";
            }
        }
		
		#endregion

        #region Methods

        /// <summary>
        /// The argument is ignored; the title is rebuilt from the view model's ProjectName. For
        /// example, if "AppTitle" translates to "Tool" and the project is "P1", it becomes
        /// "Tool-P1" when licensed and "Tool_Demo-P1" otherwise.
        /// </summary>
        private void ActualizaBarraTitulo(object Obj)
        {
            if (GlobalVariables.Licensed)
            {
                // Cambiar título de app
                (this.DataContext as ShellViewModel).ShellTitle = UITextLookupConverter.Traduccion("AppTitle") + "-" + (this.DataContext as ShellViewModel).ProjectName;
            }
            else
            {
                // Cambiar título de app
                (this.DataContext as ShellViewModel).ShellTitle = UITextLookupConverter.Traduccion("AppTitle") + "_Demo-" + (this.DataContext as ShellViewModel).ProjectName;
            }
        }

        /// <summary>
        /// Alterna el auto-ocultado de la ventana de salida.
        /// </summary>
        /// <param name="Obj"></param>
        private void CambiaAutoHide(string Obj)
        {
            // Any failure, including a null or non-DockableContent selection, is reported through
            // CentralConsoleAndErrorManager instead of propagating to the event publisher.
            try
            {
                // Exact type equality, so a pane whose type derives from DockablePane is left
                // untouched.
                if (this.BottomPane.ContainerPane.GetType().Equals(typeof(AvalonDock.DockablePane)) == true)
                {
                    AvalonDock.DockablePane Output = (AvalonDock.DockablePane)this.BottomPane.ContainerPane;
                    // The selected content is captured before toggling; setting HideOnClose
                    // afterwards makes closing it hide the content instead of removing it.
                    var item = (AvalonDock.DockableContent)Output.SelectedItem;
                    Output.ToggleAutoHide();
                    item.HideOnClose = true;
                }
            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("Shell - CambiaAutoHide - Excepcion : " + ex.Message);
            }
        }

        /// <summary>
        /// Si la ventana de salida está auto-ocultada, la muestra.
        /// </summary>
        /// <param name="Obj"></param>
        private void MuestraAutoHide(string Obj)
        {
            try
            {
                if (this.BottomPane.ContainerPane.GetType().Equals(typeof(AvalonDock.DockablePane)) == true)
                {
                    AvalonDock.DockablePane Output = (AvalonDock.DockablePane)this.BottomPane.ContainerPane;
                    // Only the selected content is shown, so with no selection the null cast makes
                    // Show throw, and the catch below logs it.
                    if (Output.IsAutoHidden == true)
                    {
                        ((AvalonDock.DockableContent)Output.SelectedItem).Show();
                    }
                }
            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("Shell - MuestaAutoHide - Excepcion : " + ex.Message);
            }  
        }

        /// <summary>
        /// Si la ventana de salida no está auto-oculta, la oculta.
        /// </summary>
        /// <param name="Obj"></param>
        private void OcultaAutoHide(string Obj)
        {
            try
            {
                if (this.BottomPane.ContainerPane.GetType().Equals(typeof(AvalonDock.DockablePane)) == true)
                {
                    AvalonDock.DockablePane Output = (AvalonDock.DockablePane)this.BottomPane.ContainerPane;
                    // Guarded because ToggleAutoHide flips state: a second HideOutputEvent would
                    // otherwise show the pane again.
                    if (Output.IsAutoHidden == false)
                    {
                        Output.ToggleAutoHide();
                    }
                }
            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("Shell - OcultaAutoHide - Excepcion : " + ex.Message);
            }  
        }

        private void HideMenuBar(bool obj)
        {
            // The bool is assigned directly: publishing true enables the menu bar and false
            // disables it.
            this.StandardMenuBar.IsEnabled = obj;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // Called on every render pass, before the base rendering.
            TracerScreen.WriteFunction();
            base.OnRender(drawingContext);
        }

        private void Window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Reads the live keyboard state rather than e.Key, and leaves e.Handled unset, so the
            // key press keeps routing after ExitCommand runs.
            if (Keyboard.IsKeyDown(Key.LeftAlt) && Keyboard.IsKeyDown(Key.F4))
            {
                GlobalCommands.ExitCommand.Execute(null);
            }
        }

        private void SetPropertiesRegionStatus(bool isShown)
        {
            if (isShown)
            {
                // Show and Hide act on the dockable content itself, so its docking position is
                // kept between calls.
                this._PropertiesDockableContent.Show();
            }
            else
            {
                this._PropertiesDockableContent.Hide();
            }
        }

        private void AppProgressBar_Initialized(object sender, EventArgs e)
        {
            // Visibility is held as a string on the shared GenericAppStatusInfo singleton, so the
            // bar starts hidden as soon as the control is initialized.
            GenericAppStatusInfo.Instance.ProgressBarVisibility = "Hidden";
        }

        #endregion

        #region Events

        /// <summary>
        /// Exposes the named status bar for callers that only hold this window through its
        /// interfaces.
        /// </summary>
        public System.Windows.Controls.Primitives.StatusBar AppStatusBar
        {
            get { return this.statusBar1; }
        }

        private void OnClosing(object sender, CancelEventArgs e)
        {
            // Closing is allowed by default; with no opened configuration the method returns
            // before any checks.
            e.Cancel = false;

            // Si no hay ninguna conf OPENED no comprobamos si tenía algo sin guardar
            if (!GlobalCommands.IsThereAnyConfigurationOpened())
                return;

            // Si todo ok
            if ((!Checksum.IsActiveConfigurationModified()) && (GlobalVariables.ChkOriginSCL == GlobalVariables.ChkFinalSCL))
            {
                // No pasa nada, no se cancela el cierre
            }
            else  // No se puede cerrar IntelliTool con cambios sin guardar
            {
                // In CLI mode no box is shown, but the close is still cancelled below.
                if (!GlobalVariables.CLIMode)
                {
                    Xceed.Wpf.Toolkit.MessageBox.Show(System.Windows.Application.Current.MainWindow, UITextLookupConverter.Traduccion("CannotQuitApplication") + Constants.NewLineString + UITextLookupConverter.Traduccion("CurrentConfModified"),
                    "", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }

                e.Cancel = true;
            }
        }

        /// <summary>
        /// The 7-unit margin when maximized offsets the frame's content inside the window, and it
        /// is reset to zero otherwise.
        /// </summary>
        private void Window_StateChanged(object sender, EventArgs e)
            {
                // Cambiar margen de borde para maximización o no.
                WindowFrame.Margin = WindowState == WindowState.Maximized ? new Thickness(7,7,0,0) : new Thickness(0);

                // Cambiar permitir mostrar la pantalla entera de trabajo.
                if (WindowState == WindowState.Maximized)
                {
                    var wndHelper = new WindowInteropHelper(this);
                    // Screen.FromHandle picks the monitor holding most of this window, so the
                    // limits follow whichever screen the window was maximized on.
                    var screen = Screen.FromHandle(wndHelper.Handle);

                    // WorkingArea excludes the taskbar; with a 1920x1040 working area the limits
                    // become 1927 wide and 1047 high. These limits are not reset when the window
                    // is restored.
                    this.MaxHeight = screen.WorkingArea.Height + 7;
                    this.MaxWidth = screen.WorkingArea.Width + 7;
                }
            }

        #endregion
    }
}
