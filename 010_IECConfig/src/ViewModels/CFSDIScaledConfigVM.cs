/*
 * Exposes a scaling SDI of a data object for editing. It looks up the SDI named sdiName in the
 * parent's model and registers its scaleFactor and offset, so sdiName "x" yields the paths
 * "x.scaleFactor" and "x.offset".
 */
using Cymemex.Common.ICFDataManager.ModelsCID;
using Cymemex.Common.ResourceLibrary.Translation;

namespace IECConfig.ViewModels
{
    /// <summary>
    /// Modelo que utiliza el  (CF), y que posee atributos derivados de SDI
    /// </summary>
    public class CFSDIScaledConfigVM : IECComplexAttribVM
    {
        public CFSDIScaledConfigVM(CFDOVM cfDO, string sdiName, string? desc) : base(desc)
        {
            Model = cfDO.Model.GetSDI(sdiName)!;
            Parent = cfDO;
            DOType = Parent.DOType;
            ShowInWindow = true;

            AddAttribute(Model, "scaleFactor", $"{sdiName}.scaleFactor");
            AddAttribute(Model, "offset", $"{sdiName}.offset");
        }

        public CFDOVM Parent { get; private set; }

        public tSDI? Model { get; protected set; }
    }
}
