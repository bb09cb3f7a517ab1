/*
 * Builds and wires the WPF context menus for the editor's surfaces: the empty area of an HMI page
 * canvas, elements on HMI pages, elements on the communications page, panel buttons, LED blocks
 * and LED lines. Each menu is a list of items from CreateNewMenuItem, each with a Click handler,
 * added in display order. The data-object insert submenus come from a recursive walk of a
 * SupportedHMIObjects tree, filtered by page type and by the stereotype dictionary. HMI page
 * element menus come from ObtainMenuContextualOfItemInHMIPage and are reshaped when they open,
 * depending on how many items are selected. The opening and closing handlers share flgContextMenu,
 * menuCont_vie and fe_vie.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;
using Microsoft.Win32;
using System.Windows.Annotations;
using Xceed.Wpf.Toolkit;
using System.Linq;
using Cymemex.Common.TracerScreen;
using Cymemex.Common.CentralError;
using System.Windows.Resources;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.SVG;
using static Cymemex.Common.ResourceLibrary.Constants;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.ICFDataManager.Models;

namespace CYMEMEX.DrameNia.Editor
{
    public partial class EditorConsola// this class is PARTIAL
    {
        #region PUBLIC FUNCTIONS
        
        /// <summary>
        /// Añade el Menú contextual sobre la zona del canvas que NO es ningún objeto
        /// El menú se compondrá de : Cut, Copy, Paste, Select all, Clean all, OrderElements, createDataObjs
        /// </summary>
        /// <param name="drSF"></param>
        /// <param name="subtype"></param>
        public void AddMenuContextual2MenuOnHMIPages(DrawingSurface drSF, string subtype, ContextMenu menuCont)
        {
            // The same ContextMenu instance is attached before any items exist, so the items added
            // below still show because the surface keeps a reference to this object and not to a
            // copy.
            drSF.ContextMenu = menuCont;
            drSF.ContextMenuOpening += new ContextMenuEventHandler(cbCanvasContextMenuOpeningDrPage);
            drSF.ContextMenuClosing += new ContextMenuEventHandler(cbCanvasContextMenuClosing);

            // The five fixed entries (Cut, Copy, Paste, SelectAll, Clean) appear on every page
            // subtype, in the order they are added here.
            MenuItem menuItem = CreateNewMenuItem("Cut", "MenuItemCut", "CutHS.png", drSF);
            menuItem.Click += new RoutedEventHandler(cbBtnCut);
            menuCont.Items.Add(menuItem);

            menuItem = CreateNewMenuItem("Copy", "MenuItemCopy", "CopyHS.png", drSF);
            menuItem.Click += new RoutedEventHandler(cbBtnCopy);
            menuCont.Items.Add(menuItem);

            menuItem = CreateNewMenuItem("Paste", "MenuItemPaste", "PasteHS.png", drSF);
            menuItem.Click += new RoutedEventHandler(PasteOnClickOverCanvas);
            menuCont.Items.Add(menuItem);

            menuItem = CreateNewMenuItem("SelectAll", "MenuItemSelectAll", "SelectAll.png", drSF);
            menuItem.Click += new RoutedEventHandler(SelectAll);
            menuCont.Items.Add(menuItem);

            menuItem = CreateNewMenuItem("Clean", "MenuItemClean", "CleanPage.png", drSF);
            menuItem.Click += new RoutedEventHandler(CleanAll);
            menuCont.Items.Add(menuItem);

            // The subtype string is mapped to the enum once and reused by both switches. GENERAL
            // pages also get OrderElements. LOCAL and INPUTS add nothing here. Any other value is
            // logged as a developer error, but the menu keeps building.
            PageSubType pageSubType = CYMEMEX_HMI.GetPageSubtype(subtype);
            switch (pageSubType)
            {
                case PageSubType.GENERAL:
                    menuItem = CreateNewMenuItem("OrderElements", "MenuItemOrderElements", "OrderSmall.png", drSF);
                    menuItem.Click += new RoutedEventHandler(OrderPageElements);
                    menuCont.Items.Add(menuItem);
                    break;
                case PageSubType.LOCAL:
                case PageSubType.INPUTS:
                    break;
                default:
                    // The error is only logged; the menu is still attached with the entries
                    // already added.
                    CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ERROR,
                        CentralConsoleAndErrorManager.ErrorDetails.User,
                        "AddMenuContextual2MenuOnHMIPages: unhandled type <"+pageSubType.ToString()+">",
                        null);
                    break;
            }

            // The insert submenu is added only when the helper returns true, meaning at least one
            // entry passed the filters. relFWE is null here because the inserted objects are not
            // tied to an existing element.
            MenuItem insertObjs = new MenuItem();
            if (AddDataObjsSubMenu2CanvasContextualMenu(insertObjs,
                         "MenuItemInsertObjs",
                         "AddObject.png",
                         subtype,
                         superBlockPagesList.ActiveBlockPage.GetPageSupHMIObjects(),
                         null))
                menuCont.Items.Add(insertObjs);

            // INPUTS pages get PositionVisibility as the last entry, after the insert submenu. It
            // has an empty second argument and no icon.
            switch (pageSubType)
            {
                case PageSubType.INPUTS:
                    menuItem = CreateNewMenuItem("PositionVisibility", "", null, drSF);
                    menuItem.Click += new RoutedEventHandler(VisualizePositions);
                    menuCont.Items.Add(menuItem);
                    break;
                default:
                    break;
            }
        }
        
        /// <summary>
        /// Añade un submenu al menú contextual que se pasa como parámetro se traduce como añadir un submenu a un context menú del menú Insert Block Object
        /// </summary>
        /// <param name="menuCont"></param>
        /// <param name="menuIconUri"></param>
        /// <param name="pageType"></param>
        /// <param name="objectList"></param>
        /// <returns></returns>
        public bool AddDataObjsSubMenu2CanvasContextualMenu(MenuItem menuCont, 
                                                            string menuTxt,
                                                            string menuIconUri, 
                                                            string pageType, 
                                                            SupportedHMIObjects objectList, 
                                                            FrameworkElement relFWE)
        {
            // The icon is set only when a file name is given. Recursive calls for groups pass
            // null, so nested group submenus have no icon. The name is appended to a pack URI
            // under the resource library's Resources/Images folder.
            if (!String.IsNullOrEmpty(menuIconUri) && menuCont != null)
            {
                Image img = new System.Windows.Controls.Image();
                img.Source = CYMEMEX_HMI_ImgMngr.BitmapFromUri(new Uri("pack://application:,,,/Cymemex.Common.ResourceLibrary;component/Resources/Images/" + menuIconUri));
                img.VerticalAlignment = VerticalAlignment.Center;
                menuCont.Icon = img;
            }

            // A null objectList makes the method return false and leaves menuCont without items.
            // Only the icon may already have been set.
            if (objectList != null)
            {
                if (objectList.hmiArrayElements.Count > 0)
                {
                    MenuItem newMenuItem;

                    // Each element is handled as a leaf HMIDataObjectDef, which becomes a
                    // clickable item or a separator, or as an HMIDataObjectDefGroup, which becomes
                    // a nested submenu. Elements of any other type fall through both checks and
                    // are skipped without a message.
                    for (int j = 0; j < objectList.hmiArrayElements.Count; j++)
                    {
                        // The try sits inside the loop so that one bad entry is logged with its
                        // index j and the remaining entries are still processed.
                        try
                        {
                            if (objectList.hmiArrayElements[j] is HMIDataObjectDef)
                            {
                                HMIDataObjectDef hmiDataObjectDef = objectList.hmiArrayElements[j] as HMIDataObjectDef;

                                // The definition's stereotype must be a key in the ICF stereotype
                                // dictionary. If it is not, the entry is logged and skipped, so an
                                // unknown stereotype never produces a menu item.
                                if (!DataSource.ICF.Stereotypes.StereotypesDictionary.ContainsKey(hmiDataObjectDef.Stereotype))
                                {
                                    CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ERROR,
                                        CentralConsoleAndErrorManager.ErrorDetails.User,
                                        "AddDataObjsSubMenu2CanvasContextualMenu: object <" + hmiDataObjectDef.Stereotype.ToString() + "> not found at Stereotypes",
                                        null);
                                    continue;
                                }

                                // The dictionary value must also be an HMIDataObjectType. The cast
                                // on the Show check below relies on this test having passed.
                                if (!(DataSource.ICF.Stereotypes.StereotypesDictionary[hmiDataObjectDef.Stereotype] is HMIDataObjectType))
                                {
                                    CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ERROR,
                                        CentralConsoleAndErrorManager.ErrorDetails.User,
                                        "AddDataObjsSubMenu2CanvasContextualMenu: object <" + hmiDataObjectDef.Stereotype.ToString() + "> is not HMIDataObjectType",
                                        null);
                                    continue;
                                }
                                
                                // The Show flag is ignored for the stereotype "tDummy" (compared
                                // case-insensitively). Such entries stay in the menu even when
                                // Show is false. Every other stereotype with Show false is
                                // skipped.
                                if (String.Compare(hmiDataObjectDef.Stereotype, "tDummy", true) != 0)
                                    if (!(DataSource.ICF.Stereotypes.StereotypesDictionary[hmiDataObjectDef.Stereotype] as HMIDataObjectType).Show)
                                        continue;

                                // The entry must pass both page tests for pageType: the
                                // include/exclude page lists and the visibility rule. If either
                                // fails, the entry is skipped.
                                if (!Cymemex.Common.ICFDataManager.Operators.HMIDataObjMngr.TestIncludePage(hmiDataObjectDef.exludePages,
                                                                                                        hmiDataObjectDef.onPages,
                                                                                                        pageType)
                                    ||
                                    !Cymemex.Common.ICFDataManager.Operators.HMIDataObjMngr.TestVisibleOnPage(hmiDataObjectDef.visibility,
                                                                                                            pageType))
                                    continue;

                                // A definition named "MenuSeparator" (any case) becomes a
                                // separator instead of an item. It is checked after the stereotype
                                // and page tests, so a separator must also have a known, shown
                                // stereotype and be allowed on this page.
                                if (String.Compare("MenuSeparator", hmiDataObjectDef.Name, true) == 0)
                                {
                                    menuCont.Items.Add(CreateMenuSeparator());
                                    continue;
                                }

                                // The definition is stored in Tag so that cbCreateDataObjElement
                                // can read which object type was chosen from the clicked item.
                                newMenuItem = CreateNewMenuItem(hmiDataObjectDef.Name, hmiDataObjectDef._desc, "", relFWE);
                                newMenuItem.Click += new RoutedEventHandler(cbCreateDataObjElement);
                                newMenuItem.Tag = hmiDataObjectDef;
                                
                                if (!String.IsNullOrEmpty(hmiDataObjectDef.Tooltip))
                                {
                                    // The tooltip text is resolved through the translation
                                    // converter binding. The shared field mybinding is overwritten
                                    // on each use, and the binding is applied right away.
                                    mybinding = Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.CreateBinding(hmiDataObjectDef.Tooltip);
                                    newMenuItem.SetBinding(MenuItem.ToolTipProperty, mybinding);
                                }

                                menuCont.Items.Add(newMenuItem);
                                continue;
                            }

                            // A group goes through the same page include and visibility tests as a
                            // leaf. If it fails, its whole subtree is skipped without being
                            // visited.
                            if (objectList.hmiArrayElements[j] is HMIDataObjectDefGroup)
                            {
                                HMIDataObjectDefGroup group = objectList.hmiArrayElements[j] as HMIDataObjectDefGroup;

                                if (!Cymemex.Common.ICFDataManager.Operators.HMIDataObjMngr.TestIncludePage(group.exludePages,
                                                                                                        group.onPages,
                                                                                                        pageType)
                                    ||
                                    !Cymemex.Common.ICFDataManager.Operators.HMIDataObjMngr.TestVisibleOnPage(group.visibility,
                                                                                                            pageType))
                                    continue;

                                // The recursion uses the group itself as the object list and
                                // group._desc as header text. The nested submenu is added only
                                // when the recursion returns true, so a group whose children were
                                // all filtered out does not appear.
                                MenuItem newMenuList = new MenuItem();
                                if (AddDataObjsSubMenu2CanvasContextualMenu(newMenuList,
                                                                            group._desc,
                                                                            null,
                                                                            pageType,
                                                                            group,
                                                                            relFWE))
                                    menuCont.Items.Add(newMenuList);

                                continue;
                            }
                        }
                        catch (Exception err)
                        {
                            CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ERROR,
                                CentralConsoleAndErrorManager.ErrorDetails.User,
                                "AddDataObjsSubMenu2CanvasContextualMenu exception <"+err.Message + "> j=" + j.ToString(),
                                null);
                        }
                    }
                }

                // The header and font are applied only when something was added. The count
                // includes separators, so a submenu that holds only separators still counts as
                // non-empty and returns true.
                if(menuCont.Items.Count > 0)
                {
                    // Any "trl:" prefix is removed from menuTxt before the translation lookup. For
                    // example, "trl:MenuItemInsertObjs" is looked up as "MenuItemInsertObjs".
                    mybinding = Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.CreateBinding(menuTxt.Replace("trl:",""));
                    menuCont.SetBinding(MenuItem.HeaderProperty, mybinding);
                    menuCont.Foreground = PrgDef.menuItemBrushFont;
                    menuCont.FontFamily = new FontFamily(PrgDef.menuFontItemFamily);
                    menuCont.FontSize = PrgDef.menuItemFontSize;
                    menuCont.VerticalAlignment = VerticalAlignment.Center;

                    return true;
                }
            }

            // False means the caller should not add menuCont: either objectList was null or
            // nothing survived the filters.
            return false;
        }

        /// <summary>
        /// Añade a una ventana HMI el menú contextual sobre sus objetos
        /// </summary>
        /// <param name="fwelem"></param>
        /// <param name="creaMenuContextual"></param>
        public void AddMenuContextual2ItemAtHMIPage(FrameworkElement fwelem, bool creaMenuContextual = false)
        {
            TracerScreen.WriteLineTime(String.Format("++++++AddMenuContextual2Item()"));

            // Rulers, and elements whose Tag is not an ElemDibujo, get no handlers. This method
            // only hooks the opening and closing events; it does not assign a ContextMenu.
            if (CYMEMEX_Misc.IsRuler(fwelem)) return;
            if (fwelem.Tag is ElemDibujo == false) return;

            fwelem.ContextMenuOpening += new ContextMenuEventHandler(cbElemContextMenuOpeningAtHMIPage);
            fwelem.ContextMenuClosing += new ContextMenuEventHandler(cbElemContextMenuClosingAtHMIPage);

            TracerScreen.WriteLineTime(String.Format("-----AddMenuContextual2Item()"));
        }

        public void cbElemContextMenuOpeningAtHMIPage(object sender, ContextMenuEventArgs e)
        {
            TracerScreen.WriteLine(String.Format("cbElemContextMenuOpeningAtHMIPage EVENT"));

            // The flag stays true while an element's menu is open.
            // cbElemContextMenuClosingAtHMIPage sets it back to false.
            flgContextMenu = true;

            /// aquí se controlarían si el elemento es un Glifo o si es un Dibujo, porque cada uno debe de coser distinto
            FrameworkElement fwelem = sender as FrameworkElement;

            // When the right-click lands on a Glifo and exactly one item is selected, processing
            // moves to the element reached through glifo.e_d.elem. That element's menu is then
            // adjusted instead of the glyph's.
            if (fwelem.Tag is Glifo  &&  GetNumberOfSelectedItems() == 1)
            {
                Glifo glifo = fwelem.Tag as Glifo;
                fwelem = glifo.e_d.elem;
            }

            // The sender-free overload below does the real work, so it can run against the
            // redirected element.
            cbElemContextMenuOpeningAtHMIPage(fwelem);
        }

        /// <summary>
        /// Opciones de menú que aparecen al clicar botón derecho sobre un elemento no pulsador de un canvas HMI
        /// </summary>
        /// <param name="fwelem"></param>
        private void cbElemContextMenuOpeningAtHMIPage(FrameworkElement fwelem)
        {  
            TracerScreen.WriteLine("cbElemContextMenuOpeningAtHMIPage EVENT GEMENLO");
            
            // The whole body is wrapped in a catch that swallows every exception. If anything
            // throws (for example, fwelem.ContextMenu being null), the menu opens as it was.
            try
            {
                TracerScreen.WriteLine("1-elem.Height={0}, elem.Width={1}", fwelem.Height, fwelem.Width);
                TracerScreen.WriteLine("elem.ContextMenu.Items.Count={0}", fwelem.ContextMenu.Items.Count);
                for (int i = 0; i < fwelem.ContextMenu.Items.Count; i++)
                {
                    TracerScreen.WriteLine("\telem.ContextMenu.Items[{0}].Name={1}", i, (fwelem.ContextMenu.Items[i] as MenuItem).Name);
                }
                int n_elems_sel = GetNumberOfSelectedItems();
                TracerScreen.WriteLine("n_elems_sel={0}", n_elems_sel);
                // With exactly one selected item, the element's own menu is kept. Entries whose
                // action is not currently possible are dimmed to opacity 0.4. This only changes
                // how they look; they stay in the menu with their Click handlers.
                if (n_elems_sel == 1)
                {
                    ContextMenu elemContextMenu = fwelem.ContextMenu;
                    bool isZOrderEnabled = IsZOrderingEnabled();

                    for (int i = 0; i < elemContextMenu.Items.Count; i++)
                    {

                        // Items are matched by their Name property. A Name that matches none of
                        // the listed strings is left untouched.
                        MenuItem item = elemContextMenu.Items[i] as MenuItem;

                        if (item.Name == "Cut" && !IsCutEnable()) item.Opacity = 0.4;
                        if (item.Name == "Copy" && !IsCopyEnable()) item.Opacity = 0.4;
                        if (item.Name == "Delete" && !IsDeleteEnable()) item.Opacity = 0.4;
                        // Both Z-order entries follow a single IsZOrderingEnabled result, read
                        // once before the loop.
                        if (item.Name == "SendToBack" && !isZOrderEnabled) item.Opacity = 0.4;
                        if (item.Name == "BringToFront" && !isZOrderEnabled) item.Opacity = 0.4;

                        TracerScreen.WriteLine("MenuItem.Name={0}", item.Name);
                        // The Group entry is shown only for two or more selected items. Inside
                        // this one-selection branch the count just read was 1, so Group is hidden
                        // here.
                        if (String.Compare(item.Name, "Group", true) == 0)
                            CYMEMEX_Utils.SetMenuItemVisibilyToState(item, (GetNumberOfSelectedItems() >= 2));
                    }

                    // The return skips the multi-selection branch below.
                    return;
                }
                else
                {
                    // This branch covers zero or several selected items. It runs only while
                    // menuCont_vie is null. The element's current menu is saved in menuCont_vie
                    // and the element in fe_vie, and a reduced menu replaces it. While
                    // menuCont_vie stays non-null, later openings leave the menu unchanged.
                    if (menuCont_vie == null)
                    {
                        ContextMenu newContextMenu = new ContextMenu();

                        menuCont_vie = fwelem.ContextMenu;
                        fe_vie = fwelem;
                        TracerScreen.WriteLine("1-menuCont_vie.Items.Count={0}", menuCont_vie.Items.Count);

                        // The new menu is assigned before its items are filled. It is the same
                        // object, so the items added below appear in it.
                        fwelem.ContextMenu = newContextMenu;
                        newContextMenu.Visibility = Visibility.Visible;

                        // Unlike the single-selection branch, a disabled action here gets no Click
                        // handler at all, besides being dimmed to 0.4. Enabled actions get the
                        // handler and full opacity.
                        MenuItem newMenuItem = CreateNewMenuItem("Cut", "MenuItemCut", "CutHS.png", fwelem);
                        bool isCutEnable = IsCutEnable();
                        newMenuItem.Visibility = Visibility.Visible;
                        if (isCutEnable)
                        {
                            newMenuItem.Click += new RoutedEventHandler(cbBtnCut);
                            newMenuItem.Opacity = 1.0;
                        }
                        else  newMenuItem.Opacity = 0.4;
                        newContextMenu.Items.Add(newMenuItem);

                        newMenuItem = CreateNewMenuItem("Copy", "MenuItemCopy", "CopyHS.png", fwelem);
                        bool isCopyEnable = IsCopyEnable();
                        newMenuItem.Visibility = Visibility.Visible;
                        if (isCopyEnable)
                        {
                            newMenuItem.Click += new RoutedEventHandler(cbBtnCopy);
                            newMenuItem.Opacity = 1.0;
                        }
                        else  newMenuItem.Opacity = 0.4;
                        newContextMenu.Items.Add(newMenuItem);

                        // Delete follows the same rule as Cut and Copy: IsDeleteEnable decides
                        // whether the handler is attached.
                        newMenuItem = CreateNewMenuItem("Delete", "MenuItemDelete", "DeletePageSmall.png", fwelem);
                        bool isDeleteEnable = IsDeleteEnable();
                        newMenuItem.Visibility = Visibility.Visible;
                        if (isDeleteEnable)
                        {
                            newMenuItem.Click += new RoutedEventHandler(cbBtnDelete);
                            newMenuItem.Opacity = 1.0;
                        }
                        else newMenuItem.Opacity = 0.4;
                        newContextMenu.Items.Add(newMenuItem);

                        // Properties is always enabled. It opens the common-properties editing for
                        // the several selected elements.
                        newMenuItem = CreateNewMenuItem("Properties", "MenuItemEditCommonProperties", "Properties.png", fwelem);
                        newMenuItem.Click += new RoutedEventHandler(CommonPropertiesOnClickSeveralElements);
                        newMenuItem.Visibility = Visibility.Visible;
                        newContextMenu.Items.Add(newMenuItem);

                        TracerScreen.WriteLine("11-menuCont_vie.Items.Count={0}", menuCont_vie.Items.Count);

                    }
                }
            }
            catch (Exception)
            {
            }
            
        }

        public void cbElemContextMenuClosingAtHMIPage(object sender, ContextMenuEventArgs e)
        {
            TracerScreen.WriteLine(String.Format("------------------------------cbElemContextMenuClosingAtHMIPage()"));
            
            // Clears the flag that was set on opening. Nothing here restores a menu saved in
            // menuCont_vie.
            flgContextMenu = false;
        }

        /// <summary>
        /// Genera el menú contextual que se añadirá sobre los elementos de las páginas HMI en general
        /// </summary>
        /// <param name="fwelem"></param>
        public ContextMenu ObtainMenuContextualOfItemInHMIPage(FrameworkElement fwelem)
        {
             // Without a page definition for the active page, the method returns null instead of a
             // menu.
             ScreenDef hmiScreen = GetActivePage().ObtenPageDef();

            if (hmiScreen == null)
                return null;

            // SendToBack and BringToFront are offered only when the page has a ZAxisDef and it is
            // enabled.
            bool listBottom = hmiScreen.ZAxisDef != null && hmiScreen.ZAxisDef.IsEnabled;
            bool groupOption = false;

            MenuItem newMenuItem;
            ContextMenu elemContextMenu = new ContextMenu();
           
            // Cut, Copy and Delete come first on every element menu built here, followed by the
            // optional Z-order entries and then Position.
            newMenuItem = CreateNewMenuItem("Cut", "MenuItemCut", "CutHS.png", fwelem);
            newMenuItem.Click += new RoutedEventHandler(cbBtnCut);
            elemContextMenu.Items.Add(newMenuItem);

            newMenuItem = CreateNewMenuItem("Copy", "MenuItemCopy", "CopyHS.png", fwelem);
            newMenuItem.Click += new RoutedEventHandler(cbBtnCopy);
            elemContextMenu.Items.Add(newMenuItem);

            newMenuItem = CreateNewMenuItem("Delete", "MenuItemDelete", "DeletePageSmall.png", fwelem);
            newMenuItem.Click += new RoutedEventHandler(cbBtnDelete);
            elemContextMenu.Items.Add(newMenuItem);

            if (listBottom)
            {
                newMenuItem = CreateNewMenuItem("SendToBack", "DrawingSendToBack", "SendToBack.png", fwelem);
                newMenuItem.Click += new RoutedEventHandler(Send2BackThisElement);
                elemContextMenu.Items.Add(newMenuItem);

                newMenuItem = CreateNewMenuItem("BringToFront", "DrawingBringToFront", "BringToFront.png", fwelem);
                newMenuItem.Click += new RoutedEventHandler(Bring2FrontThisElement);
                elemContextMenu.Items.Add(newMenuItem);
            }

            if (groupOption)
            {
                newMenuItem = CreateNewMenuItem("Group", "DrawingDoGroup", "Group.png", fwelem);
                newMenuItem.Click += new RoutedEventHandler(cbMCGroupSelectedItems);
                elemContextMenu.Items.Add(newMenuItem);

                if (GestionDibujos.EsDeTipo(fwelem, Tool.LCGROUP) ||
                    GestionDibujos.EsDeTipo(fwelem, Tool.GROUP))
                {
                    newMenuItem = CreateNewMenuItem("Ungroup", "DrawingUngroup", "Ungroup.png", fwelem);
                    newMenuItem.Click += new RoutedEventHandler(cbMCUnGroupSelectedItems);
                    elemContextMenu.Items.Add(newMenuItem);
                }
            }

            // Position is added for every element. It opens the ID and position view for this
            // element.
            newMenuItem = CreateNewMenuItem("Position", "DrawingSizePosition", "Properties.png", fwelem);
            newMenuItem.Click += new RoutedEventHandler(IDAndPositionOfThisElement);
            elemContextMenu.Items.Add(newMenuItem);

            // Position-visibility options are added for data objects that have a positionConf and
            // are not buttons. They appear when the home container has no supported-object list,
            // or when the object's stereotype is allowed and visible on both the "SLD" and the
            // "Position" page types.
            if (GestionDibujos.IsDataObject(fwelem))
                if ((fwelem.Tag as ElemDibujo).positionConf != null &&
                    !GestionDibujos.EsDeTipo(fwelem, Tool.BUTTON))
                {
                    // The supported objects are taken from the element's parent DrawingSurface
                    // through its page and tab to the home pages container. The element must be a
                    // direct child of a DrawingSurface for this cast to succeed.
                    SupportedHMIObjects sh = (fwelem.Parent as DrawingSurface).drPage.parentTabPage.homePagesContainer.GetPageSupHMIObjects();

                    if (sh == null ||
                        (HMIDataObjMngr.IsStereotypeAllowedAndVisible(sh, GestionDibujos.GetDataObject(fwelem).Stereotype, "SLD") &&
                        HMIDataObjMngr.IsStereotypeAllowedAndVisible(sh, GestionDibujos.GetDataObject(fwelem).Stereotype, "Position")))
                         AddPositionVisibilityOptionsMenuItem(elemContextMenu, fwelem);
                }

            // Only plain drawings (not data objects, buttons or groups) get the Link2DataObject
            // submenu. It is filtered with the page type "element" and passes fwelem as relFWE, so
            // the created items refer to this element.
            if (!GestionDibujos.IsDataObject(fwelem) &&
                !GestionDibujos.EsDeTipo(fwelem, Tool.BUTTON) &&
                !GestionDibujos.EsDeTipo(fwelem, Tool.GROUP))
            {
                MenuItem link2DataObject = new MenuItem();
                if (AddDataObjsSubMenu2CanvasContextualMenu(link2DataObject,
                         "Link2DataObject",
                         null,
                         "element",
                         superBlockPagesList.ActiveBlockPage.GetPageSupHMIObjects(),
                         fwelem))
                    elemContextMenu.Items.Add(link2DataObject);
            }

            /// Si el elemento es un botón pulsador, se ofrecerá la opción para asociar la posición que activa
            if (GestionDibujos.EsDeTipo(fwelem, Tool.BUTTON))
                if (GestionDibujos.EsBotonDeTipo(fwelem, BotonPasoA.PASOA))
                    AddPositionSubMenu2MenuItem(elemContextMenu, fwelem);
            
            // The page-options submenu needs the element to sit directly on a DrawingSurface that
            // has a drPage, because its entries read that page's flags and subtype.
            if (fwelem.Parent != null &&
                fwelem.Parent is DrawingSurface &&
                (fwelem.Parent as DrawingSurface).drPage != null)
            {
                // The submenu is added to the menu before it is filled. It is the same object, so
                // the items added afterwards still appear.
                MenuItem menuItem2addMoreMItems = new MenuItem();
                elemContextMenu.Items.Add(menuItem2addMoreMItems);

                // It is named "newItems" and handles RequestBringIntoView through
                // genMenu_RequestBringIntoView.
                menuItem2addMoreMItems.Name = "newItems";
                menuItem2addMoreMItems.RequestBringIntoView += new RequestBringIntoViewEventHandler(genMenu_RequestBringIntoView);

                // The header text comes from a translation binding for the key "MenuPageOptions",
                // using the same font settings as the insert submenus.
                mybinding = Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.CreateBinding("MenuPageOptions");
                menuItem2addMoreMItems.SetBinding(MenuItem.HeaderProperty, mybinding);
                menuItem2addMoreMItems.Foreground = PrgDef.menuItemBrushFont;
                menuItem2addMoreMItems.FontFamily = new FontFamily(PrgDef.menuFontItemFamily);
                menuItem2addMoreMItems.FontSize = PrgDef.menuItemFontSize;
                menuItem2addMoreMItems.VerticalAlignment = VerticalAlignment.Center;


                newMenuItem = CreateNewMenuItem("SelectAll", "MenuItemSelectAll", "SelectAll.png", fwelem);
                newMenuItem.Click += new RoutedEventHandler(SelectAll);
                menuItem2addMoreMItems.Items.Add(newMenuItem);


                newMenuItem = CreateNewMenuItem("Clean", "MenuItemClean", "CleanPage.png", fwelem);
                newMenuItem.Click += new RoutedEventHandler(CleanAll);
                menuItem2addMoreMItems.Items.Add(newMenuItem);

                // OrderElements is left out on SLD and Position pages.
                if (!(fwelem.Parent as DrawingSurface).drPage.isSLD &&
                    !(fwelem.Parent as DrawingSurface).drPage.isPosition)
                {
                    newMenuItem = CreateNewMenuItem("OrderElements", "MenuItemOrderElements", "OrderSmall.png", fwelem);
                    newMenuItem.Click += new RoutedEventHandler(OrderPageElements);
                    menuItem2addMoreMItems.Items.Add(newMenuItem);
                }


                // The insert submenu here is filtered by the parent page's pageSubType, not by the
                // "element" type used for Link2DataObject. relFWE is null, as on the empty-canvas
                // menu.
                MenuItem insertObjs = new MenuItem();
                if (AddDataObjsSubMenu2CanvasContextualMenu(insertObjs,
                         "MenuItemInsertObjs",
                         "AddObject.png",
                         (fwelem.Parent as DrawingSurface).drPage.pageSubType,
                         superBlockPagesList.ActiveBlockPage.GetPageSupHMIObjects(),
                         null))
                    menuItem2addMoreMItems.Items.Add(insertObjs);

                // SLD pages also get PositionVisibility inside the page-options submenu.
                if ((fwelem.Parent as DrawingSurface).drPage.isSLD)
                {
                    newMenuItem = CreateNewMenuItem("PositionVisibility", "kk", null, fwelem);
                    newMenuItem.Click += new RoutedEventHandler(VisualizePositions);
                    menuItem2addMoreMItems.Items.Add(newMenuItem);
                }
            }

            // The menu is returned to the caller and is not attached to fwelem here.
            return elemContextMenu;
        }
        #endregion PUBLIC FUNCTIONS
    
    
        /// <summary>
        /// Añade el Menu contextual a los elementos de la pestaña Communication
        /// </summary>
        /// <param name="fwelem"></param>
        public void AddMenuContextual2ItemAtCommsPage(FrameworkElement fwelem)
        {
            // The same guard as on HMI pages applies. Here the menu is assigned directly and no
            // opening or closing handlers are hooked, so flgContextMenu is not changed by these
            // menus.
            if (CYMEMEX_Misc.IsRuler(fwelem)) return;
            if (fwelem.Tag is ElemDibujo == false) return;
            
            MenuItem newMenuItem;
            ContextMenu elemContextMenu = new ContextMenu();
            fwelem.ContextMenu = elemContextMenu;

            // The communications page offers only Delete (through its own comms-page handler) and
            // the two Z-order actions, with no condition on the page definition.
            newMenuItem = CreateNewMenuItem("Delete", "MenuItemDelete", "DeletePageSmall.png", fwelem);  //make new menuItem.
            newMenuItem.Click += new RoutedEventHandler(DeleteOnClickThisElementOnCommsPage);
            elemContextMenu.Items.Add(newMenuItem);
            
            newMenuItem = CreateNewMenuItem("SendToBack", "DrawingSendToBack", "SendToBack.png", fwelem);
            newMenuItem.Click += new RoutedEventHandler(Send2BackThisElement);
            elemContextMenu.Items.Add(newMenuItem);

            newMenuItem = CreateNewMenuItem("BringToFront", "DrawingBringToFront", "BringToFront.png", fwelem);
            newMenuItem.Click += new RoutedEventHandler(Bring2FrontThisElement);
            elemContextMenu.Items.Add(newMenuItem);
        }
        
        /// <summary>
        /// Añade el menu contextual al objeto del panel de Buttons 
        /// </summary>
        /// <param name="fwelem"></param>
        public void AddMenuContextual2PanelButton(FrameworkElement fwelem)
        {
            // A panel button gets a fixed six-entry menu (edit LEDs, Cut, Copy, RemapSignals,
            // Paste, Delete), each with its own button handler. The button-specific opening and
            // closing handlers are hooked before the items are added.
            MenuItem newMenuItem;
            ContextMenu elemContextMenu = new ContextMenu();
            fwelem.ContextMenu = elemContextMenu;
            fwelem.ContextMenuClosing += new ContextMenuEventHandler(cbContextThisButtonMenuClosing);
            fwelem.ContextMenuOpening += new ContextMenuEventHandler(cbContextThisButtonMenuOpening);

            // This first entry edits the LED page tied to this button and has no icon.
            newMenuItem = CreateNewMenuItem("NewDocumentHS", "MenuEditLedsPage", null, fwelem);  //make new menuItem.
            newMenuItem.Click += new RoutedEventHandler(EditLedsOnClickThisButton);
            elemContextMenu.Items.Add(newMenuItem);

            newMenuItem = CreateNewMenuItem("Cut", "MenuItemCut", "CutHS.png", fwelem);
            newMenuItem.Click += new RoutedEventHandler(CutOnClickThisButton);
            elemContextMenu.Items.Add(newMenuItem);

            newMenuItem = CreateNewMenuItem("Copy", "MenuItemCopy", "CopyHS.png", fwelem);
            newMenuItem.Click += new RoutedEventHandler(CopyOnClickThisButton);  
            elemContextMenu.Items.Add(newMenuItem);

            newMenuItem = CreateNewMenuItem("RemapSignals", "MenuItemRemapSignals", null, fwelem);
            newMenuItem.Click += new RoutedEventHandler(RemapSignalsOnClickThisButton);
            elemContextMenu.Items.Add(newMenuItem);

            newMenuItem = CreateNewMenuItem("Paste", "MenuItemPaste", "PasteHS.png", fwelem);
            newMenuItem.Click += new RoutedEventHandler(PasteOnClickThisButton);
            elemContextMenu.Items.Add(newMenuItem);
            
            newMenuItem = CreateNewMenuItem("Delete", "MenuItemDelete", "DeletePageSmall.png", fwelem);
            newMenuItem.Click += new RoutedEventHandler(DeleteOnClickThisButton);
            elemContextMenu.Items.Add(newMenuItem);
        }
        
        /// <summary>
        /// Añade el menu contextual al bloque de leds del panel
        /// </summary>
        /// <param name="fwelem"></param>
        public void AddMenuContextual2LedsBlock(FrameworkElement fwelem)
        {
            // The LED block menu acts on the block's content: Cut, Copy and Paste of the content,
            // with Delete emptying it. Only an opening handler is hooked.
            MenuItem newMenuItem;
            ContextMenu elemContextMenu = new ContextMenu();
            fwelem.ContextMenu = elemContextMenu;
            fwelem.ContextMenuOpening += new ContextMenuEventHandler(cbContextThisLedBlockMenuOpening);

            newMenuItem = CreateNewMenuItem("Cut", "MenuItemCutContent", "CutHS.png", fwelem);
            newMenuItem.Click += new RoutedEventHandler(CutLedBlockContent);
            elemContextMenu.Items.Add(newMenuItem);

            newMenuItem = CreateNewMenuItem("Copy", "MenuItemCopyContent", "CopyHS.png", fwelem);
            newMenuItem.Click += new RoutedEventHandler(CopyLedBlockContent);
            elemContextMenu.Items.Add(newMenuItem);

            newMenuItem = CreateNewMenuItem("Paste", "MenuItemPasteContent", "PasteHS.png", fwelem);  //make new menuItem.
            newMenuItem.Click += new RoutedEventHandler(PasteLedBlockContent);
            elemContextMenu.Items.Add(newMenuItem);
            
            newMenuItem = CreateNewMenuItem("Delete", "MenuItemDeleteContent", "DeletePageSmall.png", fwelem);
            newMenuItem.Click += new RoutedEventHandler(EmptyLedBlockContent);
            elemContextMenu.Items.Add(newMenuItem);
        }
       
        /// <summary>
        /// Añade el menú contextual a cada linea de leds, en el panel
        /// </summary>
        /// <param name="fwelem"></param>
        public void AddMenuContextual2LedLine(FrameworkElement fwelem)
        {
            // Each LED line gets its own menu, with opening and closing handlers. Its Delete entry
            // removes the line from its block rather than emptying it.
            MenuItem newMenuItem;
            ContextMenu elemContextMenu = new ContextMenu();
            fwelem.ContextMenu = elemContextMenu;

            fwelem.ContextMenuOpening += new ContextMenuEventHandler(cbContextThisLedLineMenuOpening);
            fwelem.ContextMenuClosing += new ContextMenuEventHandler(cbContextThisLedLineMenuClosing);

            newMenuItem = CreateNewMenuItem("Cut", "MenuItemCutLed", "CutHS.png", fwelem);
            newMenuItem.Click += new RoutedEventHandler(CutOnClickThisLedLine);
            elemContextMenu.Items.Add(newMenuItem);

            newMenuItem = CreateNewMenuItem("Copy", "MenuItemCopyLed", "CopyHS.png", fwelem);
            newMenuItem.Click += new RoutedEventHandler(CopyOnClickThisLedLine);
            elemContextMenu.Items.Add(newMenuItem);

            newMenuItem = CreateNewMenuItem("Paste", "MenuItemPasteLed", "PasteHS.png", fwelem);  //make new menuItem.
            newMenuItem.Click += new RoutedEventHandler(PasteOnClickThisLedLine);
            elemContextMenu.Items.Add(newMenuItem);

            newMenuItem = CreateNewMenuItem("Delete", "MenuItemDeleteLed", "DeletePageSmall.png", fwelem);
            newMenuItem.Click += new RoutedEventHandler(RemoveLedLineFromBlock);
            elemContextMenu.Items.Add(newMenuItem);
        }
    }
}
