// Stand-in for the Extended WPF Toolkit (Xceed.Wpf.Toolkit): MaskedTextBox, a text box whose input follows a mask (System.ComponentModel.MaskedTextProvider).
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using Xceed.Wpf.Toolkit.Primitives;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// Input is checked against Mask (the MaskedTextProvider syntax: 0 digit, 9 digit or space, L letter,
    /// ',' and '.' the culture's separators, ...): characters go into the next free edit position, literals
    /// are stepped over, Backspace and Delete clear positions. Unfilled positions show PromptChar. Value is
    /// the entered text, with the literals when IncludeLiteralsInValue, without the prompts.
    /// </summary>
    public class MaskedTextBox : ValueRangeTextBox
    {
        private string mask = string.Empty;
        private char promptChar = '_';
        private bool includeLiteralsInValue = true;

        public string Mask
        {
            get { return mask; }
            set
            {
                mask = value ?? string.Empty;
                if (mask.Length > 0)
                    Text = ValueToText(Value);
            }
        }

        public char PromptChar
        {
            get { return promptChar; }
            set
            {
                MaskedTextProvider provider = CurrentProvider();
                promptChar = value;
                if (provider != null)
                {
                    provider.PromptChar = value;
                    Text = provider.ToDisplayString();
                }
            }
        }

        public bool IncludeLiteralsInValue
        {
            get { return includeLiteralsInValue; }
            set
            {
                includeLiteralsInValue = value;
                RefreshValue();
            }
        }

        /// <summary>A provider for the mask, empty; null when there is no mask.</summary>
        private MaskedTextProvider NewProvider()
        {
            if (mask.Length == 0)
                return null;
            var provider = new MaskedTextProvider(mask, CultureInfo.CurrentCulture);
            provider.PromptChar = promptChar;
            return provider;
        }

        /// <summary>A provider holding the current text; null when there is no mask.</summary>
        private MaskedTextProvider CurrentProvider()
        {
            MaskedTextProvider provider = NewProvider();
            if (provider != null)
                provider.Set(Text ?? string.Empty);
            return provider;
        }

        protected override object TextToValue(string text)
        {
            MaskedTextProvider provider = NewProvider();
            if (provider == null || !provider.Set(text ?? string.Empty))
                return base.TextToValue(text);
            return provider.ToString(false, includeLiteralsInValue);
        }

        /// <summary>
        /// Puts the value's characters into the mask in order: a literal in the value moves to the
        /// position after that literal in the mask, so "10.0.1" fills a dotted mask group by group.
        /// </summary>
        protected override string ValueToText(object value)
        {
            MaskedTextProvider provider = NewProvider();
            if (provider == null)
                return base.ValueToText(value);

            string s = value == null ? string.Empty : value.ToString();
            int pos = 0;
            foreach (char c in s)
            {
                while (pos < provider.Length && !provider.IsEditPosition(pos) && provider[pos] != c)
                    pos++;
                if (pos >= provider.Length)
                    break;
                if (!provider.IsEditPosition(pos))
                {
                    pos++;                                  // the literal itself
                    continue;
                }
                MaskedTextResultHint hint;
                if (provider.VerifyChar(c, pos, out hint))
                {
                    provider.Replace(c, pos);
                    pos++;
                }
                else
                {
                    int literal = NextLiteral(provider, pos, c);
                    if (literal >= 0)
                        pos = literal + 1;
                }
            }
            return provider.ToDisplayString();
        }

        private static int NextLiteral(MaskedTextProvider provider, int from, char c)
        {
            for (int i = from; i < provider.Length; i++)
                if (!provider.IsEditPosition(i) && provider[i] == c)
                    return i;
            return -1;
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            MaskedTextProvider provider = CurrentProvider();
            if (provider == null || IsReadOnly)
            {
                base.OnPreviewTextInput(e);
                return;
            }
            e.Handled = true;

            int pos = SelectionStart;
            if (SelectionLength > 0)
                ClearRange(provider, SelectionStart, SelectionStart + SelectionLength - 1);
            foreach (char c in e.Text)
            {
                int literal = pos < provider.Length && provider.IsEditPosition(pos) ? -1 : NextLiteral(provider, pos, c);
                if (literal == pos)
                {
                    pos++;                                  // typed the literal that stands here
                    continue;
                }
                int edit = provider.FindEditPositionFrom(pos, true);
                if (edit < 0)
                    break;
                MaskedTextResultHint hint;
                if (provider.VerifyChar(c, edit, out hint))
                {
                    provider.Replace(c, edit);
                    pos = edit + 1;
                }
                else
                {
                    // A separator typed early skips to the next group.
                    literal = NextLiteral(provider, pos, c);
                    if (literal >= 0)
                        pos = literal + 1;
                }
            }
            Text = provider.ToDisplayString();
            CaretIndex = System.Math.Min(pos, Text.Length);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            MaskedTextProvider provider = (e.Key == Key.Back || e.Key == Key.Delete) && !IsReadOnly ? CurrentProvider() : null;
            if (provider == null)
            {
                base.OnPreviewKeyDown(e);
                return;
            }
            e.Handled = true;

            int caret = SelectionStart;
            if (SelectionLength > 0)
            {
                ClearRange(provider, SelectionStart, SelectionStart + SelectionLength - 1);
            }
            else if (e.Key == Key.Back)
            {
                int edit = provider.FindEditPositionFrom(caret - 1, false);
                if (edit >= 0)
                {
                    ClearRange(provider, edit, edit);
                    caret = edit;
                }
            }
            else
            {
                int edit = provider.FindEditPositionFrom(caret, true);
                if (edit >= 0)
                    ClearRange(provider, edit, edit);
            }
            Text = provider.ToDisplayString();
            CaretIndex = System.Math.Max(0, System.Math.Min(caret, Text.Length));
        }

        /// <summary>Empties the edit positions from start to end, leaving the others in place.</summary>
        private static void ClearRange(MaskedTextProvider provider, int start, int end)
        {
            for (int i = start; i <= end && i < provider.Length; i++)
                if (provider.IsEditPosition(i))
                    provider.Replace(provider.PromptChar, i);
        }
    }
}
