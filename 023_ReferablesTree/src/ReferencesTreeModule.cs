/*
 * Registers the referables tree in the application shell and keeps it current. The constructor
 * takes the shared Unity container, resolves the event aggregator and region manager, and
 * subscribes to configuration-change and language-change events. Initialize must run before either
 * event arrives, because both handlers use the MainViewModel and view it creates. A configuration
 * change reloads the view model's data under a wait cursor. A language change re-sorts expanded
 * nodes and refreshes the view's bindings.
 */
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Unity;
using ReferablesTree.ViewModels;
using ReferablesTree.Views;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Cymemex.Common.Infrastructure;
using Cymemex.Common.Infrastructure.DependencyInjection;
using Cymemex.Common.Infrastructure.Interfaces;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.ICFDataManager.Models;
using ReferablesTree.Commands;
using Cymemex.Common.ResourceLibrary;

namespace ReferablesTree
{
  [Module(ModuleName = "ReferablesTree")]
  public class ReferencesTreeModule : IModule, IModulePresentation
  {
    private readonly IUnityContainer container;
    private readonly IRegionManager regionManager;
    private readonly IEventAggregator eventAggregator;
    private delegate void LoadIEDsDelegate();
    private IRegion documentRegion;

    private MainViewModel mainViewModel;
    private ReferableItems mainView;
    private LoadingView loadingView;

    private Dispatcher mainDispatcher;

    public ReferencesTreeModule()
    {
      // The container comes from a process-wide singleton, because nothing is injected through
      // this parameterless constructor.
      this.container = UnitySingleton.Container;
      eventAggregator = this.container.Resolve<IEventAggregator>();
      regionManager = this.container.Resolve<IRegionManager>();
 
      eventAggregator.GetEvent<ICFDataChanged>().Subscribe(ReloadIEDList);  // Notification de changement du fichier CFG
      eventAggregator.GetEvent<LanguageChangedEvent>().Subscribe(LanguageChanged);  // Notification de changement de langue de l'application
      mainDispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
    }

 
    /// <summary>
    /// Notifies the module that it has be initialized.
    /// </summary>
    public void Initialize()
    {
      // A region lookup that fails with KeyNotFoundException is rethrown as a
      // UserMessageException, with the original exception as its inner exception.
      try
      {
        this.documentRegion = this.regionManager.Regions["ReferencesRegion"];
      }
      catch (KeyNotFoundException knfex)
      {
        throw new UserMessageException("ReferencesRegion region was not found.", knfex);
      }

      this.container.RegisterInstance<IModulePresentation>("ReferablesTree", this);

      this.mainViewModel = new MainViewModel();
      this.mainView = new ReferableItems(mainViewModel);
      // ContainerControlledLifetimeManager makes every later resolve of this name return this same
      // view, which the View property depends on.
      this.container.RegisterInstance<IView>("ReferablesTree", this.mainView, new ContainerControlledLifetimeManager());

      loadingView = new LoadingView();

      // Both views share the region, but only the tree is activated, so the loading view is added
      // but not shown as active.
      this.documentRegion.Add(mainView, "ReferablesTree");
      this.documentRegion.Add(loadingView, "LoadingAnimation");
      this.documentRegion.Activate(mainView);
    }

    /// <summary>
    /// This message is received when a IED is loaded
    /// </summary>
    public void ReloadIEDList(object o)
    {
      // The previous override, which may be null, is saved so the cursor returns to whatever was
      // set before rather than to the default.
      var oldCursor = Mouse.OverrideCursor;
      Mouse.OverrideCursor = Cursors.Wait;

      mainViewModel.LoadData();

      Mouse.OverrideCursor = oldCursor;
    }


    
    public Object View
    {
      get
      {
        return this.container.Resolve<IView>("ReferablesTree");
      }
    }

    private void LanguageChanged(object ko)
    {
      if (this.mainViewModel.ICF != null)
      {
        // Reset sorting so that expanded items sort again due to the new language
        var modifiedModels = mainViewModel.ICF.Children.GetChildren(n => n.Children);
        // Collapsed nodes are only marked unsorted; the IsExpanded setter sorts them when they are
        // next opened, so only already expanded nodes are sorted here.
        foreach (var vm in modifiedModels) 
        {
          vm.IsSorted = false;
          if (vm.IsExpanded)
          {
            vm.SetSorting();
          }
        }

      }

      // The binding refresh runs through the application dispatcher so texts are re-read for the
      // new language, even when there is no ICF root to re-sort.
      GlobalVariables.GetAppDispatcher().InvokeIfRequired(() =>
      {
        Cymemex.Common.Infrastructure.UIHelpers.UIHelpers.RefreshBindings(this.mainView);
      });

    }
  }
}
