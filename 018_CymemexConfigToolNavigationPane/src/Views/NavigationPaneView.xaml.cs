/*
 * Code-behind of the navigation pane, whose tab selection decides which module is shown and which
 * element it receives. On a tab change it builds an InfoSource from the tab's Tag plus one of two
 * things: the IEDs selected in the CommsEditorTab list, or the last tree node stored in
 * TreeActiveElementStack, falling back to the first IED. It then passes the InfoSource to
 * NavigationPaneViewModel.SelectModule. SelectIEDEvent mirrors a selection made elsewhere onto the
 * list items. DeleteIEDEvent confirms with the user, deletes the IEDs and sends one update for all
 * of them.
 */
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Unity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Threading;
using System.ComponentModel;
using Cymemex.Common.Infrastructure.DependencyInjection;
using Cymemex.Common.Infrastructure.Gui;
using Cymemex.ConfigTool.NavigationPane.Interfaces;
using Cymemex.ConfigTool.NavigationPane.ViewModels;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Utils;
using ConfigToolCommons;

namespace Cymemex.ConfigTool.NavigationPane.Views
{
    /// <summary>
    /// Interaction logic for NavigationPaneView.xaml
    /// </summary>
    public partial class NavigationPaneView : ViewControl,
        INavigationPaneView
    {
        private readonly IEventAggregator eventAggregator;
        NavigationPaneViewModel mainvm;
        public CollectionViewSource TreeViewItemsSource;
        
        public NavigationPaneView()
        {
            InitializeComponent();
            // The view creates its own NavigationPaneViewModel and uses it both as DataContext and
            // as the target of SelectModule on tab changes.
            mainvm = new NavigationPaneViewModel();
            this.DataContext = mainvm;

            eventAggregator = UnitySingleton.Container.Resolve<IEventAggregator>();
            // Prism's plain Subscribe keeps only a weak reference to the subscriber, so these
            // handlers stay registered only while this view is alive.
            eventAggregator.GetEvent<SelectIEDEvent>().Subscribe(OnIEDSelected);
            eventAggregator.GetEvent<DeleteIEDEvent>().Subscribe(OnIEDDelete);
        }

        private void NavigationTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // These two are filled only by the GetModuleName fallback below.
            string moduleName = "";
            string visualType = "";

            // The sender must be exactly TabControl; a subclass of TabControl fails this type
            // comparison and is ignored.
            if (e != null && sender.GetType() == typeof(TabControl))
            {
                TabControl tabControl = (TabControl)sender;

                TabItem item = (TabItem)tabControl.SelectedItem;
                if(item !=null)
                {
                    InfoSource infoModule = new InfoSource();
                    // Every tab needs a Tag, since a null Tag makes ToString throw here.
                    infoModule.ModuleName = item.Tag.ToString();

                    if (item.Name == "CommsEditorTab")
                    {  if (DataSource.ICF == null) { return; }
                        infoModule.SelectedElement = DataSource.ICF;
                        infoModule.VisualType = "";

                        // Each IEDVM in SelectedItems is collected in that order into
                        // SelectedElementDetail, and other item types are skipped. An empty
                        // selection still yields an empty list, not null.
                        if (item.Content is IEDsListView)
                        {
                            List<IED> iedList = new List<IED>();
                            for (int i = 0; i < (item.Content as IEDsListView).IEDListView.SelectedItems.Count; i++)
                            {

                                if ((item.Content as IEDsListView).IEDListView.SelectedItems[i] is IEDVM)
                                {

                                    IED toSelect = ((item.Content as IEDsListView).IEDListView.SelectedItems[i] as IEDVM).ied;
                                    iedList.Add(toSelect);
                                }
                            }
                            infoModule.SelectedElementDetail = iedList;
                        }
                    }
                    else
                    {
                        if (DataSource.ICF == null) { return; }
                        
                        // Because Pop does not clear the stored node, the same node is reused on
                        // every later tab change until the tree stores another one.
                        object stackObject = TreeActiveElementStack.Pop(); //Last selected node in the treeview.
                        // A stored node overrides the tab's Tag with the node's own module name
                        // and visual type.
                        if (stackObject != null && stackObject is ProjectElementViewModel)
                        {
                            var projectElement = stackObject as ProjectElementViewModel;
                            infoModule.SelectedElement = projectElement.ElementObject;
                            infoModule.ModuleName = projectElement.ModuleName;
                            infoModule.VisualType = projectElement.VisualType;
                        }
                        // If no node was stored, or the node has no element object, the first IED
                        // is used. With zero IEDs the method returns without selecting a module.
                        if (infoModule.SelectedElement == null)
                        {
                            if (DataSource.ICF.IEDs.Count > 0)
                            {
                                infoModule.SelectedElement = DataSource.ICF.IEDs.ElementAt(0);
                                // Module name and visual type are derived from the IED's runtime
                                // type.
                                ICFStructure_utility_fns.GetModuleName(DataSource.ICF.IEDs.ElementAt(0).GetType(), ref moduleName, ref visualType);
                                infoModule.ModuleName = moduleName;
                                infoModule.VisualType = visualType;
                            }
                            else
                            {
                                return; }
                        }
                    }
                    // Both branches end here, so the module controller displays the chosen module
                    // and the InfoSource is published.
                    this.mainvm.SelectModule(infoModule);
                }
            }
        }
        /// <summary>
        /// Acts only when the selected tab shows an IEDsListView with items and the payload is a
        /// List&lt;IED&gt;. For each item, the inner loop searches iedList with ==. A hit breaks
        /// with j below Count and selects the item; a miss leaves j equal to Count and deselects
        /// it. For example, with items A, B, C and iedList [C], A and B end with j=1 and are
        /// deselected, while C breaks at j=0 and is selected. An empty iedList deselects every
        /// item.
        /// </summary>
        public void OnIEDSelected(object ieds)
        {
            if (this.NavigationTabControl.SelectedContent == null) { return; }
            if(!(this.NavigationTabControl.SelectedContent is IEDsListView)) { return; }
            if ((this.NavigationTabControl.SelectedContent as IEDsListView).IEDListView == null ||
                (this.NavigationTabControl.SelectedContent as IEDsListView).IEDListView.Items == null)
            { return; }

            if (ieds != null && ieds is List<IED>)
            {

                List<IED> iedList = ieds as List<IED>;

                //Select
                for (int i = 0; i < (this.NavigationTabControl.SelectedContent as IEDsListView).IEDListView.Items.Count; i++)
                {
                    int j;
                    for (j = 0; j < iedList.Count; j++)
                    {
                        IED thisIED = ((this.NavigationTabControl.SelectedContent as IEDsListView).IEDListView.Items[i] as IEDVM).ied;
                        if (thisIED == iedList[j])
                        {
                            ((this.NavigationTabControl.SelectedContent as IEDsListView).IEDListView.Items[i] as IEDVM).IsSelected = true;
                            break;
                        }
                    }
                    if (j == iedList.Count)  //No selected
                    {
                        ((this.NavigationTabControl.SelectedContent as IEDsListView).IEDListView.Items[i] as IEDVM).IsSelected = false;
                    }
                }
            }
        }
        /// <summary>
        /// Acts only when the IED list tab is showing and the payload is a non-empty
        /// List&lt;IED&gt;. After one confirmation, each IED is deleted with the second argument
        /// false. The whole list is then passed once to UpdateSIPCO_CommsPageAndSendEvent, after
        /// all the deletions.
        /// </summary>
        public void OnIEDDelete(object ieds)
        {
            if (this.NavigationTabControl.SelectedContent == null) { return; }
            if(!(this.NavigationTabControl.SelectedContent is IEDsListView)) { return; }
            if ((this.NavigationTabControl.SelectedContent as IEDsListView).IEDListView == null ||
                (this.NavigationTabControl.SelectedContent as IEDsListView).IEDListView.Items == null)
            { return; }

            if (ieds != null && ieds is List<IED>)
            {

                List<IED> iedList = ieds as List<IED>;
                if (iedList.Count > 0)
                {
                    // Declining the confirmation leaves every IED in place and sends no update.
                    if (!GlobalCommands.ConfirmDeleteIEDs()) { return; }
                    //Delete
                    for (int i = 0; i < iedList.Count; i++)
                    {
                        GlobalCommands.DeleteIED(iedList[i], false);
                    }

                    //Update
                    GlobalCommands.UpdateSIPCO_CommsPageAndSendEvent(iedList); //Send iedList to other modules
                    
                }
            }
        }
    }
}
