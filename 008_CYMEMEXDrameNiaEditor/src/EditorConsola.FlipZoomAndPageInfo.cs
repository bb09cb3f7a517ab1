#pragma warning disable CS1591

namespace CYMEMEX.DrameNia.Editor
{
	using static Cymemex.Common.ResourceLibrary.Constants;
	using Cymemex.Common.TracerScreen;
	using System.Windows;
	using System.Windows.Controls;
	using System;
	using Cymemex.Common.ResourceLibrary.SVG;
	using Cymemex.Common.ICFDataManager.Models;
	using Cymemex.Common.ResourceLibrary.Translation;
	using System.Windows.Media;
	using Xceed.Wpf.Toolkit;
	using System.Collections.Generic;
	using System.Globalization;
	using Cymemex.Common.CentralError;
	using Cymemex.Common.ResourceLibrary;

	/// <summary>
	/// Main Console for the Editor
	/// </summary>
	public partial class EditorConsola : UserControl
	{
		/// <summary>
		/// Performs execution of a Horizontal Flip of an AnyGraphFigure
		/// </summary>
		/// <param name="drPage">The page the component belongs to</param>
		/// <param name="anyGraphFig">The AnyGraphicFigure</param>
		/// <returns>The execution resulting figure element</returns>
		private FrameworkElement HorizontalFlip2AnyGraphFigure(DrawingPage drPage, AnyGraphFigure anyGraphFig)
		{
			if (drPage == null || anyGraphFig == null) return anyGraphFig;
			AnyFigure nFig = anyGraphFig.DefFigure;
			AnyFigure anyFig = new AnyFigure(nFig.ClassID, nFig.ID);
			try
            {
				// Component coordinates are in the figure's unscaled space, so the mirror axis is
				// the unscaled width. Example: width 120 at scale 2 gives 60; a rectangle at X=10
				// with width 20 moves to X=60-10-20=30.
				Size objSize = new Size(anyGraphFig.Width / anyGraphFig.Scale, anyGraphFig.Height/anyGraphFig.Scale);

				TracerScreen.WriteLine("HorizontalFlip2AnyGraphFigure()");
				TracerScreen.WriteLine("\tanyFig.ListaComponentes.Count={0}", nFig.ListaComponentes.Count);
				for (int i = 0; i < nFig.ListaComponentes.Count; i++)
				{
					TracerScreen.WriteLine("\tanyFig.ListaComponentes[{0}].GraphType={1}", i, nFig.ListaComponentes[i].GraphType.ToString());
					switch (nFig.ListaComponentes[i].GraphType)
					{
						case Tool.Rectangle:
							Comp_Rectangulo nRect = nFig.ListaComponentes[i] as Comp_Rectangulo;
							// Mirroring a box means its right edge becomes its new left edge, so
							// the box width is subtracted as well as the old X.
							Point posNew = new Point(objSize.Width - nRect.Location.X - nRect.Width, nRect.Location.Y);
							anyFig.AddConstructorRect(nRect.GraphStrokeBrush, nRect.GraphStrokeWidth, posNew, new Size(nRect.Width, nRect.Height), nRect.RoundedBorder, nRect.FillColor);
							break;
						case Tool.Elipse:
							Comp_Elipse nElipse = nFig.ListaComponentes[i] as Comp_Elipse;
							// An ellipse is placed by its center, so only the center is mirrored
							// and Rx and Ry stay unchanged.
							Point posNewElipse = new Point(objSize.Width - nElipse.Center.X, nElipse.Center.Y);
							anyFig.AddConstructorElipse(nElipse.GraphStrokeBrush, nElipse.GraphStrokeWidth, nElipse.FillColor, posNewElipse, nElipse.Rx, nElipse.Ry);
							break;
						case Tool.Line:
							Comp_Linea nLin = nFig.ListaComponentes[i] as Comp_Linea;
							Point posIni = new Point(objSize.Width - nLin.PosIni.X, nLin.PosIni.Y);
							Point posFin = new Point(objSize.Width - nLin.PosFin.X, nLin.PosFin.Y);
							anyFig.AddConstructorLine(nLin.GraphStrokeBrush, nLin.GraphStrokeWidth, posIni, posFin);
							break;
						case Tool.Path:
							Comp_Path nPath = nFig.ListaComponentes[i] as Comp_Path;
							PathGeometry nGeom = Graph.HorizontalFlip2Path(nPath.Geom, objSize.Width);
							// The geometry string is written with the invariant culture before it
							// is passed on: dots for decimals and commas as separators. This makes
							// number and separator characters match what AddConstructorPath parses,
							// whatever the current culture is.
							anyFig.AddConstructorPath(nPath.GraphStrokeBrush, nPath.GraphStrokeWidth, nGeom.ToString(CultureInfo.InvariantCulture), nPath.FillColor);
							break;
						case Tool.Image:
							Comp_Image nImg = nFig.ListaComponentes[i] as Comp_Image;
							Point newPos = new Point(objSize.Width- nImg.Position.X-nImg.ImgSize.Width, nImg.Position.Y);
							string imagePath = nImg.Source;
							anyFig.AddConstructorImage(newPos, nImg.ImgSize, ref imagePath);
							break;
						case Tool.Text:
							Comp_Texto nText = nFig.ListaComponentes[i] as Comp_Texto;
							// Text is mirrored by its box, using the formatted text width, so the
							// string keeps reading left to right and is not drawn in reverse.
							Point tPos = new Point(objSize.Width - nText.TextPos.X - nText.FormText.Width, nText.TextPos.Y);
							anyFig.AddConstructorText(nText.GraphStrokeBrush, nText.FillColor, nText.FormText.Text, nText.TextFontFamily, nText.TextFontSize, nText.TextBold, nText.TextItalic, nText.TextUnderscore, tPos, nText.AngDeg);
							break;
						// Touch buttons are not copied into the new figure, so a flip drops them
						// from the result.
						case Tool.FingerTouchButton:
							break;
					}
				}

				// Scale, flip state and canvas position are read here, before selections are
				// removed and the new element is added, so the new figure can be placed and
				// flagged like the old one.
				double tScale =anyGraphFig.Scale;
				bool tVFlipSt = anyGraphFig.vFlipSt;
				bool tHFlipSt = anyGraphFig.hFlipSt;
				Point currPos = new Point(Canvas.GetLeft(anyGraphFig), Canvas.GetTop(anyGraphFig));
				RemoveAllSelections(drPage, true);

				AnyGraphFigure nAnyGraph = new AnyGraphFigure(anyFig, superBlockPagesList.ActiveBlockPage.Background, superBlockPagesList.ActiveBlockPage.Foreground, superBlockPagesList.ActiveBlockPage.IsMonoChrome);
				nAnyGraph.Scale = tScale;
				// The flip flags of the original are carried over onto the rebuilt figure. Which
				// flag maps to Flip or NoFlip depends on IsVertical, and
				// VerticalFlip2AnyGraphFigure uses the reverse branch order.
				if (!anyGraphFig.IsVertical())
				{
					if (tVFlipSt) nAnyGraph.SetFlip(Cymemex.Common.ResourceLibrary.Constants.Flip.Flip);
					if (!tHFlipSt) nAnyGraph.SetFlip(Cymemex.Common.ResourceLibrary.Constants.Flip.NoFlip);
				}
				else
                {
					if (tHFlipSt) nAnyGraph.SetFlip(Cymemex.Common.ResourceLibrary.Constants.Flip.NoFlip);
					if (!tVFlipSt) nAnyGraph.SetFlip(Cymemex.Common.ResourceLibrary.Constants.Flip.Flip);
				}
				nAnyGraph.Name = anyGraphFig.Name;

				RemoveAllSelections(drPage, true);
				drPage.drSurface.Children.Add(nAnyGraph);

				CustomizeFrameworkElementAccesories(drPage.pageType, nAnyGraph, false);

				drPage.SetLeft(nAnyGraph, currPos.X);
				drPage.SetTop(nAnyGraph, currPos.Y);
				// The ElemDibujo is built only for its constructor's effect on nAnyGraph. The
				// original's Tag must be an ElemDibujo; if it is not, the exception is caught
				// below and the original figure is returned.
				ElemDibujo nElem = new ElemDibujo(this, (anyGraphFig.Tag as ElemDibujo).tipo_elem, nAnyGraph);
				// Layout is updated before adding to the selection group, so the new element has
				// its measured size when it is selected.
				this.UpdateLayout();
				AddItem2SelectionGroup(drPage.drSurface, nAnyGraph, currPos.X, currPos.Y);
								
				// Recording the new figure as an insert is what lets the flip be undone.
				drPage.undoObject.InsertInUnDoRedoForInsert(nAnyGraph, 2, false, false);

				return nAnyGraph;
			}
			catch (Exception e)
			{
				// On any failure the original figure is returned unchanged. A new figure may
				// already have been added to the surface by that point.
				CentralConsoleAndErrorManager.ThrowErrorDeveloper("Unabled to HorizontalFlip2AnyGraphFigure. " + e.Message);
				return anyGraphFig;
			}
		}

