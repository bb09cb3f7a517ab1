using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Cymemex.Common.Infrastructure.UIHelpers
{
    /// <summary>
    /// Searches of the WPF element trees, and the refresh of an element tree's bindings.
    /// </summary>
    public static class UIHelpers
    {
        /// <summary>
        /// The nearest ancestor of type <typeparamref name="T"/> (a DataGridCell's DataGrid, the
        /// Window that hosts a view...), following the visual tree and, where it ends, the logical
        /// one. Null when there is none.
        /// </summary>
        public static T TryFindParent<T>(this DependencyObject child) where T : DependencyObject
        {
            DependencyObject parent = GetParent(child);
            while (parent != null)
            {
                T found = parent as T;
                if (found != null)
                {
                    return found;
                }
                parent = GetParent(parent);
            }
            return null;
        }

        /// <summary>
        /// The first adorner of type <typeparamref name="T"/> placed on <paramref name="element"/>,
        /// or null when there is none or the element has no adorner layer.
        /// </summary>
        public static T TryFindAdorner<T>(UIElement element) where T : Adorner
        {
            if (element == null)
            {
                return null;
            }
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(element);
            if (layer == null)
            {
                return null;
            }
            Adorner[] adorners = layer.GetAdorners(element);
            return adorners == null ? null : adorners.OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// The first descendant of type <typeparamref name="T"/> in the visual tree of
        /// <paramref name="parent"/>, depth first; null when there is none or parent is null (a
        /// container not generated yet).
        /// </summary>
        public static T GetVisualChild<T>(Visual parent) where T : Visual
        {
            if (parent == null)
            {
                return null;
            }
            FrameworkElement frameworkElement = parent as FrameworkElement;
            if (frameworkElement != null)
            {
                frameworkElement.ApplyTemplate();
            }
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                Visual child = VisualTreeHelper.GetChild(parent, i) as Visual;
                if (child == null)
                {
                    continue;
                }
                T found = child as T ?? GetVisualChild<T>(child);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// Reads every binding of <paramref name="element"/> and of the elements beneath it again
        /// from its source, so values that converters produce (texts in the chosen language, for
        /// example) are shown anew.
        /// </summary>
        public static void RefreshBindings(this DependencyObject element)
        {
            if (element == null)
            {
                return;
            }
            var visited = new HashSet<DependencyObject>();
            var pending = new Stack<DependencyObject>();
            pending.Push(element);
            while (pending.Count > 0)
            {
                DependencyObject current = pending.Pop();
                if (!visited.Add(current))
                {
                    continue;
                }

                var bound = new List<DependencyProperty>();
                LocalValueEnumerator localValues = current.GetLocalValueEnumerator();
                while (localValues.MoveNext())
                {
                    if (BindingOperations.IsDataBound(current, localValues.Current.Property))
                    {
                        bound.Add(localValues.Current.Property);
                    }
                }
                foreach (DependencyProperty property in bound)
                {
                    BindingExpressionBase expression = BindingOperations.GetBindingExpressionBase(current, property);
                    if (expression != null)
                    {
                        expression.UpdateTarget();
                    }
                }

                if (current is Visual || current is Visual3D)
                {
                    int count = VisualTreeHelper.GetChildrenCount(current);
                    for (int i = 0; i < count; i++)
                    {
                        pending.Push(VisualTreeHelper.GetChild(current, i));
                    }
                }
                // Logical children that are not shown yet (the content of a tab not selected, for
                // example) are not in the visual tree.
                foreach (object logicalChild in LogicalTreeHelper.GetChildren(current))
                {
                    DependencyObject dependencyChild = logicalChild as DependencyObject;
                    if (dependencyChild != null)
                    {
                        pending.Push(dependencyChild);
                    }
                }
            }
        }

        private static DependencyObject GetParent(DependencyObject child)
        {
            if (child == null)
            {
                return null;
            }
            if (child is Visual || child is Visual3D)
            {
                DependencyObject visualParent = VisualTreeHelper.GetParent(child);
                if (visualParent != null)
                {
                    return visualParent;
                }
            }
            ContentElement contentElement = child as ContentElement;
            if (contentElement != null)
            {
                DependencyObject contentParent = ContentOperations.GetParent(contentElement);
                if (contentParent != null)
                {
                    return contentParent;
                }
            }
            return LogicalTreeHelper.GetParent(child);
        }
    }
}
