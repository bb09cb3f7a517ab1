/*
 * Wraps any DataUnit as a view model, storing it as the model along with an optional parent view
 * model.
 */
using IEDFeatures;
using ContinuousLinq;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Operators;


namespace IEDFeatures.ViewModels
{
	public class GenericVM : CustomViewModelBase
	{
		public GenericVM(DataUnit element, CustomViewModelBase parent = null)
		{
			_model = element;
			this._parent = parent;
		}
	}
}