		/// <summary>
		/// Performs execution of a Vertical Flip of an AnyGraphFigure
		/// </summary>
		/// <param name="drPage">The page the component belongs to</param>
		/// <param name="anyGraphFig">The AnyGraphicFigure</param>
		/// <returns>The execution resulting figure element</returns>
		private FrameworkElement VerticalFlip2AnyGraphFigure(DrawingPage drPage, AnyGraphFigure anyGraphFig)
		{
			if (drPage == null || anyGraphFig == null) return anyGraphFig;
			AnyFigure nFig = anyGraphFig.DefFigure;
			AnyFigure anyFig = new AnyFigure(nFig.ClassID, nFig.ID);
			try
			{
				// Vertical mirror axis in unscaled units. Example: height 80 at scale 1 gives a
				// rectangle at Y=10 with height 20 a new Y of 80-10-20=50.
				Size objSize = new Size(anyGraphFig.Width / anyGraphFig.Scale, anyGraphFig.Height / anyGraphFig.Scale);
				for (int i = 0; i < nFig.ListaComponentes.Count; i++)
				{
					switch (nFig.ListaComponentes[i].GraphType)
					{
						case Tool.Rectangle:
							Comp_Rectangulo nRect = nFig.ListaComponentes[i] as Comp_Rectangulo;
							Point posNew = new Point(nRect.Location.X, objSize.Height - nRect.Location.Y - nRect.Height);
							anyFig.AddConstructorRect(nRect.GraphStrokeBrush, nRect.GraphStrokeWidth, posNew, new Size(nRect.Width, nRect.Height), nRect.RoundedBorder, nRect.FillColor);
							break;
						case Tool.Elipse:
							Comp_Elipse nElipse = nFig.ListaComponentes[i] as Comp_Elipse;
							Point posNewElipse = new Point(nElipse.Center.X, objSize.Height - nElipse.Center.Y);
							anyFig.AddConstructorElipse(nElipse.GraphStrokeBrush, nElipse.GraphStrokeWidth, nElipse.FillColor, posNewElipse, nElipse.Rx, nElipse.Ry);
							break;
						case Tool.Line:
							Comp_Linea nLin = nFig.ListaComponentes[i] as Comp_Linea;
							Point posIni = new Point(nLin.PosIni.X, objSize.Height - nLin.PosIni.Y);
							Point posFin = new Point(nLin.PosFin.X, objSize.Height - nLin.PosFin.Y);
							anyFig.AddConstructorLine(nLin.GraphStrokeBrush, nLin.GraphStrokeWidth, posIni, posFin);
							break;
						case Tool.Path:
							Comp_Path nPath = nFig.ListaComponentes[i] as Comp_Path;
							PathGeometry nGeom = Graph.VerticalFlip2Path(nPath.Geom, objSize.Height);
							anyFig.AddConstructorPath(nPath.GraphStrokeBrush, nPath.GraphStrokeWidth, nGeom.ToString(CultureInfo.InvariantCulture), nPath.FillColor);
							break;
						case Tool.Image:
							Comp_Image nImg = nFig.ListaComponentes[i] as Comp_Image;
							Point newPos = new Point(nImg.Position.X, objSize.Height - nImg.Position.Y - nImg.ImgSize.Height);
							string imagePath = nImg.Source;
							anyFig.AddConstructorImage(newPos, nImg.ImgSize, ref imagePath);
							break;
						case Tool.Text:
							Comp_Texto nText = nFig.ListaComponentes[i] as Comp_Texto;
							// The text Y is mirrored and then shifted by the baseline, because
							// TextPos is measured against the baseline and not the top of the box.
							Point tPos = new Point(nText.TextPos.X, objSize.Height - nText.TextPos.Y + nText.FormText.Baseline);
							anyFig.AddConstructorText(nText.GraphStrokeBrush, nText.FillColor, nText.FormText.Text, nText.TextFontFamily, nText.TextFontSize, nText.TextBold, nText.TextItalic, nText.TextUnderscore, tPos, nText.AngDeg);
							break;
						// Touch buttons are not copied, so a vertical flip leaves them out of
						// the rebuilt figure.
						case Tool.FingerTouchButton:
							break;
					}
				}

				double tScale = anyGraphFig.Scale;
				bool tVFlipSt = anyGraphFig.vFlipSt;
				bool tHFlipSt = anyGraphFig.hFlipSt;
				Point currPos = new Point(Canvas.GetLeft(anyGraphFig), Canvas.GetTop(anyGraphFig));
				AnyGraphFigure nAnyGraph = new AnyGraphFigure(anyFig, superBlockPagesList.ActiveBlockPage.Background, superBlockPagesList.ActiveBlockPage.Foreground, superBlockPagesList.ActiveBlockPage.IsMonoChrome);
				nAnyGraph.Scale = tScale;
				if (anyGraphFig.IsVertical())
				{
					if (tVFlipSt) nAnyGraph.SetFlip(Cymemex.Common.ResourceLibrary.Constants.Flip.Flip);
					if (!tHFlipSt) nAnyGraph.SetFlip(Cymemex.Common.ResourceLibrary.Constants.Flip.NoFlip);
				}
				else
				{
					if (tHFlipSt) nAnyGraph.SetFlip(Cymemex.Common.ResourceLibrary.Constants.Flip.NoFlip);
					if (!tVFlipSt) nAnyGraph.SetFlip(Cymemex.Common.ResourceLibrary.Constants.Flip.Flip);
				}

				nAnyGraph.Name = anyGraphFig.Name;
				RemoveAllSelections(drPage, true);
				drPage.drSurface.Children.Add(nAnyGraph);
				CustomizeFrameworkElementAccesories(drPage.pageType, nAnyGraph, false);

				drPage.SetLeft(nAnyGraph, (currPos.X));
				drPage.SetTop(nAnyGraph, (currPos.Y));
				ElemDibujo nElem = new ElemDibujo(this, (anyGraphFig.Tag as ElemDibujo).tipo_elem, nAnyGraph);
				this.UpdateLayout();
				AddItem2SelectionGroup(drPage.drSurface, nAnyGraph, currPos.X, currPos.Y);
				
				drPage.undoObject.InsertInUnDoRedoForInsert(nAnyGraph, 2, false, false);

				return nAnyGraph;
			}
			catch (Exception e)
			{
				CentralConsoleAndErrorManager.ThrowErrorDeveloper("Unabled to VerticalFlip2AnyGraphFigure. " + e.Message);
				return anyGraphFig;
			}
		}

