/*
 * Registers an on-demand Prism module that opens the configuration comparison window as a modal
 * dialog whenever ConfCompareEvent is published.
 */
using System;
using System.Windows;
using System.Windows.Forms;

using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Unity;

using Cymemex.Common.Infrastructure;
using Cymemex.Common.Infrastructure.DependencyInjection;
using Cymemex.Common.ICFDataManager;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Comon.XMLLibrary;
using ConfigToolCommons;


namespace ConfigComparison
{
    [Module(ModuleName = "ConfigComparison", OnDemand = true)]
    public class ConfigComparisonModule: IModule
    {
        public static IEventAggregator EventAggregator;
        public static IModuleManager ModuleManager;

        private readonly ConfigInfoIntoCompareFormat configInfoIntoCompareFormat;

        /// <summary>
        /// Resolves the module manager and event aggregator from the Unity container into the
        /// static fields, overwriting them for every instance. It then subscribes Launch on the
        /// publishing thread with a strong reference, so the subscription keeps this module alive.
        /// </summary>
        public ConfigComparisonModule()
        {
            configInfoIntoCompareFormat = new ConfigInfoIntoCompareFormat();

            ModuleManager = UnitySingleton.Container.Resolve<IModuleManager>();
            EventAggregator = UnitySingleton.Container.Resolve<IEventAggregator>();

            EventAggregator.GetEvent<ConfCompareEvent>().Subscribe(Launch, ThreadOption.PublisherThread, true);
        }

        public void Initialize()
        {
            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
        }

        /// <summary>
        /// ShowDialog blocks the publishing thread until the window closes, and the event payload
        /// is ignored.
        /// </summary>
        private void Launch(object obj)
        {
            ConfigComparisonMainWindow mv = new ConfigComparisonMainWindow();
            mv.ShowDialog();
        }
    }
}
