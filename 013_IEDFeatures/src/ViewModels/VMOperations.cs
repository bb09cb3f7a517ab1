using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using Cymemex.Common.Infrastructure.ExtensionMethods;

namespace IEDFeatures.ViewModels
{
	static class VMOperations
	{
		#region metodos coleccion de CustomViewModeBase
		/// <summary>
		/// Metodo para expand-contraer los elementos de una coleccion , sus hijos y los hijos de los elementos hijos de forma recursiva
		/// </summary>
		/// <param name="elements"></param>
		/// <param name="action"></param>
		public static void ExpandCollapseChildren(ICollection<CustomViewModelBase> elements, bool action) =>
			elements.ForEach(el =>
				el.GetAllChildrenDeep().ForEach(child => child.IsExpanded = action));
		/// <summary>
		/// Metodo para expand-contraer los elementos de un tipo concreto en una coleccion
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="elements"></param>
		/// <param name="action"></param>
		public static void ExpandCollapseChildren<T>(ICollection<CustomViewModelBase> elements, bool action) where T : CustomViewModelBase =>
			elements.ForEach(el =>
				el.GetAllChildrenDeep().OfType<T>().ForEach(child => child.IsExpanded = action));
		/// <summary>
		/// Metodo para expand-contraer los hijos de un elemento
		/// </summary>
		/// <param name="element"></param>
		/// <param name="action"></param>
		public static void ExpandCollapseChildren(CustomViewModelBase element, bool action) =>
			element.GetAllChildrenDeep().ForEach( child => child.IsExpanded = action);
		/// <summary>
		/// Metodo para expand-contraer los hijos de un elemento con tipo
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="element"></param>
		/// <param name="action"></param>
		public static void ExpandCollapseChildren<T>(CustomViewModelBase element, bool action) where T : CustomViewModelBase =>
			element.GetAllChildrenDeep().OfType<T>().ForEach(child => child.IsExpanded = action);
		/// <summary>
		/// Metodo para expandir todos los ascencientes de un elemento de la coleccion
		/// </summary>
		/// <param name="element"></param>
		public static void ExpandAllParents(this CustomViewModelBase element)
		{
			// The recursion stops at the root, whose Parent is null. Only the ancestors are
			// expanded, not the element itself.
			if (element.Parent != null)
			{
				element.Parent.IsExpanded = true;
				ExpandAllParents(element.Parent);
			}
		}
		/// <summary>
		/// Extension method para detectar si un objeto CustomViewModelBase es null
		/// </summary>
		/// <param name="customVMB"></param>
		/// <returns></returns>
		public static bool IsNull(this CustomViewModelBase customVMB)
		{
			// Because this is an extension method, it can be called on a null reference without
			// throwing.
			return customVMB == null;
		}

		#endregion

		public static void RefreshItemsList(this IEnumerable list)
		{
			// The cast requires the default view to be a ListCollectionView; any other view type
			// throws InvalidCastException.
			var view = (ListCollectionView)CollectionViewSource.GetDefaultView(list);
			// Any pending edit is ended first, because Refresh throws while an edit or a new item
			// is still open.
			if (view.IsAddingNew)
				view.CommitNew();
			view.CommitEdit();
			view.CancelEdit();
			view.Refresh();
		}
		public static bool CheckAttribs (this IList<AttributeVM> attribList)
		{
			// Attributes in auto mode skip the constraint check.
			bool allConstraintsOK = attribList
				.Where(attrib => attrib.ModeAuto == false)
				.All(attrib => attrib.ModelAtrib.ConstraintsOK);

			// Only attributes that are shown and marked "required" must be filled. Only
			// string.Empty is rejected, so a null _value passes.
			bool allRequiredOK = attribList
				.Where(attrib => attrib.ModelAtrib.Use == "required" && attrib.ModelAtrib.Show == true)
				.All(attrib => attrib.ModelAtrib._value != string.Empty);

			// An empty list passes both checks and returns true.
			return allConstraintsOK & allRequiredOK;
		}
	}
}