		#region Program controls and zoom management

		/// <summary>
		/// Changes the zoom level for the Drawing Page to the NEW level indicated by the ReferenceObtained
		/// </summary>
		/// <param name="index">the index of the Zoom level to be set at the DrPage</param>
		private void SetZoomLevelByIndex(int index)
		{
			// index must be within ZoomLevels. This method does not check the range.
			superBlockPagesList.ActiveBlockPage.ActivePageZoom = ZoomLevels[index];
		}

		private void SetZoomLevelByValue(double value)
		{
			superBlockPagesList.ActiveBlockPage.ActivePageZoom = value;
		}

		/// <summary>
		/// Obtain the index at the ZoomLevels array for the input ZoomLevel
		/// </summary>
		/// <param name="val">level of Zoom</param>
		/// <returns>the Index</returns>
		public int GetZoomIndexByLevel(double val)
		{
			// Exact double equality is used. A zoom value not in the table falls back to index 3,
			// so the minus and plus buttons step from that level.
			for (int i = 0; i < ZoomLevels.Length; i++)
				if (ZoomLevels[i] == val)
					return i;
			return 3;
		}

		/// <summary>
		/// Zoom minus (-) event handler
		/// </summary>
		/// <param name="sender">the object that throws the event</param>
		/// <param name="args">The Routed Event arguments</param>
		private void imgZoomMinus(object sender, RoutedEventArgs args)
		{
			imgZoomMinus();
		}
		private void imgZoomMinus()
        {
			if (!IsCanvasActive()) return;
			int index = GetZoomIndexByLevel(superBlockPagesList.ActiveBlockPage.ActivePageZoom);
			// At the smallest zoom level nothing changes.
			if (index == 0) return;
			index = index - 1;
			SetZoomLevelByValue(ZoomLevels[index]);
			UpdateZoomComboBox(index);
		}
		/// <summary>
		/// Zoom Plus (+) event handler
		/// </summary>
		/// <param name="sender">the object that throws the event</param>
		/// <param name="args">The Routed Event arguments</param>
		private void imgZoomPlus(object sender, RoutedEventArgs args)
		{
			imgZoomPlus();
		}
		private void imgZoomPlus()
        {
			if (!IsCanvasActive()) return;
			int index = GetZoomIndexByLevel(superBlockPagesList.ActiveBlockPage.ActivePageZoom);
			// At the largest zoom level nothing changes.
			if (index >= ZoomLevels.Length - 1) return;
			index = index + 1;
			SetZoomLevelByValue(ZoomLevels[index]);
			UpdateZoomComboBox(index);
		}

