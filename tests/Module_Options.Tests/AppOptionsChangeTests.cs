using System.Collections.ObjectModel;
using ApplicationOptions;
using ApplicationOptionsManager;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.OptionsDataModel;
using Cymemex.Common.ICFDataManager.Views;
using Cymemex.Common.Infrastructure.DependencyInjection;
using Cymemex.Common.ResourceLibrary;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Unity;
using Xunit;

namespace Module_Options.Tests
{
    /// <summary>
    /// Saving the options (UpdateOptionsChanges, defaults, UpdateAndSaveOption, a language change) writes to
    /// GlobalVariables.AppLocalOptionsFile, and 029's GlobalVariables can't load under Mono: only the opening of the
    /// options dialog and its cancelling run here.
    /// </summary>
    public class AppOptionsChangeTests
    {
        private class NoDialogs : IUIWindowDialogService
        {
            public bool? ShowDialog(DialogTypes type, string title, object datacontext) { return false; }
            public void Show(DialogTypes type, string title, object datacontext) { }
        }

        [Fact]
        public void ShowAppOptionsEvent_AsksIEDFeaturesForTheOptionsDialog()
        {
            var eventAggregator = new EventAggregator();
            UnitySingleton.Container.RegisterInstance<IEventAggregator>(eventAggregator);
            UnitySingleton.Container.RegisterInstance<IUIWindowDialogService>(new NoDialogs());

            var language = new Attrib { Id = "1", Name = "AppLanguageCode", _value = "en" };
            var general = new Group { Id = "1", Name = "General", Attributes = new ObservableCollection<Attrib> { language } };
            var features = new Features { Id = "Features", Name = "Features" };
            features.Groups.Add(general);
            AppOptionsManager.CurOpciones = new AppOptions { Features = features };

            new AppOptionsChange().Initialize();
            InfoSource shown = null;
            eventAggregator.GetEvent<ICFSectionViewChangeEvent>().Subscribe(info => shown = info, ThreadOption.PublisherThread, true);

            // What the shell's Options menu publishes once the module is loaded.
            eventAggregator.GetEvent<ShowAppOptionsEvent>().Publish("Module_Options");

            Assert.NotNull(shown);
            Assert.Equal("IEDFeatures", shown.ModuleName);
            Assert.Equal("Dialog", shown.WindowType);
            Assert.Equal("Features", shown.VisualType);
            Assert.True(shown.ShowMenuButtonsIfDialog);
            Assert.True(shown.IsModal);
            // The dialog's close comes back to the module under this caller name, which decides whether to save.
            Assert.Equal("Module_Options", shown.CallerModuleName);
            // The dialog shows a copy of the options in use, linked before it is shown, so edits in the dialog reach the
            // copy's own attribs.
            Features shownFeatures = Assert.IsType<Features>(shown.SelectedElement);
            Assert.NotSame(features, shownFeatures);
            Group shownGeneral = Assert.Single(shownFeatures.Groups);
            Attrib shownLanguage = Assert.Single(shownGeneral.Attributes);
            Assert.Equal("en", shownLanguage._value);
            Assert.Same(shownGeneral, shownLanguage.Parent);
            Assert.Same(shownFeatures, shownGeneral.Parent);

            // The user changes the language in the dialog, then cancels it: the options in use stay as they were.
            AppOptions inUse = AppOptionsManager.CurOpciones;
            shownLanguage.Value = "es";
            shown.ReturnValue = false;
            eventAggregator.GetEvent<IEDFeaturesModuleWindowClose>().Publish(shown);
            Assert.Same(inUse, AppOptionsManager.CurOpciones);
            Assert.Equal("en", language._value);
        }
    }
}
