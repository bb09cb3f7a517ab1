// Stand-in for IPAddressControlLib: IPAddressControl, a Windows Forms box for an IPv4 address (four fields of 0-255 with dots).
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace IPAddressControlLib
{
    /// <summary>
    /// Four numeric fields of 0 to 255 between dots. Text is the four fields joined with dots, so an empty box
    /// reads "..."; setting Text fills the fields from such a string. Typing '.' or a space, or a third digit,
    /// moves to the next field; the arrow keys and Backspace cross the dots.
    /// </summary>
    public class IPAddressControl : UserControl
    {
        private const int FieldCount = 4;

        private readonly TextBox[] fields = new TextBox[FieldCount];
        private readonly Rectangle[] dots = new Rectangle[FieldCount - 1];
        private bool allowInternalTab;
        private bool autoHeight = true;
        private bool readOnly;
        private bool settingText;

        /// <summary>
        /// This stub offers only Text, ReadOnly, AllowInternalTab and AutoHeight; the library's
        /// control also has members such as Blank, AnyBlank, Clear, GetAddressBytes,
        /// SetAddressBytes and SetFieldFocus, which this stub lacks.
        /// </summary>
        public IPAddressControl()
        {
            SuspendLayout();
            for (int i = 0; i < FieldCount; i++)
            {
                var field = new TextBox
                {
                    BorderStyle = BorderStyle.None,
                    MaxLength = 3,
                    TextAlign = HorizontalAlignment.Center,
                    TabStop = i == 0,
                    Tag = i,
                };
                field.KeyPress += FieldKeyPress;
                field.KeyDown += FieldKeyDown;
                field.TextChanged += FieldTextChanged;
                field.Leave += FieldLeave;
                fields[i] = field;
                Controls.Add(field);
            }
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = SystemColors.Window;
            BorderStyle = BorderStyle.Fixed3D;
            ResumeLayout(false);
            LayoutFields();
        }

        /// <summary>When true, Tab moves from field to field before leaving the control.</summary>
        [DefaultValue(false)]
        public bool AllowInternalTab
        {
            get { return allowInternalTab; }
            set
            {
                allowInternalTab = value;
                for (int i = 1; i < FieldCount; i++)
                    fields[i].TabStop = value;
            }
        }

        /// <summary>When true, the height follows the font.</summary>
        [DefaultValue(true)]
        public bool AutoHeight
        {
            get { return autoHeight; }
            set
            {
                autoHeight = value;
                if (value)
                    Height = FittingHeight();
            }
        }

        [DefaultValue(false)]
        public bool ReadOnly
        {
            get { return readOnly; }
            set
            {
                readOnly = value;
                foreach (var box in fields)
                    box.ReadOnly = value;
            }
        }

        [Browsable(true)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public override string Text
        {
            get { return string.Join(".", Array.ConvertAll(fields, f => f.Text)); }
            set
            {
                string[] parts = (value ?? string.Empty).Split('.');
                settingText = true;
                try
                {
                    for (int i = 0; i < FieldCount; i++)
                        fields[i].Text = i < parts.Length ? Clamp(parts[i].Trim()) : string.Empty;
                }
                finally
                {
                    settingText = false;
                }
                OnTextChanged(EventArgs.Empty);
            }
        }

        /// <summary>The address in braces, e.g. "{192.168.0.1}" (an empty box gives "{...}").</summary>
        public override string ToString()
        {
            return "{" + Text + "}";
        }

        // A field holds nothing or a number of 0 to 255 in digits; more than 255 becomes 255.
        private static string Clamp(string text)
        {
            int value;
            // Every field's range is fixed at 0 to 255 in this stub, whereas the library lets
            // SetFieldRange give each field its own lower and upper bound.
            if (text.Length == 0 || !int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out value))
                return string.Empty;
            return Math.Min(value, 255).ToString(CultureInfo.InvariantCulture);
        }

        private void FieldKeyPress(object sender, KeyPressEventArgs e)
        {
            var field = (TextBox)sender;
            int index = (int)field.Tag;
            if (char.IsDigit(e.KeyChar) || char.IsControl(e.KeyChar))
                return;
            e.Handled = true;
            if ((e.KeyChar == '.' || e.KeyChar == ' ') && field.Text.Length > 0 && field.SelectionLength == 0)
                MoveTo(index + 1, false);
        }

        private void FieldKeyDown(object sender, KeyEventArgs e)
        {
            var field = (TextBox)sender;
            int index = (int)field.Tag;
            bool atStart = field.SelectionStart == 0 && field.SelectionLength == 0;
            bool atEnd = field.SelectionStart == field.Text.Length && field.SelectionLength == 0;
            switch (e.KeyCode)
            {
                case Keys.Left:
                    if (atStart && MoveTo(index - 1, true))
                        e.Handled = true;
                    break;
                case Keys.Right:
                    if (atEnd && MoveTo(index + 1, false))
                        e.Handled = true;
                    break;
                case Keys.Back:
                    if (atStart && index > 0)
                    {
                        var previous = fields[index - 1];
                        if (!readOnly && previous.Text.Length > 0)
                            previous.Text = previous.Text.Substring(0, previous.Text.Length - 1);
                        MoveTo(index - 1, true);
                        e.Handled = true;
                    }
                    break;
                case Keys.Home:
                    MoveTo(0, false);
                    e.Handled = true;
                    break;
                case Keys.End:
                    MoveTo(FieldCount - 1, true);
                    e.Handled = true;
                    break;
            }
        }

        private void FieldTextChanged(object sender, EventArgs e)
        {
            if (settingText)
                return;
            var field = (TextBox)sender;
            int value;
            if (field.Text.Length > 0 && (!int.TryParse(field.Text, NumberStyles.None, CultureInfo.InvariantCulture, out value) || value > 255))
            {
                // Over 255 becomes 255; what isn't digits (pasted) is dropped.
                settingText = true;
                field.Text = Clamp(field.Text);
                field.SelectionStart = field.Text.Length;
                settingText = false;
            }
            OnTextChanged(EventArgs.Empty);
            if (field.Focused && field.Text.Length == field.MaxLength && field.SelectionStart == field.MaxLength)
                MoveTo((int)field.Tag + 1, false);
        }

        private void FieldLeave(object sender, EventArgs e)
        {
            // Leading zeros go when the field is left ("007" reads 7).
            var field = (TextBox)sender;
            string clamped = Clamp(field.Text);
            if (clamped != field.Text)
                field.Text = clamped;
        }

        private bool MoveTo(int index, bool caretAtEnd)
        {
            if (index < 0 || index >= FieldCount)
                return false;
            var field = fields[index];
            field.Focus();
            field.SelectionStart = caretAtEnd ? field.Text.Length : 0;
            field.SelectionLength = caretAtEnd ? 0 : field.Text.Length;
            return true;
        }

        protected override void OnEnter(EventArgs e)
        {
            base.OnEnter(e);
            if (Array.TrueForAll(fields, f => !f.Focused))
                MoveTo(0, false);
        }

        private int FittingHeight()
        {
            int border = BorderStyle == BorderStyle.Fixed3D ? SystemInformation.Border3DSize.Height * 2
                : BorderStyle == BorderStyle.FixedSingle ? SystemInformation.BorderSize.Height * 2 : 0;
            return fields[0].PreferredHeight + border + 2;
        }

        protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified)
        {
            if (autoHeight && fields[0] != null)
                height = Math.Max(FittingHeight(), MinimumSize.Height);
            base.SetBoundsCore(x, y, width, height, specified);
        }

        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            if (fields[0] == null)
                return;
            if (autoHeight)
                Height = FittingHeight();
            LayoutFields();
        }

        protected override void OnBackColorChanged(EventArgs e)
        {
            base.OnBackColorChanged(e);
            foreach (var field in fields)
                if (field != null)
                    field.BackColor = BackColor;
        }

        protected override void OnForeColorChanged(EventArgs e)
        {
            base.OnForeColorChanged(e);
            foreach (var field in fields)
                if (field != null)
                    field.ForeColor = ForeColor;
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            LayoutFields();
        }

        private void LayoutFields()
        {
            if (fields[FieldCount - 1] == null)
                return;
            var client = ClientSize;
            int dotWidth = TextRenderer.MeasureText(".", Font).Width;
            int fieldWidth = Math.Max(1, (client.Width - dotWidth * (FieldCount - 1)) / FieldCount);
            int fieldHeight = fields[0].PreferredHeight;
            int top = Math.Max(0, (client.Height - fieldHeight) / 2);
            int x = 0;
            for (int i = 0; i < FieldCount; i++)
            {
                fields[i].SetBounds(x, top, fieldWidth, fieldHeight);
                x += fieldWidth;
                if (i < FieldCount - 1)
                {
                    dots[i] = new Rectangle(x, top, dotWidth, fieldHeight);
                    x += dotWidth;
                }
            }
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            foreach (var dot in dots)
                TextRenderer.DrawText(e.Graphics, ".", Font, dot, Enabled ? ForeColor : SystemColors.GrayText, BackColor,
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.Bottom | TextFormatFlags.NoPadding);
        }
    }
}
