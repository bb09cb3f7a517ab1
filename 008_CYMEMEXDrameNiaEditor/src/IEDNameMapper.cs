/*
 * Builds one row of the IED remapping list: a check box, a label with the original name and a
 * combo box of candidate names, each placed at a fixed canvas offset. Checking the box enables the
 * combo and selects its first entry, and unchecking clears the selection and disables the combo.
 * After the dialog closes, the owner reads IsChecked, OrgName and NewName to build its name map.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace CYMEMEX.DrameNia.Editor
{
	/// <summary>
	/// Check box + Combo box para 
	/// invocar al ClonePositionOrButtonWin
	/// y que este realice cada mapado
	/// </summary>
	public class IEDNameMapper : Canvas
	{
		public bool IsChecked
		{
			get
			{
				return cbMapSwitch.IsChecked == true;
			}
		}
		public string OrgName
		{
			get
			{
				return (orgName.Content.ToString());
			}
		}
		public string NewName
		{
			get
			{
				// Index 0 counts as the "no name" entry, so both no selection and the first item
				// give an empty string.
				return ((cboxNames.SelectedItem == null) ? "" : (cboxNames.SelectedIndex == 0) ? "" : cboxNames.SelectedItem.ToString());
			}
		}

		CheckBox cbMapSwitch;
		Label orgName;
		ComboBox cboxNames;
		
		int cbWidth = 15;
		int labelWidth = 120;
		int comboWidth = 140;
		int sep = 10;
		
		public IEDNameMapper(string iedName, List<string> iedOtherNames)
		{
			this.Height = 20;

			cbMapSwitch = new CheckBox();
			cbMapSwitch.Checked += new RoutedEventHandler(cbMapSwitch_Checked);
			cbMapSwitch.Unchecked += new RoutedEventHandler(cbMapSwitch_Unchecked);

			orgName = new Label();
			orgName.Content = iedName;
			orgName.Width = labelWidth;
			orgName.VerticalAlignment = VerticalAlignment.Top;

			cboxNames = new ComboBox();
			cboxNames.Width = comboWidth;
			if (iedOtherNames != null) {
				for (int i = 0; i < iedOtherNames.Count; i++) cboxNames.Items.Add(iedOtherNames[i]);
			}
			
			cboxNames.IsEnabled = false;

			this.Children.Add(cbMapSwitch);
			Canvas.SetLeft(cbMapSwitch, sep);
			Canvas.SetTop (cbMapSwitch, 5);
			this.Children.Add(orgName);
			Canvas.SetLeft(orgName, sep + cbWidth + sep);
			Canvas.SetTop (orgName, 0);
			this.Children.Add(cboxNames);
			// The left offsets work out as follows: check box at 10, label at 10+15+10 = 35, combo
			// at 35+120+10 = 165.
			Canvas.SetLeft(cboxNames, sep + cbWidth + sep + labelWidth + sep);
			Canvas.SetTop (cboxNames, 3);
		}

		void cbMapSwitch_Unchecked(object sender, RoutedEventArgs e)
		{
			cboxNames.SelectedIndex = -1;
			cboxNames.IsEnabled = false;
		}

		void cbMapSwitch_Checked(object sender, RoutedEventArgs e)
		{
			cboxNames.SelectedIndex = 0;
			cboxNames.IsEnabled = true;
		}
	}
}
