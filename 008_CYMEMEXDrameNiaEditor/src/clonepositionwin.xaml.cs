/*
 * Dialog with two modes, chosen by whether an SLD diagram is passed. In SLD mode it duplicates a
 * position into a chosen single-line diagram, validating name and description against that
 * diagram. In button mode it pastes a button or remaps its signals, checking only the button text
 * against the active page. Both modes list one IEDNameMapper row per used IED name so each can be
 * mapped to another IED. On OK, checked rows whose new name differs from the original go into the
 * caller's dictionary, which the constructor empties first. Validation results set text colours
 * and, in button mode, whether OK is enabled.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Xceed.Wpf.Toolkit;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.CentralError;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.ResourceLibrary;

using Cymemex.Common.ResourceLibrary.Translation;
using CYMEMEX.DrameNia.Editor;

using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Documents;

namespace CYMEMEX.DrameNia.Editor
{
	/// <summary>
	/// (1) Duplicate panel. To be used from right btn menu on a cloned selection on the panel
	/// 
	/// (2) To paste a button on the panel or to remap its signals.
	/// </summary>
	public partial class ClonePositionOrButtonWin : Window
	{
		public string name { get { return PAGE_NAME.Text; } }
		public string desc { get { return PAGE_DESC.Text; } }
		public SLDiagram SelectedSLDiagram
		{
			get
			{
				return pUsedSLDDiagram;
			}
		}
		
		private List<IEDNameMapper> listNames = new List<IEDNameMapper>();
		private EditorConsola refEditorHMI;
		/// <summary>
		/// This map from original to new IED name belongs to the caller; it is cleared on
		/// construction and filled only on OK.
		/// </summary>
		private Dictionary<string, string> _dictMap;
		private SLDiagram pUsedSLDDiagram;
		private bool remapeando;
		/// <summary>
		/// Stays -1 in button mode, or when the current diagram is not in the HMI's list. Handlers
		/// use it only as a guard and read the live selector index instead.
		/// </summary>
		private int SelSLDiagramIndex = -1;
		private List<GeneralDef> listSLDiagram = null;

		public ClonePositionOrButtonWin
			(object m_object, SLDiagram usedSLDDiagram,
			 string NameOrText, string defPosDesc,
			 List<string> usedIEDNames, List<string> allIEDNames,
			 Dictionary<string, string> dictMap, bool remapeando_par)
			: base()
		{
			InitializeComponent();

			WindowStartupLocation = WindowStartupLocation.CenterScreen;
			Owner = GlobalVariables.MainWindow;

			dictMap.Clear();
			_dictMap = dictMap;

			LBL_NAME.Content = UITextLookupConverter.Traduccion("Name");
			PAGE_NAME.Text = NameOrText;

			///////////////
			// Paste als SLD
			pUsedSLDDiagram = usedSLDDiagram;
			remapeando = remapeando_par;
			if (this.pUsedSLDDiagram != null)
			{
				PAGE_NAME.TextChanged += new TextChangedEventHandler(PAGE_NAME_TextChanged);

				LBL_DESC.Content = UITextLookupConverter.Traduccion("Description");
				PAGE_DESC.Text = defPosDesc;
				PAGE_DESC.TextChanged += new TextChangedEventHandler(PAGE_DESC_TextChanged);
				
				// In SLD mode the object is expected to be the HMI. Its diagram list fills the
				// selector, and the entry whose object is the current diagram becomes selected.
				HMI cur_hmi = m_object as HMI;				
				listSLDiagram = cur_hmi.GetSLDInfo();
				for (int i = 0; i < listSLDiagram.Count; i++)
				{
					SLDListSelector.Items.Add(listSLDiagram[i].desc);
					if (listSLDiagram[i].obj == usedSLDDiagram) SelSLDiagramIndex = i;
				}
				SLDListSelector.SelectedIndex = SelSLDiagramIndex;
				
				TestNameAndDesc(usedSLDDiagram, NameOrText, defPosDesc);

				// With a single diagram there is nothing to choose, so no selection handler is
				// attached.
				if (listSLDiagram.Count == 1) SLDListSelector.IsEnabled = false;
				else SLDListSelector.SelectionChanged += new SelectionChangedEventHandler(SLDListSelector_SelectionChanged);
			}
			///////////////
			// Paste a Boton en el panel
			else
			{
				if (remapeando)
				{
					PAGE_NAME.IsEnabled = false;
					LBL_NEW_POSITION.Content = UITextLookupConverter.Traduccion("MenuItemRemapSignals");
				} else LBL_NEW_POSITION.Content = UITextLookupConverter.Traduccion("PasteButton");
				
				PAGE_NAME.TextChanged += new TextChangedEventHandler(BUTTON_NAME_TextChanged);
				
				LBL_DESC.Visibility = Visibility.Collapsed;
				PAGE_DESC.Visibility = Visibility.Collapsed;
				LBL_UNIFILAR.Visibility = Visibility.Collapsed;
				SLDListSelector.Visibility = Visibility.Collapsed;

				refEditorHMI = m_object as EditorConsola;
				remapeando = remapeando_par;

				TestButtonText(PAGE_NAME.Text);
			}

			// Parte comun
			STACKPanel.Orientation = System.Windows.Controls.Orientation.Vertical;
			// Inserting at index 0 changes the caller's list. That first entry is the "map to
			// empty" choice, which IEDNameMapper returns as an empty string.
			allIEDNames.Insert(0, UITextLookupConverter.Traduccion("MapToEmpty"));
			for (int i = 0; i < usedIEDNames.Count; i++)
			{
				IEDNameMapper c_item = new IEDNameMapper(usedIEDNames[i], allIEDNames);
				STACKPanel.Children.Add(c_item);
				listNames.Add(c_item);
			}
		}
		
		void BUTTON_NAME_TextChanged(Object sender, TextChangedEventArgs e)
		{
			TestButtonText(PAGE_NAME.Text);
		}
		
		// Para el cambio de texto en el campo de Desc
		void PAGE_DESC_TextChanged(Object sender, TextChangedEventArgs e)
		{
			if (SelSLDiagramIndex != -1)
			{
				TestNameAndDesc ((listSLDiagram[SLDListSelector.SelectedIndex].obj as SLDiagram), PAGE_NAME.Text, PAGE_DESC.Text);
			}
		}

		// Para el cambio de texto en el campo de Name
		void PAGE_NAME_TextChanged(Object sender, TextChangedEventArgs e)
		{
			if (SelSLDiagramIndex != -1)
			{
				TestNameAndDesc ((listSLDiagram[SLDListSelector.SelectedIndex].obj as SLDiagram), PAGE_NAME.Text, PAGE_DESC.Text);
			}
		}

		// Para cambio del unifilar
		void SLDListSelector_SelectionChanged(Object sender, SelectionChangedEventArgs e)
		{
			if (SelSLDiagramIndex != -1)
			{
				pUsedSLDDiagram = (listSLDiagram[SLDListSelector.SelectedIndex].obj as SLDiagram);
				TestNameAndDesc (pUsedSLDDiagram, PAGE_NAME.Text, PAGE_DESC.Text);
			}
		}

		private void ClonePositionOrButtonWin_KeyDown(object sender, KeyEventArgs e)
		{
			switch (e.Key)
			{
			case Key.Return:

				// In button mode, Return is swallowed while the text is invalid; otherwise the key
				// is left unhandled.
				if (listSLDiagram == null && TestButtonText(PAGE_NAME.Text))
				{
					e.Handled = true;
					return;
				}
				break;
			}
			e.Handled = false;
		}

		bool TestButtonText(string button_text)
		{
			bool anyError = false;

			// When remapping, the name field is disabled, so the text is never checked and OK
			// stays enabled.
			if (remapeando)
			{
				PAGE_NAME.Foreground = Brushes.Black;
				LBL_BUT_OK.IsEnabled = true;
				return (anyError);
			}

			// Returns true on error. A valid text must be non-empty, unique among the active
			// page's buttons and match the name expression, and the result also turns OK on or
			// off.
			if (string.IsNullOrEmpty(button_text) ||
				!DrawingPageMngr.IsTextUniqueAtButtonsPanel(refEditorHMI.GetActivePage(), button_text) ||
				!SVGManager.ValidateNameAgainstExpression(button_text))
			{
				anyError = true;
				PAGE_NAME.Foreground = Brushes.Red;
				LBL_BUT_OK.IsEnabled = false;
			}
			else
			{
				PAGE_NAME.Foreground = Brushes.Black;
				LBL_BUT_OK.IsEnabled = true;
			}
			
			return (anyError);
		}
		
		bool TestNameAndDesc(SLDiagram sld, string name, string desc)
		{
			bool anyError = false;

			// Name and description are validated and coloured independently, and both uniqueness
			// checks pass 0 as the third argument.
			if (string.IsNullOrEmpty(name) || !DrawingPageMngr.IsNameUniqueAtSLDDiagram(sld, name, 0) ||
				!SVGManager.ValidateNameAgainstExpression(name))
			{
				anyError = true;
				PAGE_NAME.Foreground = Brushes.Red;
			}
			else PAGE_NAME.Foreground = Brushes.Black;
			
			if (string.IsNullOrEmpty(desc) || !DrawingPageMngr.IsDescUniqueAtSLDDiagram(sld, desc, 0) ||
				!SVGManager.ValidateNameAgainstExpression(desc))
			{
				anyError = true;
				PAGE_DESC.Foreground = Brushes.Red;
			}
			else PAGE_DESC.Foreground = Brushes.Black;
			
			return (anyError);
		}
		
		// GESTION DE VENTANA
		private void MoveWindowMgr(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			this.DragMove();
		}
		
		private void LBL_BUT_OK_Click(object sender, RoutedEventArgs e)
		{
			// Check values
			if (SelSLDiagramIndex != -1)
			if (TestNameAndDesc ((listSLDiagram[SLDListSelector.SelectedIndex].obj as SLDiagram), PAGE_NAME.Text, PAGE_DESC.Text) == true)
			{
				MessageBoxResult result = Xceed.Wpf.Toolkit.MessageBox.Show(
					this, UITextLookupConverter.Traduccion("NameDescNotUniques"), "", MessageBoxButton.OK, MessageBoxImage.Warning);
				return;
			}
			DialogResult = true;
			
			// For example, rows A→B (checked), C→"map to empty" (checked) and D (unchecked) give
			// A:B and C:"". A row whose new name equals its original adds nothing.
			for (int i = 0; i < listNames.Count; i++) if (listNames[i].IsChecked)
			{
				if (String.Compare(listNames[i].OrgName, listNames[i].NewName) !=0)				
				{
					// A repeated original name keeps the first mapping and logs a developer error
					// instead of throwing.
					if (!_dictMap.ContainsKey(listNames[i].OrgName))
					{
						_dictMap.Add(listNames[i].OrgName, listNames[i].NewName);
					}
					else
					{
						// IEDNAME DUPLICATED !!
						CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.PROGRAMMING_ERROR, CentralConsoleAndErrorManager.ErrorDetails.NOT_CONTROLED, "Duplicated ied <" + listNames[i].OrgName + "> at dictionary.");
					}
				}
			}
			Close();
		}

		private void LBL_BUT_CANCEL_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
			Close();
		}
	}
}
