/*
 * Presents the SoE general settings of a General model as three attributes under the "SoEGeneral"
 * node. Each attribute reads and writes the model's fields through its own getter and setter
 * lambdas, so an edit lands in the model at once.
 */
using GooseInTree;
using Cymemex.Common.ICFDataManager;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.Infrastructure;
using System;
using static Cymemex.Common.ICFDataManager.Models.General;

namespace IECConfig.ViewModels
{
    public class GeneralVM : IECItemVM, IItem
    {
        public GeneralVM(Cymemex.Common.ICFDataManager.Models.General general)
        {
            Desc = "SoEGeneral";
            Model = general;

            // The enum's member names become the allowed choices, and the chosen value is stored
            // as its string.
            Children.Add(new IECAttributeVM("SoEFileFormatSoE", () => general.FileFormatSoE,
                (val) => general.FileFormatSoE = val.ToString(), Enum.GetNames(typeof(tFileFormatSoE))));
            Children.Add(new IECAttributeVM("SoEFileFormatFR", () => general.FileFormatFR,
                (val) => general.FileFormatFR = val.ToString(), Enum.GetNames(typeof(tFileFormatFR))));
            // The model keeps "Yes" or "No" as text, but the attribute is edited as a bool. Any
            // stored text other than "Yes" reads as false.
            Children.Add(new IECAttributeVM("SoEQchgEvent", () => general.QChgEvent == "Yes",
                (val) => general.QChgEvent = (bool)val ? "Yes" : "No"));
        }

        public Cymemex.Common.ICFDataManager.Models.General Model { get; private set; }


    }
}