		/// <summary>
		/// Returns if the Canvas is focused
		/// </summary>
		/// <returns>is the canvas focussed or not</returns>
		private bool IsCanvasActive()
		{
			return superBlockPagesList.ActiveBlockPage.IsAnyActivePage;
		}

		/// <summary>
		/// Handles the Select All Menu click 
		/// </summary>
		/// <param name="sender">the object that throws the event</param>
		/// <param name="args">The Routed Event arguments</param>
		private void SelectAll(object sender, RoutedEventArgs args)
		{
			SelectAllItems(GetActivePage(),false);
		}


		/// <summary>
		/// Handles the CleanAll Menu click 
		/// </summary>
		/// <param name="sender">the object that throws the event</param>
		/// <param name="args">The Routed Event arguments</param>
		private void CleanAll(object sender, RoutedEventArgs args)
		{
			// The message is built in parts: base text, a link warning if needed, then the
			// continue question.
			string query = UITextLookupConverter.Traduccion("MsgDeleteAll") + Constants.NewLineString;
			if (GetActivePage() == null) return;

			/*Si la página sobre la que se realiza el borrado tiene elementos de linkeo
			 Ó es una página que está linkeada*/
			if (GetActivePage().hasLinkedPositions || GetActivePage().isLinked2OtherPage)
				query = query + UITextLookupConverter.Traduccion("LinkedObjectsWillBeRemoved") + Constants.NewLineString;
			// The dialog is owned by the main window, so it stays modal on top of the editor.
			MessageBoxResult resulQuestion = Xceed.Wpf.Toolkit.MessageBox.Show(Application.Current.MainWindow, query + UITextLookupConverter.Traduccion("QueryContinue"),
				"", MessageBoxButton.YesNo, MessageBoxImage.Question);
			if (resulQuestion != MessageBoxResult.Yes) return;
				// Every item is selected first, because removal works on the current selection.
				SelectAllItems(GetActivePage(), true);
			RemoveAllSelections(GetActivePage(), true, true, true, true);
			// Linked positions are cleared even when the page has none; only the warning text
			// depends on the link flags.
			GetActivePage().RemoveLinkedPositions();
			
			GetActivePage().isModified = true;
		}
		#endregion
		private void SelectBackGroundColor(object sender, RoutedEventArgs args)
		{
		}


