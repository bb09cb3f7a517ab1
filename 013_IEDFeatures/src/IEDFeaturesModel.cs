/*
 * Prism module that shows feature data for whatever element another part of the application
 * selects. On construction it resolves the event aggregator and region manager from the shared
 * Unity container and subscribes to section-change and language-change events. Initialize must
 * then run to place a main view and a blank page in the document region and a second view in the
 * properties region. Both docked views share one view model, so data loaded once appears in
 * either. Each section-change event for this module either opens a dialog with its own view model
 * or loads the shared view model and activates the view named by the event.
 */
using IEDFeatures._Library;
using IEDFeatures.ViewModels;
using IEDFeatures.Views;

using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Unity;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

using Cymemex.Common.Infrastructure;
using Cymemex.Common.Infrastructure.DependencyInjection;
using Cymemex.Common.Infrastructure.Interfaces;
using Cymemex.Common.Infrastructure.UIHelpers;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.TracerScreen;

namespace IEDFeatures
{
    /// <summary>
    /// Registered with Prism under the name IEDFeatures; the same string filters incoming
    /// section-change events and names this module's IModulePresentation registration.
    /// </summary>
    [Module(ModuleName = "IEDFeatures")]
    public class IEDFeaturesModel :IModule, IModulePresentation
    {
        #region Attributes

        private readonly IUnityContainer container;
        private readonly IEventAggregator eventAggregator;
        private readonly IRegionManager regionManager;
        private BlankPage blankView;
        /// <summary>
        /// Set only by Initialize; the event handlers below assume it has already run.
        /// </summary>
        private IRegion mainRegion;
        private MainView mainView;
        private IRegion propertiesRegion;
        private MainView propertiesView;
        /// <summary>
        /// Shared by mainView and propertiesView, so data loaded into it shows in whichever docked
        /// view is active; dialogs never use it.
        /// </summary>
        private MainViewModel refViewModel;

        #endregion

        #region Constructor

