/*
 * Builds the header shown on a page tab from a PageDefinition and a CallBackFunctions set, and
 * exposes it as headerCanvas. The constructor always draws the name label. Only when callbacks are
 * given does it add a close mark and a context menu with one item for each non-null page function.
 * Menu clicks run through AddMenuItem, and the close mark calls ClosePageFunc directly. The tab
 * control passed in is stored but not otherwise used here.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Cymemex.Common.ResourceLibrary.Translation;

namespace CYMEMEX.DrameNia.Editor
{
    /// <summary>
    /// The header of a page tab: the page name (cut to eight characters, the full name and the
    /// description in the tooltip), a close mark when the page can be closed, and a context menu
    /// with the page actions of its CallBackFunctions. PagesContainer restyles these children
    /// (ExtendedTextBlock, Canvas) and the menu when the selected tab changes.
    /// </summary>
    public class TabItemHeader
    {
        public Canvas headerCanvas { get; private set; }

        private readonly PageDefinition pageDef;
        private readonly CallBackFunctions callbacks;
        private readonly ExtendedTabControl tabControl;

        public TabItemHeader(PageDefinition pDef, CallBackFunctions cbFuncsDef, ExtendedTabControl tabctrl)
        {
            pageDef = pDef;
            callbacks = cbFuncsDef;
            tabControl = tabctrl;

            headerCanvas = new Canvas();
            headerCanvas.Width = 80;
            headerCanvas.Height = 14;
            headerCanvas.Background = Brushes.Transparent;

            ExtendedTextBlock label = new ExtendedTextBlock();
            string name = pDef.Name ?? "";
            // Names over eight characters are cut and marked, so "Substation1" (11 characters)
            // shows as "Substati...". A null name becomes the empty string, so the label and
            // tooltip are blank rather than failing.
            label.Text = name.Length > 8 ? name.Substring(0, 8) + "..." : name;
            label.ToolTip = string.IsNullOrEmpty(pDef.Desc) ? name : name + Environment.NewLine + pDef.Desc;
            label.FontSize = 11;
            headerCanvas.Children.Add(label);
            Canvas.SetLeft(label, 0);
            Canvas.SetTop(label, -1);

            // Without a callback set the header is a plain label, with no close mark and no menu.
            if (callbacks == null)
                return;

            if (callbacks.ClosePageFunc != null)
            {
                Canvas closeMark = new Canvas();
                closeMark.Width = 10;
                closeMark.Height = 10;
                closeMark.Background = Brushes.Transparent;
                closeMark.Cursor = Cursors.Hand;
                closeMark.ToolTip = UITextLookupConverter.Traduccion("MenuItemClose");
                TextBlock x = new TextBlock();
                x.Text = "x";
                x.FontSize = 10;
                closeMark.Children.Add(x);
                // The event is marked handled so the click is consumed here after closing the
                // page.
                closeMark.MouseLeftButtonUp += (s, e) => { callbacks.ClosePageFunc(); e.Handled = true; };
                headerCanvas.Children.Add(closeMark);
                // Placed at x 84, just past the canvas's 80-unit width, to the right of the label
                // area.
                Canvas.SetLeft(closeMark, 84);
                Canvas.SetTop(closeMark, 0);
            }

            ContextMenu menu = new ContextMenu();
            if (callbacks.AddNewPageFunc != null)
                AddMenuItem(menu, "DrawingNewPage", () => { PagesContainer block = callbacks.Editor.GetActiveBlockPage(); return block != null && callbacks.AddNewPageFunc(block._hmi, pageDef.PageType) != null; });
            if (callbacks.ClosePageFunc != null)
                AddMenuItem(menu, "MenuItemClose", callbacks.ClosePageFunc);
            if (callbacks.DelPageFunc != null)
                AddMenuItem(menu, "MenuItemDelete", callbacks.DelPageFunc);
            if (callbacks.OrderPagesFunc != null)
                AddMenuItem(menu, "MenuItemOrderAndEnablePages", callbacks.OrderPagesFunc);
            if (callbacks.PageInfoFunc != null)
                AddMenuItem(menu, "DrawingGetPageInfo", callbacks.PageInfoFunc);
            // The menu is attached only when at least one function was present, so no empty menu
            // appears.
            if (menu.Items.Count > 0)
                headerCanvas.ContextMenu = menu;
        }

        private void AddMenuItem(ContextMenu menu, string textKey, Func<bool> action)
        {
            MenuItem item = new MenuItem();
            item.Header = UITextLookupConverter.Traduccion(textKey);
            // The bool the action returns is discarded; the click only runs it.
            item.Click += (s, e) => action();
            menu.Items.Add(item);
        }
    }
}
