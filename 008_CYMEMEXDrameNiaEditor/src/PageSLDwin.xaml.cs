/*
 * Dialog that edits a single-line diagram's name and description, plus its page name, width,
 * height and header flag. All edits go to a working copy, and the passed definition is written to
 * only when OK passes validation. The constructor clones the definition, binds the text boxes
 * two-way to the copy and colours the fields through TestNameAndDesc. Each TextChanged handler
 * then revalidates just its own field. SetEditionMode is called after construction to retitle the
 * window and to lock fields of a non-editable page. OK checks the sizes and names again, clones
 * the copy back and closes with DialogResult true.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Data;
using Xceed.Wpf.Toolkit;

using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.CentralError;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.Translation;

namespace CYMEMEX.DrameNia.Editor
{
	/// <summary>
	/// Define a SLD con los parámetros de nombre, desc.
	/// Define las dimensiones de la página.
	/// Puede introducirse desde botón derecho delete posición
	/// o desde el árbol de edición para editar un SLD ya definido
	/// </summary>
	public partial class NewSLDPage : Window
	{

		/// <summary>
		/// The caller's definition is overwritten only by a successful OK, and its Name and Desc
		/// serve as the "unchanged" reference during validation.
		/// </summary>
		private PageGrpDefinition ref2pageDef;
		/// <summary>
		/// This is the working copy that every binding points at.
		/// </summary>
		private PageGrpDefinition pageSLDEdition;
		private HMI pHMI;
		private Boolean pNewSLD;

		public NewSLDPage(HMI curHMI, PageGrpDefinition sldDef, Boolean newSLD)
		{
			InitializeComponent();
			
			Owner = Application.Current.MainWindow;
			WindowStartupLocation = WindowStartupLocation.CenterScreen;
			
			ref2pageDef = sldDef;
			pHMI = curHMI;			
			pNewSLD = newSLD;
			
			// Clonar el objeto original a un nuevo SLD sobre el queel editor trabajará
			// En caso de cancel dialog result => no se copia nada, si OK, copia todo.
			pageSLDEdition = new PageGrpDefinition();
			sldDef.Clone2(pageSLDEdition);

			// Multiple bindings!

			Binding myBind01 = new System.Windows.Data.Binding("Name");
			myBind01.Source = pageSLDEdition;
			myBind01.Mode = BindingMode.TwoWay;
			SLDNAME.SetBinding(TextBox.TextProperty, myBind01);

			Binding myBind02 = new System.Windows.Data.Binding("Desc");
			myBind02.Source = pageSLDEdition;
			myBind02.Mode = BindingMode.TwoWay;
			SLDDESC.SetBinding(TextBox.TextProperty, myBind02);

			/////////////////
			// aqui se unen los campos del XAML con los 
			// campos del objeto pageSLDEdition mediante bindings bidireccionales con TWO WAY mode
			Binding myBind03 = new System.Windows.Data.Binding("Name");
			myBind03.Source = pageSLDEdition.pageDef;
			myBind03.Mode = BindingMode.TwoWay;
			PAGENAME.SetBinding(TextBox.TextProperty, myBind03);

			Binding myBind04 = new System.Windows.Data.Binding("Width");
			myBind04.Source = pageSLDEdition.pageDef;
			myBind04.Mode = BindingMode.TwoWay;
			PAGE_WIDTH.SetBinding(TextBox.TextProperty, myBind04);

			Binding myBind05 = new System.Windows.Data.Binding("Height");
			myBind05.Source = pageSLDEdition.pageDef;
			myBind05.Mode = BindingMode.TwoWay;
			PAGE_HEIGHT.SetBinding(TextBox.TextProperty, myBind05);

			// The header check box is bound only when the page shows a header and borders are
			// allowed. Otherwise it takes the value once and is hidden, so the user cannot change
			// it.
			if ( (sldDef.pageDef.HasHeaderVisible) && (Constants.AllowBordersOnPage) )
			{
				Binding myBind06 = new System.Windows.Data.Binding("Header");
				myBind06.Source = pageSLDEdition.pageDef;
				myBind06.Mode = BindingMode.TwoWay;
				CHKBOX_HEADER.SetBinding(CheckBox.IsCheckedProperty, myBind06);
			}
			else
			{
				// Don't work this bind
				CHKBOX_HEADER.IsChecked = pageSLDEdition.pageDef.Header;
				CHKBOX_HEADER.Visibility = Visibility.Collapsed;
			}

			// Pages without size editing keep width, height and header locked, whichever header
			// branch ran above.
			if (!sldDef.pageDef.SizeEnabled)
			{
				PAGE_WIDTH.IsEnabled = false;
				PAGE_HEIGHT.IsEnabled = false;
				CHKBOX_HEADER.IsEnabled = false;
			}

			// This first pass only colours the fields red or black, and its returned flag is
			// ignored.
			TestNameAndDesc (pHMI, pNewSLD, SLDNAME.Text, SLDDESC.Text, PAGENAME.Text);
		}

		/// <summary>
		/// Call this after the constructor. It replaces the title label with a translated binding,
		/// and for non-editable pages it locks the name, page name and size but leaves the
		/// description editable.
		/// </summary>
		public void SetEditionMode()
		{
			Binding myBind = UITextLookupConverter.CreateBinding("WinTitleSLDProperties");
			LBL_NEW_PAGESLD.SetBinding(Label.ContentProperty, myBind);

			if (!pageSLDEdition.pageDef.Editable)
			{
				SLDNAME.IsEnabled = false;
				PAGENAME.IsEnabled = false;
				PAGE_WIDTH.IsEnabled = false;
				PAGE_HEIGHT.IsEnabled = false;
			}
		}

		/// <summary>
		/// Returns true when any checked field fails, and a null argument skips that field so each
		/// TextChanged handler can validate one box. Name and description must be non-empty, unique
		/// in the HMI and match the name expression, while the page name is only checked for being
		/// non-empty and matching the expression.
		/// </summary>
		bool TestNameAndDesc(HMI hmi, Boolean newSLD, String name, String desc, String page)
		{
			Boolean anyError = false;

			int edition = 1;

			if (name != null)
			{
				if (newSLD == true) edition = 0; else edition = 1;
				// edition is 1 only when editing an existing SLD whose text equals the stored
				// value. For example, editing "SLD1" and keeping "SLD1" passes 1, while renaming
				// it to "SLD2" passes 0.
				if ((edition == 1) && (String.Compare(name, ref2pageDef.Name) != 0)) edition = 0;
				if (string.IsNullOrEmpty(name) || !DrawingPageMngr.IsSLDiagramNameUniqueAtHMI(hmi, name, edition) ||
					!SVGManager.ValidateNameAgainstExpression(name))
				{
					anyError = true;
					SLDNAME.Foreground = Brushes.Red;
				}
				else SLDNAME.Foreground = Brushes.Black;
			}

			if (desc != null)
			{
				if (newSLD == true) edition = 0; else edition = 1;
				if ((edition == 1) && (String.Compare(desc, ref2pageDef.Desc) != 0)) edition = 0;
				if (string.IsNullOrEmpty(desc) || !DrawingPageMngr.IsSLDiagramDescUniqueAtHMI(hmi, desc, edition) ||
					!SVGManager.ValidateNameAgainstExpression(desc))
				{
					anyError = true;
					SLDDESC.Foreground = Brushes.Red;
				}
				else SLDDESC.Foreground = Brushes.Black;
			}

			if (page != null)
			{
				if (newSLD == true) edition = 0; else edition = 1;

				if (string.IsNullOrEmpty(page) || !SVGManager.ValidateNameAgainstExpression(page))
				{
					anyError = true;
					PAGENAME.Foreground = Brushes.Red;
				}
				else PAGENAME.Foreground = Brushes.Black;
			}

			return (anyError);
		}

		// GESTION DE VENTANA
		/////////////////////
		private void MoveWindowMgr(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			this.DragMove();
		}

		private void LBL_BUT_OK_Click(object sender, RoutedEventArgs e)
		{
			// Check values
			/////////////////////////////////
			Boolean error = false;

			// Both the text and the bound value are checked: the text must be digits only and the
			// model width at least 100, so a width of 80 turns the box red.
			if (PAGE_WIDTH.Text.HasOnlyDigits() == false || pageSLDEdition.pageDef.Width < 100)
			{
				PAGE_WIDTH.Foreground = Brushes.Red;
				error = true;
			}
			else PAGE_WIDTH.Foreground = Brushes.Black;

			if (PAGE_HEIGHT.Text.HasOnlyDigits() == false || pageSLDEdition.pageDef.Height < 100)
			{
				PAGE_HEIGHT.Foreground = Brushes.Red;
				error = true;
			}
			else PAGE_HEIGHT.Foreground = Brushes.Black;

			if (TestNameAndDesc (pHMI, pNewSLD, SLDNAME.Text, SLDDESC.Text, PAGENAME.Text) == true) error = true;
			if (error) return;
				
			// The page definition's description is synced from the SLD description before the copy
			// is cloned back into the original.
			pageSLDEdition.pageDef.Desc = pageSLDEdition.Desc;
			pageSLDEdition.Clone2(ref2pageDef);
			DialogResult = true;
			Close();
		}

		private void LBL_BUT_CANCEL_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
			Close();
		}

		private void PAGENAME_TextChanged(object sender, TextChangedEventArgs e)
		{
			// Only the page-name check runs here, so any colour already shown on SLDNAME or
			// SLDDESC stays as it is.
			TestNameAndDesc (pHMI, pNewSLD, null, null, PAGENAME.Text);
		}

		private void SLDDESC_TextChanged(object sender, TextChangedEventArgs e)
		{
			TestNameAndDesc (pHMI, pNewSLD, null, SLDDESC.Text, null);
		}

		private void SLDNAME_TextChanged(object sender, TextChangedEventArgs e)
		{
			TestNameAndDesc (pHMI, pNewSLD, SLDNAME.Text, null, null);
		}
	}
}
