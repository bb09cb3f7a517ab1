/*
 * Tree node wrapping a tSampledValueControl model that is fixed at construction.
 */
using Cymemex.Common.Infrastructure.Services;
using Cymemex.Common.Infrastructure.Wpf;

namespace IECDynamicModel.ViewModels
{
    class SampledValueControlVM : CustomViewModel<tSampledValueControl>
    {
        public SampledValueControlVM(tSampledValueControl item)
        {
            Model = item;
        }

        public override tSampledValueControl Model { get; }
    }
}
