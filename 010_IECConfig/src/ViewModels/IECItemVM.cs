/*
 * Abstract base for grid row items; adds nothing to IECDataViewModel.
 */
using Cymemex.Common.Infrastructure.ExtensionMethods;

namespace IECConfig.ViewModels
{
	public abstract class IECItemVM : IECDataViewModel
	{
		protected IECItemVM()
		{
		}
	}
}
