/*
 * Adds to the WPF TreeView a RootNode dependency property that holds a TreeViewItem; the property
 * is registered once per type, the constructor copies it into an instance field, and a CLR wrapper
 * reads and writes it.
 */
using System.Windows;
using System.Windows.Controls;

namespace Cymemex.ConfigTool.NavigationPane.Controls
{
    public class TreeView_con_Root : TreeView
    {
        /// <summary>
        /// Static because WPF rejects a second registration of the same name for the same owner
        /// type.
        /// </summary>
        private static readonly DependencyProperty RegisteredRootNodeProperty =
            DependencyProperty.Register("RootNode", typeof(TreeViewItem),
                typeof(TreeView_con_Root), new FrameworkPropertyMetadata(null, RootNodePropertyChanged));

        public readonly DependencyProperty RootNodeProperty;

        public TreeView_con_Root()
        {
            // Create DependencyProperty types

            RootNodeProperty = RegisteredRootNodeProperty;
        } // end TreeView_con_Root()

        public TreeViewItem RootNode
        {
            // Returns null until a value is set, because the registered default is null.
            get { return (TreeViewItem) GetValue(RootNodeProperty); }
            set { SetValue(RootNodeProperty, value); }
        } // end RootNode

        private static void RootNodePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TreeViewItem tvi = (TreeViewItem) e.NewValue;
        } // end RootNodePropertyChanged()
    } // end class TreeView_con_Root
}
