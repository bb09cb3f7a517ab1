/*
 * Tree node wrapping a tLogControl model that is fixed at construction.
 */
using Cymemex.Common.Infrastructure.Services;
using Cymemex.Common.Infrastructure.Wpf;

namespace IECDynamicModel.ViewModels
{
    class LogControlVM : CustomViewModel<tLogControl>
    {
        public LogControlVM(tLogControl item)
        {
            Model = item;
        }

        public override tLogControl Model { get; }
    }
}
