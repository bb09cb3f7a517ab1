/*
 * A Prism module that connects the wizard manager to application events. Its constructor creates
 * the manager and resolves the event aggregator from the Unity container. It then subscribes
 * Launch to WizardsEvent on the UI thread, and CheckResult to the feature window's close event.
 * Changes are applied only when the closing window was opened by "Wizards" and returned true.
 * Initialize does nothing.
 */
using System;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Unity;
using Cymemex.Common.Infrastructure.DependencyInjection;
using Cymemex.Common.ResourceLibrary;
using Wizards.ViewModels;
using Cymemex.Common.Infrastructure;


namespace Wizards
{
    [Module(ModuleName = "Wizards")]
    public class WizardsModule : IModule
    {
        private readonly IEventAggregator eventAggregator;

        /// <summary>
        /// Static, so each new module instance replaces the manager that CheckResult uses.
        /// </summary>
        private static WizardsManager wizardsManager = null;

        public WizardsModule()
        { 
            wizardsManager = new WizardsManager();
            eventAggregator = UnitySingleton.Container.Resolve<IEventAggregator>();
            // The final true keeps a strong reference to the subscriber, so the subscription is
            // not lost to garbage collection.
            eventAggregator.GetEvent<WizardsEvent>().Subscribe(wizardsManager.Launch, ThreadOption.UIThread, true);
            eventAggregator.GetEvent<IEDFeaturesModuleWindowClose>().Subscribe(CheckResult);
        }

        private static void CheckResult(InfoSource result)
        {
            // Only a boxed true passes; null or false returns skip ApplyChanges.
            if (result.CallerModuleName == "Wizards" && (bool?)result.ReturnValue == true)
            {
                wizardsManager.ApplyChanges();
            }
        }

        public void Initialize()
        {
        }
    }
}
