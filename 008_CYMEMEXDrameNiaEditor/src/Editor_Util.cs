/*
 * StatusView keeps six label strings and copies them, prefixed with "| " separators, into the
 * shared GenericAppStatusInfo.Instance object; each public method changes one label and then
 * refreshes only the status field that shows it. ComboBoxColorSelector is a ComboBox that shows
 * one swatch per color string, keeping its private color list in the same order as Items so an
 * index means the same color in both. It forwards SelectionChanged to an optional callback. The
 * fill and set methods detach that handler first, so selections they make in code never reach the
 * callback.
 */
using System;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Controls;
using System.Windows;

namespace CYMEMEX.DrameNia.Editor {
    /// <summary>
    /// Clase auxiliar que almacenara el estado del editor con las ultimas operaciones realizadas por el usuario en IxnebexEditor
    /// </summary>
    #region StatusView
    public class StatusView {
        /// <summary>
        /// Chooses which status field ActualizaBarraStatus rewrites; 'all' has no case of its own
        /// and falls to the default branch, which rewrites every field.
        /// </summary>
        private enum opts2update {
            posicion = 0,
            misc,
            msg,
            tool,
            grid,
            all
        }
        /// <summary>
        /// Raw label texts; an empty string leaves only the separator and caption visible in the
        /// status field.
        /// </summary>
        private string Label_x = "";
        private string Label_y = "";
        private string Label_Misc = "";
        private string Label_Msg = "";
        private string Label_Tool = "";
        private string Label_Grid = "";
        public StatusView() {
            // Pushes the empty labels into every field, so the status starts as "| X:     |  Y: ",
            // "|  | ", "| " and "| ".
            ActualizaBarraStatus(opts2update.all);
        }
        /// <summary>
        /// Clears all six labels and then refreshes every field at once.
        /// </summary>
        private void ResetStatus() {
            Label_x = "";
            Label_y = "";
            Label_Msg = "";
            Label_Tool = "";
            Label_Misc = "";
            Label_Grid = "";
            ActualizaBarraStatus(opts2update.all);
        }
        private void ActualizaBarraStatus(opts2update msg2update) {
            // Any exception thrown while writing to the status object is swallowed here, so a
            // status update never fails its caller.
            try {
                switch (msg2update) {
                    case opts2update.posicion: {
                            Cymemex.Common.ResourceLibrary.GenericAppStatusInfo.Instance.StatusDetail = "| X: " + Label_x + "    |  Y: " + Label_y;
                        }
                        break;
                    // Tool and grid share the single Labels field, so updating either one rewrites
                    // both texts and keeps the other as it was.
                    case opts2update.grid: {
                            Cymemex.Common.ResourceLibrary.GenericAppStatusInfo.Instance.Labels = "| " + Label_Tool + " | " + Label_Grid;
                        }
                        break;
                    case opts2update.tool: {
                            Cymemex.Common.ResourceLibrary.GenericAppStatusInfo.Instance.Labels = "| " + Label_Tool + " | " + Label_Grid;
                        }
                        break;
                    case opts2update.misc: {
                            Cymemex.Common.ResourceLibrary.GenericAppStatusInfo.Instance.MiscInfo = "| " + Label_Misc;
                        }
                        break;
                    case opts2update.msg: {
                            Cymemex.Common.ResourceLibrary.GenericAppStatusInfo.Instance.ExtraInfo = "| " + Label_Msg;
                        }
                        break;
                    default: {
                            Cymemex.Common.ResourceLibrary.GenericAppStatusInfo.Instance.StatusDetail = "| X: " + Label_x + "    |  Y: " + Label_y;
                            Cymemex.Common.ResourceLibrary.GenericAppStatusInfo.Instance.Labels = "| " + Label_Tool + " | " + Label_Grid;
                            Cymemex.Common.ResourceLibrary.GenericAppStatusInfo.Instance.MiscInfo = "| " + Label_Misc;
                            Cymemex.Common.ResourceLibrary.GenericAppStatusInfo.Instance.ExtraInfo = "| " + Label_Msg;
                        }
                        break;
                }
            } catch { }
        }

        /// <summary>
        /// The int casts truncate toward zero: (12.7, -0.5) becomes (12, 0), so a point just left
        /// of the origin still shows as 0 instead of being blanked.
        /// </summary>
        public void UpdatePosAtStatus(System.Windows.Point newPoint) {
            UpdatePosAtStatus((int)newPoint.X, (int)newPoint.Y);
        }

        public void UpdatePosAtStatus(int posx, int posy) {
            // A negative value on either axis blanks both coordinates, e.g. (-1, 5) shows empty X
            // and Y.
            if (posx < 0 || posy < 0) {
                Label_x = "";
                Label_y = "";
            } else {
                Label_x = posx.ToString();
                Label_y = posy.ToString();
            }
            ActualizaBarraStatus(opts2update.posicion);
        }

