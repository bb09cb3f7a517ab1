/*
 * Prism module whose setup happens in the constructor; Initialize does nothing. It creates one
 * TranslateManager and subscribes its Launch to TranslateEvent. The UI thread option is needed
 * because Launch shows dialogs and changes the cursor, and the strong reference keeps that
 * subscription alive. The constructor also subscribes CheckResult to IEDFeaturesModuleWindowClose.
 */
using Microsoft.Office.Interop.Excel;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Unity;
using Cymemex.Common.Infrastructure.DependencyInjection;
using Cymemex.Common.ResourceLibrary;

namespace Translate
{
    [Module(ModuleName = "Translate")]
    public class TranslateModule : IModule
    {
        private readonly IEventAggregator eventAggregator;
        private static TranslateManager translateManager;

        public TranslateModule()
        {
            translateManager = new TranslateManager();
            eventAggregator = UnitySingleton.Container.Resolve<IEventAggregator>();
            eventAggregator.GetEvent<TranslateEvent>().Subscribe(translateManager.Launch, ThreadOption.UIThread, true);
            eventAggregator.GetEvent<IEDFeaturesModuleWindowClose>().Subscribe(CheckResult);

        }
        private static void CheckResult(InfoSource result)
        {
            if (result.CallerModuleName == "Translate")
            {
                if (result.ReturnValue is bool && ((bool)result.ReturnValue) == true)
                {
                }
            }
        }

        public void Initialize()
        {
        }
    }
}
