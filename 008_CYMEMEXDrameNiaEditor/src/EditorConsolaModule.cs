/*
 * Prism module that hosts the HMI editor. The constructor creates the EditorConsola and its four
 * views, takes the region manager and event aggregator from the shared Unity container, and
 * subscribes handlers to application events. Initialize then checks the licence, looks up the
 * document, drawing-tools and catalogue regions, registers the module and main view in the
 * container, and adds the views. The handlers keep the editor in step with the rest of the
 * program: selecting a section activates the main view, opening a file replaces the editor, and
 * IED, SIPCO, comms and refresh events redraw or close the active pages. State is shared through
 * the static Editor, the static regions and the static views on EditorConsola.
 */
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Operators;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Microsoft.Practices.Unity;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.Infrastructure;
using Cymemex.Common.Infrastructure.Interfaces;
using Cymemex.Common.Infrastructure.DependencyInjection;
using Cymemex.Common.TracerScreen;
using Xceed.Wpf.Toolkit;
using System.Windows;
using CYMEMEX.DrameNia.Editor.Interfaces;

namespace CYMEMEX.DrameNia.Editor
{
    /// <summary>
    /// Prism identifies this module as "HMIEditor" and loads it after the "IEDFeatures" module.
    /// </summary>
    [Module(ModuleName = "HMIEditor")]
	[ModuleDependency("IEDFeatures")]
    public class EditorConsolaModule : IModule, IModulePresentation
    {
        /// <summary>
        /// The regions are static so they stay reachable after Initialize resolves them; they
        /// remain null when Initialize returns early.
        /// </summary>
        public static IRegion workingRegion;
		public static IRegion drawingToolsRegion;
		public static IRegion catalogRegion;
        readonly IUnityContainer container;
        readonly IRegionManager regionManager;
        readonly IEventAggregator eventAggregator;
        /// <summary>
        /// Names of the three shell regions that Initialize looks up; Initialize throws if any of
        /// them is missing.
        /// </summary>
        private const string regionForToolsName = "DrawingToolsRegion";
        private const string regionForDocumentName = "DocumentRegion";
        private const string regionForCatalogueName = "CatalogueRegion";

        /// <summary>
        /// Set to false by Initialize when no licence is present.
        /// </summary>
        public bool EditorEnabled { get; private set; }
        /// <summary>
        /// The current editor instance. cbfOpenFile replaces it, while the views held on
        /// EditorConsola stay the same.
        /// </summary>
        public static EditorConsola Editor { get; set; }

        //****************************************************************************************************
        public EditorConsolaModule()
        {
			// The editor and the four views are created at module construction. The catalogue is
			// therefore read before Initialize runs, and also when Initialize later returns early
			// for lack of a licence.
			Editor = new EditorConsola();
            {
                EditorConsola.toolBoxView = new ToolBoxView();
                EditorConsola.catalogView = new CatalogueView();
                EditorConsola.statView = new StatusView();
                EditorConsola.mainView = new EditorConsolaView();
            }
            // Services come from the shared Unity container rather than from constructor
            // injection.
            container = UnitySingleton.Container;
            regionManager = UnitySingleton.Container.Resolve<IRegionManager>();
            eventAggregator = UnitySingleton.Container.Resolve<IEventAggregator>();
            // These subscriptions pass true for keeping the subscriber reference alive, so the
            // aggregator holds strong references to the handlers. Each handler runs on the thread
            // that publishes the event.
            eventAggregator.GetEvent<ICFSectionViewChangeEvent>().Subscribe(cbfEnableMainView, ThreadOption.PublisherThread, true);
            eventAggregator.GetEvent<OpenFileEvent>().Subscribe(cbfOpenFile, ThreadOption.PublisherThread, true);
            eventAggregator.GetEvent<DeleteIEDAtComsEvent>().Subscribe(cbfDeleteIED, ThreadOption.PublisherThread, true);
			eventAggregator.GetEvent<AddIedEvent>().Subscribe(cbfAddIED, ThreadOption.PublisherThread, true);
			eventAggregator.GetEvent<UpDateSIPCOEvent>().Subscribe(cbUpdateSIPCO, ThreadOption.PublisherThread, true);
			eventAggregator.GetEvent<UpDateCommsEvent>().Subscribe(cbUpdateCommsPage, ThreadOption.PublisherThread, true);
			eventAggregator.GetEvent<VisualRefresh>().Subscribe(cbfVisualRefresh, ThreadOption.PublisherThread, true);
            // This subscription uses the default overload, which in Prism holds only a weak
            // reference to the handler.
            eventAggregator.GetEvent<ApplyGroupedDataUnitValueChangesEvent>().Subscribe(ApplyGroupedDataUnitValueChanges);

        }

        private void ApplyGroupedDataUnitValueChanges(object obj)
        {
            // Forwards to whichever Editor instance is current when the event is published, so it
            // follows replacements made by cbfOpenFile.
            Editor.ApplyGroupedDataUnitValueChanges(obj);
        }