        public void UpdateMsgAtStatus(string msg) {
            Label_Msg = msg;
            ActualizaBarraStatus(opts2update.msg);
        }

        /// <summary>
        /// Clears only the message; the position, tool, grid and misc texts stay as they are.
        /// </summary>
        public void ResetMsgAtStatus() {
            Label_Msg = "";
            ActualizaBarraStatus(opts2update.msg);
        }

        /// <summary>
        /// Tool text goes into the shared Labels field together with the current grid text.
        /// </summary>
        public void UpdateToolAtStatus(string msg) {
            Label_Tool = msg;
            ActualizaBarraStatus(opts2update.tool);
        }

        public void UpdateMiscAtStatus(string msg) {
            Label_Misc = msg;
            ActualizaBarraStatus(opts2update.misc);
        }

        public void UpdateGridInfoAtStatus(string msg)
        {
            Label_Grid = msg;
            ActualizaBarraStatus(opts2update.grid);
        }

        /// <summary>
        /// Empties only the grid half of Labels; the tool text is written again unchanged.
        /// </summary>
        public void ClearGridInfoAtStatus()
        {
            Label_Grid = "";
            ActualizaBarraStatus(opts2update.grid);
        }

    }
    #endregion

    /// <summary>
    /// Clase auxiliar para gestionar el combo del selector de colores en los denominados Rex en el editor de DrameNia
    /// </summary>
    #region ColorSelectorComboBox
    public class ComboBoxColorSelector : ComboBox {
        /// <summary>
        /// Color strings in the same order as Items, so index i here names the swatch at Items[i].
        /// </summary>
        private System.Collections.Generic.List<string> listSelectionColors;
        /// <summary>
        /// Write-only; the callback's bool result is ignored when the handler forwards to it.
        /// </summary>
        public System.Func<object, SelectionChangedEventArgs, bool> CallBackSelectionChanged {
            set {
                cbSelectionChanged = value;
            }
        }
        private System.Func<object, SelectionChangedEventArgs, bool> cbSelectionChanged;

        /// <summary>
        /// Declared without override, it hides the base property, so this check only runs for calls
        /// made through a ComboBoxColorSelector reference; enabling succeeds only when more than
        /// one color is loaded, and with zero or one the control stays disabled.
        /// </summary>
        public bool IsEnabled {
            get {
                return base.IsEnabled;
            }
            set {
                if (listSelectionColors.Count > 1)
                    base.IsEnabled = value;
                else
                    base.IsEnabled = false;
            }
        }

        public ComboBoxColorSelector()
            : base() {
            Height = 18;
            Width = 35;
            VerticalAlignment = VerticalAlignment.Center;
            HorizontalAlignment = HorizontalAlignment.Left;
            // The handler is attached before the list exists, but it only forwards to
            // cbSelectionChanged, which is null until a callback is set.
            SelectionChanged += ComboBoxColorSelector_SelectionChanged;
            listSelectionColors = new System.Collections.Generic.List<string>();
            cbSelectionChanged = null;
        }

        public ComboBoxColorSelector(string msgToolTip)
            : this() {
            // The tooltip is a binding built from msgToolTip by the translation converter rather
            // than a fixed string.
            System.Windows.Data.Binding BondI18n_TT = Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.CreateBinding(msgToolTip);
            SetBinding(ToolTipProperty, BondI18n_TT);
        }


