// Stand-in for the Extended WPF Toolkit (Xceed.Wpf.Toolkit): DoubleUpDown, a text box for a number that Up/Down and the mouse wheel step.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// Edits a double: typed text is taken on Enter or when the box loses focus (text that is not a
    /// number gives the last value back); Up/Down and the mouse wheel add or take Increment. Value stays
    /// between Minimum and Maximum, is shown with FormatString in CultureInfo, and every change raises
    /// ValueChanged with the old and new value.
    /// </summary>
    public class DoubleUpDown : TextBox
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(double?), typeof(DoubleUpDown),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged, CoerceValue));

        public static readonly RoutedEvent ValueChangedEvent =
            EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<object>), typeof(DoubleUpDown));

        private double? minimum;
        private double? maximum;
        private double? increment = 1;
        private string formatString = string.Empty;
        private CultureInfo cultureInfo = CultureInfo.CurrentCulture;

        public double? Value
        {
            get { return (double?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public double? Minimum
        {
            get { return minimum; }
            set { minimum = value; CoerceValue(ValueProperty); }
        }

        public double? Maximum
        {
            get { return maximum; }
            set { maximum = value; CoerceValue(ValueProperty); }
        }

        /// <summary>The step of Up/Down and of one wheel notch.</summary>
        public double? Increment
        {
            get { return increment; }
            set { increment = value; }
        }

        /// <summary>A numeric format such as "F2"; empty shows the plain number.</summary>
        public string FormatString
        {
            get { return formatString; }
            set { formatString = value ?? string.Empty; ShowValue(); }
        }

        /// <summary>The culture that shows and reads the number.</summary>
        public CultureInfo CultureInfo
        {
            get { return cultureInfo; }
            set { cultureInfo = value ?? CultureInfo.CurrentCulture; ShowValue(); }
        }

        public event RoutedPropertyChangedEventHandler<object> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        private static object CoerceValue(DependencyObject d, object baseValue)
        {
            var upDown = (DoubleUpDown)d;
            var value = (double?)baseValue;
            if (value == null)
                return null;
            double v = value.Value;
            if (upDown.maximum.HasValue && v > upDown.maximum.Value) v = upDown.maximum.Value;
            if (upDown.minimum.HasValue && v < upDown.minimum.Value) v = upDown.minimum.Value;
            return v;
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var upDown = (DoubleUpDown)d;
            upDown.ShowValue();
            upDown.RaiseEvent(new RoutedPropertyChangedEventArgs<object>(e.OldValue, e.NewValue, ValueChangedEvent));
        }

        private void ShowValue()
        {
            double? value = Value;
            Text = value.HasValue ? value.Value.ToString(formatString, cultureInfo) : string.Empty;
        }

        /// <summary>Takes the typed text as the new value.</summary>
        private void CommitText()
        {
            string text = Text.Trim();
            double parsed;
            if (text.Length == 0)
                Value = null;
            else if (double.TryParse(text, NumberStyles.Float | NumberStyles.AllowThousands, cultureInfo, out parsed))
                Value = parsed;
            ShowValue();
        }

        private void Step(int direction)
        {
            if (IsReadOnly || !IsEnabled)
                return;
            CommitText();
            double start = Value ?? (minimum.HasValue && minimum.Value > 0 ? minimum.Value : 0);
            Value = start + direction * (increment ?? 1);
            CaretIndex = Text.Length;
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Up:
                    Step(1);
                    e.Handled = true;
                    break;
                case Key.Down:
                    Step(-1);
                    e.Handled = true;
                    break;
                case Key.Enter:
                    CommitText();
                    e.Handled = true;
                    break;
            }
            base.OnPreviewKeyDown(e);
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            if (IsKeyboardFocusWithin)
            {
                Step(e.Delta > 0 ? 1 : -1);
                e.Handled = true;
            }
            base.OnMouseWheel(e);
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            CommitText();
            base.OnLostKeyboardFocus(e);
        }
    }
}
