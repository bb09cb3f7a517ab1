using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Modularity;
using ConfigToolCommons;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ResourceLibrary;
using Cymemex.ConfigTool.Controllers;

namespace ConfigTool.CommanControllers
{
    /// <summary>
    /// Exports an IED on request (ExportIEDEvent: the IED, the format and the destination, a file or a folder as the
    /// format is single-file or not): a TCF is packed from the IED's CID and device preferences, every other format is
    /// built by the LogicBuild module.
    /// </summary>
    public class ExportIEDCommandController : IGeneralController
    {
        private const string LogicBuildModule = "LogicBuild";

        private readonly IEventAggregator eventAggregator;
        private readonly IModuleManager moduleManager;

        public ExportIEDCommandController(IEventAggregator eventAggregator, IModuleManager moduleManager)
        {
            this.eventAggregator = eventAggregator;
            this.moduleManager = moduleManager;
        }

        public void Run()
        {
            eventAggregator.GetEvent<ExportIEDEvent>().Subscribe(ExportIED, ThreadOption.UIThread, true);
        }

        private void ExportIED(ExportInfo info)
        {
            IED ied = info.UnIED as IED;
            if (ied == null)
            {
                return;
            }
            if (info.FormatoExport == Constants.TCFFileExtension)
            {
                GlobalCommands.SaveIED2TCFFile(ied, info.RutaDest, true, true, null, info.ShowResultWindow);
                return;
            }
            moduleManager.LoadModule(LogicBuildModule);
            eventAggregator.GetEvent<ExportConfigEvent>().Publish(info);
        }
    }
}