        /// <summary>
        /// Función para rellenar el combo de la lista de colores definidos como debidos en el propio "script", en las variables CONST *_COLORES,
        /// en el cual se recibe la lista de colores y seguidamente se obtienen los índices sobre esta lista a ser aplicados a los denominados
        /// elem_estado_rex.color_brush
        /// </summary>
        public void FillColorSelectionComboWithList(System.Collections.Generic.List<string> listColors) {
            // Detached so the clearing, filling and SelectedIndex change below do not invoke the
            // callback; it is reattached at the end.
            SelectionChanged -= ComboBoxColorSelector_SelectionChanged;
            listSelectionColors.Clear();
            Items.Clear();

            // Entries are copied into the private list, so later changes to listColors do not
            // change the combo.
            listSelectionColors.AddRange(listColors);
            for (int i = 0; i < listSelectionColors.Count; i++) {
                // Transparent colors get a canvas holding the transparency image; every other
                // color gets a black-bordered 18x12 rectangle filled with the brush parsed from
                // the string.
                if (Cymemex.Common.ResourceLibrary.CYMEMEX_HMI_Converters.IsTransparent(listSelectionColors[i])) {
                    Canvas can = new Canvas();
                    can.Height = 12;
                    can.Width = 18;
                    can.Margin = new Thickness(1, 1, 1, 1);
                    Image im = new Image();
                    im.Source = Cymemex.Common.ResourceLibrary.CYMEMEX_HMI_ImgMngr.BitmapFromUri(new Uri(@"pack://application:,,,/Cymemex.Common.ResourceLibrary;component/Resources/Images/Transparent.png"));
                    im.Stretch = Stretch.UniformToFill;
                    can.Children.Add(im);
                    Canvas.SetTop(im, 0);
                    Canvas.SetLeft(im, 0);
                    can.HorizontalAlignment = HorizontalAlignment.Left;
                    Items.Add(can);
                } else {
                    Rectangle rectI = new Rectangle();
                    rectI.StrokeThickness = 1;
                    rectI.Stroke = System.Windows.Media.Brushes.Black;
                    rectI.Height = 12;
                    rectI.Width = 18;
                    rectI.Margin = new Thickness(1, 1, 1, 1);
                    rectI.Fill = Cymemex.Common.ResourceLibrary.CYMEMEX_HMI_Converters.GetBrushFromString(listSelectionColors[i]);
                    rectI.HorizontalAlignment = HorizontalAlignment.Left;
                    Items.Add(rectI);
                }
            }
            // Three colors enable the combo; a single color disables it and selects index 0 so
            // GetSelectedColor has an item to return.
            if (Items.Count > 1) /*Si solo hay un color posible no debe ser accesible por el usuario*/ IsEnabled = true;
            else {
                IsEnabled = false;
                this.SelectedIndex = 0; //solo para dar por sentado que al menos hay con que entre "GetSelectedColor()"
            }
            SelectionChanged += ComboBoxColorSelector_SelectionChanged;
        }

        /// <summary>
        /// Case-insensitive linear search: "RED" matches "red", the first duplicate wins, and -1 is
        /// returned and traced when nothing matches.
        /// </summary>
        public int GetIdxColorFromComboBox(string colorBrushVal) {
            int num_colors = listSelectionColors.Count;
            Cymemex.Common.TracerScreen.TracerScreen.WriteLine("GetIdxColorFromComboBox(), colorBrushVal={0}, num_colors={1}", colorBrushVal, num_colors);
            for (int i = 0; i < num_colors; i++) {
                if (string.Compare(listSelectionColors[i].ToString(), colorBrushVal, true /*ignoreCase*/) == 0) {
                    Cymemex.Common.TracerScreen.TracerScreen.WriteLine("\treturn={0}", i);
                    return i;
                }
            }
            Cymemex.Common.TracerScreen.TracerScreen.WriteLine("Color no encontrado, " + colorBrushVal);
            Cymemex.Common.TracerScreen.TracerScreen.WriteLine("\treturn=-1 ??!!");
            return -1;
        }

        public string GetColorFromIdx(int idx) {
            string ColorFromIdx;
            // An index equal to or above the number of colors returns "pink", e.g. idx 3 with
            // three colors.
            if (idx >= listSelectionColors.Count) ColorFromIdx = "pink";
            else ColorFromIdx = listSelectionColors[idx].ToString();
            return ColorFromIdx;
        }

        public string GetSelectedColor() {
            // With no selection and at least one color, index 0 is chosen; that change raises
            // SelectionChanged, so a set callback runs.
            if (SelectedIndex < 0) {
                if (listSelectionColors.Count > 0)
                    SelectedIndex = 0;
            }
            if (SelectedIndex >= listSelectionColors.Count) return "pink";
            string retVal = listSelectionColors[SelectedIndex].ToString();
            return retVal;
        }

        public void SetSelectedColor(string newSelecteColor) {
            Cymemex.Common.TracerScreen.TracerScreen.WriteLineTime("\t+1 SetSelectedColor()");
            // The lookup runs before the handler is detached; the assignment below then changes
            // the selection without invoking the callback.
            int IdxColorSelected = GetIdxColorFromComboBox(newSelecteColor);
            SelectionChanged -= ComboBoxColorSelector_SelectionChanged;
            if (IdxColorSelected > -1) SelectedIndex = IdxColorSelected;
            else SelectedIndex = 0; //en caso de que no se encuentre color ò se selecciona el 0 "Transparente"
            // Forces a layout pass before the handler is reattached.
            UpdateLayout();
            SelectionChanged += ComboBoxColorSelector_SelectionChanged;
        }

        /// <summary>
        /// Relays the event only when a callback has been set.
        /// </summary>
        private void ComboBoxColorSelector_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (cbSelectionChanged != null) {
                cbSelectionChanged(sender, e);
            }
        }
    }
    #endregion
}