		/// <summary>
		/// Shows the page information of the active page
		/// </summary>
		/// <param name="sender">the object that throws the event</param>
		/// <param name="args">The Routed Event arguments</param>
		private void ShowPageInfo(object sender, RoutedEventArgs args)
        {
			ShowPageInfo();
        }

		/// <summary>
		/// Shows the page information of the active page
		/// </summary>
		/// <returns>always true</returns>
		private bool ShowPageInfo()
        {
			return ShowPageInfo(GetActivePage());
        }

		/// <summary>
		/// Check the page name at the page definition and change it if needed
		/// </summary>
		/// <param name="drPage">the DrawingPage to be checked</param>
		/// <returns>always true</returns>
		public bool ShowPageInfo(DrawingPage drPage)
        {
			if (drPage != null)
            {
				PageGrpDefinition pageGrpDef = null;
				// The dialog edits a copy of the page data. The page is changed only after the
				// user confirms and the uniqueness check passes.
				PageDefinition pageDef = new PageDefinition(drPage.pageName, drPage.desc, drPage.pageSize, drPage.pageSubType);
				pageDef.Enabled = drPage.isEnabled;
				pageDef.Editable = drPage.isEditable;
				pageDef.SizeEnabled = drPage.isResizable;
				pageDef.Header = drPage.hasBorder;
				// The loop shows the dialog again whenever the name or description clashes with
				// another page. It leaves on cancel or after a valid save.
				while (true)
                {
					bool? resultShow;
					string sldName = "";
					string sldDesc = "";
					string Id = drPage.Svg.Id;
					bool isSLD = false;
					// In autolink mode, diagram pages edit the group name and description through
					// the diagram dialog. In that case Id is the diagram's ID, not the SVG's.
					if (superBlockPagesList.ActiveBlockPage.pageDefinitions.IsAutolinkMode() && drPage.Svg.IsSLD)
					{
						if (drPage.Svg.Parent is SLDiagram)
						{
							sldName = ((SLDiagram)drPage.Svg.Parent).GrpName;
							sldDesc = ((SLDiagram)drPage.Svg.Parent).GrpDesc;
							Id = ((SLDiagram)drPage.Svg.Parent).ID;
						}
						pageGrpDef = new PageGrpDefinition(sldName, sldDesc, pageDef);
						resultShow = ShowSLDPageInfo(pageGrpDef);
						isSLD = true;
					}
					else
						resultShow = ShowPageInfo(pageDef);
					if (resultShow == true)
					{
						if (isSLD)
						{
							if (drPage.Svg.Parent is SLDiagram)
							{
								((SLDiagram)drPage.Svg.Parent).GrpName = pageGrpDef.Name;
								((SLDiagram)drPage.Svg.Parent).GrpDesc = pageGrpDef.Desc;
							}
							// Buttons that refer to the diagram are renamed only when the group
							// name actually changed.
							if (String.Compare(pageGrpDef.Name, sldName) != 0)
								DrawingPageMngr.UpdateReferencedButtonsName(drPage.Hmi, Id, pageGrpDef.Name);
						}
						//Check the uniqueness of the View name
						int fromPageName = 0;
						int fromPageDesc = 0;

						// The flags are set to 1 when a value is unchanged, ignoring case. This
						// tells the uniqueness check to allow the page's own current name or
						// description.
						if (String.Compare(pageDef.Name, drPage.pageName, true) == 0) fromPageName = 1;
						if (String.Compare(pageDef.Desc, drPage.desc, true) == 0) fromPageDesc = 1;

						//Cuando el nombre de la vista o de la página no son únicos
						if (DrawingPageMngr.AreNameAndDescUniquesAtHMI(superBlockPagesList.ActiveBlockPage._hmi, pageDef.Name, pageDef.Desc, fromPageName, fromPageDesc, true) == false)
						{
							// When the name or description is not unique, the dialog opens again,
							// keeping the values the user typed.
							continue;
						}

						// Page fields and the tab header are rewritten only if the name or
						// description changed. Subtype and enabled edits made alone are not stored
						// here.
						if (fromPageName == 0 || fromPageDesc == 0)
						{
							drPage.pageName = pageDef.Name;
							drPage.desc = pageDef.Desc;
							drPage.pageSubType = pageDef.PageSubType;
							drPage.isEnabled = pageDef.Enabled;
							superBlockPagesList.ActiveBlockPage.UpdateTabInfo(drPage.parentTabPage.hostTabItem, pageDef.Name, pageDef.Desc);
						}
						if (fromPageName == 0) DrawingPageMngr.UpdateReferencedButtonsName(drPage.Hmi, Id, pageDef.Name);
						// Size and border are checked on every confirmed edit. That method asks
						// for its own confirmation before changing anything.
						CheckPageSizeChange(drPage, pageDef.Resolution, pageDef.Header);
					}
					break;
				}
			}
			return true;
        }

