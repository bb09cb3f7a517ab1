/*
 * Dialog that creates or edits a page definition by working on a copy. The constructor clones the
 * caller's PageDefinition into a working copy and binds the text boxes and check boxes two-way to
 * that copy. It disables or hides controls according to the ancestor type and the page's flags,
 * and fills the subtype combo. Name and description are checked on every keystroke and turn red
 * when invalid. OK checks size and both texts again, then copies the working copy back into the
 * caller's object. SetEditionMode may be called after construction to switch to editing an
 * existing page.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.Translation;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.TracerScreen;
using Cymemex.Common.ICFDataManager.Operators;

namespace CYMEMEX.DrameNia.Editor
{
    #region Clase NewPage
    /// <summary>
    /// Lógica de interacción para NewPage.xaml
    /// </summary>
    public partial class NewPage : Window
    {
        #region Variables
        /// <summary>
        /// The caller's object; it is written to only when OK succeeds.
        /// </summary>
        private PageDefinition pageDefReference = null;
        /// <summary>
        /// Working copy that every binding targets, so Cancel discards all edits.
        /// </summary>
        private PageDefinition pageDefEdition = null;
        /// <summary>
        /// Indexes match the combo items one to one, so SelectedIndex can be used directly on this
        /// list.
        /// </summary>
        private List<pageTypeDetail> pageTypesList = null;
        private object pAncestor = null;
        /// <summary>
        /// Decides how many existing uses of the name or description TestNameAndDesc tolerates.
        /// </summary>
        private bool pNewPage = true;
        #endregion

        #region Constructor
        public NewPage(object ancestor, PageDefinition pageDef, List<pageTypeDetail> positionList,
                       string defPosName, bool newpag)
        {
            InitializeComponent();
            this.Owner = System.Windows.Application.Current.MainWindow;
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            
            pageDefReference = pageDef;
            pageDefEdition = new PageDefinition(pageDef.PageType);
            // The copy keeps the same page type and starts with the reference's values.
            pageDefReference.Clone2(pageDefEdition);  // Datos que se piensan modificar. Se cargan datos de la anterior
            pNewPage = newpag;
            pAncestor = ancestor;

            System.Windows.Data.Binding b = new System.Windows.Data.Binding("Name");
            b.Source = pageDefEdition;
            b.Mode = System.Windows.Data.BindingMode.TwoWay;
            this.PAGE_NAME.SetBinding(TextBox.TextProperty, b);

            b = new System.Windows.Data.Binding("Desc");
            b.Source = pageDefEdition;
            b.Mode = System.Windows.Data.BindingMode.TwoWay;
            this.PAGE_DESC.SetBinding(TextBox.TextProperty, b);

            // For single-line diagram pages the Enabled and Editable boxes are neither shown nor
            // bound.
            if (ancestor is SLDiagram)  // Si es un página de diagrama unifilar se deshabilitan esas dos opciones
            {
                this.ChkBox_ENABLED.IsEnabled = false;
                this.ChkBox_ENABLED.Visibility = Visibility.Hidden;
                this.ChkBox_EDITABLE.IsEnabled = false;
                this.ChkBox_EDITABLE.Visibility = Visibility.Hidden;
            }
            else
            {
                if (pageDef.EnabledEnabled)
                {
                    b = new System.Windows.Data.Binding("Enabled");
                    b.Source = pageDefEdition;
                    b.Mode = System.Windows.Data.BindingMode.TwoWay;
                    this.ChkBox_ENABLED.SetBinding(CheckBox.IsCheckedProperty, b);
                }
                else
                {
                    // When Enabled may not be changed, the box shows the reference value without a
                    // binding and cannot be toggled.
                    this.ChkBox_ENABLED.IsChecked = pageDef.Enabled;
                    this.ChkBox_ENABLED.IsEnabled = false;
                }
                b = new System.Windows.Data.Binding("Editable");
                b.Source = pageDefEdition;
                b.Mode = System.Windows.Data.BindingMode.TwoWay;
                this.ChkBox_EDITABLE.SetBinding(CheckBox.IsCheckedProperty, b);
                // Editable is bound but the box is always disabled, so it only displays the value.
                this.ChkBox_EDITABLE.IsEnabled = false;
            }  

            // Datos que no tienen sentido en las plantillas. Ni OK
            if (pageDef.SizeEnabled)
            {
                b = new System.Windows.Data.Binding("Width");
                b.Source = pageDefEdition;
                b.Mode = System.Windows.Data.BindingMode.TwoWay;
                this.PAGE_WIDTH.SetBinding(TextBox.TextProperty, b);


                b = new System.Windows.Data.Binding("Height");
                b.Source = pageDefEdition;
                b.Mode = System.Windows.Data.BindingMode.TwoWay;
                this.PAGE_HEIGHT.SetBinding(TextBox.TextProperty, b);
            }
            else
            {
                // Unbound display of the cloned size, truncated by the int cast; for example a
                // width of 1024.6 shows as 1024.
                this.PAGE_WIDTH.Text = ((int)pageDefEdition.Width).ToString();
                this.PAGE_WIDTH.IsEnabled = false;

                this.PAGE_HEIGHT.Text = ((int)pageDefEdition.Height).ToString();
                this.PAGE_HEIGHT.IsEnabled = false;
            }  

            // Copies the caller's list so later changes to it do not affect the combo mapping;
            // otherwise builds entries from PrgDef.pageSubtypeList with a scale of "1".
            if (positionList != null)
                pageTypesList = new List<pageTypeDetail>(positionList);
            else
            {
                pageTypesList = new List<pageTypeDetail>();
                for (int i = 0; i < PrgDef.pageSubtypeList.Count; i++)
                {
                    pageTypeDetail p = new pageTypeDetail();
                    p._defImageScale = "1";
                    p.Value = PrgDef.pageSubtypeList[i];
                    pageTypesList.Add(p);
                }
            }
       
            if ((pageDef.HasHeaderVisible) && (Constants.AllowBordersOnPage))
            {
                b = new System.Windows.Data.Binding("Header");
                b.Source = pageDefEdition;
                b.Mode = System.Windows.Data.BindingMode.TwoWay;
                this.CHKBOX_HEADER.SetBinding(CheckBox.IsCheckedProperty, b);
                // The header box stays bound but is locked when the size cannot be edited.
                if (!pageDef.SizeEnabled)
                    this.CHKBOX_HEADER.IsEnabled = false;
            }
            else
            {
                // Without header support the box keeps the reference value but is hidden.
                this.CHKBOX_HEADER.IsChecked = pageDefReference.Header;
                this.CHKBOX_HEADER.Visibility = Visibility.Hidden;
            }

            // Carga la lista de niveles de dibujo
            SetPositionList(pageTypesList, defPosName);

            // Pone el foregroud en rojo o negro
            TestNameAndDesc(pAncestor, pNewPage, PAGE_NAME.Text, PAGE_DESC.Text);
        }
        #endregion

        #region Metodos Publicos
        /// <summary>
        /// Establece los comboBox izquierdos con los datos de los niveles últimos
        /// </summary>
        public void SetPositionList(List<pageTypeDetail> posList, string defPosName)
        {
            // Null or empty lists leave the combo and the copy's PageSubType unchanged, and the
            // selection handler is not attached.
            if (posList == null)
                return;
            if (!(posList.Count > 0))
                return;
            try
            {
                // Detached so that Clear and setting SelectedIndex below do not run the handler
                // while the items are rebuilt; it is attached again afterwards.
                this.cBoxSelPageLevel.SelectionChanged -= this.cBoxSelPageLevel_SelectionChanged;
            }
            catch
            {
                TracerScreen.ConsoleWriteLine("");
            }
            int idx = 0;
            cBoxSelPageLevel.Items.Clear();
            for (int i = 0; i < posList.Count; i++)
            {
                System.Windows.Controls.ComboBoxItem cbItem = new System.Windows.Controls.ComboBoxItem();
                System.Windows.Controls.TextBlock txBlock = new System.Windows.Controls.TextBlock();
                txBlock.Text = UITextLookupConverter.Traduccion(posList[i].Value);
                cbItem.Content = txBlock;
                cBoxSelPageLevel.Items.Add(cbItem);
                // Case-insensitive match; when there is no match or no default name, index 0 is
                // used, and with duplicates the last match wins, e.g. values A, b, B with default
                // "b" select index 2.
                if (defPosName != null && defPosName!="")
                {
                    if (string.Compare(posList[i].Value, defPosName, true) == 0)
                        idx = i;
                }
            }
            cBoxSelPageLevel.SelectedIndex = idx;
            this.cBoxSelPageLevel.SelectionChanged += this.cBoxSelPageLevel_SelectionChanged;
            // Set by hand because the handler was detached when the index was chosen.
            pageDefEdition.PageSubType = pageTypesList[cBoxSelPageLevel.SelectedIndex].Value;
        }

        /// <summary>
        /// modo de edición de los datos de la página ya creada
        /// </summary>
        public void SetEditionMode()
        {
            System.Windows.Data.Binding b = UITextLookupConverter.CreateBinding("WinTitlePageProperties");
            LBL_NEW_PAGE.SetBinding(System.Windows.Controls.Label.ContentProperty, b);
            // Selects the reference's subtype (last case-insensitive match); if SetPositionList
            // attached the handler, each change here also updates the copy's PageSubType.
            for (int i = 0; i < pageTypesList.Count; i++)
            {
                if (string.Compare(pageDefReference.PageSubType, pageTypesList[i].Value, true) == 0)
                    cBoxSelPageLevel.SelectedIndex = i;
            }
            if (cBoxSelPageLevel.SelectedIndex < 0)
                cBoxSelPageLevel.SelectedIndex = PrgDef.DefIdxPageSubtypeList;
            // The subtype of an existing page is shown but cannot be changed.
            cBoxSelPageLevel.IsEnabled = false;

            // A non-editable page locks name and size; the description remains editable.
            if (!pageDefReference.Editable)
            {
                PAGE_NAME.IsEnabled = false;
                PAGE_WIDTH.IsEnabled = false;
                PAGE_HEIGHT.IsEnabled = false;
            }
        }
        #endregion

        #region Metodos Privados
        /// <summary>
        /// Returns true if either text fails. A null argument skips that field, which lets the text
        /// handlers check one field at a time. abort is the number of existing uses allowed: 0 for
        /// a new page or a changed text, 1 when an existing page keeps its current text (the page
        /// itself). For example, editing page P1 without renaming allows P1's single use, but
        /// renaming it to a name already in use once fails. Ancestors of other types get only the
        /// empty and expression checks.
        /// </summary>
        private bool TestNameAndDesc(object sld, bool NewPage, string name, string desc)
        {
            bool error = false;
            int abort = 1;

            if (name != null)
            {
                if (NewPage)
                    abort = 0;
                else
                    abort = 1;
                // Case-sensitive comparison against the reference, so a change in case alone
                // counts as a new text.
                if ((abort != 0) && (string.Compare(name, pageDefReference.Name) != 0))
                    abort = 0;

                if ((!string.IsNullOrEmpty(name)) &&
                     SVGManager.ValidateNameAgainstExpression(name) &&
                     (!(sld is SLDiagram) || DrawingPageMngr.IsNameUniqueAtSLDDiagram(sld as SLDiagram, name, abort)) &&
                     (!(sld is GraphicalDiagrams) || ((sld as GraphicalDiagrams).getHMI().IsNameInUse(name, true) <= abort)))
                {
                    PAGE_NAME.Foreground = Brushes.Black;
                }
                else
                {
                    error = true;
                    PAGE_NAME.Foreground = Brushes.Red;
                }
            }
            if (desc != null)
            {
                if (NewPage)
                    abort = 0;
                else
                    abort = 1;
                // Same tolerance rule as for the name, applied to the description.
                if ((abort != 0) && (string.Compare(desc, pageDefReference.Desc) != 0))
                    abort = 0;

                if ((!string.IsNullOrEmpty(desc)) &&
                     SVGManager.ValidateNameAgainstExpression(desc) &&
                     (!(sld is SLDiagram) || DrawingPageMngr.IsDescUniqueAtSLDDiagram(sld as SLDiagram, desc, abort)) &&
                     (!(sld is GraphicalDiagrams) || ((sld as GraphicalDiagrams).getHMI().IsDescInUse(desc, true) <= abort)))
                {
                    PAGE_DESC.Foreground = Brushes.Black;
                }
                else
                {
                    error = true;
                    PAGE_DESC.Foreground = Brushes.Red;
                }
            }
            return error;
        }
        #endregion

        #region Eventos
        /// <summary>
        /// Cuando cambia el tipo de página
        /// </summary>
        private void cBoxSelPageLevel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Falls back to the default subtype index if the selection has been lost.
            if (cBoxSelPageLevel.SelectedIndex < 0)
                cBoxSelPageLevel.SelectedIndex = PrgDef.DefIdxPageSubtypeList;
            pageDefEdition.PageSubType = pageTypesList[cBoxSelPageLevel.SelectedIndex].Value;
        }
        private void MoveWindowMgr(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Lets the user drag the window with the mouse.
            this.DragMove();
        }
        private void LBL_BUT_OK_Click(object sender, RoutedEventArgs e)
        {   
            bool error = false;
            // The digit check on the text catches non-numeric input, which the bound Width value
            // alone would not reflect; 100 is the minimum, so "99" turns red.
            if (!PAGE_WIDTH.Text.HasOnlyDigits() || (pageDefEdition.Width < 100))
            {
                this.PAGE_WIDTH.Foreground = Brushes.Red;
                error = true;
            }
            else
            {
                this.PAGE_WIDTH.Foreground = Brushes.Black;
            }
            if (!PAGE_HEIGHT.Text.HasOnlyDigits() || pageDefEdition.Height < 100)
            {
                this.PAGE_HEIGHT.Foreground = Brushes.Red;
                error = true;
            } 
            else
            {
                this.PAGE_HEIGHT.Foreground = Brushes.Black;
            }

            // Both texts are checked again because the text handlers check only the field that
            // changed.
            if (TestNameAndDesc(pAncestor, pNewPage, PAGE_NAME.Text, PAGE_DESC.Text))
            {
                error = true;
            }

            // Only when every check passes is the result set to true and the copy written back
            // into the caller's PageDefinition; otherwise the dialog stays open with the failing
            // fields in red.
            if (error)
                return;

            // Cierro indicando de que todo ha ido bien
            this.DialogResult = true;

            // Y devuelvo los datos al original
            pageDefEdition.Clone2(pageDefReference);

            Close();
        }

        private void LBL_BUT_CANCEL_Click(object sender, RoutedEventArgs e)
        {
            // The working copy is dropped, so the reference keeps its original values.
            this.DialogResult = false;
            Close();
        }

        private void PAGE_DESC_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Checks only the description, leaving the name's color unchanged.
            TestNameAndDesc(pAncestor, pNewPage, null, PAGE_DESC.Text);
        }

        private void PAGE_NAME_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Checks only the name, leaving the description's color unchanged.
            TestNameAndDesc(pAncestor, pNewPage, PAGE_NAME.Text, null);
        }
        #endregion
    }
    #endregion
}