        public IEDFeaturesModel()
        {
            // The parameterless constructor takes the container from the application-wide
            // singleton, and everything else the module needs is resolved from it.
            container = UnitySingleton.Container;

            eventAggregator = container.Resolve<IEventAggregator>();
            regionManager = container.Resolve<IRegionManager>();

            // Handlers are attached at construction, while the regions and views they use are only
            // created in Initialize, so events are expected to arrive after initialization.
            eventAggregator.GetEvent<ICFSectionViewChangeEvent>().Subscribe(OnFeaturesUpdate);
            eventAggregator.GetEvent<LanguageChangedEvent>().Subscribe(LanguageChanged);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Initializes the document and properties regions with their views
        /// </summary>
        public void Initialize()
        {
            try
            {
                // Indexing a missing region raises KeyNotFoundException, which is rethrown as a
                // UserMessageException with a readable message and the original as inner
                // exception.
                mainRegion = regionManager.Regions["DocumentRegion"];
            }
            catch (KeyNotFoundException ex)
            {
                throw new UserMessageException("DocumentRegion region was not found.", ex);
            }

            // Exposes this module under the name IEDFeatures so other code can resolve it as
            // IModulePresentation and read View.
            container.RegisterInstance<IModulePresentation>("IEDFeatures", this);

            refViewModel = new MainViewModel();
            mainView = new MainView(refViewModel);
            blankView = new BlankPage();

            // Registered with a container-controlled lifetime under References, so the View
            // property always resolves this same instance.
            container.RegisterInstance<IView>(
                "References", mainView, new ContainerControlledLifetimeManager());

            // The view names References and BlankPage let the region hold both views at once;
            // ActivateView switches between them.
            mainRegion.Add(mainView, "References");
            mainRegion.Add(blankView, "BlankPage");

            try
            {
                propertiesRegion = regionManager.Regions["PropertiesRegion"];
            }
            catch (KeyNotFoundException ex)
            {
                throw new UserMessageException("PropertiesRegion region was not found.", ex);
            }

            // A second MainView over the same refViewModel, so the properties panel shows the same
            // data as the document view.
            propertiesView = new MainView(refViewModel);
            propertiesRegion.Add(propertiesView, "References");
        }
        #endregion

        #region  Properties
        /// <summary>
        /// Gets the main view belonging to this module
        /// </summary>
        public object View
        {
            // Returns the mainView instance registered in Initialize.
            get { return container.Resolve<IView>("References"); }
        }
        #endregion

        #region EventHandlers
        /// <summary>
        /// Determines according to indicated VisualType, which View to be presented at main content section.
        /// </summary>
        /// <param name="contentFile">InfoSource containing desired information.</param>
        private void OnFeaturesUpdate(InfoSource contentFile)
        {
            TracerScreen.WriteLineTime("1 OnFeaturesUpdate()");
            // Events meant for other modules share this event type, so anything not addressed to
            // IEDFeatures is ignored.
            if (contentFile.ModuleName != "IEDFeatures")
                return;

            // Deactivated on every event for this module before the null check, so an event with
            // no selected element just clears the properties panel.
            propertiesRegion.Deactivate(propertiesView);
            if (contentFile.SelectedElement == null)
                return;

            Stopwatch stopWatch = CYMEMEXRegisterTime.Start();

            // For a modal dialog ShowDialog blocks inside ActivateView, so this reset runs only
            // after the dialog closes; the dialog therefore clears the cursor itself on
            // Initialized.
            MouseExt.SafeOverrideCursor(Cursors.Wait);
            ActivateView(contentFile);
            MouseExt.SafeOverrideCursor(null);

            CYMEMEXRegisterTime.StopAndLog(stopWatch);

            TracerScreen.WriteLineTime("2 OnFeaturesUpdate()");
        }

        private void ActivateView(InfoSource contentFile)
        {
            TracerScreen.WriteLineTime("ActivateView()");

            // Holding Ctrl+Alt+T while a view opens turns on ShowCustomSettings in the application
            // options; the flag is only ever set to true here, never cleared.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
                {
                    if (Keyboard.IsKeyDown(Key.T))
                    {
                        ApplicationOptionsManager.Options.DinOpts.ShowCustomSettings = true;
                    }
                }
            }

            if (contentFile.WindowType == "Dialog")
            {
                // Each dialog gets its own view model, so it never changes the data shown in the
                // docked views.
                MainViewModel viewModel = new MainViewModel();
                Window dialogWindow = new Window();
                // Clears the wait cursor set by OnFeaturesUpdate as soon as the window
                // initializes; otherwise it would stay on for the whole modal dialog.
                dialogWindow.Initialized += (s, e) =>
                {
                    Mouse.OverrideCursor = null;
                };

                dialogWindow.Owner = Application.Current.MainWindow;
                dialogWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                dialogWindow.WindowStyle = WindowStyle.ToolWindow;
                dialogWindow.SizeToContent = SizeToContent.WidthAndHeight;
                // The dialog grows to fit its content but not beyond the owner minus 50 units each
                // way; an owner of 1000 by 700 caps it at 950 by 650.
                dialogWindow.MaxHeight = dialogWindow.Owner.ActualHeight - 50;
                dialogWindow.MaxWidth = dialogWindow.Owner.ActualWidth - 50;

                dialogWindow.Title = contentFile.WindowTitle;
                dialogWindow.ShowInTaskbar = false;

                dialogWindow.Style = Application.Current.TryFindResource("CymemexToolWindow") as Style;

                MainView dialogView = new MainView(viewModel);

                LoadData(contentFile.SelectedElement, contentFile.VisualType, viewModel, contentFile.SelectedElementDetail);

                // The dialog's menu button area is shown only when the caller asks for it through
                // ShowMenuButtonsIfDialog.
                dialogView.DialogView.Visibility = (contentFile.ShowMenuButtonsIfDialog) ? Visibility.Visible : Visibility.Collapsed;

                // Wizard callers get a fixed window sized to the owner minus 50 units, with no
                // resizing and no default button, replacing the size-to-content setup above.
                if (contentFile.CallerModuleName == "Wizards")
                {
                    dialogWindow.SizeToContent = SizeToContent.Manual;
                    dialogWindow.ResizeMode = ResizeMode.NoResize;
                    dialogWindow.Height = dialogWindow.Owner.ActualHeight - 50;
                    dialogWindow.Width = dialogWindow.Owner.ActualWidth - 50;
                    dialogView.DefaultButton.Visibility = Visibility.Collapsed;
                }

                // Checked after LoadData, so the fixed group loaded into this dialog, if any, has
                // its features header hidden.
                if (viewModel.SuperG.FixedGroup != null)
                {
                    viewModel.SuperG.FixedGroup.IsFeaturesHeaderVisible = false;
                }

                dialogWindow.Content = dialogView;

                // Ctrl+Alt+Z and Ctrl+Alt+T are read again here, after the data has loaded, and
                // switch on further option flags beyond ShowCustomSettings.
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
                    {
                        if (Keyboard.IsKeyDown(Key.Z))
                        {
                            ApplicationOptionsManager.Options.DinOpts.ShowSaveUncompressed = true;
                            ApplicationOptionsManager.Options.DinOpts.ShowGestionTextos = true;
                        }
                    }
                }

                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
                    {
                        if (Keyboard.IsKeyDown(Key.T))
                        {
                            ApplicationOptionsManager.Options.DinOpts.ShowGestionTranslate = true;
                            ApplicationOptionsManager.Options.DinOpts.ShowSaveCIDWithoutPrivateNodes = true;
                        }
                    }
                }