		/// <summary>
		/// Opens the New Page window to ask for the new name and ask for confirmation 
		/// </summary>
		/// <returns>the dialog result</returns>
		public bool? ShowPageInfo(PageDefinition npDef)
		{
			NewPage newPage = null;
			object ancestorParent = null;
			switch (npDef.PageType)
			{
				case PrgDef.TipoDePagina.tipo_PANEL:
					//Tenemos que crear el list con la señalización con la que estamos pintando
					List<pageTypeDetail> pageTypeDetails = new List<pageTypeDetail>();
					pageTypeDetail detailPanel = new pageTypeDetail();
					detailPanel._defImageScale = "1";
					detailPanel.Value = npDef.PageSubType;
					pageTypeDetails.Add(detailPanel);
					// Panel pages always stay enabled, and their size, enabled switch and header
					// cannot be edited here.
					npDef.SizeEnabled = false;
					npDef.Enabled = true;
					npDef.EnabledEnabled = false;
					npDef.HasHeaderVisible = false;
					newPage = new NewPage(null, npDef, pageTypeDetails, npDef.PageSubType, false);
					break;
				default:
					// The diagram ancestor is overridden by a GraphicalDiagrams block ancestor
					// when both exist.
					if (GetActivePage().Svg.Parent is SLDiagram) ancestorParent = GetActivePage().Svg.Parent as SLDiagram;
					if (GetActiveBlockPage()._Ancestor is GraphicalDiagrams) ancestorParent = GetActiveBlockPage()._Ancestor as GraphicalDiagrams;
					newPage = new NewPage(ancestorParent, npDef, superBlockPagesList.ActiveBlockPage.pagTypes, superBlockPagesList.ActiveBlockPage.defPagType, false);
					break;
			}
			newPage.SetEditionMode();
			return newPage.ShowDialog();
		}

