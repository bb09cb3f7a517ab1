using System.Collections.Generic;
using System.Linq;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.Infrastructure.ViewModel;

namespace CIDImporter.ViewModels
{
    /// <summary>
    /// What the import dialog shows for one CID/SCD: its IEDs, with their reports, datasets and commands matched to
    /// what the target IED already holds, and the multiplier kept per unit. MapDataToCPT reads the selection back.
    /// </summary>
    public class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// The file being imported; the view models below look its types up here.
        /// </summary>
        public static SCL SCL;

        /// <summary>
        /// Problems met while the file was turned into view models, shown before the dialog.
        /// </summary>
        public static List<string> ErrorsLoadingCID = new List<string>();

        /// <summary>
        /// Set when a dataset of the file holds the same FCDA twice.
        /// </summary>
        public static bool DuplicatedFCDADetected;

        /// <summary>
        /// Literals of the file's orCategory enum, or the standard ones when the file has none.
        /// </summary>
        public static tEnumVal[] OrcatEnumValues;

        /// <param name="appendLoadingErrors">false starts a new import: the loading errors and the duplicate flag of
        /// an earlier one are dropped.</param>
        public MainViewModel(SCL scl, IED targetIED, bool appendLoadingErrors)
        {
            SCL = scl;
            if (!appendLoadingErrors)
            {
                ErrorsLoadingCID = new List<string>();
                DuplicatedFCDADetected = false;
            }
            OrcatEnumValues = FindEnumVals(Consts.OrCatEnumType) ?? Consts.CustomOrCatEnumType;

            TargetIED = targetIED;
            IEDListInCPTRsGrp = DataOperators.GetReferencedElement(IDF_Constants.RefToIEDsListInCPT, targetIED) as RsGroup;
            IED61850RefGrps = DataOperators.GetReferencedElement(IDF_Constants.RefToIEDs61850RefGrp, targetIED) as ReferenceGroup;

            tEnumVal[] multipliers = FindEnumVals(Consts.MultipliersEnumType) ?? new tEnumVal[0];
            UnitsMultiplierList = (FindEnumVals(Consts.UnitsEnumType) ?? new tEnumVal[0])
                .Select(unit => new UnitMultiplierVM(unit.Value, multipliers, "0"))
                .ToList();

            IEDList = (scl.IED ?? new tIED[0]).Select(ied => new IEDVM(ied, this)).ToList();
            IEDList.Where(ied => !ied.InvalidIED).ForEach(SetupSelection);
        }

        /// <summary>
        /// The IED (controller) the file's data goes into.
        /// </summary>
        public IED TargetIED { get; private set; }

        /// <summary>
        /// The target's list of IEDs (IED_name, IED_id, IED_control...).
        /// </summary>
        public RsGroup IEDListInCPTRsGrp { get; private set; }

        /// <summary>
        /// The target's 61850 reference groups, one per IED, tagged with the IED name.
        /// </summary>
        public ReferenceGroup IED61850RefGrps { get; private set; }

        public IList<IEDVM> IEDList { get; private set; }

        public IList<UnitMultiplierVM> UnitsMultiplierList { get; private set; }

        private static tEnumVal[] FindEnumVals(string enumTypeId)
        {
            tEnumType[] enumTypes = SCL.DataTypeTemplates == null ? null : SCL.DataTypeTemplates.EnumType;
            tEnumType enumType = enumTypes == null ? null : enumTypes.FirstOrDefault(en => en.id == enumTypeId);
            return enumType == null ? null : enumType.EnumVal;
        }

        /// <summary>
        /// Gives each FCDA's data object the attributes its FC allows, lists that object in its logical node, offers
        /// the CILO nodes to the commands and keeps the IED's chosen logical devices in SelectedLDevices.
        /// </summary>
        private void SetupSelection(IEDVM iedVM)
        {
            List<FCDAVM> fcdas = iedVM.LDevices
                .SelectMany(ld => ld.LNodes)
                .SelectMany(ln => ln.ReportControlBlocks)
                .SelectMany(rcb => rcb.DataSets)
                .SelectMany(ds => ds.FCDAs)
                .Where(fcda => fcda.PointedDO != null)
                .ToList();
            // All FCs first: a data object pointed at by several FCDAs offers the attributes of all of them.
            foreach (FCDAVM fcda in fcdas)
            {
                fcda.PointedDO.AllowedFCs.AddUnique(fcda.Model.fc);
                fcda.PointedLNode.SelectableDOs.AddUnique(fcda.PointedDO);
            }
            fcdas.ForEach(fcda => fcda.PointedDO.SetSelectableItems(fcda.PointedDAI));

            foreach (LDeviceVM ld in iedVM.LDevices)
            {
                ld.CiloLnodes = ld.LNodes.Where(ln => ln.LNClass == Consts.CILONode).ToList();
                ld.LNodesWithISE.SelectMany(ln => ln.ISEandISMs).ForEach(ise => ise.SetSelectedCilo());

                LDeviceVM lDevice = ld;
                ld.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName != "IsSelected")
                        return;
                    if (lDevice.IsSelected == true)
                        iedVM.SelectedLDevices.AddUnique(lDevice);
                    else
                        iedVM.SelectedLDevices.Remove(lDevice);
                };
                // Logical devices whose reports are already in the configuration start chosen.
                if (ld.LNodesWithRCB.SelectMany(ln => ln.ReportControlBlocks).Any(rcb => rcb.RCBInICF != null))
                {
                    ld.IsSelected = true;
                }
            }
        }
    }
}
