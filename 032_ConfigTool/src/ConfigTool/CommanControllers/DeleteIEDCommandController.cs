using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using ConfigToolCommons;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.Infrastructure.Interfaces;

namespace ConfigTool.CommanControllers
{
    /// <summary>
    /// Delete IED: the IEDs given as the command's parameter (one IED or a list of them), else the selected IED, leave
    /// the configuration after one confirmation; the other modules are told once.
    /// </summary>
    public class DeleteIEDCommandController : CommandController
    {
        public static readonly RoutedUICommand DeleteIED = new RoutedUICommand("Delete IED", "DeleteIED", typeof(DeleteIEDCommandController));

        public DeleteIEDCommandController(IShell shell) : base(shell)
        {
        }

        protected override RoutedCommand Command
        {
            get { return DeleteIED; }
        }

        protected override bool CanExecute(object parameter)
        {
            return IEDsToDelete(parameter).Any();
        }

        protected override void Execute(object parameter)
        {
            List<IED> ieds = IEDsToDelete(parameter);
            if (!ieds.Any() || !GlobalCommands.ConfirmDeleteIEDs())
            {
                return;
            }
            foreach (IED ied in ieds)
            {
                GlobalCommands.DeleteIED(ied, false);
            }
            GlobalCommands.UpdateSIPCO_CommsPageAndSendEvent(ieds);
        }

        private static List<IED> IEDsToDelete(object parameter)
        {
            if (parameter is IEnumerable<IED> ieds)
            {
                return ieds.ToList();
            }
            IED ied = parameter as IED ?? DataSource.ICF?.SelectedIED;
            return ied == null ? new List<IED>() : new List<IED> { ied };
        }
    }
}
