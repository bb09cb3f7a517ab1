using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Cymemex.Common.Infrastructure.Wpf.Controls
{
    /// <summary>
    /// A template column whose cells show the value that <see cref="Binding"/> takes from the row,
    /// not the whole row: CellTemplate and CellEditingTemplate get that value as their data.
    /// </summary>
    public class CustomDataGridTemplateColumn : DataGridTemplateColumn
    {
        /// <summary>
        /// Binding, relative to the row item, of the content shown in each cell. Null shows the row
        /// item itself, as a plain template column does.
        /// </summary>
        public BindingBase Binding { get; set; }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            return BindContent(base.GenerateElement(cell, dataItem));
        }

        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            return BindContent(base.GenerateEditingElement(cell, dataItem));
        }

        private FrameworkElement BindContent(FrameworkElement element)
        {
            ContentPresenter presenter = element as ContentPresenter;
            if (presenter != null && Binding != null)
            {
                presenter.SetBinding(ContentPresenter.ContentProperty, Binding);
            }
            return element;
        }
    }
}