        #region Methods

        public void Initialize()
        {
	        // Without a licence, nothing is registered or added to any region. The message box is
	        // shown only outside command-line mode.
	        if (!Cymemex.Common.ResourceLibrary.GlobalVariables.Licensed)
	        {
		        EditorEnabled = false;
		        if (!Cymemex.Common.ResourceLibrary.GlobalVariables.CLIMode)
			        Xceed.Wpf.Toolkit.MessageBox.Show(Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("MissingLicenseNoHMI"), Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("Information"), MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
	        }

			try
            {
                // A missing region surfaces as KeyNotFoundException from the region collection and
                // is rethrown as a UserMessageException, with the original as its inner exception.
                workingRegion = regionManager.Regions[regionForDocumentName];
            }
            catch ( KeyNotFoundException ex)
            {
                throw new UserMessageException(Cymemex.Common.ResourceLibrary.Constants.NewLineString + regionForDocumentName + "region was not found.", ex);
            }

            // The module is registered under "HMIEditor" before the other two regions are checked,
            // so a later missing-region error leaves this registration in place.
            container.RegisterInstance("HMIEditor", (IModulePresentation)this);
            // The view registered under "EditorConsolaView" is the main view added to the working
            // region below, so View gives that one view.
            container.RegisterInstance<IView>("EditorConsolaView", EditorConsola.mainView, new ContainerControlledLifetimeManager());

			try
            {
                drawingToolsRegion = regionManager.Regions[regionForToolsName];
            }
            catch (KeyNotFoundException ex)
            {
                throw new UserMessageException(regionForToolsName + " region was not found.", ex);
            }

            try
            {
                catalogRegion = regionManager.Regions[regionForCatalogueName];
            }
            catch (KeyNotFoundException ex)
            {
                throw new UserMessageException(regionForCatalogueName + " region was not found.", ex);
            }

            // Views are added only after all three regions have been found.
            drawingToolsRegion.Add(EditorConsola.toolBoxView);
			
			//*********************************************************
			//*********************************************************
			//*********************************************************
			workingRegion.Add(EditorConsola.mainView);
			//*********************************************************
			//*********************************************************
			//*********************************************************

			catalogRegion.Add(EditorConsola.catalogView);
			
        }
        //******************************************************************************************************************************

        public void cbfEnableMainView(InfoSource entryInfo)
        {
            // Acts only on selections addressed to "HMIEditor". IED and HMI selections are ignored
            // before the cursor changes.
            if (entryInfo.SelectedElement == null) return;
            if ( entryInfo.ModuleName == "HMIEditor" )
            {
				TracerScreen.WriteLine($"OK: {nameof(entryInfo.ModuleName)}={entryInfo.ModuleName}");
                if (entryInfo.SelectedElement is IED) return;
                if (entryInfo.SelectedElement is HMI) return;
                // The wait cursor covers activation. The main view is activated in the document
                // region only when ActivateReceivedObject reports success, but the callbacks below
                // are registered and SystemReady is set either way.
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
				if (EditorConsola.mainView.ActivateReceivedObject(entryInfo.SelectedElement, entryInfo.SelectedElementDetail, true))
                    workingRegion.Activate(EditorConsola.mainView);
                // The undo-clearing and SVG-image callbacks are registered again, pointing at the
                // main view, on every accepted selection.
                CommsMngr.SetEmptyUndoQueueFunction(EditorConsola.mainView.EmptyUndoRedoQueues);
                // 140521: FIGURA clase abstracta CYMEMEX_HMI_ImgMngr se implementa en classe EditorConsolaView (mainView)
                CYMEMEX_HMI_ImgMngr.SetDrawSVGCallback(EditorConsola.mainView.GetImagesFromHMI);

                System.Windows.Input.Mouse.OverrideCursor = null;
				EditorConsola.mainView.SystemReady = true;
			}
        }
		//********************************* 19-02-16 ************************************************
		public void cbfOpenFile(string icf)
		{
			TracerScreen.WriteLine("1-cbfOpenFile");
			// Opening a file only swaps in a new EditorConsola; the views and regions are kept.
			Editor = new EditorConsola();
		}
		//*******************************************************************************************

		//******************************************************************************************
		public void cbfDeleteIED(string ied)
		{
			// Works only while the editor has a block page list.
			if (Editor != null && Editor.superBlockPagesList != null) //Estamos en el editor espr
			{
				if (Editor.superBlockPagesList.IsAnyActivePage)
				{
					var ActivePage = Editor.GetActivePage();
					// When the active page is visible and is a comms or SIPCO page, that page is
					// redrawn and the method returns without closing pages or removing any IED
					// blocks. Other visible pages, and hidden ones, fall through to closing all
					// pages.
					if (ActivePage.drSurface.IsVisible)
					{
						switch (ActivePage.pageType)
						{
							case PrgDef.TipoDePagina.tipo_Comms:
								EditorConsola.mainView.ReloadCommsPage(ActivePage);
								return;

							case PrgDef.TipoDePagina.tipo_SIPCO:
								var GroupElement = ActivePage.Svg.Parent as SVGGroup;
								EditorConsola.mainView.ManageSipco(null, null, null, GroupElement, null);
								return;

							default:
								break;
						}
					}
					Editor.CloseAllPages(PrgDef.CloseOpts.Close);
				}
				// The argument may list several IED ids separated by newlines; for example, "A\nB"
				// removes the blocks of A and then those of B. Each id's blocks are removed before
				// its entry in the list.
				char[] caracteres = { '\n' };
				var words = ied.Split(caracteres);
			    for (int lp=0; lp < words.Count(); lp++)
                {
					var BlockPageList = Editor.superBlockPagesList.GetIEDIdBlockPageList(words[lp]);
					for (int i = 0; i < BlockPageList.Count; i++)
						Editor.RemoveActiveBlock(BlockPageList[i].tabctrl, BlockPageList[i].sldSelector);
					Editor.superBlockPagesList.RemoveIEDIdBlockPage(words[lp]);
				}
			}
		}
		//****************************************************************
		public void cbfAddIED(string data)
		{
			
			// SIPCO data is refreshed first, whether or not an editor or a page exists.
			EditorConsola.mainView.UpdateSipco();
			
			if (Editor != null && Editor.superBlockPagesList != null) //Estamos en el editor espr
			{
				if (Editor.superBlockPagesList.IsAnyActivePage)
				{
					var ActivePage = Editor.GetActivePage();
					// Unlike deletion, adding an IED never closes pages; only a visible comms or
					// SIPCO active page is redrawn.
					if (ActivePage.drSurface.IsVisible == false) return;
					switch (ActivePage.pageType)
					{
						case PrgDef.TipoDePagina.tipo_Comms:
							EditorConsola.mainView.ReloadCommsPage(ActivePage);
							break;

						case PrgDef.TipoDePagina.tipo_SIPCO:
							var GroupElement = ActivePage.Svg.Parent as SVGGroup;
							EditorConsola.mainView.ManageSipco(null, null, null, GroupElement, null);
							break;

						default:
							break;
					}
				}
			}
		}

		public void cbUpdateSIPCO(string oper)
		{
			// Only the exact strings "RELOAD" and "REDRAW" act. RELOAD updates SIPCO at once,
			// REDRAW only sets a flag on the main view, and any other value does nothing.
			if(string.Compare(oper, "RELOAD") == 0)
			{
				EditorConsola.mainView.UpdateSipco();
			}
			else if(string.Compare(oper, "REDRAW") == 0)
			{
				EditorConsola.mainView.SetReloadSipcoFlagOn();

			}
		}

		//*************************************

		//***************************************************************
		public void cbUpdateCommsPage(string dummy)
		{
			EditorConsola.mainView.recargar_comms=true;   //  25/06/20  Así el evento UpdateComms lo recoge forzando a recargar la page
			// Only a visible comms page is reloaded here; SIPCO and other active pages are left as
			// they are.
			if (Editor != null && Editor.superBlockPagesList != null) //Estamos en el editor espr
			{
				if (Editor.superBlockPagesList.IsAnyActivePage)
				{
					var ActivePage = Editor.GetActivePage();
					if (ActivePage.drSurface.IsVisible == false) return;
					switch (ActivePage.pageType)
					{
						case PrgDef.TipoDePagina.tipo_Comms:
							EditorConsola.mainView.ReloadCommsPage(ActivePage);
							break;

						case PrgDef.TipoDePagina.tipo_SIPCO:
							break;

						default:
							break;
					}
				}
			}
		}
		//*******************************************************************************************


		//******************************************************************************************
		public void cbfVisualRefresh(string info=null)
		{
			// A null or empty info resets the whole loaded model and refreshes SIPCO; otherwise
			// info is passed to ResetLoadedPages. Nothing happens when there is no editor.
			if(Editor != null)
			{
				if (string.IsNullOrEmpty(info))
				{
					ResetLoadedICFModel();
					EditorConsola.mainView.UpdateSipco();
				}
				else
					EditorConsola.mainView.ResetLoadedPages(info);
            }
		}
		//*******************************************************************************************

		//*************************
		public void ResetLoadedICFModel()
		{
			// Acts only when a block page is active: it hides that block, closes all pages, then
			// clears and drops the list. Handlers that test superBlockPagesList for null then skip
			// their work until a list exists again.
			if (Editor.superBlockPagesList != null && Editor.superBlockPagesList.ActiveBlockPage != null)
			{
				Editor.HideActiveBlock(Editor.superBlockPagesList.ActiveBlockPage.tabctrl, Editor.superBlockPagesList.ActiveBlockPage.sldSelector);
				Editor.CloseAllPages( PrgDef.CloseOpts.Close);
				Editor.superBlockPagesList.Clear();
				Editor.superBlockPagesList = null;
			}
		}

		//*************************


		public object View => container.Resolve<IView>("EditorConsolaView");

		#endregion
	}
}
