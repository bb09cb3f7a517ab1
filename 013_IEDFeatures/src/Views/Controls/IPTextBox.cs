using System;
using System.Windows.Controls;
using System.Windows.Data;
using A = Xceed.Wpf.Toolkit;

namespace IEDFeatures.Views.Controls
{
    public class IPTextBox : A.MaskedTextBox
    {
        public IPTextBox()
        {
            // Commas are literals in the mask, so the validation rule splits on either '.' or ','
            // to accept the separator the culture renders.
            Mask = "999,999,999,999";
            // A space prompt lets the handler below strip unfilled positions with a plain Replace.
            PromptChar = ' ';
            // With literals included, the separators reach Value and so reach the validation rule.
            IncludeLiteralsInValue = true;
            TextChanged += IPTextBox_ValueChanged;
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // Get the binding
            Binding bind = BindingOperations.GetBinding(this, A.Primitives.ValueRangeTextBox.ValueProperty);
            if (bind == null)
                return;

            // Create a new binding with the same path as the original plus some additional properties
            Binding newBinding = new Binding();
            // Only the path is copied; converter, source and triggers of the original binding are
            // dropped.
            newBinding.Path = bind.Path;
            newBinding.Mode = BindingMode.TwoWay;

            // Add our validation rule
            newBinding.ValidationRules.Add(new IPv4ValidationRule());

            // Set our modified binding on the control
            SetBinding(A.Primitives.ValueRangeTextBox.ValueProperty, newBinding);
        }

        private void IPTextBox_ValueChanged(object sender, TextChangedEventArgs textChangedEventArgs)
        {
            // Assigning Value here can raise TextChanged again; a second pass finds no spaces
            // left.
            if (Value != null)
                Value = Value.ToString().Replace(" ", "");
        }

        public class IPv4ValidationRule : ValidationRule
        {
            public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
            {
                // Check if there is no value
                if (value == null)
                {
                    // Return a new ValidationResult indicating that the text is invalid
                    return new ValidationResult(false, "Please enter an IP Address.");
                }

                // Check each number block
                int octetValue;
                foreach (string octetString in value.ToString().Split('.', ','))
                {
                    // Blocks that fail to parse, such as empty ones, are rejected.
                    if (!int.TryParse(octetString, out octetValue))
                        return new ValidationResult(false, "Please enter a complete IP Address.");

                    // Check if the value is greater than 255
                    if (octetValue > 255)
                    {
                        // Return a new ValidationResult indicating that the IP address contains invalid blocks
                        return new ValidationResult(false, "Each octet of an IP Address should be between 0 and 255.");
                    }
                }
                // Return a new ValidationResult indicating that the IP address is valid
                return new ValidationResult(true, null);
            }
        }
    }
}
