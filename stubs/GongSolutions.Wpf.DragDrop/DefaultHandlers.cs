// Stand-in for gong-wpf-dragdrop (GongSolutions.Wpf.DragDrop): what a drag source or drop target does when no handler is set.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace GongSolutions.Wpf.DragDrop
{
    /// <summary>Drags the source item, or all selected items when it is one of several selected.</summary>
    internal sealed class DefaultDragHandler : IDragSource
    {
        public bool CanStartDrag(IDragInfo dragInfo)
        {
            return dragInfo.SourceItem != null;
        }

        public void StartDrag(IDragInfo dragInfo)
        {
            IList items = ((DragInfo)dragInfo).SourceItems;
            dragInfo.Data = items.Count > 1 ? items : dragInfo.SourceItem;
        }

        public void Dropped(IDropInfo dropInfo)
        {
        }

        public void DragCancelled()
        {
        }

        public bool TryCatchOccurredException(Exception exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Inserts the dragged items into the target's list at the mouse, when the list can take them. They are moved
    /// (taken out of the list they came from) unless Ctrl is held or that list can't change, then copied.
    /// </summary>
    internal sealed class DefaultDropHandler : IDropTarget
    {
        public void DragOver(IDropInfo dropInfo)
        {
            DropInfo info = (DropInfo)dropInfo;
            IList target = info.TargetCollection as IList;
            if (target == null || target.IsReadOnly || target.IsFixedSize)
                return;
            Type itemType = ItemType(target);
            List<object> items = Items(dropInfo.Data);
            if (items.Count == 0 || !items.All(item => itemType.IsInstanceOfType(item)))
                return;
            dropInfo.Effects = MovesFrom(dropInfo) != null ? DragDropEffects.Move : DragDropEffects.Copy;
            dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
        }

        public void Drop(IDropInfo dropInfo)
        {
            DropInfo info = (DropInfo)dropInfo;
            IList target = (IList)info.TargetCollection;
            List<object> items = Items(dropInfo.Data);
            int insertIndex = info.InsertIndex;
            IList source = MovesFrom(dropInfo);
            if (source != null)
            {
                foreach (object item in items)
                {
                    int index = source.IndexOf(item);
                    if (index < 0)
                        continue;
                    if (source == target && index < insertIndex)
                        insertIndex--;
                    source.RemoveAt(index);
                }
            }
            foreach (object item in items)
                target.Insert(Math.Min(insertIndex++, target.Count), item);
        }

        /// <summary>The list the items are moved out of, or null when they are copied.</summary>
        private static IList MovesFrom(IDropInfo dropInfo)
        {
            DragInfo dragInfo = dropInfo.DragInfo as DragInfo;
            IList source = dragInfo == null ? null : dragInfo.SourceCollection as IList;
            if (source == null || source.IsReadOnly || source.IsFixedSize || (Keyboard.Modifiers & ModifierKeys.Control) != 0)
                return null;
            return source;
        }

        private static List<object> Items(object data)
        {
            if (data is IEnumerable && !(data is string))
                return ((IEnumerable)data).Cast<object>().ToList();
            return data == null ? new List<object>() : new List<object> { data };
        }

        private static Type ItemType(IList list)
        {
            Type generic = list.GetType().GetInterfaces()
                .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IList<>));
            return generic != null ? generic.GetGenericArguments()[0] : typeof(object);
        }
    }
}
