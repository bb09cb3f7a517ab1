using System.IO;
using Microsoft.Practices.Prism.Events;
using ApplicationOptionsManager;
using Cymemex.Common.ResourceLibrary;

namespace Cymemex.ConfigTool.Controllers
{
    /// <summary>
    /// Puts in place, when the program starts, what the menu and the rest of the program read: the application options
    /// (the user's copy, created from the installed one the first time and brought up to its format) and the list of
    /// recently opened configurations. AppOptionsChanged then tells the shell, its menu and its model to follow the
    /// options read (language, title, fonts, optional items).
    /// </summary>
    public class MenuController : IGeneralController
    {
        private readonly IEventAggregator eventAggregator;

        public MenuController(IEventAggregator eventAggregator)
        {
            this.eventAggregator = eventAggregator;
        }

        public void Run()
        {
            LoadOptions();

            LastOpeningConfigs.InicLastOpeningConfigs();
            LastOpeningConfigs.LoadLastOpeningConfigs();

            eventAggregator.GetEvent<AppOptionsChanged>().Publish(AppOptionsManager.AppOptionsManagerInstance.CurListaOpciones);
        }

        /// <summary>
        /// The user's options are read first: they are the ones in use, and the installed ones fill in what they lack.
        /// </summary>
        private static void LoadOptions()
        {
            string installableOptions = Constants.AppInstallableOptionsFile;
            string localOptions = GlobalVariables.AppLocalOptionsFile;
            if (!File.Exists(localOptions))
            {
                Directory.CreateDirectory(GlobalVariables.AppOptionsFolder);
                File.Copy(installableOptions, localOptions);
            }

            AppOptionsManager.CoordinateOptions(installableOptions, localOptions);
            AppOptionsManager.CargaOpciones(localOptions, AppOptionsManager.AppOptionsManagerInstance.ListaOpcionesLocal);
            AppOptionsManager.CargaOpciones(installableOptions, AppOptionsManager.AppOptionsManagerInstance.ListaOpcionesInstallable);
        }
    }
}
