/*
 * Exposes one range SDI of a data object as seven editable limits, such as the "rangeC" and
 * "rangeAngC" children that CFDeadBandRangesConfigVM creates. Each attribute path is built from
 * sdiName, so "rangeC" yields "rangeC.hhLim.f".
 */
using Cymemex.Common.ICFDataManager.ModelsCID;
using Cymemex.Common.ResourceLibrary.Translation;

namespace IECConfig.ViewModels
{
    /// <summary>
    /// Modelo que utiliza el oBJetoDatoServidor (CF), y que posee atributos derivados de SDI
    /// </summary>
    public class CFSDIRangeConfigVM : IECComplexAttribVM
    {
        public CFSDIRangeConfigVM(CFDOVM cfDO, string sdiName, string? desc) : base(desc)
        {
            Model = cfDO.Model.GetSDI(sdiName)!;
            Parent = cfDO;
            DOType = Parent.DOType;
            ShowInWindow = true;

            // The six limits address their ".f" member, while the hysteresis below reads limDb
            // directly under the SDI.
            AddAttribute(Model, "Maximum Limit (max)", $"{sdiName}.max.f");
            AddAttribute(Model, "High-High Limit (hhLim)", $"{sdiName}.hhLim.f");
            AddAttribute(Model, "High Limit (hLim)", $"{sdiName}.hLim.f");
            AddAttribute(Model, "Low Limit (lLim)", $"{sdiName}.lLim.f");
            AddAttribute(Model, "Low-Low Limit (llLim)", $"{sdiName}.llLim.f");
            AddAttribute(Model, "Minimum Limit (min)", $"{sdiName}.min.f");
            AddAttribute(Model, "Range Hysteresis (%)", $"{sdiName}.limDb");
        }

        public CFDOVM Parent { get; private set; }

        public tSDI? Model { get; protected set; }
    }
}
