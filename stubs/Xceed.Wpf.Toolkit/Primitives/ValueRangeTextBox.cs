// Stand-in for the Extended WPF Toolkit (Xceed.Wpf.Toolkit.Primitives): ValueRangeTextBox, a text box that keeps a Value in step with its text.
using System.Windows;
using System.Windows.Controls;

namespace Xceed.Wpf.Toolkit.Primitives
{
    /// <summary>
    /// A text box with a bindable Value: editing the text sets Value (before TextChanged is raised), and
    /// setting Value rewrites the text. Derived boxes choose how text and value convert.
    /// </summary>
    public class ValueRangeTextBox : TextBox
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(object), typeof(ValueRangeTextBox),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        private bool syncing;

        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = (ValueRangeTextBox)d;
            if (box.syncing)
                return;
            box.syncing = true;
            try
            {
                string text = box.ValueToText(e.NewValue);
                if (text != box.Text)
                    box.Text = text;
            }
            finally
            {
                box.syncing = false;
            }
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            if (!syncing)
            {
                syncing = true;
                try
                {
                    Value = TextToValue(Text);
                }
                finally
                {
                    syncing = false;
                }
            }
            base.OnTextChanged(e);
        }

        /// <summary>Takes the value again from the current text (after a setting that changes the conversion).</summary>
        protected void RefreshValue()
        {
            syncing = true;
            try
            {
                Value = TextToValue(Text);
            }
            finally
            {
                syncing = false;
            }
        }

        protected virtual string ValueToText(object value)
        {
            return value == null ? string.Empty : value.ToString();
        }

        protected virtual object TextToValue(string text)
        {
            return text;
        }
    }
}
