/*
 * Modal picker for one entry from a list of GeneralDef items. Each entry's name and description
 * are shown in two combo boxes whose indexes mirror each other. An entry can be excluded when its
 * id matches thisSLDID, and the entry matching entrySelectedID is preselected. Pressing OK reports
 * DialogResult true and updates SelectedID only if the chosen index differs from the preselected
 * one.
 */
using System.Windows;
using System.Windows.Input;
using System.Collections.Generic;
using System.Windows.Controls;
using System;

using Cymemex.Common.ICFDataManager;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ResourceLibrary.Translation;
using WINFORM = System.Windows.Forms;

namespace CYMEMEX.DrameNia.Editor
{
    /// <summary>
    /// Interaction logic for SelectPageGrp.xaml
    /// </summary>
    public partial class SelectPageGrp : Window
    {
      /// <summary>
      /// Holds only the entries that were shown, in the same order as the items of both combo
      /// boxes, so a combo index maps directly to an entry here.
      /// </summary>
      private List<GeneralDef> listWorkingSLDs;
      /// <summary>
      /// Index of the preselected entry within listWorkingSLDs; it stays -1 if no id matched.
      /// </summary>
      private int initialIndex = -1;
      /// <summary>
      /// Keeps entrySelectedID unless OK is pressed with a changed selection.
      /// </summary>
      private string selectedID = null;
      public string SelectedID
      {
        get { return selectedID; }
      }
      //-----------------------------------------------------------------------------------------
      public SelectPageGrp(string winTitle, string thisSLDID, bool filterCurSLD, List<GeneralDef> listAllSLDs, string entrySelectedID)
      {
        this.InitializeComponent();
        selectedID = entrySelectedID;
        listWorkingSLDs = new List<GeneralDef>();
        
        this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        
        this.LBL_TITLE.SetBinding(Label.ContentProperty, UITextLookupConverter.CreateBinding(winTitle));

        for (int i = 0; i < listAllSLDs.Count; i++)
        {
          // The comparison ignores case, so with filterCurSLD true and thisSLDID "A", an entry
          // with id "a" is left out; with filterCurSLD false, every entry is kept.
          if (String.Compare(listAllSLDs[i].id, thisSLDID, true) != 0 || filterCurSLD == false)
          {
            PAGEGRP_NAME_SELECTOR.Items.Add(listAllSLDs[i].name);
            PAGEGRP_DESC_SELECTOR.Items.Add(listAllSLDs[i].desc);
            listWorkingSLDs.Add(listAllSLDs[i]);
            if (String.Compare(listAllSLDs[i].id, selectedID, true) == 0 )
            {
              // Count - 1 is the index of the entry just added; if several ids match, the last one
              // wins.
              initialIndex = listWorkingSLDs.Count - 1;
              PAGEGRP_NAME_SELECTOR.SelectedIndex = initialIndex;
              PAGEGRP_DESC_SELECTOR.SelectedIndex = initialIndex;
            }
          }
        }
        // The handlers are attached after filling, so the preselection above does not trigger
        // them; an empty list gets no handlers.
        if(PAGEGRP_NAME_SELECTOR.Items.Count != 0)
        {
          PAGEGRP_NAME_SELECTOR.SelectionChanged += PAGEGRP_NAME_SELECTOR_SelectionChanged;
          PAGEGRP_DESC_SELECTOR.SelectionChanged += PAGEGRP_DESC_SELECTOR_SelectionChanged;
        }
      }
      //-----------------------------------------------------------------------------------------
      public int GetNumberOfOptions()
      {
        // Counts the entries left after filtering, so a caller can see whether there is anything
        // to choose.
        return PAGEGRP_NAME_SELECTOR.Items.Count;
      }
      //-----------------------------------------------------------------------------------------
      private void PAGEGRP_DESC_SELECTOR_SelectionChanged(object sender, SelectionChangedEventArgs e)
      {
        // The other handler is detached while its box is set, so that the assignment does not call
        // straight back into the mirroring.
        PAGEGRP_NAME_SELECTOR.SelectionChanged -= PAGEGRP_NAME_SELECTOR_SelectionChanged;
        PAGEGRP_NAME_SELECTOR.SelectedIndex = (sender as ComboBox).SelectedIndex;
        PAGEGRP_NAME_SELECTOR.SelectionChanged += PAGEGRP_NAME_SELECTOR_SelectionChanged;
      }
      //-----------------------------------------------------------------------------------------
      private void PAGEGRP_NAME_SELECTOR_SelectionChanged(object sender, SelectionChangedEventArgs e)
      {
        PAGEGRP_DESC_SELECTOR.SelectionChanged -= PAGEGRP_DESC_SELECTOR_SelectionChanged;
        PAGEGRP_DESC_SELECTOR.SelectedIndex = (sender as ComboBox).SelectedIndex;
        PAGEGRP_DESC_SELECTOR.SelectionChanged += PAGEGRP_DESC_SELECTOR_SelectionChanged;
      }
      //-----------------------------------------------------------------------------------------
      private void MoveWindowMgr(object sender, MouseButtonEventArgs e)
      {
        this.DragMove();
      }
      //-----------------------------------------------------------------------------------------
      private void LBL_BUT_OK_Click(object sender, RoutedEventArgs e)
      {
        // If initialIndex is 2 and the user leaves or returns the choice to 2, the result is false
        // and SelectedID stays unchanged. If nothing was preselected (-1), picking index 0 gives
        // true.
        if (initialIndex != PAGEGRP_NAME_SELECTOR.SelectedIndex)
        {
          selectedID = listWorkingSLDs[PAGEGRP_NAME_SELECTOR.SelectedIndex].id;
          this.DialogResult = true;
        }
        else this.DialogResult = false;
        this.Close();
      }
      //-----------------------------------------------------------------------------------------
      private void LBL_BUT_CANCEL_Click(object sender, RoutedEventArgs e)
      {
        // Cancel never changes SelectedID.
        this.DialogResult = false;
        this.Close();
      }
    }
}