		/// <summary>
		/// Opens the New Page window to ask for the new name and ask for confirmation 
		/// </summary>
		/// <returns>the dialog result</returns>
		public bool? ShowSLDPageInfo(PageGrpDefinition npGrpDef)
		{
			NewSLDPage newPage = new NewSLDPage(GetActivePage().Svg.getHMI(), npGrpDef, false);
			newPage.SetEditionMode();
			return newPage.ShowDialog();
		}

		/// <summary>
		/// Check the page size and standard at the page definition and change it if needed
		/// </summary>
		/// <param name="drpage">the DrawingPage to be checked</param>
		/// <param name="newSize">the New Page Size</param>
		/// <param name="hasBorder">Does the page has a border</param>
		public void CheckPageSizeChange(DrawingPage drpage, Size newSize, bool hasBorder)
		{
			Point borderPos = new Point(0, 0);
			Thickness borderWidthSize = new Thickness();
			Size objAreaSize = new Size();
			// This computes the usable object area for the new size after the border takes its
			// space. That area decides whether objects will be moved.
			CYMEMEX_HMI_Converters.Size2SizeWithHeader(newSize.Width, newSize.Height, hasBorder, ref borderWidthSize, ref objAreaSize, ref borderPos);
			// Si se le ha cambiado el tamaño, calibre o presencia de cajetin
			if (drpage.pageSize != newSize || drpage.hasBorder != hasBorder)
			{
				string rMsg = UITextLookupConverter.Traduccion("LayoutSizeChange") + Constants.NewLineString;
				if (drpage.Hmi.screenProp.DoesSharePageSize()) rMsg += Constants.NewLineString + UITextLookupConverter.Traduccion("NewSizeApplication");
				// A warning is added when the current drawing extends past the new usable area.
				if (drpage.drawingSize.Width > objAreaSize.Width || drpage.drawingSize.Height > objAreaSize.Height) rMsg += Constants.NewLineString + UITextLookupConverter.Traduccion("ObjectsWillBeReallocated");
				rMsg += Constants.NewLineString + UITextLookupConverter.Traduccion("CannotUndoMsg");
				MessageBoxResult result = Xceed.Wpf.Toolkit.MessageBox.Show(rMsg, "", MessageBoxButton.OKCancel, MessageBoxImage.Question);
				if (result == MessageBoxResult.OK)
				{
					HMI hmi = drpage.Hmi;
					if (hmi.SLDList != null && hmi.SLDList.SLDs != null)
					{
						for (int i = 0; i < hmi.SLDList.SLDs.Count; i++)
							for (int j = 0; j < hmi.SLDList.SLDs[i].SVGs.Count; j++)
							{
								// With shared page size, every SVG in every diagram is resized.
								// Otherwise only the SVG of this page is resized.
								if (drpage.Hmi.screenProp.DoesSharePageSize() || hmi.SLDList.SLDs[i].SVGs[j] == drpage.Svg)
								{
									// Width and height are stored as strings using the current
									// culture's number format.
									hmi.SLDList.SLDs[i].SVGs[j]._Width = newSize.Width.ToString();
									hmi.SLDList.SLDs[i].SVGs[j]._Height = newSize.Height.ToString();
									hmi.SLDList.SLDs[i].SVGs[j].ReallocateOutOfCanvasObjectsAtSVG();
									hmi.SLDList.SLDs[i].SVGs[j]._border = CYMEMEX_HMI_Converters.StringFromBorder(hasBorder, borderWidthSize);
									// Only SVGs that have an open drawing page get their live page
									// resized as well.
									if (hmi.SLDList.SLDs[i].SVGs[j].linkedDrPage != null)
									{
										(hmi.SLDList.SLDs[i].SVGs[j].linkedDrPage as DrawingPage).SetSize(newSize, new pageBorder(hasBorder, borderWidthSize));
										(hmi.SLDList.SLDs[i].SVGs[j].linkedDrPage as DrawingPage).ReallocateOutOfCanvasObjects();
									}
								}
							}
					}
				}
			}
		}

		/// <summary>
		/// Creates an Image frame from a provided Image file
		/// </summary>
		/// <param name="newImageUri">the source for the image</param>
		/// <returns>an Image that can be added somewhere</returns>
		public System.Windows.Controls.Image CreateImageFromFile(Uri newImageUri)
		{
			System.Windows.Controls.Image newImage = new System.Windows.Controls.Image();
			newImage.Source = CYMEMEX_HMI_ImgMngr.BitmapFromUri(newImageUri);
			// Stretch.None keeps the bitmap at its natural pixel size.
			newImage.Stretch = Stretch.None;
			newImage.HorizontalAlignment = HorizontalAlignment.Center;
			newImage.VerticalAlignment = VerticalAlignment.Center;
			newImage.Name = "IMAGE";
			return newImage;
		}
	}
}
