/*
 * Manages the editor's drawing pages: it builds the SVG model and canvas for new pages, shows or
 * hides the active block's tab control and SLD selector in the main dock panel, closes or deletes
 * pages and whole SLDs after the user confirms, and reorders pages. Nearly every method works on
 * superBlockPagesList.ActiveBlockPage, so the block that is active at the moment of the call
 * decides which HMI, IED and tab control are touched. The dock panel holds either the block's
 * controls or a placeholder bitmap, and the Show/Hide methods swap between them. When a close
 * leaves the active block with no pages, the block is removed from the list, the bitmap comes
 * back, the zoom and scale combos are disabled and, if asked, an ICFLeafActivated event is
 * published with the block's HMI.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Cymemex.Common.CentralError;
using Cymemex.Common.ICFDataManager.Models;
using HMIEditor;
using Cymemex.Common.ICFDataManager.Operators;
using System.Media;
using System.ComponentModel;
using Cymemex.Common.ResourceLibrary.Translation;
using Xceed.Wpf.Toolkit;
using Cymemex.Common.ResourceLibrary;
using Microsoft.Practices.Unity;



namespace CYMEMEX.DrameNia.Editor
{
    /// <summary>
    /// Lógica de interacción para EditorConsola.xaml
    /// </summary>
    public partial class EditorConsola : UserControl
	{
		/// <summary>
		/// Fills a new SVG from the page definition and, as a side effect, gives refPage its
		/// IcfModel, Hmi or SVGsGroup based on the active block's ancestor type; Order is set only
		/// in the HMI and SVGGroup branches, so with an ICFModel ancestor it keeps its default.
		/// </summary>
		public SVG CreateNewSVGReference(PageDefinition npDef, DrawingPage refPage)
		{
			SVG newSVG = new SVG();

			newSVG.PageId = "";
			newSVG.PageName = npDef.Name;
			newSVG.PageDesc = npDef.Desc;

			newSVG._Width = npDef.Width.ToString();
			newSVG._Height = npDef.Height.ToString();
			// The version is the current local time in the culture's default text form.
			newSVG._Version = DateTime.Now.ToString();
			newSVG._screenType = npDef.PageSubType;
			newSVG.IsEnabled = npDef.Enabled; 
			newSVG.ShowEdit = npDef.showEdit;

			newSVG._border = CYMEMEX_HMI_Converters.StringFromBorder(npDef.Header, refPage.border.borderThickness);

			if (superBlockPagesList.ActiveBlockPage._Ancestor is ICFModel)
			{
				refPage.IcfModel = superBlockPagesList.ActiveBlockPage._Ancestor as ICFModel;
				refPage.Hmi = refPage.IcfModel.Comm_Node.Connections;
			}
			else if (superBlockPagesList.ActiveBlockPage._Ancestor is HMI)
			{
				refPage.Hmi = superBlockPagesList.ActiveBlockPage._Ancestor as HMI;
				// The new page goes after the highest existing order; for example, a maximum of 4
				// gives this page order 5.
				newSVG.Order = refPage.Hmi.GetMaxSVGOrder() + 1;
			}
			else if (superBlockPagesList.ActiveBlockPage._Ancestor is SVGGroup)
			{
				refPage.SVGsGroup = superBlockPagesList.ActiveBlockPage._Ancestor as SVGGroup;
				// The group's HMI is either its direct parent or the parent of an SLDsList one
				// level up; when neither applies, the error is logged and the order is still taken
				// from the group.
				if ((superBlockPagesList.ActiveBlockPage._Ancestor as SVGGroup).Parent is HMI)
					refPage.Hmi = (superBlockPagesList.ActiveBlockPage._Ancestor as SVGGroup).Parent as HMI;
				else if (((superBlockPagesList.ActiveBlockPage._Ancestor as SVGGroup).Parent as SLDsList).Parent is HMI)
					refPage.Hmi = ((superBlockPagesList.ActiveBlockPage._Ancestor as SVGGroup).Parent as SLDsList).Parent as HMI;
				else
					CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Error, CentralConsoleAndErrorManager.ErrorDetails.None, "CreateNewSVGReference: hmi reference not found !!!", null);
				newSVG.Order = refPage.SVGsGroup.GetMaxSVGOrder() + 1;
			}

			return newSVG;
		}

		/// <summary>
		/// Overload chain: default background from the definition, then no linked SVG.
		/// </summary>
		public DrawingPage AddNewPageCanvas(PageDefinition npDef)
		{
			return AddNewPageCanvas(npDef, GetDefaultBackGroundColor(npDef));
		}

		public DrawingPage AddNewPageCanvas(PageDefinition npDef, Brush backColor)
		{
			return AddNewPageCanvas(npDef, backColor, null);
		}

		public DrawingPage AddNewPageCanvas(PageDefinition npDef, Brush backColor, SVG linkedSVG)
		{
			DrawingPage newPage = null;
			// step records the last finished stage so the exception log shows how far setup got;
			// for example "Last step: 3" means the failure came from the editing handlers or the
			// read-only tooltip.
			int step = 0;
			try
			{
				CallBackFunctions callbacks = GetCallbackFunctions(npDef);
				newPage = superBlockPagesList.ActiveBlockPage.AddNewTabPage(linkedSVG, npDef, callbacks);
				step = 1;
				if (backColor == null)
					backColor = GetDefaultBackGroundColor(npDef);
				// When the block has an HMI, its screen properties shape the final colour: the
				// brush's string form goes through TextBackGroundColor and is turned back into a
				// brush.
				if (superBlockPagesList.ActiveBlockPage._hmi != null)
				{
					string colorStr = CYMEMEX_Misc.TextBackGroundColor(
						superBlockPagesList.ActiveBlockPage._hmi.screenProp, backColor.ToString());
					backColor = CYMEMEX_HMI_Converters.GetBrushFromString(colorStr);
				}
				newPage.SetBackGroundColor(backColor);
				step = 2;
				newPage.Step = superBlockPagesList.ActiveBlockPage.DefaultStep;
				newPage.pageSubType = npDef.PageSubType;
				// This page's undo history drives the shared toolbar Undo and Redo buttons.
				newPage.undoObject.Bind2Buttons(UndoButton, RedoButton);
				superBlockPagesList.ActiveBlockPage.SetActivatePageCallBackFunc(cbOnActivatePageForToolBarState);
				step = 3;

				// Editable pages get the context menu, mouse and drag-and-drop handlers; read-only
				// pages only get a translated warning tooltip on the drawing surface.
				if (npDef.Editable)
				{
					AddMenuContextual2Canvas(newPage);
					SetMouseButtonOpsFunctions(newPage);
					SetMouseMovementsFunctions(newPage);
					SetDragAndDropFunctions(newPage);
				}
				else
				{
					System.Windows.Data.Binding bindingText = UITextLookupConverter.CreateBinding("WarningNoEditable");
					newPage.drSurface.SetBinding(ToolTipProperty, bindingText);
				}

				step = 4;
				// The tab control is docked only when this is the block's first active page; later
				// pages land in a control that is already shown.
				if (superBlockPagesList.ActiveBlockPage.NumActivePages == 1)
					ShowActiveBlock(superBlockPagesList.ActiveBlockPage.tabctrl);
				step = 5;
				// Refreshes the toolbar state now instead of waiting for the activation callback.
				cbOnActivatePageForToolBarState();
				step = 6;
				SetMouseEnterLeaveFunctions(newPage, npDef.Editable);
				return newPage;
			}
			catch (Exception ex)
			{
				CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Error,
				CentralConsoleAndErrorManager.ErrorDetails.NonSpecificError,
				"AddNewPageCanvas - Exception : <" + ex.Message + "> Last step: " + step.ToString(), null);
				// Any exception is logged with the last step, and callers receive null instead of
				// a page.
				return null;
			}
		}


		/// <summary>
		/// Unlike HideActiveBlock, this empties the tab control and detaches its pages container
		/// from the parent's list before clearing it, so the block cannot simply be shown again;
		/// the placeholder bitmap takes its place.
		/// </summary>
		public void RemoveActiveBlock(ExtendedTabControl tbControl2Hide, SLDSelector SLDSelect2Hide)
		{
			tbControl2Hide.Items.Clear();
			mainDockPanel.Children.Remove(tbControl2Hide);
			if (tbControl2Hide.homePagesContainer != null)
			{
				tbControl2Hide.homePagesContainer._Parent.blockTabPagesList.Remove(tbControl2Hide.homePagesContainer);
				tbControl2Hide.homePagesContainer.ClearPagesContainer();
			}
			if (SLDSelect2Hide != null)
			{
				mainDockPanel.Children.Remove(SLDSelect2Hide);
				SLDSelect2Hide = null;
			}
			AddBitmapInDockPanel();
		}

		/// <summary>
		/// Only removes the controls from the dock panel and keeps their pages, so ShowActiveBlock
		/// can dock them again later.
		/// </summary>
		public void HideActiveBlock(ExtendedTabControl tbControl2Hide, SLDSelector SLDSelect2Hide)
		{
			mainDockPanel.Children.Remove(tbControl2Hide);
			if (SLDSelect2Hide != null)
			{
				mainDockPanel.Children.Remove(SLDSelect2Hide);
				SLDSelect2Hide = null;
			}
			AddBitmapInDockPanel();
		}
		public void HideActiveBlock(SLDSelector SLDSelect2Hide)
		{
			if (SLDSelect2Hide != null)
			{
				mainDockPanel.Children.Remove(SLDSelect2Hide);
				SLDSelect2Hide = null;
			}
		}

		/// <summary>
		/// Refreshes the selector and docks it at the bottom if it is not there yet; the tab
		/// control replaces the bitmap only when it has real tabs, otherwise the bitmap is put
		/// back.
		/// </summary>
		public void ShowActiveBlock(ExtendedTabControl tbControl2Show, SLDSelector SLDSelect2Show)
		{
			Cymemex.Common.TracerScreen.TracerScreen.WriteLine("1-ShowActiveBlock");
			if (SLDSelect2Show != null)
			{
				SLDSelect2Show.UpdateData();
				if (!mainDockPanel.Children.Contains(SLDSelect2Show))
					mainDockPanel.Children.Add(SLDSelect2Show);
				DockPanel.SetDock(SLDSelect2Show, Dock.Bottom);
			}
			if (!mainDockPanel.Children.Contains(tbControl2Show))
			{
				RemoveBitmapFromDockPanel();
				// && binds tighter than ||: more than zero items without scroll, or more than one
				// with scroll; for example, one item with HasScroll set is not enough, so the
				// bitmap stays.
				if (tbControl2Show.Items.Count > 0 && !tbControl2Show.HasScroll ||
					tbControl2Show.Items.Count > 1 && tbControl2Show.HasScroll)
				{
					mainDockPanel.Children.Add(tbControl2Show);
					DockPanel.SetDock(tbControl2Show, Dock.Bottom);
				}
				else
					AddBitmapInDockPanel();
			}
		}
		/// <summary>
		/// Unlike the two-argument overload, this adds the selector without checking whether it is
		/// already a child, and it re-adds the bitmap after the selector.
		/// </summary>
		public void ShowActiveBlock(SLDSelector SLDSelect2Show)
		{
			Cymemex.Common.TracerScreen.TracerScreen.WriteLine("2-ShowActiveBlock");
			if (SLDSelect2Show != null)
			{
				RemoveBitmapFromDockPanel();
				SLDSelect2Show.UpdateData();
				mainDockPanel.Children.Add(SLDSelect2Show);
				DockPanel.SetDock(SLDSelect2Show, Dock.Bottom);
				AddBitmapInDockPanel();
			}
		}
		public void ShowActiveBlock(ExtendedTabControl tbControl2Show)
		{
			Cymemex.Common.TracerScreen.TracerScreen.WriteLine("3-ShowActiveBlock");
			if (!mainDockPanel.Children.Contains(tbControl2Show))
			{
				// Here the threshold is the tab control's own minVal rather than a fixed count.
				if (tbControl2Show.Items.Count > tbControl2Show.minVal)
				{
					RemoveBitmapFromDockPanel();
					mainDockPanel.Children.Add(tbControl2Show);
					DockPanel.SetDock(tbControl2Show, Dock.Bottom);
				}
			}
		}

		/// <summary>
		/// Menu handler: asks the user, then closes without deleting any data.
		/// </summary>
		private void cbMnCloseCanvas(object sender, RoutedEventArgs args)
		{
			if (!superBlockPagesList.ActiveBlockPage.IsAnyActivePage)
			{
				System.Windows.MessageBox.Show("There's no active page", "Error");
				return;
			}
			if (!CloseActivePage(PrgDef.CloseOpts.Close, true, true))
			{
			}
		}


		/// <summary>
		/// Passing queryUser=false means no dialog stops the loop, and publicEvent=false keeps the
		/// close of the last page silent.
		/// </summary>
		public void CloseAllPages(PrgDef.CloseOpts opcion)
		{
			// Each pass closes one page without asking the user; the loop ends when no block is
			// active, the active block has no page left, or the active page could not be closed.
			while (superBlockPagesList.ActiveBlockPage != null && GetActivePage() != null)
			{
				DrawingPage pageBefore = GetActivePage();
				CloseActivePage(opcion, false, false);
				if (superBlockPagesList.ActiveBlockPage != null && GetActivePage() == pageBefore)
					break;
			}
		}

		/// <summary>
		/// Public close: asks the user and publishes the leaf event if the block empties.
		/// </summary>
		public bool CloseActivePage()
		{
			return CloseActivePage(PrgDef.CloseOpts.Close, true, true);
		}

		/// <summary>
		/// Position pages use DeletePosition so the position objects on the SLD pages that link to
		/// this page are removed as well.
		/// </summary>
		bool DeleteActivePage()
		{
			if (GetActivePage().isPosition)
				return CloseActivePage(PrgDef.CloseOpts.DeletePosition, true, true);
			else
				return CloseActivePage(PrgDef.CloseOpts.Delete, true, true);
		}

		/// <summary>
		/// Deletes the given page without a confirmation dialog; a null page returns false.
		/// </summary>
		public bool DeleteAnyPage(DrawingPage drpage)
		{
			if (drpage != null)
				return CloseAnyPage(drpage, PrgDef.CloseOpts.Delete, false, true);
			else
				return false;
		}

		/// <summary>
		/// Finds the SLDiagram that owns the active page by an exact, case-sensitive match of its
		/// group name in the HMI's SLD info list, using the first match, and passes it to
		/// DeleteSLD, which does the confirming.
		/// </summary>
		public bool DeleteCurrentSLD()
		{
			SVG svg = GetActivePage().Svg;
			if (svg == null || svg.Parent == null || !(svg.Parent is SLDiagram))
			{
				CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Error,
						CentralConsoleAndErrorManager.ErrorDetails.InternalError,
						"DeleteCurrentSLD: Internal error", null);
				return false;
			}
			string sldName = (svg.Parent as SLDiagram).GrpName;
			List<GeneralDef> SldDefList = GetActivePage().Hmi.GetSLDInfo();
			SLDiagram refSLD = null;
			for (int idx = 0; idx < SldDefList.Count; idx++)
				if (string.Compare(SldDefList[idx].name, sldName) == 0)
				{
					refSLD = SldDefList[idx].obj as SLDiagram;
					break;
				}
			if (refSLD == null)
			{
				CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Error,
						CentralConsoleAndErrorManager.ErrorDetails.InternalError,
						"DeleteCurrentSLD: SLD <" + sldName + "> not found. Internal inconsistence.", null);
				return false;
			}
			DeleteSLD(refSLD);
			return true;
		}

		/// <summary>
		/// On Yes, the active block is torn down first, then the HMI and IED are found either
		/// directly above the SLD or through an SLDsList; any other answer does nothing.
		/// </summary>
		public void DeleteSLD(SLDiagram slDiag)
		{
			MessageBoxResult resultDialog =
					Xceed.Wpf.Toolkit.MessageBox.Show(		UITextLookupConverter.Traduccion("CannotUndoMsg") +
											Constants.NewLineString +
											UITextLookupConverter.Traduccion("LinkedButtonsWillBeRemoved") +
											Constants.NewLineString + Constants.NewLineString +
											UITextLookupConverter.Traduccion("QueryDeleteSLD") +
											Constants.NewLineString + slDiag.GrpDesc,
											"", MessageBoxButton.YesNo, MessageBoxImage.Question);
			switch (resultDialog)
			{
				case MessageBoxResult.Yes:
					{
						PagesContainer aPageBlockPage2Remove = superBlockPagesList.ActiveBlockPage;
						RemoveActiveBlock(aPageBlockPage2Remove.tabctrl, aPageBlockPage2Remove.sldSelector);
						superBlockPagesList.RemoveBlockPage(aPageBlockPage2Remove);
						HMI refHMI;
						IED refIED;
						if (slDiag.Parent is HMI)
						{
							refHMI = slDiag.Parent as HMI;
							refIED = (slDiag.Parent as HMI).Parent as IED;
						}
						else
						{
							refHMI = (slDiag.Parent as SLDsList).Parent as HMI;
							refIED = ((slDiag.Parent as SLDsList).Parent as HMI).Parent as IED;
						}
						// The reference string is taken before the SLD leaves the data source, so
						// the buttons that link to it can still be matched.
						string sldReference = DataOperators.GetReferenceToElement(slDiag, refIED);
						DataSource.RemoveSLD(refIED.Id, slDiag);
						List<object> buttons2BeRemoved = new List<object>();
						SVGManager.RemoveButtonsLinkedToThisRef(refHMI, sldReference, buttons2BeRemoved);
						// Only buttons that have a drawn element are taken off the canvas.
						for (int idx = 0; idx < buttons2BeRemoved.Count; idx++)
						{
							if ((buttons2BeRemoved[idx] as ElemDibujo).elem != null)
								GestionDibujos.RemoveElemDibujoFromCanvas(buttons2BeRemoved[idx] as ElemDibujo);
						}
						// The tree view gets the IED's updated SLD list.
						Comm2TreeView.SendActivedLeafMsg(DataSource.GetSLDList(refIED.Id));
						break;
					}
			}
		}

		/// <summary>
		/// Closes a given page, which need not be the active one; it returns false when the active
		/// block has no page or the user declines, and true otherwise.
		/// </summary>
		public bool CloseAnyPage(DrawingPage drpage, PrgDef.CloseOpts flgRemoveFromTree, bool queryUser, bool publicEvent)
		{
			if (!superBlockPagesList.ActiveBlockPage.IsAnyActivePage)
				return false;

			if (queryUser)
				if (!SaveAndCloseCurrentPageDialog(flgRemoveFromTree, drpage.pageName))
					return false;
			if (flgRemoveFromTree == PrgDef.CloseOpts.Delete || flgRemoveFromTree == PrgDef.CloseOpts.Delete )
				DataSource.RemoveSVG(superBlockPagesList.ActiveBlockPage.IED_ID, drpage.Svg, true);

			superBlockPagesList.ActiveBlockPage.DeleteTabPage(drpage);
			Comm2PropertiesView.ClearPropertiesView();
			if (drpage != null)
				drpage.UpdateIEDList();

			// Closing the block's last page tears the block down; the HMI is read before
			// RemoveBlockPage so it can go out in the event.
			if (!superBlockPagesList.ActiveBlockPage.IsAnyActivePage)
			{
				HMI hmi2send = superBlockPagesList.ActiveBlockPage._hmi;
				mainDockPanel.Children.Remove(superBlockPagesList.ActiveBlockPage.tabctrl);
				HideActiveBlock(superBlockPagesList.ActiveBlockPage.sldSelector);
				superBlockPagesList.RemoveBlockPage(superBlockPagesList.ActiveBlockPage);
				AddBitmapInDockPanel();
				DisableZoomComboBox();
				DisableScaleFigComboBox();
				if (publicEvent)
				{
					var eventAggregator = UnityContainerExtensions.Resolve<Microsoft.Practices.Prism.Events.IEventAggregator>(Cymemex.Common.Infrastructure.DependencyInjection.UnitySingleton.Container);
					eventAggregator.GetEvent<ICFLeafActivated>().Publish(hmi2send);
				}
			}
			return true;
		}

		/// <summary>
		/// Confirms if asked, clears data objects on deletes, removes the tab, deletes data per
		/// option, then tears down the block if it is now empty.
		/// </summary>
		bool CloseActivePage(PrgDef.CloseOpts flgRemoveFromTree, bool queryUser, bool publicEvent)
		{
			try
			{
				if (!superBlockPagesList.ActiveBlockPage.IsAnyActivePage)
					return false;
				DrawingPage activePage = GetActivePage();
				if (activePage == null)
					return false;
				if (queryUser)
					if (!SaveAndCloseCurrentPageDialog(flgRemoveFromTree, activePage.pageName))
						return false;
				SVG svg2Remove = activePage.Svg;
				switch (flgRemoveFromTree)
				{
					case PrgDef.CloseOpts.DeletePosition:
					case PrgDef.CloseOpts.Delete:
						// Data objects bound to the SVG are cleared only for the two delete
						// options; a plain close keeps them.
						HMIDataObjMngr.ClearAllHDOFromSvg(svg2Remove);
						break;
				}

				RemoveAllSelections(activePage, false);
				// The tab is removed through the SVG's own link, which is then cleared so the SVG
				// no longer points at a closed page.
				if (svg2Remove.linkedDrPage is DrawingPage)
					superBlockPagesList.ActiveBlockPage.DeleteTabPage(svg2Remove.linkedDrPage as DrawingPage);
				superBlockPagesList.ActiveBlockPage.tabctrl.CheckSize();
				svg2Remove.linkedDrPage = null;
				int ret;
				switch (flgRemoveFromTree)
				{
					case PrgDef.CloseOpts.DeletePosition:
						ret = 0;
						PassButton2Page pass2B = null;
						// Each ID in linkingPagesList is resolved to its SVG's drawing page, and
						// position objects that refer to this SVG's Id are removed there before
						// the SVG leaves the data source.
						for (int i = 0; i < svg2Remove.linkingPagesList.Count; i++)
							PosMngr.RemovePositionFromSLDPage(
											this, (svg2Remove.getHMI().GetSVGByID(svg2Remove.linkingPagesList[i])).linkedDrPage as DrawingPage, 
											GetListOfSelectedElements(), 
											svg2Remove.Id, 
											ref ret, ref pass2B, true);
						DataSource.RemoveSVG(superBlockPagesList.ActiveBlockPage.IED_ID, svg2Remove, true);
						break;
					case PrgDef.CloseOpts.Delete:
						IED refIED = svg2Remove.getIED();
						DataSource.RemoveSVG(superBlockPagesList.ActiveBlockPage.IED_ID, svg2Remove, true);
						// After a delete, the remaining SVGs in GraphicalDiagrams are renumbered
						// from 0 for a relay IED and from 1 otherwise.
						if (svg2Remove.Parent is GraphicalDiagrams && refIED != null)
							(svg2Remove.Parent as GraphicalDiagrams).ReorderSVGOs(DataOperators.IsRelay(refIED) ? 0 : 1);
						break;
				}
				Comm2PropertiesView.ClearPropertiesView();
				activePage.UpdateIEDList();
				if (!superBlockPagesList.ActiveBlockPage.IsAnyActivePage)
				{
					HMI hmi2send = superBlockPagesList.ActiveBlockPage._hmi;
					mainDockPanel.Children.Remove(superBlockPagesList.ActiveBlockPage.tabctrl);
					if (superBlockPagesList.ActiveBlockPage.sldSelector != null)
						HideActiveBlock(superBlockPagesList.ActiveBlockPage.sldSelector);
					superBlockPagesList.RemoveBlockPage(superBlockPagesList.ActiveBlockPage);
					AddBitmapInDockPanel();
					DisableZoomComboBox();
					DisableScaleFigComboBox();
					if (publicEvent)
					{
						var eventAggregator = UnityContainerExtensions.Resolve<Microsoft.Practices.Prism.Events.IEventAggregator>(Cymemex.Common.Infrastructure.DependencyInjection.UnitySingleton.Container);
						eventAggregator.GetEvent<ICFLeafActivated>().Publish(hmi2send);
					}
				}
			}
			catch (Exception ex)
			{
				// A failure shows a translated warning and writes the exception message to the
				// developer log.
				CentralConsoleAndErrorManager.ThrowWarning(UITextLookupConverter.Traduccion("UnableToCloseActivePage"));
				CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Error, CentralConsoleAndErrorManager.ErrorDetails.NonSpecificError,
				"CloseActivePage - Exception : " + ex.Message, null);
			}
			return true;
		}

		/// <summary>
		/// The dialog text is the page name, a newline and a translated query; DeletePosition adds
		/// a line warning that position objects will be removed from the SLD.
		/// </summary>
		public bool SaveAndCloseCurrentPageDialog(PrgDef.CloseOpts flgDeletePage, string pageName)
		{
			string dialogText = "";
			switch (flgDeletePage)
			{
				case PrgDef.CloseOpts.Close:
					dialogText = pageName + Constants.NewLineString +
					                             UITextLookupConverter.Traduccion("QueryClosePage");
					break;
				case PrgDef.CloseOpts.Delete:
					dialogText = pageName + Constants.NewLineString +
								 UITextLookupConverter.Traduccion("QueryDeletePage");
					break;
				case PrgDef.CloseOpts.DeletePosition:
					dialogText = pageName + Constants.NewLineString +
								 UITextLookupConverter.Traduccion("PositionObjectsWillBeRemovedAtSLD") + Constants.NewLineString +
					             UITextLookupConverter.Traduccion("QueryDeletePage");
					break;
			}
			MessageBoxResult resultDialog =
					Xceed.Wpf.Toolkit.MessageBox.Show(dialogText,
					                 "", MessageBoxButton.YesNo, MessageBoxImage.Question);
			// Only Yes returns true; No or closing the dialog returns false.
			switch (resultDialog)
			{
				case MessageBoxResult.Yes:
					break;
				default:
					return false;
			}
			return true;
		}

		/// <summary>
		/// Returns a translation key for the ordering menu item that depends on the active block's
		/// ancestor type, with a literal fallback for other types.
		/// </summary>
		public string ObtainToolTipText()
		{
			if (superBlockPagesList.ActiveBlockPage._Ancestor is HMI)
				return "MenuItemOrderUnifilares";
			else if (superBlockPagesList.ActiveBlockPage._Ancestor is SLDiagram)
				return "MenuItemOrderPosiciones";
			else if (superBlockPagesList.ActiveBlockPage._Ancestor is GraphicalDiagrams)
				return "MenuItemOrderAndEnablePages";

			return "ObtainToolTipText() null?";
		}

		/// <summary>
		/// Ordering needs HMI screen properties that allow it and an IED found by the block's ID,
		/// which is logged and aborted if missing; each ancestor type opens its own ordering dialog
		/// and renumbers only when that dialog returns true.
		/// </summary>
		void OrderPages(object sender, RoutedEventArgs args)
		{
			Cymemex.Common.TracerScreen.TracerScreen.WriteLine("OrderPages(), superBlockPagesList.ActiveBlockPage.Name={0}", superBlockPagesList.ActiveBlockPage.Name);
			if (superBlockPagesList.ActiveBlockPage._hmi != null && superBlockPagesList.ActiveBlockPage._hmi.screenProp != null)
			{
				if (superBlockPagesList.ActiveBlockPage._hmi.screenProp.PagesCanBeOrdered())
				{
					IED refIED = DataOperators.GetIEDReferencedByID_FromICF(superBlockPagesList.ActiveBlockPage.IED_ID);
					if (refIED == null)
					{
						CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Error,
							CentralConsoleAndErrorManager.ErrorDetails.OrderPagesOpFailed,
							"OrderPages: IED not found!", null);
						return;
					}

					if (superBlockPagesList.ActiveBlockPage._Ancestor is GraphicalDiagrams)
					{
						if (OrderPagesAtPageBlock(
							(superBlockPagesList.ActiveBlockPage._Ancestor as GraphicalDiagrams).SVGs))
							(superBlockPagesList.ActiveBlockPage._Ancestor as GraphicalDiagrams).ReorderSVGOs(DataOperators.IsRelay(refIED) ? 0 : 1);
					}
					else if (superBlockPagesList.ActiveBlockPage._Ancestor is HMI)
					{
						IED hmiRefIED = (superBlockPagesList.ActiveBlockPage._Ancestor as HMI).GetParent<IED>();
						HMI activeHMI = superBlockPagesList.ActiveBlockPage._Ancestor as HMI;
						// With no SLD list, or an empty one, there is nothing to order, so the
						// user only hears a beep.
						if (activeHMI.SLDList == null)
						{
							SystemSounds.Beep.Play();
							return;
						}
						if (activeHMI.SLDList.SLDs.Count == 0)
						{
							SystemSounds.Beep.Play();
							return;
						}

						if (OrderSLDiagramsAtHMI(activeHMI.SLDList.SLDs))
							activeHMI.SLDList.ReorderSLDList();
					}
					else if (superBlockPagesList.ActiveBlockPage._Ancestor is SLDiagram)
					{
						// In an SLD block, the pages of the active page's SLD are ordered and
						// renumbered from 0.
						if (OrderPagesAtPageBlock(
							(GetActivePage().Svg.Parent as SLDiagram).SVGs))
							(GetActivePage().Svg.Parent as SLDiagram).ReorderSVGOs(0);
					}
				}
			}
		}
	}
}
