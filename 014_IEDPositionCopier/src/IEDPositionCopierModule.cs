/*
 * Opens the IED position copy dialog whenever a CallIEDCopierEvent is published. The constructor
 * resolves the event aggregator from the Unity container and subscribes. The handler turns the
 * payload into an RsGroup, shows MainView modally over a new MainViewModel, then runs the view
 * model's window-closed command.
 */
using IEDPositionCopier.ViewModels;
using IEDPositionCopier.Views;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Unity;
using System;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.Infrastructure;
using Cymemex.Common.Infrastructure.DependencyInjection;
using Cymemex.Common.ResourceLibrary;

namespace IEDPositionCopier
{
    [Module(ModuleName = "IEDPositionCopier")]
    public class IEDPositionCopierModule : IModule
    {

        private readonly IEventAggregator eventAggregator;

        public IEDPositionCopierModule()
        {

            this.eventAggregator = UnitySingleton.Container.Resolve<IEventAggregator>();


            // Runs on the UI thread because the handler opens a window; passing true keeps the
            // subscriber referenced so the subscription is not dropped.
            this.eventAggregator.GetEvent<CallIEDCopierEvent>().Subscribe(CopyIED, ThreadOption.UIThread, true);

        }

        private void CopyIED(object obj)
        { 

            RsGroup group;
            if (obj is ResourceGroup)
            {
                group = ((ResourceGroup)obj).Groups[0];
            }
            else
            {
                group = obj as RsGroup;
            }

            // Payloads of any other type end up null and are ignored.
            if (group == null)
            {
                return;
            }
            MainView view = new MainView(new MainViewModel(group));
            view.ShowDialog();
            // The view model's hidden source clone leaves the ICF once the window is closed.
            ((MainViewModel)view.DataContext).WindowClosedCommand.Execute(null);


        }

        public void Initialize()
        {

        }
    }
}
