/*
 * Handles the editor's context-menu actions on the active drawing page and builds and drives its
 * text-formatting toolbar. The menu handlers read the target element or position from the sender
 * MenuItem's Tag or CommandParameter. They delegate the real work to PosMngr, DrawingPageMngr and
 * PageOps, then flag the active page as modified. The toolbar must be created by AddTextToolBar
 * before SetTextOptionsStatus fills it from the active block page's SettingRanges.fontOptList. The
 * private Set...St helpers detach the control's handler while they change its state, so
 * programmatic syncing is not taken for a user edit. Each toolbar handler applies its change to
 * the first selected text element, records an undo entry and saves the block's modified pages.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;
using Xceed.Wpf.Toolkit;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ResourceLibrary.Translation;
using Cymemex.Common.ResourceLibrary;
using Translation = Cymemex.Common.ResourceLibrary.Translation;
using System.ComponentModel;
using Cymemex.Common.ICFDataManager;
using System.Windows.Documents;
using Cymemex.Common.ICFDataManager.Operators;
using Microsoft.Practices.ServiceLocation;
using Cymemex.Common.Infrastructure;
using Cymemex.Common.TracerScreen;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;

namespace CYMEMEX.DrameNia.Editor
{
    public partial class EditorConsola : UserControl
    {
        /// <summary>
        /// Marks the page modified only when grouping reports that something actually changed.
        /// </summary>
        private void cbMCGroupSelectedItems(object sender, RoutedEventArgs e)
        {
            if (GroupSelectedItems(GetActivePage()))
                GetActivePage().isModified = true;
        }

        /// <summary>
        /// Same pattern as grouping: the modified flag is set only on a true result from the
        /// ungroup call.
        /// </summary>
        private void cbMCUnGroupSelectedItems(object sender, RoutedEventArgs e)
        {
            if (UnGroupSelectedItems(GetActivePage()))
                GetActivePage().isModified = true;
        }

        /// <summary>
        /// Opens the element properties dialog for the element passed as the menu's
        /// CommandParameter. Its current Canvas Left/Top are given to the dialog as the starting
        /// position. After the user accepts, position visibility is reapplied and the status bar
        /// shows the new coordinates.
        /// </summary>
        private void IDAndPositionOfThisElement(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            // Becomes true only when the dialog was given the element's SLD/Position visibility to
            // edit; it decides whether visibility is reapplied after the dialog closes.
            bool visibilityEditable = false;

            FrameworkElement currEle = menuItem.CommandParameter as FrameworkElement;
            Point currElePos = new Point(Canvas.GetLeft(currEle), Canvas.GetTop(currEle));

            if (currEle != null)
            {
                // Defaults of true are only placeholders; they are overwritten with the real flags
                // whenever visibilityEditable becomes true, which is the only case where they are
                // used.
                bool oldSLDVisibility = true;
                bool oldPositionVisibility = true;
                ElementProp dialog = new ElementProp(currEle, currElePos, GetActivePage().drSurface, this);
                dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;

                // The visibility section starts hidden and is shown only by SetVisibilityInfo
                // below.
                dialog.SetInvisibleInfo();

                // Visibility is editable only for drawing elements that carry a position
                // configuration.
                if (currEle.Tag is ElemDibujo && (currEle.Tag as ElemDibujo).positionConf != null)
                {
                    // The supported HMI object set is reached through the element's parent
                    // DrawingSurface, its page, its tab page and the home pages container.
                    SupportedHMIObjects supHmiObjs = (currEle.Parent as DrawingSurface).drPage.parentTabPage.homePagesContainer.GetPageSupHMIObjects();
                    // With no supported-object set everything is allowed. Otherwise the element's
                    // stereotype must be allowed and visible in both the "SLD" and the "Position"
                    // context.
                    if (supHmiObjs == null || (HMIDataObjMngr.IsStereotypeAllowedAndVisible(supHmiObjs, GestionDibujos.GetDataObject(currEle).Stereotype, "SLD") && HMIDataObjMngr.IsStereotypeAllowedAndVisible(supHmiObjs, GestionDibujos.GetDataObject(currEle).Stereotype, "Position")))
                    {
                        // The flags are captured before the dialog can change positionConf, so
                        // UpdateVisibility can compare old and new states afterwards.
                        oldSLDVisibility = (currEle.Tag as ElemDibujo).positionConf.OnSLD;
                        oldPositionVisibility = (currEle.Tag as ElemDibujo).positionConf.OnPosition;
                        dialog.SetVisibilityInfo((currEle.Tag as ElemDibujo).positionConf);
                        visibilityEditable = true;
                    }
                }

                // Clears the status text before the modal dialog; it is refilled only if the
                // dialog is accepted with a single selection.
                statView.UpdateMsgAtStatus("");

                if (dialog.ShowDialog() == true)
                {
                    GetActivePage().isModified = true;
                    if (visibilityEditable)
                        PosMngr.UpdateVisibility(GetActivePage(), currEle.Tag as ElemDibujo, oldSLDVisibility, oldPositionVisibility, false);
                    // Coordinates are shown only for exactly one selected element, read from the
                    // selection rather than from currEle.
                    if ((GetNumberOfSelectedItems() == 1))
                        statView.UpdateMsgAtStatus("x:" + Canvas.GetLeft(this.GetElementFromSelectionAtIndex(0)).ToString() + " y:" + Canvas.GetTop(this.GetElementFromSelectionAtIndex(0)).ToString());
               }
            }
        }
        /// <summary>
        /// Selects the items on the active page that belong to the position linked by the menu's
        /// PassButton2Page. The final false is the only difference from
        /// SelectPositionOfThisElementAll.
        /// </summary>
        private void SelectPositionOfThisElement(object sender, RoutedEventArgs e)
        {
            MenuItem thisItem = sender as MenuItem;
            if (thisItem.CommandParameter is PassButton2Page)
                this.SelectItemsBelongsToPosition(GetActivePage(), PrgDef.select.Position, (thisItem.CommandParameter as PassButton2Page).linkedPageId, false);
        }

        /// <summary>
        /// Same selection as SelectPositionOfThisElement but passes true as the last argument to
        /// SelectItemsBelongsToPosition.
        /// </summary>
        private void SelectPositionOfThisElementAll(object sender, RoutedEventArgs e)
        {
            MenuItem thisItem = sender as MenuItem;
            if (thisItem.CommandParameter is PassButton2Page)
                this.SelectItemsBelongsToPosition(GetActivePage(), PrgDef.select.Position, (thisItem.CommandParameter as PassButton2Page).linkedPageId, true);
        }

        /// <summary>
        /// Removes the link between the active SLD page and a position after a Yes/No confirmation,
        /// but keeps the position page itself. DeletePositionOfThisElement does the same and also
        /// removes the page.
        /// </summary>
        private void DeletePositionLinkOfThisElement(object sender, RoutedEventArgs e)
        {
            MenuItem thisItem = sender as MenuItem;
            PositionElementInfo childInfo = null;

            // The Tag may hold either a drawing element, whose positionConf is used, or a
            // PositionElementInfo directly; any other Tag leaves childInfo null and nothing
            // happens.
            if (thisItem.Tag is ElemDibujo)
                childInfo = (thisItem.Tag as ElemDibujo).positionConf;

            if (thisItem.Tag is PositionElementInfo)
                childInfo = thisItem.Tag as PositionElementInfo;

            if (childInfo != null)
            {
                // The prompt joins three translated texts; the last one warns that the operation
                // cannot be undone.
                MessageBoxResult dialogResutl = MessageBox.Show(Application.Current.MainWindow, Translation.UITextLookupConverter.Traduccion("PositionObjectsWillBeRemoved") + Constants.NewLineString + Translation.UITextLookupConverter.Traduccion("QueryDeleteLink2Position") + Constants.NewLineString + Constants.NewLineString + Translation.UITextLookupConverter.Traduccion("CannotUndoMsg"), "", MessageBoxButton.YesNo, MessageBoxImage.Question);
                // Any answer other than Yes, including closing the box, cancels the removal.
                if (dialogResutl != MessageBoxResult.Yes)
                    return;

                string childIdToBeDeleted = (thisItem.CommandParameter as PassButton2Page).linkedPageId;

                //Ocultamos todos los elementos del SLD relacionados con la posición que va a ser eliminada, si fuese ese el caso
                if ((DrawingPageMngr.IsAnyPositionHidden(GetActivePage())) && (!DrawingPageMngr.IsPositionHidden(GetActivePage(), childIdToBeDeleted)))
                    DrawingPageMngr.ShowAllHiddenElements(GetActivePage());

                // Both values are passed by ref as RemovePositionFromSLDPage requires; neither is
                // read here afterwards.
                int toBeRemovedFlg = 0;
                PassButton2Page redirectPageButton = null;
                PosMngr.RemovePositionFromSLDPage(this, GetActivePage(), GetListOfSelectedElements(), (thisItem.CommandParameter as PassButton2Page).linkedPageId, ref toBeRemovedFlg, ref redirectPageButton, false);
                GetActivePage().isModified = true;
            }
        }

        /// <summary>
        /// Full deletion of a position: the same confirmation, visibility restore and link removal
        /// as DeletePositionLinkOfThisElement, followed by removal of the linked page from the
        /// active block page.
        /// </summary>
        private void DeletePositionOfThisElement(object sender, RoutedEventArgs e)
        {
            MenuItem thisItem = sender as MenuItem;
            PositionElementInfo childInfo = null;

            if (thisItem.Tag is ElemDibujo)
                childInfo = (thisItem.Tag as ElemDibujo).positionConf;

            if (thisItem.Tag is PositionElementInfo)
                childInfo = thisItem.Tag as PositionElementInfo;

            if (childInfo != null)
            {
                // The confirmation text differs from link deletion but also ends with the
                // cannot-undo warning.
                MessageBoxResult dialogResutl = MessageBox.Show(Application.Current.MainWindow, Translation.UITextLookupConverter.Traduccion("QueryDeletePosition") + Constants.NewLineString + Constants.NewLineString + Translation.UITextLookupConverter.Traduccion("CannotUndoMsg"), "", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (dialogResutl != MessageBoxResult.Yes)
                    return;

                string childIdToBeDeleted = (thisItem.CommandParameter as PassButton2Page).linkedPageId;

                //Ocultamos todos los elementos del SLD relacionados con la posición que va a ser eliminada, si fuese ese el caso
                if ((DrawingPageMngr.IsAnyPositionHidden(GetActivePage())) && (!DrawingPageMngr.IsPositionHidden(GetActivePage(), childIdToBeDeleted)))
                    DrawingPageMngr.ShowAllHiddenElements(GetActivePage());

                int toBeRemovedFlg = 0;
                PassButton2Page redirectPageButton = null;
                PosMngr.RemovePositionFromSLDPage(this, GetActivePage(), GetListOfSelectedElements(), (thisItem.CommandParameter as PassButton2Page).linkedPageId, ref toBeRemovedFlg, ref redirectPageButton, false);
                GetActivePage().isModified = true;

                // The page is removed only after the SLD link has been removed and the active page
                // has been flagged as modified.
                PageOps.RemovePage(this, this.superBlockPagesList.ActiveBlockPage, GetActivePage().Hmi, (thisItem.CommandParameter as PassButton2Page).linkedPageId, true);
            }
        }


        /// <summary>
        /// Navigates to the linked position page. The SVG is looked up by linkedPageId in the
        /// active page's HMI and activated in the active block page; an unknown id does nothing.
        /// </summary>
        private void EditPositionOfThisElement(object sender, RoutedEventArgs e)
        {
            MenuItem myMenu = sender as MenuItem;

            if (myMenu.CommandParameter is PassButton2Page)
            {
                SVG childSvg = GetActivePage().Hmi.GetSVGByID((myMenu.CommandParameter as PassButton2Page).linkedPageId);
                if (childSvg != null)
                    FuncActivatePageinBlock(GetActiveBlockPage(), childSvg, null);
            }
        }

        /// <summary>
        /// Toggles which position's elements are shown on an SLD page that has linked positions. If
        /// anything is already hidden, the first click restores everything. Otherwise it hides all
        /// but the chosen position, or all but the page's own elements when no position is given.
        /// </summary>
        private void VisualizePositions(object sender, RoutedEventArgs e){

            MenuItem mySender = sender as MenuItem;

            string posIdToBeShown = "";
            bool visualizeAll = false;

            // A PassButton2Page parameter selects one position; any other parameter means show the
            // page's own elements.
            if (mySender.CommandParameter is PassButton2Page)
                posIdToBeShown = (mySender.CommandParameter as PassButton2Page).linkedPageId;

            else
                visualizeAll = true;

            if (GetActivePage().hasLinkedPositions) {
                if (DrawingPageMngr.IsAnyPositionHidden(GetActivePage()))
                    DrawingPageMngr.ShowAllHiddenElements(GetActivePage());

                else {
                    List<string> onVisibleList = new List<string>();
                    List<string> offVisibleList = new List<string>();
                    List<FrameworkElement> ofVisibleFEleList = new List<FrameworkElement>();
                    List<FrameworkElement> onVisibleFEleList = new List<FrameworkElement>();

                    // Example: with linked positions {P1, P2} and P1 clicked, the off list becomes
                    // {P1, P2, page}, then {P2, page}, and the on list is {P1}. With visualizeAll
                    // the off list is {P1, P2} and the on list is {page}.
                    offVisibleList.AddRange(GetActivePage().Svg.linkedPosList);

                    // The page's own SVG id goes to the on list only in the visualizeAll case;
                    // otherwise its own elements are hidden with the other positions.
                    if (visualizeAll)
                        onVisibleList.Add(GetActivePage().Svg.Id);
                    else
                        offVisibleList.Add(GetActivePage().Svg.Id);

                    // Skipped in the visualizeAll case because posIdToBeShown stays empty.
                    if (!String.IsNullOrEmpty(posIdToBeShown)) {
                        offVisibleList.Remove(posIdToBeShown);
                        onVisibleList.Add(posIdToBeShown);
                    }

                    // The two element lists are passed in empty. Only onVisibleFEleList is then
                    // handed on, together with the off id list, to
                    // DrawingPageMngr.HidePageElements.
                    HideElementsFromDrPageBelongingToPositionList(GetActivePage(), onVisibleList, visualizeAll, ofVisibleFEleList, onVisibleFEleList);
                    DrawingPageMngr.HidePageElements(GetActivePage(), onVisibleFEleList, offVisibleList);
                }
            }
        }

        /// <summary>
        /// Clones the selected position with data remapping and reports the outcome in a message
        /// box chosen by the extended result.
        /// </summary>
        private void CloneThisPosition(object sender, RoutedEventArgs e)
        {
            TracerScreen.WriteLine("CloneThisPosition()");

            MenuItem menuItem = sender as MenuItem;

            PositionElementInfo childInfo = null;

            if (menuItem.Tag is ElemDibujo)
                childInfo = (menuItem.Tag as ElemDibujo).positionConf;

            if (menuItem.Tag is PositionElementInfo)
                childInfo = menuItem.Tag as PositionElementInfo;

            if (childInfo != null)
            {
                MessageBoxResult dialogResutl;
                // The clone call gets the editor, the active block page, the active page and the
                // position info.
                Constants.extendedResult cloneOptRes = PosMngr.ClonePositionsWithDataMapping(this, GetActiveBlockPage(), GetActivePage(), childInfo);
                TracerScreen.WriteLine("-ClonePositionsWithDataMapping()");

                switch (cloneOptRes)
                {
                    // Full success still warns that button links were kept and should be revised.
                    case Cymemex.Common.ResourceLibrary.Constants.extendedResult.noError:
                        dialogResutl = MessageBox.Show(Application.Current.MainWindow, Translation.UITextLookupConverter.Traduccion("OperationSuccess") + Constants.DoubleNewLineString + Translation.UITextLookupConverter.Traduccion("ButtonLinkageIsMantained") + Constants.NewLineString + Translation.UITextLookupConverter.Traduccion("LinkageShouldBeRevised"), "", MessageBoxButton.OK, MessageBoxImage.Information);
                        break;
                    // Partial success adds a warning that not all data could be remapped, shown
                    // with a warning icon.
                    case Cymemex.Common.ResourceLibrary.Constants.extendedResult.partialError:
                        dialogResutl = MessageBox.Show(Application.Current.MainWindow, Translation.UITextLookupConverter.Traduccion("OperationSuccess") + Constants.NewLineString + Translation.UITextLookupConverter.Traduccion("NotAllDataRemapped") + Constants.DoubleNewLineString + Translation.UITextLookupConverter.Traduccion("ButtonLinkageIsMantained") + Constants.NewLineString + Translation.UITextLookupConverter.Traduccion("LinkageShouldBeRevised"), "", MessageBoxButton.OK, MessageBoxImage.Warning);
                        break;
                    case Cymemex.Common.ResourceLibrary.Constants.extendedResult.fatalError:
                        dialogResutl = MessageBox.Show(Application.Current.MainWindow, Translation.UITextLookupConverter.Traduccion("ErrorClonningData"), "", MessageBoxButton.OK, MessageBoxImage.Error);
                        break;
                    // noAction shows nothing.
                    case Cymemex.Common.ResourceLibrary.Constants.extendedResult.noAction:
                        break;
                }
            }
        }

        /// <summary>
        /// Toggles an element's visibility on the SLD page or on its position page from a checkable
        /// menu item. The element can never end up hidden on both pages at once.
        /// </summary>
        private void UpdateVisibilityOfThisElement(object sender, RoutedEventArgs e)
        {
            MenuItem mySender = sender as MenuItem;
            // The Tag is used directly as an ElemDibujo with a positionConf.
            ElemDibujo elementDrawing = mySender.Tag as ElemDibujo;
            PositionElementInfo posConf = elementDrawing.positionConf;

            // The old flags are kept for both the visibility update and the undo record.
            bool oldSLDVisibility = posConf.OnSLD;
            bool oldPositionVisibility = posConf.OnPosition;

            if (mySender.CommandParameter as string == "Position") { //En caso de las Posiciones se controla que no se oculte el elemento en ambas páginas al mismo tiempo (no se puede ver en ninguna de las 2)

                // Example: OnSLD=false and OnPosition=true, Position unchecked, gives
                // OnPosition=false and forces OnSLD back to true.
                if (mySender.IsChecked)
                    posConf.OnPosition = true;

                else {
                    posConf.OnPosition = false;

                    if (posConf.OnSLD == false)
                        posConf.OnSLD = true;
                }
            }

            else { //En caso de los SLDs tambien hay que controlarlo

                if (mySender.IsChecked)
                    posConf.OnSLD = true;

                else {
                    posConf.OnSLD = false;

                    if (posConf.OnPosition == false)
                        posConf.OnPosition = true;
                }
            }

            PosMngr.UpdateVisibility(GetActivePage(), elementDrawing, oldSLDVisibility, oldPositionVisibility, false);

            // The undo entry stores both before and after values of each flag so the change can be
            // reversed in either direction.
            GetActivePage().undoObject.InsertInUnDoRedoForVisibility(elementDrawing, 1, oldSLDVisibility, posConf.OnSLD, oldPositionVisibility, posConf.OnPosition);
        }

        /// <summary>
        /// Deletes the page a navigation button links to, then resets the button. An open tab page
        /// is deleted through DeleteAnyPage. Otherwise the SVG is removed from the ancestor Panels'
        /// data. With an empty link id, only the button reset and modified flag apply.
        /// </summary>
        public void DeleteThisButton(PassButton2Page orgPassBut)
        {
            string pageId = orgPassBut.linkedPageId;
            if (!String.IsNullOrEmpty(pageId))
            {
                TabPage delDP = this.superBlockPagesList.ActiveBlockPage.GetTabPageByID(pageId);
                //si existe la pâgina 
                if (delDP != null)
                    DeleteAnyPage(delDP.drawingPage);
                else
                {
                    // The fallback search runs only when the active block page's ancestor is a
                    // Panels object.
                    if (this.superBlockPagesList.ActiveBlockPage != null && this.superBlockPagesList.ActiveBlockPage._Ancestor != null
                       && this.superBlockPagesList.ActiveBlockPage._Ancestor is Panels)
                    {
                        for (int i = 0; i < (this.superBlockPagesList.ActiveBlockPage._Ancestor as Panels).SVGs.Count; i++)
                        {
                            // Ids are compared case-insensitively, and only the first match is
                            // removed because of the break.
                            if (string.Compare(pageId, (this.superBlockPagesList.ActiveBlockPage._Ancestor as Panels).SVGs[i]._id, true) == 0)
                            {
                                Cymemex.Common.ICFDataManager.Models.DataSource.RemoveSVG(this.superBlockPagesList.ActiveBlockPage.IED_ID, (this.superBlockPagesList.ActiveBlockPage._Ancestor as Panels).SVGs[i], true);
                                break;
                            }
                        }
                    }
                }
            }
            // The button is reset whether or not a page was found and removed.
            orgPassBut.ResetButton();
            if (orgPassBut.HomePage != null)
                orgPassBut.HomePage.isModified = true;
        }

        #region Toolbar Text Events Mangnt
        /// <summary>
        /// Builds the text toolbar on the given tray: a font-family combo, a font-size combo and
        /// bold, italic and underscore toggle buttons, each wired to its handler. The combos are
        /// empty until SetTextOptionsStatus fills them.
        /// </summary>
        public void AddTextToolBar(ToolBarTray homeTray)
        {
            TextToolbar = new ToolBar();
            homeTray.ToolBars.Add(TextToolbar);

            FontFamilyCBox = new ComboBox();
            FontFamilyCBox.Height = 18;
            FontFamilyCBox.Width = 60;
            FontFamilyCBox.VerticalAlignment = VerticalAlignment.Center;
            FontFamilyCBox.HorizontalAlignment = HorizontalAlignment.Left;
            TextToolbar.Items.Add(FontFamilyCBox);
            FontFamilyCBox.SelectionChanged += cbCBoxFamilySelectionChanged;

            FontSizeCBox = new ComboBox();
            FontSizeCBox.Height = 18;
            FontSizeCBox.Width = 40;
            FontSizeCBox.VerticalAlignment = VerticalAlignment.Center;
            FontSizeCBox.HorizontalAlignment = HorizontalAlignment.Left;
            TextToolbar.Items.Add(FontSizeCBox);
            FontSizeCBox.SelectionChanged += cbCBoxSizeSelectionChanged;

            // CreateNewToggleButton receives a name, a tooltip key and an image file name for each
            // toggle.
            ToggleBoldBtn = CreateNewToggleButton("BUT_TEXT_BOLD", "FontBold", "boldhs.png");
            ToggleBoldBtn.Click += cbBtnBold;
            TextToolbar.Items.Add(ToggleBoldBtn);

            ToggleItalicBtn = CreateNewToggleButton("BUT_TEXT_ITALIC", "FontItalic", "ItalicHS.png");
            ToggleItalicBtn.Click += cbBtnItalic;
            TextToolbar.Items.Add(ToggleItalicBtn);

            ToggleUnderscoreBtn = CreateNewToggleButton("BUT_TEXT_UNDERSCORE", "FontUnderscore", "UnderscoreHS.png");
            ToggleUnderscoreBtn.Click += cbBtnUnderscore;
            TextToolbar.Items.Add(ToggleUnderscoreBtn);
        }

        /// <summary>
        /// Applies a newly chosen font family to the single selected text element.
        /// </summary>
        private void cbCBoxFamilySelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox thisCombo = sender as ComboBox;

            // Reacts only while the drop-down is open, so SelectedIndex changes made in code, such
            // as in SetTextOptionsStatus or SetFontFamilySt, have no effect here.
            if (!thisCombo.IsDropDownOpen)
                return;

            if (IsCanvasActive())
            {
                // The page is flagged modified even when no text is selected.
                GetActivePage().isModified = true;
                // Rebuilds the size list and button availability for the new family, which also
                // resets the toggle buttons to unchecked.
                SetTextOptionsStatus(thisCombo.SelectedIndex);

                if (IsTextSelected())
                {
                    ExtendedTextBlock currText = GetElementFromSelectionAtIndex(0) as ExtendedTextBlock;
                    string oldFont = currText.FontFamily.ToString();
                    string selFont = this.superBlockPagesList.ActiveBlockPage.SettingRanges.fontOptList[thisCombo.SelectedIndex].FontFamily;

                    // Brings the size combo and toggles back in line with the selected text's
                    // actual formatting after the reset above.
                    SetFontSizeSt(currText.FontSize);
                    SetBoldSelectedSt(currText.FontWeight == FontWeights.Bold);
                    SetItalicSelectedSt(currText.FontStyle == FontStyles.Italic);
                    // Underline is detected by reference equality with TextDecorations.Underline.
                    SetUnderscoreSelectedSt(currText.TextDecorations == TextDecorations.Underline);

                    // The font is set and an 'F' undo entry is recorded only when the family name
                    // actually differs.
                    if (oldFont != selFont)
                    {
                        currText.FontFamily = new FontFamily(selFont);
                        GetActivePage().undoObject.InsertInUnDoRedoForTextFontAndSize('F', oldFont, selFont, currText);
                        // Forces layout so ActualWidth and ActualHeight reflect the new font
                        // before the selection frame at index 0 is resized.
                        this.UpdateLayout();
                        UpdateSelectorSize(0, new Size(currText.ActualWidth, currText.ActualHeight));
                    }

                    // Saves even when the font did not change.
                    this.superBlockPagesList.SaveAllModifiedPagesActiveBlock2GlobalData();
                }
                else
                { }
            }
        }

        /// <summary>
        /// Applies a newly chosen font size to the selected text element.
        /// </summary>
        private void cbCBoxSizeSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox thisCombo = sender as ComboBox;

            // As with the family combo, only changes made through the open drop-down are acted on.
            if (!thisCombo.IsDropDownOpen)
                return;

            if (IsCanvasActive()){
                GetActivePage().isModified = true;

                if (IsTextSelected())
                {
                    double oldFSize = 0;
                    ExtendedTextBlock currText = GetElementFromSelectionAtIndex(0) as ExtendedTextBlock;
                    oldFSize = currText.FontSize;
                    // The size comes from the size list of the family currently selected in
                    // FontFamilyCBox, so that combo must hold a valid index.
                    currText.FontSize = this.superBlockPagesList.ActiveBlockPage.SettingRanges.fontOptList[FontFamilyCBox.SelectedIndex].FontSize[thisCombo.SelectedIndex];

                    // The 'S' undo entry, relayout, selector resize and save happen only when the
                    // size really changed; sizes are stored in the undo entry as strings.
                    if (oldFSize != currText.FontSize){
                        GetActivePage().undoObject.InsertInUnDoRedoForTextFontAndSize('S', oldFSize.ToString(), currText.FontSize.ToString(), currText);
                        this.UpdateLayout();
                        UpdateSelectorSize(0, new Size(currText.ActualWidth, currText.ActualHeight));
                        this.superBlockPagesList.SaveAllModifiedPagesActiveBlock2GlobalData();
                    }
                }
                else
                { }
            }
        }

        /// <summary>
        /// Sets the selected text's weight to Bold or Normal from the toggle's checked state. When
        /// no canvas is active, the toggle is unchecked again.
        /// </summary>
        private void cbBtnBold(object sender, RoutedEventArgs args)
        {
            ToggleButton thisTgB = sender as ToggleButton;

            if (IsCanvasActive())
            {
                GetActivePage().isModified = true;
                bool oldSt = false;
                // Captures the toggle's IsChecked value at the moment Click fires; this value goes
                // into the 'B' undo entry.
                if (thisTgB.IsChecked == true)
                    oldSt = true;
                else
                    oldSt = false;

                if (IsTextSelected())
                {

                    ExtendedTextBlock currText = GetElementFromSelectionAtIndex(0) as ExtendedTextBlock;
                    if (thisTgB.IsChecked == true)
                        currText.FontWeight = FontWeights.Bold;
                    else
                        currText.FontWeight = FontWeights.Normal;

                    GetActivePage().undoObject.InsertInUnDoRedoForTextProperties('B', oldSt, currText);
                    // Relayout before resizing the selector, since bold text changes the element's
                    // measured size.
                    this.UpdateLayout();
                    UpdateSelectorSize(0, new Size(currText.ActualWidth, currText.ActualHeight));
                    this.superBlockPagesList.SaveAllModifiedPagesActiveBlock2GlobalData();
                }
            }
            else
                thisTgB.IsChecked = false;
        }

        /// <summary>
        /// Same flow as the bold handler for FontStyle, recording an 'I' undo entry.
        /// </summary>
        private void cbBtnItalic(object sender, RoutedEventArgs args)
        {
            ToggleButton thisTgB = sender as ToggleButton;

            if (IsCanvasActive())
            {
                GetActivePage().isModified = true;
                bool oldSt = false;
                if (thisTgB.IsChecked == true)
                    oldSt = true;
                else
                    oldSt = false;

                if (IsTextSelected())
                {

                    ExtendedTextBlock currText = GetElementFromSelectionAtIndex(0) as ExtendedTextBlock;
                    if (thisTgB.IsChecked == true)
                        currText.FontStyle = FontStyles.Italic;
                    else
                        currText.FontStyle = FontStyles.Normal;

                    GetActivePage().undoObject.InsertInUnDoRedoForTextProperties('I', oldSt, currText);
                    this.UpdateLayout();
                    UpdateSelectorSize(0, new Size(currText.ActualWidth, currText.ActualHeight));
                    this.superBlockPagesList.SaveAllModifiedPagesActiveBlock2GlobalData();
                }
            }
            else
                thisTgB.IsChecked = false;
        }

        /// <summary>
        /// Same flow as the bold handler for underline, recording a 'U' undo entry. Unchecking sets
        /// TextDecorations to null.
        /// </summary>
        private void cbBtnUnderscore(object sender, RoutedEventArgs args)
        {
            ToggleButton thisTgB = sender as ToggleButton;

            if (IsCanvasActive())
            {
                GetActivePage().isModified = true;
                bool oldSt = false;
                if (thisTgB.IsChecked == true)
                    oldSt = true;
                else
                    oldSt = false;

                if (IsTextSelected())
                {

                    ExtendedTextBlock currText = GetElementFromSelectionAtIndex(0) as ExtendedTextBlock;
                    if (thisTgB.IsChecked == true)
                    {
                        currText.TextDecorations = TextDecorations.Underline;
                    }
                    else
                    {
                        currText.TextDecorations = null;
                    }

                    GetActivePage().undoObject.InsertInUnDoRedoForTextProperties('U', oldSt, currText);
                    this.superBlockPagesList.SaveAllModifiedPagesActiveBlock2GlobalData();
                }
            }
            else
                thisTgB.IsChecked = false;
        }        

        /// <summary>
        /// Refills the family combo from fontOptList and selects the first entry, then rebuilds the
        /// size list and buttons for it.
        /// </summary>
        public void SetTextOptionsStatus()
        {
            // The handler is detached while the items are cleared and refilled and the index is
            // set, then reattached.
            FontFamilyCBox.SelectionChanged -= cbCBoxFamilySelectionChanged;
            FontFamilyCBox.Items.Clear();
            for (int i = 0; i < this.superBlockPagesList.ActiveBlockPage.SettingRanges.fontOptList.Count; i++)
            {
                ComboBoxItem item = new ComboBoxItem();
                item.Content = this.superBlockPagesList.ActiveBlockPage.SettingRanges.fontOptList[i].FontFamily;
                FontFamilyCBox.Items.Add(item);
            }
            FontFamilyCBox.SelectedIndex = 0;
            // The combo is enabled only when there is more than one family to choose from.
            if (this.superBlockPagesList.ActiveBlockPage.SettingRanges.fontOptList.Count > 1)
                FontFamilyCBox.IsEnabled = true;
            else
                FontFamilyCBox.IsEnabled = false;
            FontFamilyCBox.SelectionChanged += cbCBoxFamilySelectionChanged;
            SetTextOptionsStatus(FontFamilyCBox.SelectedIndex);
        }

        /// <summary>
        /// Fills the size combo and sets the bold, italic and underscore availability for the
        /// family at idxFontFamily. The index must be valid in fontOptList.
        /// </summary>
        public void SetTextOptionsStatus(int idxFontFamily)
        {
            FontSizeCBox.SelectionChanged -= cbCBoxSizeSelectionChanged;
            FontSizeCBox.Items.Clear();
            for (int i = 0; i < this.superBlockPagesList.ActiveBlockPage.SettingRanges.fontOptList[idxFontFamily].FontSize.Count; i++)
            {
                ComboBoxItem item = new ComboBoxItem();
                item.Content = this.superBlockPagesList.ActiveBlockPage.SettingRanges.fontOptList[idxFontFamily].FontSize[i];
                FontSizeCBox.Items.Add(item);
            }
            FontSizeCBox.SelectedIndex = 0;
            // As with families, the size combo is enabled only when the family offers more than
            // one size.
            if (this.superBlockPagesList.ActiveBlockPage.SettingRanges.fontOptList[idxFontFamily].FontSize.Count > 1)
                FontSizeCBox.IsEnabled = true;
            else
                FontSizeCBox.IsEnabled = false;
            FontSizeCBox.SelectionChanged += cbCBoxSizeSelectionChanged;

            // A style the family does not offer is disabled and dimmed to 0.4 opacity; an
            // available one is enabled at full opacity.
            if (this.superBlockPagesList.ActiveBlockPage.SettingRanges.fontOptList[idxFontFamily].flgBoldAvailable)
            {
                ToggleBoldBtn.IsEnabled = true;
                ToggleBoldBtn.Opacity = 1;
            }
            else
            {
                ToggleBoldBtn.IsEnabled = false;
                ToggleBoldBtn.Opacity = 0.4;
            }
            if (this.superBlockPagesList.ActiveBlockPage.SettingRanges.fontOptList[idxFontFamily].flgItalicAvailable)
            {
                ToggleItalicBtn.IsEnabled = true;
                ToggleItalicBtn.Opacity = 1;
            }
            else
            {
                ToggleItalicBtn.IsEnabled = false;
                ToggleItalicBtn.Opacity = 0.4;
            }
            if (this.superBlockPagesList.ActiveBlockPage.SettingRanges.fontOptList[idxFontFamily].flgUnderscAvailable)
            {
                ToggleUnderscoreBtn.IsEnabled = true;
                ToggleUnderscoreBtn.Opacity = 1;
            }
            else
            {
                ToggleUnderscoreBtn.IsEnabled = false;
                ToggleUnderscoreBtn.Opacity = 0.4;
            }

            // All toggles are cleared through the setters so their Click handlers do not fire.
            SetBoldSelectedSt(false);
            SetItalicSelectedSt(false);
            SetUnderscoreSelectedSt(false);
        }

        /// <summary>
        /// Selects in the family combo the entry whose name equals fontFam exactly; with no match
        /// the selection is cleared to -1.
        /// </summary>
        private void SetFontFamilySt(string fontFam)
        {
            FontFamilyCBox.SelectionChanged -= cbCBoxFamilySelectionChanged;
            for (int i = 0; i < this.superBlockPagesList.ActiveBlockPage.SettingRanges.fontOptList.Count; i++)
            {
                if (this.superBlockPagesList.ActiveBlockPage.SettingRanges.fontOptList[i].FontFamily == fontFam)
                {
                    FontFamilyCBox.SelectedIndex = i;
                    FontFamilyCBox.SelectionChanged += cbCBoxFamilySelectionChanged;
                    return;
                }
            }
            FontFamilyCBox.SelectedIndex = -1;
            FontFamilyCBox.SelectionChanged += cbCBoxFamilySelectionChanged;
        }

        /// <summary>
        /// Selects in the size combo the entry matching fontSize within the current family;
        /// otherwise the selection becomes -1.
        /// </summary>
        private void SetFontSizeSt(double fontSize)
        {
            FontSizeCBox.SelectionChanged -= cbCBoxSizeSelectionChanged;
            // With no family selected, the size list cannot be looked up and the selection goes
            // straight to -1.
            if (FontFamilyCBox.SelectedIndex >= 0) {
                for (int i = 0; i < this.superBlockPagesList.ActiveBlockPage.SettingRanges.fontOptList[FontFamilyCBox.SelectedIndex].FontSize.Count; i++)
                {
                    // The size is truncated to int before comparing, so a size of 10.7 matches a
                    // list entry of 10.
                    if (this.superBlockPagesList.ActiveBlockPage.SettingRanges.fontOptList[FontFamilyCBox.SelectedIndex].FontSize[i] == (int)fontSize)
                    {
                        FontSizeCBox.SelectedIndex = i;
                        FontSizeCBox.SelectionChanged += cbCBoxSizeSelectionChanged;
                        return;
                    }
                }
            }
            FontSizeCBox.SelectedIndex = -1;
            FontSizeCBox.SelectionChanged += cbCBoxSizeSelectionChanged;
        }

        /// <summary>
        /// Sets the bold toggle's checked state while its Click handler is detached, so the text is
        /// not changed.
        /// </summary>
        private void SetBoldSelectedSt(bool st)
        {
            ToggleBoldBtn.Click -= cbBtnBold;
            if (st)
                ToggleBoldBtn.IsChecked = true;
            else
                ToggleBoldBtn.IsChecked = false;
            ToggleBoldBtn.Click += cbBtnBold;
        }

        /// <summary>
        /// Sets the italic toggle's checked state with its Click handler detached.
        /// </summary>
        private void SetItalicSelectedSt(bool st)
        {
            ToggleItalicBtn.Click -= cbBtnItalic;
            if (st)
                ToggleItalicBtn.IsChecked = true;
            else
                ToggleItalicBtn.IsChecked = false;
            ToggleItalicBtn.Click += cbBtnItalic;
        }

        /// <summary>
        /// Sets the underscore toggle's checked state with its Click handler detached.
        /// </summary>
        private void SetUnderscoreSelectedSt(bool st)
        {
            ToggleUnderscoreBtn.Click -= cbBtnUnderscore;
            if (st)
                ToggleUnderscoreBtn.IsChecked = true;
            else
                ToggleUnderscoreBtn.IsChecked = false;
            ToggleUnderscoreBtn.Click += cbBtnUnderscore;
        }

        /// <summary>
        /// Returns the family chosen in the toolbar. A negative selection is reset to the first
        /// entry, which also changes the combo. PrgDef.FontFamily is the fallback when fontOptList
        /// is empty.
        /// </summary>
        private string GetFontFamily()
        {
            if (FontFamilyCBox.SelectedIndex < 0)
                FontFamilyCBox.SelectedIndex = 0;
            if (this.superBlockPagesList.ActiveBlockPage.SettingRanges.fontOptList.Count > 0)
                return this.superBlockPagesList.ActiveBlockPage.SettingRanges.fontOptList[FontFamilyCBox.SelectedIndex].FontFamily;
            else
                return PrgDef.FontFamily;
        }

        #endregion

    }
}
