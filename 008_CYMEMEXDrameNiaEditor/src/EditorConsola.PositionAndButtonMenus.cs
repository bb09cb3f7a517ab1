/*
 * Builds and refreshes the context menus of the drawing editor and handles their clicks. The Add
 * methods attach position and visibility submenus to elements whose Tag is an ElemDibujo. Loaded
 * handlers later set check marks and headers from the element's current state. The opening
 * handlers for LedBlock, LedLine, PassButton2Page and the drawing surface first reset the
 * selection group so the clicked element is the one selected, then enable, disable, show or
 * relabel items by their Name. The LedLine handlers raise and clear IsLedLineSelected on the home
 * led block to keep the block's handler from acting while the line menu is up, and the canvas
 * handlers keep flgContextMenu, menuCont_vie and fe_vie. Monochrome pages can also be reordered on
 * the canvas by element kind and size.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using Cymemex.Common.ICFDataManager;
using System.Windows;
using System.Windows.Media;
using Cymemex.Common.ResourceLibrary.Translation;
using System.Windows.Controls.Primitives;
using Cymemex.Common.ICFDataManager.Models;
using System.Linq;
using static Cymemex.Common.ResourceLibrary.Constants;
using Cymemex.Common.ResourceLibrary.Translation;
using Cymemex.Common.Infrastructure;
using System.Windows.Documents;
using Microsoft.Practices.Unity;
using Cymemex.Common.TracerScreen;

namespace CYMEMEX.DrameNia.Editor
{
    public partial class EditorConsola : System.Windows.Controls.UserControl
    {
        #region FUNCIONES_INCLUIDAS
        #region MENU_DEPENDIENTE_DE_ELEMENTO_SELECCIONADO
        /// <summary>
        /// Does nothing unless the element's Tag is an ElemDibujo. Otherwise it appends one parent
        /// item with six children, and each child carries that same ElemDibujo in its Tag so its
        /// Click handler can reach the element. The parent header is bound through
        /// UITextLookupConverter rather than set as fixed text.
        /// </summary>
        public void AddPositionSubMenu2MenuItem(ContextMenu menuCont, FrameworkElement fwelem)
        {
            if (fwelem.Tag is ElemDibujo)
            {
                ElemDibujo tg_elem = (fwelem.Tag as ElemDibujo);
                
                System.Windows.Controls.MenuItem mnu_t = new System.Windows.Controls.MenuItem();
                mybinding = UITextLookupConverter.CreateBinding("MenuItemPosition");
                mnu_t.SetBinding(MenuItem.HeaderProperty, mybinding);
                mnu_t.Foreground = PrgDef.menuItemBrushFont;
                mnu_t.FontFamily = new System.Windows.Media.FontFamily(PrgDef.menuFontItemFamily);
                mnu_t.FontSize = PrgDef.menuItemFontSize;
                mnu_t.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                // Runs each time the submenu is loaded, so the visibility child's header reflects
                // the hidden state of the page at that moment, not at build time.
                mnu_t.Loaded += subMenuVisibility_Loaded;

                System.Windows.Controls.MenuItem mnu_i = CreateNewMenuItem("MarkPosition", "MarkPositionVisibleElems", null, fwelem);
                mnu_i.Tag = tg_elem;
                mnu_i.Click += SelectPositionOfThisElement;
                mnu_t.Items.Add(mnu_i);

                mnu_i = CreateNewMenuItem("DeletePosition", "DeletePositionRef", null, fwelem);
                mnu_i.Tag = tg_elem;
                mnu_i.Click += DeletePositionLinkOfThisElement;
                mnu_t.Items.Add(mnu_i);

                mnu_i = CreateNewMenuItem("DeletePosition", "DeletePosition", null, fwelem);
                mnu_i.Tag = tg_elem;
                mnu_i.Click += DeletePositionOfThisElement;
                mnu_t.Items.Add(mnu_i);

                mnu_i = CreateNewMenuItem("ClonePosition", "ClonePosition", null, fwelem);
                mnu_i.Tag = tg_elem;
                mnu_i.Click += CloneThisPosition;
                mnu_t.Items.Add(mnu_i);

                mnu_i = CreateNewMenuItem("EditPosition", "EditPosition", null, fwelem);
                mnu_i.Tag = tg_elem;
                mnu_i.Click += EditPositionOfThisElement;
                mnu_t.Items.Add(mnu_i);

                // subMenuVisibility_Loaded finds this child by the Name "PositionVisibility" and
                // overwrites its header, so the string passed here has to stay in step with that
                // lookup.
                mnu_i = CreateNewMenuItem("PositionVisibility", "", null, fwelem);
                mnu_i.Tag = tg_elem;
                mnu_i.Click += VisualizePositions;
                mnu_t.Items.Add(mnu_i);

                menuCont.Items.Add(mnu_t);
            }
        }

        /// <summary>
        /// Walks the children of the position submenu, casting each to MenuItem, and relabels the
        /// first one named "PositionVisibility", then stops.
        /// </summary>
        void subMenuVisibility_Loaded(object sender, RoutedEventArgs e)
        {
            MenuItem mnu_t = sender as MenuItem;

            for (int i = 0; i < mnu_t.Items.Count; i++)
            {
                // The comparison is case-sensitive here, whereas most of the canvas handler's
                // comparisons ignore case.
                if (String.Compare((mnu_t.Items[i] as MenuItem).Name, "PositionVisibility") == 0)
                {
                    // When the active page has any hidden position the item offers to show
                    // everything again; otherwise it offers to show only this position.
                    if (DrawingPageMngr.IsAnyPositionHidden(GetActivePage()))
                        (mnu_t.Items[i] as System.Windows.Controls.MenuItem).Header = Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("VisualizeAllObjects");
                    else
                        (mnu_t.Items[i] as System.Windows.Controls.MenuItem).Header = Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("VisualizeOnlyThisPosition");
                    break;
                }
            }
        }

        /// <summary>
        /// Adds the visibility submenu only when the element has a positionConf. Its two checkable
        /// children get their check marks from that configuration later, in
        /// cbVisibilitySubMenuLoaded, not here.
        /// </summary>
        public void AddPositionVisibilityOptionsMenuItem(ContextMenu menuCont, FrameworkElement fwelem)
        {
            System.Windows.Controls.MenuItem mnu_t = new System.Windows.Controls.MenuItem();
            System.Windows.Controls.MenuItem mnu_i;
            // The caller must pass an element whose Tag is an ElemDibujo, because positionConf is
            // read without a type check.
            ElemDibujo elem = fwelem.Tag as ElemDibujo;
            
            if (elem.positionConf != null)
            {
                mybinding = UITextLookupConverter.CreateBinding("ElementVisibility");
                mnu_t.SetBinding(MenuItem.HeaderProperty, mybinding);
                mnu_t.Foreground = PrgDef.menuItemBrushFont;
                mnu_t.FontFamily = new System.Windows.Media.FontFamily(PrgDef.menuFontItemFamily);
                mnu_t.FontSize = PrgDef.menuItemFontSize;
                mnu_t.VerticalAlignment = System.Windows.VerticalAlignment.Center;


                // cbVisibilitySubMenuLoaded tells the two children apart by a CommandParameter
                // equal to "SLD" or "Position", so the last strings passed here need to line up
                // with those checks.
                mnu_i = CreateNewMenuItem("SLD", "MsgVisibleAtSLD", null, "SLD");
                mnu_i.Tag = elem;
                // A checkable WPF MenuItem flips IsChecked itself on click before Click is raised,
                // so UpdateVisibilityOfThisElement sees the new state.
                mnu_i.IsCheckable = true;
                mnu_i.Click += UpdateVisibilityOfThisElement;
                mnu_t.Items.Add(mnu_i);

                mnu_i = CreateNewMenuItem("Position", "MsgVisibleAtPos", null, "Position");
                mnu_i.Tag = elem;
                mnu_i.IsCheckable = true;
                mnu_i.Click += UpdateVisibilityOfThisElement;
                mnu_t.Items.Add(mnu_i);

                // cbVisibilitySubMenuLoaded reads the ElemDibujo from this parent's Tag, so the
                // Tag assignment below is required for it to work.
                mnu_t.Loaded += cbVisibilitySubMenuLoaded;
                mnu_t.Tag = elem;

                menuCont.Items.Add(mnu_t);
            }
        }
        #endregion

        #region ELEMENTOS_MODIFICADOS_TRAS_GUARDAR_PAGINA

        /// <summary>
        /// Acts only when the element's direct parent is a DrawingSurface. It then reorders that
        /// surface's page; any other parent leaves everything unchanged.
        /// </summary>
        public static void ReordenaElementosEnCanvasSiProcede(FrameworkElement fe)
        {
            if (fe.Parent is DrawingSurface)
            {
                DrawingSurface drsurf = (fe.Parent as DrawingSurface);
                DrawingPage drpage = drsurf.drPage;

                ReordenaElementosEnCanvasSiProcede(drpage);
            }
        }

        /// <summary>
        /// Returns early without a page definition, and changes nothing unless the page is
        /// MonoChrome. It pairs each canvas child with its current index, sorts with
        /// CompareFrameworkElementByType and re-adds the children in the new order. With equal
        /// ZIndex a Canvas draws later children on top, so smaller elements and data objects end up
        /// drawn over larger ones.
        /// </summary>
        public static void ReordenaElementosEnCanvasSiProcede(DrawingPage drpage)
        {
            TracerScreen.WriteLine("ReordenaElementosEnCanvasSiProcede()");
            ScreenDef pageDef = drpage.ObtenPageDef();
            if (pageDef == null)  return;
            if (pageDef.MonoChrome)
            {
                List<KeyValuePair<int, FrameworkElement>> m_l = new List<KeyValuePair<int, FrameworkElement>>();
                int ind = 0;
                // ind++ inside the lambda numbers the children 0, 1, 2… in their present order.
                // The comparer uses this index as a tie-breaker, because List.Sort by itself does
                // not keep the order of equal items.
                drpage.drSurface.Children.Cast<FrameworkElement>().ToList().ForEach(fe => m_l.Add(new KeyValuePair<int, FrameworkElement>(ind++, fe)));
              
                m_l.Sort((fe1, fe2) => CompareFrameworkElementByType(fe1, fe2));
                // The children have to be removed before being added back, since a WPF element can
                // have only one visual parent at a time.
                drpage.drSurface.Children.Clear();
                m_l.ForEach(fe => drpage.drSurface.Children.Add(fe.Value));
            }
        }
        /// <summary>
        /// Orders elements that are not data objects before data objects. Within the same kind it
        /// puts the larger area first, and on equal area it keeps the original index order.
        /// Example: two non-data elements of 200x100 (area 20000) and 50x40 (area 2000) return -1,
        /// so the larger one goes first and is drawn underneath.
        /// </summary>
        public static int CompareFrameworkElementByType(KeyValuePair<int, FrameworkElement> fe1, KeyValuePair<int, FrameworkElement> fe2)
        {
            FrameworkElement f1 = fe1.Value;
            FrameworkElement f2 = fe2.Value;
            int o1 = fe1.Key;
            int o2 = fe2.Key;
            bool fle1 = GestionDibujos.IsDataObject(f1);
            bool fle2 = GestionDibujos.IsDataObject(f2);

            if (fle1 && !fle2) return (1);
            else if (!fle1 && fle2) return (-1);
            else
            {
                double x_width = 0;
                double x_height = 0;
                double y_width = 0;
                double y_height = 0;

                // A NaN Width means no explicit size was set, so the size from the last layout
                // pass is used instead; that is 0 for an element not yet measured.
                if (Double.IsNaN(f1.Width))
                    x_width = f1.ActualWidth;
                else
                    x_width = f1.Width;

                if (Double.IsNaN(f1.Height))
                    x_height = f1.ActualHeight;
                else
                    x_height = f1.Height;

                if (Double.IsNaN(f2.Width))
                    y_width = f2.ActualWidth;
                else
                    y_width = f2.Width;

                if (Double.IsNaN(f2.Height))
                    y_height = f2.ActualHeight;
                else
                    y_height = f2.Height;

                double area_1 = x_width * x_height;
                double area_2 = y_width * y_height;

                if (area_1 < area_2) return (1);
                else if (area_1 > area_2) return (-1);
                //En este caso el orden se hace en function del orden de inserción, para mantener el orden original
                else
                {
                    // Each child got a distinct index, so this falls through to 0 only when an
                    // element is compared with itself.
                    if (area_1 == area_2)
                    {
                        if (o1 < o2)
                            return -1;
                        else if (o1 > o2)
                            return 1;
                    }

                    return 0;
                } 
            }
        }
        #endregion
        #region EVENT_CONTEXT_MENU
        /// <summary>
        /// En esta función se realizarán una serie de pasos una vez cargados todos los items de la página.
        /// Originalmente se construían los elementos cuando estos eran añadidos a la página (botones, radiobuttons, TextBlocks, etc.)
        /// En el caso de CloneObject, los ámbitos originales de creación no eran válidos al ser un clon de  la página DrawingSurface. y no el export de la misma.
        /// </summary>
        /// <param name="drpage"></param>
        public void CustomizeAllItems(DrawingPage drpage)
        {
            // The first loop only traces each child's type, index and canvas position. The second
            // loop calls CustomizeFrameworkElementAccesories on every child in ascending index
            // order. The count is captured once, so the children collection must not grow or
            // shrink during either loop.
            TracerScreen.WriteLineTime("BEGIN CustomizeAllItems()");
            
            TracerScreen.WriteLine("drpage.drSurface.Children.Count={0}", drpage.drSurface.Children.Count);

            int lenght = drpage.drSurface.Children.Count;
            for (int i = 0; i < lenght; i++)
            {
                FrameworkElement fe = drpage.drSurface.Children[lenght - 1] as FrameworkElement;
                // Canvas.GetLeft and GetTop return NaN for an element with no position set, which
                // shows up as NaN in the trace.
                double x = Canvas.GetLeft(drpage.drSurface.Children[i]);
                double y = Canvas.GetTop(drpage.drSurface.Children[i]);
                TracerScreen.WriteLineTime("+CustomizeAllItems(), {0} - {1}/{2}\tx={3}, y={4}", drpage.drSurface.Children[i].GetType().ToString(), i, lenght, x, y);
            }


            for (int i = 0; i < lenght; i++)
            {
                double x = Canvas.GetLeft(drpage.drSurface.Children[i]);
                double y = Canvas.GetTop(drpage.drSurface.Children[i]);
                // Se usa la posición de menos a más
                CustomizeFrameworkElementAccesories(drpage.pageType, drpage.drSurface.Children[i] as FrameworkElement, false);
                TracerScreen.WriteLineTime("-CustomizeAllItems(), {0} - {1}/{2}\tx={3}, y={4}", drpage.drSurface.Children[i].GetType().ToString(), i, lenght, x, y);
            }
            TracerScreen.WriteLineTime("==============================================================");
            TracerScreen.WriteLineTime("END CustomizeAllItems()");
        }



        /// <summary>
        /// Opening handler for a led block's own menu. It ends edition of any selected led lines
        /// and editable text blocks, clears whatever else is selected and selects this block alone,
        /// so Cut, Copy, Paste and Delete act on it.
        /// </summary>
        private void cbContextThisLedBlockMenuOpening(object sender, ContextMenuEventArgs e)
        {
            ContextMenu ctmenu = (sender as FrameworkElement).ContextMenu;
            LedBlock m_ledBlock = sender as LedBlock;

            //Don t perform any action if LedLine event was called.
            if (m_ledBlock.IsLedLineSelected) return;

            //Disable any LedLine edition
            for (int i = GetNumberOfSelectedItems() - 1; i >= 0; i--)
            {
                FrameworkElement fewLedBlock = GetElementFromSelectionAtIndex(i);
                if (GestionDibujos.IsLedLine(fewLedBlock))
                {
                    LedLineMngr.DisableEdition(fewLedBlock as LedLine);
                    RemoveItemFromSelectionGroup(GetActivePage(), fewLedBlock);
                    continue;
                }
                if (fewLedBlock is EditableTextBlock)
                {
                    LedBlockMngr.DisableEdition(fewLedBlock as EditableTextBlock);
                    RemoveItemFromSelectionGroup(GetActivePage(), fewLedBlock);
                    continue;
                }
                continue;
            }
            // Anything still selected after the loop, such as other element kinds, is dropped
            // before the block is added as the sole selection.
            if (IsAnyItemSelected())
                RemoveAllSelections(GetActivePage(), false);

            AddItem2SelectionGroup(GetActivePage().drSurface, m_ledBlock, Canvas.GetLeft(m_ledBlock), Canvas.GetTop(m_ledBlock));

            // Every entry is cast to MenuItem and switched on its Name. Cut, Copy and Delete are
            // disabled on an empty block, and Paste is enabled when a led block or a led line is
            // on the clipboard. Items with other names keep their current state.
            for (int i = 0; i < ctmenu.Items.Count; i++)
            {
                switch ((ctmenu.Items[i] as MenuItem).Name)
                {
                    case "Cut":
                        if (m_ledBlock.IsEmpty)
                        {
                            Ext.DisableMenu(ctmenu.Items[i] as MenuItem);
                            break;
                        }
                        Ext.EnableMenu(ctmenu.Items[i] as MenuItem);
                        break;
                    case "Copy":
                        if (m_ledBlock.IsEmpty)
                        {
                            Ext.DisableMenu(ctmenu.Items[i] as MenuItem);
                            break;
                        }
                        Ext.EnableMenu(ctmenu.Items[i] as MenuItem);
                        break;
                    case "Paste":
                        if (copyPasteManager.IsAnyLedBlockCopied() || copyPasteManager.IsAnyLedLineCopied())
                            Ext.EnableMenu(ctmenu.Items[i] as MenuItem);
                        else
                            Ext.DisableMenu(ctmenu.Items[i] as MenuItem);
                        break;
                    case "Delete":
                            if (m_ledBlock.IsEmpty)
                            {
                                Ext.DisableMenu(ctmenu.Items[i] as MenuItem);
                                break;
                            }
                            Ext.EnableMenu(ctmenu.Items[i] as MenuItem);
                            break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Marking the event handled stops it from bubbling, so ContextMenuClosing handlers on
        /// ancestor elements do not run for this menu.
        /// </summary>
        private void cbContextThisLedBlockMenuClosing(object sender, ContextMenuEventArgs e)
        {
            ContextMenu ctmenu = (sender as FrameworkElement).ContextMenu;
            LedBlock m_ledBlock = sender as LedBlock;
            e.Handled = true;
        }

        /// <summary>
        /// Sets IsLedLineSelected on the line's home block so the block's opening handler returns
        /// early while this menu is up. The flag is cleared in cbContextThisLedLineMenuClosing. The
        /// loop only ends edition without removing items, so a forward pass is enough here.
        /// </summary>
        private void cbContextThisLedLineMenuOpening(object sender, ContextMenuEventArgs e)
        {
            ContextMenu ctmenu = (sender as FrameworkElement).ContextMenu;
            LedLine m_ledLine = sender as LedLine;

            //este parámetro evitará que el Event que produce este mismo Menú mientras esté visualizado.

            m_ledLine.homeLedsBlock.IsLedLineSelected = true;
            //Disable any LedBlock edition
            for (int i = 0; i < GetNumberOfSelectedItems(); i++)
            {
                FrameworkElement fewLedBlock = GetElementFromSelectionAtIndex(i);
                if (GestionDibujos.IsLedLine(fewLedBlock))
                {
                    LedLine ld1 = fewLedBlock as LedLine;
                    if (ld1 != m_ledLine)
                    {
                        if (LedLineMngr.IsInEdition(ld1))
                            LedLineMngr.DisableEdition(ld1);
                    }
                }
                if (fewLedBlock is EditableTextBlock)
                    LedBlockMngr.DisableEdition(fewLedBlock as EditableTextBlock);
            }
            RemoveAllSelections(GetActivePage(), false);
            // The line is added to the selection with its home led block as container, not the
            // page surface used by the block and button handlers.
            if (!GestionDibujos.IsItemSelected(m_ledLine))
                AddItem2SelectionGroup(m_ledLine.homeLedsBlock, m_ledLine, Canvas.GetLeft(m_ledLine), Canvas.GetTop(m_ledLine));

            // Only Paste changes state here, and it follows whether a led line is on the
            // clipboard. Cut, Copy and Delete are left as they were.
            for (int i = 0; i < ctmenu.Items.Count; i++)
            {
                switch ((ctmenu.Items[i] as MenuItem).Name)
                {
                    case "Cut":
                        break;
                    case "Copy":
                        break;
                    case "Paste":
                        if (copyPasteManager.IsAnyLedLineCopied())
                            Ext.EnableMenu(ctmenu.Items[i] as MenuItem);
                        else
                            Ext.DisableMenu(ctmenu.Items[i] as MenuItem);
                        break;
                    case "Delete":
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Clearing the flag lets the next right-click directly on the block be handled by the
        /// block's own opening handler again.
        /// </summary>
        private void cbContextThisLedLineMenuClosing(object sender, ContextMenuEventArgs e)
        {
            ContextMenu ctmenu = (sender as FrameworkElement).ContextMenu;
            LedLine m_ledLine = sender as LedLine;
            //este parámetro evitará que la comprobación de evento.
            m_ledLine.homeLedsBlock.IsLedLineSelected = false;
            e.Handled = true;
        }

        /// <summary>
        /// flgContextMenu stays true from here until cbCanvasContextMenuClosing resets it.
        /// </summary>
        private void cbCanvasContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            flgContextMenu = true;
        }
        /// <summary>
        /// isEmpty holds when the page has 0 items, and isPageDesignEmpty when it has at most 1.
        /// Example: with one item, SelectAll and Clean are shown but OrderElements is hidden. Cut
        /// and Copy follow whether anything is selected, and Paste follows the number of copied
        /// objects. Names are compared ignoring case, except PositionVisibility.
        /// </summary>
        private void cbCanvasContextMenuOpeningDrPage(object sender, ContextMenuEventArgs e)
        {
            flgContextMenu = true;
            ContextMenu ctmenu = (sender as DrawingSurface).ContextMenu;
            bool isEmpty = ((sender as DrawingSurface).drPage.numberOfItems == 0) ? true : false;
            bool isPageDesignEmpty = ((sender as DrawingSurface).drPage.numberOfItems <= 1) ? true : false;
            bool flgSelectedElements = IsAnyItemSelected();
            bool flgPasteActive = copyPasteManager.GetNumberOfObjectsCopied() > 0;

            for (int i = 0; i < ctmenu.Items.Count; i++)
            {
                
                if (String.Compare((ctmenu.Items[i] as MenuItem).Name, "Cut", true) == 0)
                {
                    CYMEMEX_Utils.SetMenuItemVisibilyToState(ctmenu.Items[i] as MenuItem,flgSelectedElements);
                }
                else if (String.Compare((ctmenu.Items[i] as MenuItem).Name, "Copy", true) == 0)
                {
                    CYMEMEX_Utils.SetMenuItemVisibilyToState(ctmenu.Items[i] as MenuItem,flgSelectedElements);
                }
                else if (String.Compare((ctmenu.Items[i] as MenuItem).Name, "Paste", true) == 0)
                {
                    CYMEMEX_Utils.SetMenuItemVisibilyToState(ctmenu.Items[i] as MenuItem, flgPasteActive);
                }
                else if (String.Compare((ctmenu.Items[i] as MenuItem).Name, "SelectAll", true) == 0)
                {
                    CYMEMEX_Utils.SetMenuItemVisibilyToState(ctmenu.Items[i] as MenuItem, !isEmpty);
                }
                else if (String.Compare((ctmenu.Items[i] as MenuItem).Name, "Clean", true) == 0)
                {
                    CYMEMEX_Utils.SetMenuItemVisibilyToState(ctmenu.Items[i] as MenuItem, !isEmpty);
                }
                else if (String.Compare((ctmenu.Items[i] as MenuItem).Name, "OrderElements", true) == 0)
                {
                    CYMEMEX_Utils.SetMenuItemVisibilyToState(ctmenu.Items[i] as MenuItem, !isPageDesignEmpty);
                }
                else if (String.Compare((ctmenu.Items[i] as MenuItem).Name, "PositionVisibility") == 0)
                {
                    if (DrawingPageMngr.IsAnyPositionHidden(GetActivePage()))
                        (ctmenu.Items[i] as System.Windows.Controls.MenuItem).Header = Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("VisualizeAllObjects");
                    else
                        (ctmenu.Items[i] as System.Windows.Controls.MenuItem).Header = Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("VisualizeOnlySLD");
                    // This break ends the whole loop, so items placed after PositionVisibility in
                    // the menu keep their previous state.
                    break;
                }

            }
        }

        /// <summary>
        /// Relabels the PositionVisibility child of a menu item with the same rule as the canvas
        /// menu, offering "VisualizeOnlySLD" rather than the position submenu's
        /// "VisualizeOnlyThisPosition".
        /// </summary>
        void genMenu_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            MenuItem mnu_t = sender as MenuItem;

            for (int i = 0; i < mnu_t.Items.Count; i++)
            {
                if (String.Compare((mnu_t.Items[i] as MenuItem).Name, "PositionVisibility") == 0)
                {
                    if (DrawingPageMngr.IsAnyPositionHidden(GetActivePage()))
                        (mnu_t.Items[i] as System.Windows.Controls.MenuItem).Header = Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("VisualizeAllObjects");
                    else
                        (mnu_t.Items[i] as System.Windows.Controls.MenuItem).Header = Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("VisualizeOnlySLD");
                    break;
                }
            }
        }
        /// <summary>
        /// Event que se lanza tras cerrarse el menú contextual.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbCanvasContextMenuClosing(object sender, ContextMenuEventArgs e)
        {
            // Clears the open-menu flag. When a context menu was stashed in menuCont_vie, it is
            // put back on fe_vie after tracing the sizes of the sender, fe_vie and the original
            // source. Both stash fields are then cleared, so every close leaves them null.
            flgContextMenu = false;
            if (menuCont_vie != null)
            {
                TracerScreen.WriteLine("e.OriginalSource= {0}", e.OriginalSource.GetType().ToString());
                TracerScreen.WriteLine("2-menuCont_vie.Items.Count={0}", menuCont_vie.Items.Count);
                FrameworkElement elemX = sender as FrameworkElement;
                TracerScreen.WriteLine("2-elem.Height={0}, elem.Width={1}", elemX.Height, elemX.Width);
                TracerScreen.WriteLine("2-fe_vie.Height={0}, fe_vie.Width={1}", fe_vie.Height, fe_vie.Width);
                FrameworkElement elemY = e.OriginalSource as FrameworkElement;
                TracerScreen.WriteLine("2-elem_2.Height={0}, elem_2.Width={1}", elemY.Height, elemY.Width);

                fe_vie.ContextMenu = menuCont_vie;
                TracerScreen.WriteLine("3-elem.ContextMenu.Items.Count={0}", elemX.ContextMenu.Items.Count);
            }
            menuCont_vie = null;
            fe_vie = null;
        }

        /// <summary>
        /// On pages that are not SLD this always returns true. On an SLD page it returns true as
        /// soon as one selected element is not an A_panel pass button, and false when all of them
        /// are or nothing is selected. Example: two A_panel buttons give false; adding any other
        /// element gives true.
        /// </summary>
        private bool IsCopyEnable()
        {
            if (GetActivePage().isSLD == false)
                return true;

            int LenghtElemSel = GetNumberOfSelectedItems();
            List<FrameworkElement> elems = GetListOfSelectedElements();

            foreach (FrameworkElement fe in elems)
            {
                if (GestionDibujos.EsBotonDeTipo(fe, BotonPasoA.A_panel))
                    continue;
                else
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Cutting follows exactly the same rule as copying.
        /// </summary>
        private bool IsCutEnable()
        {
            return this.IsCopyEnable();
        }
        /// <summary>
        /// Applies on every page type. It returns true once a selected element is not an A_panel
        /// button, or is an A_panel button whose linkedPageId is empty. It returns false when every
        /// selected element is an A_panel button linked to a page, or the selection is empty.
        /// </summary>
        private bool IsDeleteEnable()
        {
            int LenghtElemSel = GetNumberOfSelectedItems();
            List<FrameworkElement> elems = GetListOfSelectedElements();

            foreach (FrameworkElement fe in elems)
            {
                if (GestionDibujos.EsBotonDeTipo(fe, BotonPasoA.A_panel))
                {
                    ElemDibujo elem = fe.Tag as ElemDibujo;
                    PassButton2Page pbx = elem.elem as PassButton2Page;
                    if (!String.IsNullOrEmpty(pbx.linkedPageId))
                        continue;
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Non-SLD pages always allow z-ordering. On SLD pages every selected element must lack a
        /// positionConf, and an empty selection yields true because All is true on an empty list.
        /// </summary>
        private bool IsZOrderingEnabled()
        {
            if (GetActivePage().isSLD == false)
                return true;

            List<FrameworkElement> elems = GetListOfSelectedElements();
            return (elems.All(el => (el.Tag as ElemDibujo).positionConf == null));

        }


        /// <summary>
        /// Writes the name of each top-level item at level 0, then walks its submenu depth-first.
        /// Each nested level is written one step deeper; non-MenuItem children are skipped in the
        /// nested walk.
        /// </summary>
        private void TrazaContextMenu(ContextMenu menuCont)
        {
            int level = 0;
            for (int i = 0; i < menuCont.Items.Count; i++)
            {
                MenuItem menuX = menuCont.Items[i] as MenuItem;
                TracerScreen.WriteLine(level, "MenuItem.Name={0}", menuX.Name);
                TrazaMenuItem(level, menuX);
            }
        }

        private void TrazaMenuItem(int level, MenuItem m_i)
        {
            // level is passed by value, so siblings share the same depth and the increment does
            // not leak back to the caller.
            level++;
            for (int i = 0; i < m_i.Items.Count; i++)
            {
                Object O_M_I = m_i.Items[i];
                if (O_M_I is MenuItem)
                {
                    MenuItem m_x = m_i.Items[i] as MenuItem;
                    TracerScreen.WriteLine(level, "MenuItem.Name={0}", m_x.Name);
                    TrazaMenuItem(level, m_x);
                }
            }
        }
        /// <summary>
        /// Activa un menú contextual para un botón tanto si está activo como si no esta activo.
        /// Activo:
        /// 1   En una página tipo SLD. --> Copiar, Cortar, Pegar, Delete (crea nueva página con pasos. Esta opción está reservada para los botones tipo PWR).
        /// Si el botón es de tipo AJUSTR, ademas se podrá añadir a la seleccion de páginas.
        /// No Activo:
        /// 2   En páginas tipo Leds y Panel. ---> Pegar, Delete (crea nueva página de Leds).
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbContextThisButtonMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // When the button's edition is not initialized and no led button is on the clipboard,
            // every item is disabled and the selection is left alone. Otherwise the button becomes
            // the only selection. NewDocumentHS, Cut, Copy and Delete follow IsActive, and Paste
            // follows the clipboard. Example: an inactive button with a led button copied ends
            // with only Paste enabled among these five.
            ContextMenu ctmenu = (sender as FrameworkElement).ContextMenu;
            PassButton2Page m_button = sender as PassButton2Page;

            if (m_button.IsEditionInitialized == false && copyPasteManager.IsAnyLedButtonCopied() == false)
            {
                for (int i = 0; i < ctmenu.Items.Count; i++)
                {
                    Ext.DisableMenu(ctmenu.Items[i] as MenuItem);
                }
            }
            else
            {
                RemoveAllSelections(GetActivePage(), false);
                AddItem2SelectionGroup(GetActivePage().drSurface, m_button, Canvas.GetLeft(sender as PassButton2Page), Canvas.GetTop(sender as PassButton2Page));
                for (int i = 0; i < ctmenu.Items.Count; i++)
                {
                    switch ((ctmenu.Items[i] as MenuItem).Name)
                    {
                        //El botón es de tipo PWR+SLD, accede a una página de Leds, se muestra.
                        case "NewDocumentHS":
                            if (m_button.IsActive)
                                Ext.EnableMenu(ctmenu.Items[i] as MenuItem);
                            else
                                Ext.DisableMenu(ctmenu.Items[i] as MenuItem);
                            break;
                        case "Cut":
                            if (m_button.IsActive)
                                Ext.EnableMenu(ctmenu.Items[i] as MenuItem);
                            else
                                Ext.DisableMenu(ctmenu.Items[i] as MenuItem);
                            break;
                        case "Copy":
                            if (m_button.IsActive)
                                Ext.EnableMenu(ctmenu.Items[i] as MenuItem);
                            else
                                Ext.DisableMenu(ctmenu.Items[i] as MenuItem);
                            break;
                        case "Paste":
                            if (copyPasteManager.IsAnyLedButtonCopied())
                                Ext.EnableMenu(ctmenu.Items[i] as MenuItem);
                            else
                                Ext.DisableMenu(ctmenu.Items[i] as MenuItem);
                            break;
                        case "Delete":
                            if (m_button.IsActive)
                                Ext.EnableMenu(ctmenu.Items[i] as MenuItem);
                            else
                                Ext.DisableMenu(ctmenu.Items[i] as MenuItem);
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Unlike the led block and led line closing handlers, this one does not mark the event
        /// handled, so it keeps bubbling.
        /// </summary>
        private void cbContextThisButtonMenuClosing(object sender, ContextMenuEventArgs e)
        {
            ContextMenu ctmenu = (sender as FrameworkElement).ContextMenu;

            //El menú se cerrará después de ejecutarse la funcíon asignada
            ctmenu.IsOpen = false;
        }

        /// <summary>
        /// The parent item's Tag must hold the FrameworkElement. For a pass button, exactly the
        /// child whose CommandParameter equals the button's current option is checked and all
        /// others are cleared. Every child's CommandParameter must be a boxed PrgDef.posType for
        /// the unboxing cast to succeed.
        /// </summary>
        private void cbPositionSubMenuLoaded(object sender, RoutedEventArgs e)
        {
            MenuItem mnu_t = sender as MenuItem;
            FrameworkElement fw = mnu_t.Tag as FrameworkElement;

            if (fw is PassButton2Page)
            {
                PrgDef.posType postype;

                postype = ((fw as PassButton2Page).GetPassButtonOption());

                for (int i = 0; i < mnu_t.Items.Count; i++)
                {
                    if (postype == (PrgDef.posType)(mnu_t.Items[i] as MenuItem).CommandParameter)
                        (mnu_t.Items[i] as MenuItem).IsChecked = true;
                    else
                        (mnu_t.Items[i] as MenuItem).IsChecked = false;
                }
            }
        }


        /// <summary>
        /// Sets each checkable child from the element's positionConf, matching the children by the
        /// strings "Position" and "SLD". Example: OnPosition true and OnSLD false check the
        /// Position item and leave SLD unchecked; with both true, both are checked.
        /// </summary>
        void cbVisibilitySubMenuLoaded(object sender, RoutedEventArgs e)
        {
            MenuItem mnu_t = sender as MenuItem;
            ElemDibujo fw = mnu_t.Tag as ElemDibujo;
            PositionElementInfo posConfig = fw.positionConf;


            for (int i = 0; i < mnu_t.Items.Count; i++)
            {
                if ((posConfig.OnPosition == true) && ((mnu_t.Items[i] as MenuItem).CommandParameter as string == "Position"))
                {
                    (mnu_t.Items[i] as MenuItem).IsChecked = true;

                }
                else if ((posConfig.OnSLD == true) && ((mnu_t.Items[i] as MenuItem).CommandParameter as string == "SLD"))
                    (mnu_t.Items[i] as MenuItem).IsChecked = true;
                else
                    (mnu_t.Items[i] as MenuItem).IsChecked = false;
            }
        }

        #endregion
        #region PASTE

        /// <summary>
        /// Pastes the clipboard contents into the active page, passing the origin point (0, 0).
        /// </summary>
        private void PasteOnClick(object sender, RoutedEventArgs args)
        {
            copyPasteManager.PasteItemsFromClipBoard(GetActivePage(), new Point(0, 0), false, "");
        }

        /// <summary>
        /// Función que compacta los botones verticalmente, es interesante para facilitar su introducción 
        /// en los PWRs de las partes de medida.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CompactButtons(object sender, RoutedEventArgs e)
        {

            // Acts only when the active page's Tag is a PanelPage. After compaction the columns
            // are refitted, and the selection is cleared only when FixColumns2UsedButtons returns
            // true.
            if (GetActivePage().Tag is PanelPage)
            {
                (GetActivePage().Tag as PanelPage).CompactUsedButtons();
                if ((GetActivePage().Tag as PanelPage).FixColumns2UsedButtons())
                    RemoveAllSelections(GetActivePage(), false);
            }
        }

        /// <summary>
        /// A button with a link opens its page: the SVG is looked up by linkedPageId in the page's
        /// Hmi and activated in the active block, and nothing happens if the lookup returns null.
        /// Without a link, a new PANEL page is created from the button's text, its pageID is stored
        /// on the button, both pages are marked modified and the button's icon is switched on.
        /// </summary>
        public void EditLedsOnThisButton(PassButton2Page orgPassBut)
        {
            if (orgPassBut.HasLink)
            {
                SVG scrOut = GetActivePage().Hmi.GetSVGByID(orgPassBut.linkedPageId);

                if (scrOut != null)
                    FuncActivatePageinBlock(GetActiveBlockPage(), scrOut, null);
            }
            else
            {
                DrawingPage newPage = AddNewPageFromScratch(this.superBlockPagesList.ActiveBlockPage._hmi, PrgDef.TipoDePagina.tipo_PANEL, "Leds", orgPassBut.Text, null);

                if (newPage != null)
                {
                    orgPassBut.linkedPageId = newPage.pageID;
                    newPage.isModified = true;
                }
                orgPassBut.SetIconOn();
                orgPassBut.HomePage.isModified = true;
            }
        }

        private void EditLedsOnClickThisButton(object sender, RoutedEventArgs e)
        {
            // The button comes from the menu item's CommandParameter, not from sender, so the item
            // must have been built with the button there. The event is marked handled before the
            // work starts.
            PassButton2Page m_button = (sender as MenuItem).CommandParameter as PassButton2Page;
            e.Handled = true;
            EditLedsOnThisButton(m_button);
        }

        private void CutOnClickThisButton(object sender, RoutedEventArgs e)
        {
            // The button is copied to the clipboard before it is deleted, so it can still be
            // pasted afterwards. Then, on panel pages, the columns are refitted.
            PassButton2Page m_button = (sender as MenuItem).CommandParameter as PassButton2Page;
            copyPasteManager.CopySpecialObjects2ClipBoard(GetActivePage(), m_button);
            DeleteThisButton(m_button);

            if (GetActivePage().Tag is PanelPage)
                if ((GetActivePage().Tag as PanelPage).FixColumns2UsedButtons())
                    RemoveAllSelections(GetActivePage(), false);
        }

        private void CopyOnClickThisButton(object sender, RoutedEventArgs e)
        {
            PassButton2Page m_button = (sender as MenuItem).CommandParameter as PassButton2Page;
            copyPasteManager.CopySpecialObjects2ClipBoard(GetActivePage(), m_button);
        }

        private void RemapSignalsOnClickThisButton(object sender, RoutedEventArgs e)
        {
            // Copies the button to the clipboard and pastes it straight back onto the same button
            // with the special flag set. On panel pages the columns are then refitted, just as
            // after a cut.
            PassButton2Page m_button = (sender as MenuItem).CommandParameter as PassButton2Page;
            copyPasteManager.CopySpecialObjects2ClipBoard(GetActivePage(), m_button);
            copyPasteManager.PasteSpecialObjectsFromClipBoard(GetActivePage(), m_button, true);

            if (GetActivePage().Tag is PanelPage)
                if ((GetActivePage().Tag as PanelPage).FixColumns2UsedButtons())
                    RemoveAllSelections(GetActivePage(), false);
        }


        #endregion
        #endregion

    }

}
