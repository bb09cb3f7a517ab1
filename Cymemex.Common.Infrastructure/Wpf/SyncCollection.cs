using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Cymemex.Common.Infrastructure.Wpf
{
    /// <summary>
    /// The view models of a list of models, kept in step with that list: it starts with one view
    /// model per model (built by the factory), and every insert, removal, move, replacement or clear
    /// made here is made on the model list too, at the same position.
    /// </summary>
    public class SyncCollection<TViewModel, TModel> : ObservableCollection<TViewModel>
        where TViewModel : IModel<TModel>
    {
        private readonly IList<TModel> models;

        public SyncCollection(IList<TModel> models, Func<TModel, TViewModel> createViewModel)
        {
            this.models = models;
            foreach (TModel model in models)
            {
                // Items is the inner list, so the models already present are not added again.
                Items.Add(createViewModel(model));
            }
        }

        protected override void InsertItem(int index, TViewModel item)
        {
            models.Insert(index, item.Model);
            base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            models.RemoveAt(index);
            base.RemoveItem(index);
        }

        protected override void MoveItem(int oldIndex, int newIndex)
        {
            TModel model = models[oldIndex];
            models.RemoveAt(oldIndex);
            models.Insert(newIndex, model);
            base.MoveItem(oldIndex, newIndex);
        }

        protected override void SetItem(int index, TViewModel item)
        {
            models[index] = item.Model;
            base.SetItem(index, item);
        }

        protected override void ClearItems()
        {
            models.Clear();
            base.ClearItems();
        }
    }
}
