/*
 * Prism module that connects the installer to an event. The constructor creates one
 * ProfileInstaller and subscribes its Launch to ProfileInstallerEvent on the UI thread, so each
 * publish runs the whole install flow. Initialize is empty.
 */
using System;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Unity;
using ProfileInstaller.Views;
using Cymemex.Common.Infrastructure.DependencyInjection;
using Cymemex.Common.ResourceLibrary;

namespace ProfileInstaller
{
    [Module(ModuleName = "ProfileInstaller")]
    public class ProfileInstallerModule : IModule
    {
        #region Fields

        private readonly IEventAggregator eventAggregator;
        private readonly ProfileInstaller profileInstaller;

        #endregion Fields

        #region Constructor

        public ProfileInstallerModule()
        {
            profileInstaller = new ProfileInstaller();
            eventAggregator = UnitySingleton.Container.Resolve<IEventAggregator>();
            // The final true keeps a strong reference to the subscriber, so the handler stays
            // subscribed for the module's lifetime.
            eventAggregator.GetEvent<ProfileInstallerEvent>().Subscribe(profileInstaller.Launch, ThreadOption.UIThread, true);
        }

        #endregion Constructor

        #region Methods

        public void Initialize()
        {
        }

        #endregion Methods
    }
}
