/*
 * Tree node wrapping a tLog model that is fixed at construction.
 */
using Cymemex.Common.Infrastructure.Services;
using Cymemex.Common.Infrastructure.Wpf;

namespace IECDynamicModel.ViewModels
{
    class LogVM : CustomViewModel<tLog>
    {
        public LogVM(tLog item)
        {
            Model = item;
        }

        public override tLog Model { get; }
    }
}