                if (contentFile.IsModal)
                {
                    // ShowDialog blocks until the window closes; its nullable result is stored on
                    // the InfoSource, and the same object is published so subscribers can read
                    // ReturnValue.
                    contentFile.ReturnValue = dialogWindow.ShowDialog();

                    eventAggregator.GetEvent<IEDFeaturesModuleWindowClose>().Publish(contentFile);
                }
                else
                {
                    // Show returns at once, and no close event is published for non-modal dialogs.
                    dialogWindow.Show();
                }
            }
            else
            {
                // The docked path loads into the shared view model and records whether the data is
                // grouped before choosing which view to activate.
                LoadData(contentFile.SelectedElement, contentFile.VisualType, refViewModel, contentFile.SelectedElementDetail);
                refViewModel.IsGroupedDataPresent = contentFile.IsGroupedData;
                // PropertiesRegion activates the properties view and reports the panel visible;
                // Blank activates the empty page; any other value, null included, activates the
                // main view; both of these report the properties panel hidden.
                switch (contentFile.ViewRegion)
                {
                    case "PropertiesRegion":
                        TracerScreen.WriteLineTime("+Activate PropertiesRegion");
                        propertiesRegion.Activate(propertiesView);
                        eventAggregator.GetEvent<PropertiesRegionVisible>().Publish(true);
                        TracerScreen.WriteLineTime("-Activate PropertiesRegion");
                        break;
                    case "Blank":
                        mainRegion.Activate(blankView);
                        eventAggregator.GetEvent<PropertiesRegionVisible>().Publish(false);
                        break;
                    default:
                        mainRegion.Activate(mainView);
                        eventAggregator.GetEvent<PropertiesRegionVisible>().Publish(false);
                        break;
                }
            }
        }
        /// <summary>
        /// Picks the LoadVMData overload from visualType, or from the element's runtime type name
        /// for any other visualType. selectedElement must be non-null, which OnFeaturesUpdate
        /// checks before calling.
        /// </summary>
        private void LoadData(object selectedElement, string visualType, MainViewModel targetViewModel, object detailElement)
        {
            TracerScreen.WriteLineTime("LoadData()");

            CYMEMEXConsole.WriteLine(selectedElement.GetType().Name);

            switch (visualType)
            {
                // Only a HierarchyGridFeatures is loaded; any other element with this visual type
                // leaves the view model unchanged.
                case "TreeDataGrid":
                    if (selectedElement is HierarchyGridFeatures refVisual)
                    {
                        targetViewModel.LoadVMData(refVisual);
                    }
                    break;

                // An IED loads its Header, and a Header loads itself.
                case "IEDHeader":
                    if (selectedElement is IED ied)
                    {
                        targetViewModel.LoadVMData(ied.Header);
                    }
                    if (selectedElement is Header header)
                    {
                        targetViewModel.LoadVMData(header);
                    }
                    break;
                case "Features":
                    {
                        var group = selectedElement as Group;
                        var selectedItem = selectedElement as Item;
                        // A single Item is wrapped in a new Group holding just that item, so the
                        // view model receives a group either way.
                        if (selectedItem != null)
                        {
                            group = new Group();
                            group.Items.Add(selectedItem);
                        }

                        targetViewModel.LoadVMData(group);
                    }
                    break;
                default:

                    // Matches the exact runtime type name, so a subclass of these types falls
                    // through to the DataUnit case.
                    switch (selectedElement.GetType().Name)
                    {
                        case nameof(RsGroup):
                            RsGroup rsGroup = (RsGroup)selectedElement;
                            // An RsGroup is shown through its parent ResourceGroup, with its own
                            // Id passed to pick it out.
                            targetViewModel.LoadVMData((ResourceGroup)rsGroup.Parent, rsGroup.Id);
                            break;

                        case nameof(ResourceGroup):
                            ResourceGroup resourceGroup = (ResourceGroup)selectedElement;
                            ReferenceGroup parentReferenceGroup = resourceGroup.Parent as ReferenceGroup;
                            // A resource group whose parent is a ReferenceGroup with Features is
                            // shown inside that parent; otherwise it is loaded alone with no Id.
                            if (parentReferenceGroup != null && parentReferenceGroup.Features != null)
                            {
                                targetViewModel.LoadVMData(parentReferenceGroup, resourceGroup.Id);
                            }
                            else
                            {
                                targetViewModel.LoadVMData(resourceGroup, null);
                            }
                            break;

                        case nameof(ReferenceGroup):

                            ReferenceGroup referenceGroup = (ReferenceGroup)selectedElement;

                            // A group with ValKind RO whose single child is a ReferenceGroup is
                            // replaced by its first ReferenceGroup, unwrapping one level only.
                            if (referenceGroup.ValKind == "RO" &&
                                referenceGroup.getAllChildren.Count == 1 &&
                                referenceGroup.getAllChildren[0] is ReferenceGroup)
                            {
                                referenceGroup = referenceGroup.ReferenceGroups[0];
                            }

                            targetViewModel.LoadVMData(referenceGroup, null);
                            break;

                        default:
                            // Any other type is cast to DataUnit; an element that is not one
                            // throws InvalidCastException here.
                            targetViewModel.LoadVMData((DataUnit)selectedElement);
                            break;
                    }
                    break;
            }

            // After loading, a DataUnit detail element is selected in the view model; any other
            // detail, or null, is ignored.
            DataUnit detailElementUnit = detailElement as DataUnit;

            if (detailElementUnit != null)
            {
                TracerScreen.WriteLineTime("2 LoadData()");

                targetViewModel.SelectElement(detailElementUnit);
            }
        }

        #endregion

        private void LanguageChanged(object ko)
        {
            // Both views are refreshed through the application dispatcher, running on its thread
            // if the event arrives elsewhere; the event payload is not used.
            GlobalVariables.GetAppDispatcher().InvokeIfRequired(() =>
            {
                mainView.RefreshBindings();
                propertiesView.RefreshBindings();
            }, DispatcherPriority.Normal);

        }
    }
}
