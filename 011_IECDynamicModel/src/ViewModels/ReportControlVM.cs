/*
 * Tree node wrapping a tReportControl model that is fixed at construction.
 */
using Cymemex.Common.Infrastructure.Services;
using Cymemex.Common.Infrastructure.Wpf;

namespace IECDynamicModel.ViewModels
{
    class ReportControlVM : CustomViewModel<tReportControl>
    {
        public ReportControlVM(tReportControl item)
        {
            Model = item;
        }

        public override tReportControl Model { get; }
    }
}
