/*
 * Tree node wrapping a tSettingControl model that is fixed at construction.
 */
using Cymemex.Common.Infrastructure.Services;
using Cymemex.Common.Infrastructure.Wpf;

namespace IECDynamicModel.ViewModels
{
    class SettingControlVM : CustomViewModel<tSettingControl>
    {
        public SettingControlVM(tSettingControl item)
        {
            Model = item;
        }

        public override tSettingControl Model { get; }
    }
}
