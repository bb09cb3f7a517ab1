// Stand-in for the Extended WPF Toolkit (Xceed.Wpf.Toolkit): CheckComboBox, a drop-down list of check boxes whose checked items make SelectedValue.
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// Shows SelectedValue and, when opened, one check box per item. SelectedValue is the checked items'
    /// texts joined by Delimiter in item order; setting it (e.g. through a binding) checks the items whose
    /// texts it lists. The look is in Themes/Generic.xaml.
    /// </summary>
    public class CheckComboBox : ItemsControl
    {
        public static readonly DependencyProperty IsDropDownOpenProperty =
            DependencyProperty.Register("IsDropDownOpen", typeof(bool), typeof(CheckComboBox),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty SelectedValueProperty =
            DependencyProperty.Register("SelectedValue", typeof(string), typeof(CheckComboBox),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedValueChanged));

        public static readonly DependencyProperty ValueMemberPathProperty =
            DependencyProperty.Register("ValueMemberPath", typeof(string), typeof(CheckComboBox), new PropertyMetadata(null, OnValueMemberPathChanged));

        public static readonly DependencyProperty DelimiterProperty =
            DependencyProperty.Register("Delimiter", typeof(string), typeof(CheckComboBox), new PropertyMetadata(",", OnDelimiterChanged));

        private readonly ObservableCollection<object> selectedItems = new ObservableCollection<object>();
        private bool updating;

        static CheckComboBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CheckComboBox), new FrameworkPropertyMetadata(typeof(CheckComboBox)));
        }

        public bool IsDropDownOpen
        {
            get { return (bool)GetValue(IsDropDownOpenProperty); }
            set { SetValue(IsDropDownOpenProperty, value); }
        }

        public string SelectedValue
        {
            get { return (string)GetValue(SelectedValueProperty); }
            set { SetValue(SelectedValueProperty, value); }
        }

        public string Delimiter
        {
            get { return (string)GetValue(DelimiterProperty); }
            set { SetValue(DelimiterProperty, value); }
        }

        /// <summary>
        /// The property of an item whose value is its text in SelectedValue (e.g. "Key" for the entries of a
        /// dictionary); null takes the item itself.
        /// </summary>
        public string ValueMemberPath
        {
            get { return (string)GetValue(ValueMemberPathProperty); }
            set { SetValue(ValueMemberPathProperty, value); }
        }

        /// <summary>The checked items.</summary>
        public IList SelectedItems
        {
            get { return selectedItems; }
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is CheckBox;
        }

        /// <summary>
        /// Each item gets a plain CheckBox as its container in this stub, while the toolkit's
        /// CheckComboBox, through its Selector base, wraps items in SelectorItem containers.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new CheckBox();
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            var check = (CheckBox)element;
            check.IsChecked = selectedItems.Contains(item);
            check.Checked += OnItemChecked;
            check.Unchecked += OnItemChecked;
        }

        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            var check = (CheckBox)element;
            check.Checked -= OnItemChecked;
            check.Unchecked -= OnItemChecked;
            base.ClearContainerForItemOverride(element, item);
        }

        private void OnItemChecked(object sender, RoutedEventArgs e)
        {
            if (updating)
                return;
            var check = (CheckBox)sender;
            object item = ItemContainerGenerator.ItemFromContainer(check);
            if (item == DependencyProperty.UnsetValue)
                return;
            if (check.IsChecked == true && !selectedItems.Contains(item))
                selectedItems.Add(item);
            else if (check.IsChecked != true)
                selectedItems.Remove(item);
            UpdateSelectedValue();
        }

        private void UpdateSelectedValue()
        {
            updating = true;
            try
            {
                SelectedValue = string.Join(Delimiter ?? string.Empty,
                    Items.Cast<object>().Where(selectedItems.Contains).Select(ItemText));
            }
            finally
            {
                updating = false;
            }
        }

        /// <summary>Checks the items that SelectedValue names.</summary>
        private void UpdateSelectedItems()
        {
            updating = true;
            try
            {
                string value = SelectedValue ?? string.Empty;
                string[] texts = string.IsNullOrEmpty(Delimiter) ? new[] { value } : value.Split(new[] { Delimiter }, System.StringSplitOptions.None);
                selectedItems.Clear();
                foreach (object item in Items)
                {
                    if (value.Length > 0 && texts.Contains(ItemText(item)))
                        selectedItems.Add(item);
                    var check = ItemContainerGenerator.ContainerFromItem(item) as CheckBox;
                    if (check != null)
                        check.IsChecked = selectedItems.Contains(item);
                }
            }
            finally
            {
                updating = false;
            }
        }

        private string ItemText(object item)
        {
            if (item != null && !string.IsNullOrEmpty(ValueMemberPath))
                item = item.GetType().GetProperty(ValueMemberPath)?.GetValue(item, null);
            return item == null ? string.Empty : item.ToString();
        }

        private static void OnSelectedValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = (CheckComboBox)d;
            if (!box.updating)
                box.UpdateSelectedItems();
        }

        /// <summary>The items' texts change: the checks follow SelectedValue.</summary>
        private static void OnValueMemberPathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((CheckComboBox)d).UpdateSelectedItems();
        }

        private static void OnDelimiterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((CheckComboBox)d).UpdateSelectedValue();
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            UpdateSelectedItems();
        }
    }
}
