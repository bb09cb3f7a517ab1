using System;
using System.Globalization;
using System.Windows.Data;

namespace Cymemex.Common.ResourceLibrary.Translation
{
    /// <summary>
    /// Looks texts up in the language in use (CommonViewModel.Current.LanguageDefn). A key may
    /// carry the "trl:" prefix; a key with no text in the language comes back as it is, without
    /// the prefix. The class names no WPF type in its fields, so the lookup also runs where WPF is
    /// missing; only CreateBinding needs it.
    /// </summary>
    public class UITextLookupConverter
    {
        public static string Traduccion(string key)
        {
            return Translate(CommonViewModel.Current.LanguageDefn, key);
        }

        /// <summary>
        /// The reverse of Traduccion: gives the key whose text is the one shown, or the text
        /// itself when no key has it.
        /// </summary>
        public static string AntiTraduccion(string text)
        {
            UILanguageDefn defn = CommonViewModel.Current.LanguageDefn;
            if (text == null || defn == null)
            {
                return text;
            }
            return defn.GetKey(text) ?? text;
        }

        /// <summary>
        /// A one-way binding that shows the text of the key and follows every change of language.
        /// </summary>
        public static Binding CreateBinding(string key)
        {
            Binding binding = new Binding("LanguageDefn");
            binding.Source = CommonViewModel.Current;
            binding.Mode = BindingMode.OneWay;
            binding.Converter = new LookupConverter();
            binding.ConverterParameter = key;
            return binding;
        }

        private static string Translate(UILanguageDefn defn, string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return key;
            }
            string id = key.StartsWith(Constants.TranslationID) ? key.Substring(Constants.TranslationID.Length) : key;
            string text;
            if (defn != null && defn.TryGetText(id, out text) && !string.IsNullOrEmpty(text))
            {
                return text;
            }
            return id;
        }

        /// <summary>
        /// The value is the language definition, the parameter the key.
        /// </summary>
        private sealed class LookupConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return Translate(value as UILanguageDefn, parameter as string);
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return Binding.DoNothing;
            }
        }
    }

    /// <summary>
    /// The string-extension form: "Key".Traduccion() is UITextLookupConverter.Traduccion("Key").
    /// </summary>
    public static class UITextLookupExtensions
    {
        public static string Traduccion(this string key)
        {
            return UITextLookupConverter.Traduccion(key);
        }
    }
}
