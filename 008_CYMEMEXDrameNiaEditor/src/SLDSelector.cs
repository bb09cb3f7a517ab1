using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.ResourceLibrary.Translation;

namespace CYMEMEX.DrameNia.Editor
{
    /// <summary>
    /// The bar under the HMI pages that lists the single-line diagrams of the HMI. Picking one
    /// opens it in the editor; the "new" button adds a diagram (hidden in the simple working mode,
    /// where the diagrams follow the positions by themselves).
    /// </summary>
    public class SLDSelector : DockPanel
    {
        private readonly EditorConsola editor;
        private readonly HMI hmi;
        private List<GeneralDef> sldInfo;
        private readonly ComboBox sldCombo;
        private readonly Button newSLDButton;
        private bool updating;

        public SLDSelector(EditorConsola ed, HMI pHMI) : this(ed, pHMI, pHMI == null ? null : pHMI.GetSLDInfo())
        {
        }

        public SLDSelector(EditorConsola ed, SLDiagram selSLD, List<GeneralDef> genInfo) : this(ed, selSLD.getHMI(), genInfo)
        {
            SetSelectedIndex(selSLD.ID);
        }

        public SLDSelector(EditorConsola ed, HMI pHMI, List<GeneralDef> genInfo)
        {
            editor = ed;
            hmi = pHMI;
            sldInfo = genInfo ?? new List<GeneralDef>();
            LastChildFill = true;

            TextBlock label = new TextBlock();
            label.Text = UITextLookupConverter.Traduccion("Unifilar") + ": ";
            label.VerticalAlignment = VerticalAlignment.Center;
            label.Margin = new Thickness(4, 0, 4, 0);
            DockPanel.SetDock(label, Dock.Left);
            Children.Add(label);

            newSLDButton = new Button();
            newSLDButton.Content = UITextLookupConverter.Traduccion("AddNewSLD");
            newSLDButton.Margin = new Thickness(4, 1, 4, 1);
            newSLDButton.Click += (s, e) => { if (editor != null) editor.AddNewSLDAndPageFromScratch(); };
            DockPanel.SetDock(newSLDButton, Dock.Right);
            Children.Add(newSLDButton);

            sldCombo = new ComboBox();
            sldCombo.MinWidth = 200;
            sldCombo.HorizontalAlignment = HorizontalAlignment.Left;
            sldCombo.SelectionChanged += SldCombo_SelectionChanged;
            Children.Add(sldCombo);

            FillCombo(null);
        }

        /// <summary>
        /// The ID of the diagram picked, or null when none is.
        /// </summary>
        public string SelectedID
        {
            get
            {
                int idx = sldCombo.SelectedIndex;
                if (idx < 0 || idx >= sldInfo.Count) return null;
                return sldInfo[idx].id;
            }
        }

        /// <summary>
        /// Reads the diagrams of the HMI again (names may have changed, diagrams been added or
        /// deleted), keeping the diagram picked when it still exists.
        /// </summary>
        public void UpdateData()
        {
            string selected = SelectedID;
            if (hmi != null)
                sldInfo = hmi.GetSLDInfo() ?? new List<GeneralDef>();
            FillCombo(selected);
        }

        /// <summary>
        /// In autolink mode the diagrams follow the positions: the user only picks one.
        /// </summary>
        public void SetSimpleWorkingMode()
        {
            newSLDButton.Visibility = Visibility.Collapsed;
        }

        public void SetSelectedIndex(string sldId)
        {
            updating = true;
            sldCombo.SelectedIndex = IndexOf(sldId);
            updating = false;
        }

        /// <summary>
        /// Adds a diagram with that name and description to the HMI and picks it.
        /// </summary>
        public SLDiagram AddNewSLD(EditorConsola ed, HMI h, string name, string desc)
        {
            SLDiagram sld = SVGManager.AddSLDDiagram(h, name, desc);
            UpdateData();
            if (sld != null)
                SetSelectedIndex(sld.ID);
            return sld;
        }

        private void FillCombo(string selectedId)
        {
            updating = true;
            sldCombo.Items.Clear();
            foreach (GeneralDef gd in sldInfo)
            {
                ComboBoxItem item = new ComboBoxItem();
                item.Content = UITextLookupConverter.Traduccion(gd.name);
                item.ToolTip = UITextLookupConverter.Traduccion(gd.desc);
                sldCombo.Items.Add(item);
            }
            sldCombo.SelectedIndex = IndexOf(selectedId);
            updating = false;
        }

        private int IndexOf(string sldId)
        {
            if (sldId == null) return -1;
            for (int i = 0; i < sldInfo.Count; i++)
                if (string.Compare(sldInfo[i].id, sldId, StringComparison.OrdinalIgnoreCase) == 0)
                    return i;
            return -1;
        }

        private void SldCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (updating) return;
            int idx = sldCombo.SelectedIndex;
            if (idx < 0 || idx >= sldInfo.Count) return;
            if (EditorConsola.mainView != null)
                EditorConsola.mainView.ActivateReceivedObject(sldInfo[idx].obj, null, true);
        }
    }
}
