/*
 * Exposes one pulse-configuration SDI of a data object for editing. The constructor looks up the
 * SDI named sdiName in the parent's model and registers cmdQual, onDur, offDur and numPls with
 * paths prefixed by that name, so sdiName "x" yields "x.onDur".
 */
using Cymemex.Common.ICFDataManager.ModelsCID;
using Cymemex.Common.ResourceLibrary.Translation;

namespace IECConfig.ViewModels
{
    /// <summary>
    /// Modelo que utiliza el oBJetoDatoServidor (CF), y que posee atributos derivados de SDI
    /// </summary>
    public class CFSDIPulseConfigVM : IECComplexAttribVM
    {
        public CFSDIPulseConfigVM(CFDOVM cfDO, string sdiName, string? desc) : base(desc)
        {
            Model = cfDO.Model.GetSDI(sdiName)!;
            Parent = cfDO;
            DOType = Parent.DOType;
            ShowInWindow = true;

            AddAttribute(Model, "cmdQual", $"{sdiName}.cmdQual");
            AddAttribute(Model, "onDur", $"{sdiName}.onDur");
            AddAttribute(Model, "offDur", $"{sdiName}.offDur");
            AddAttribute(Model, "numPls", $"{sdiName}.numPls");
        }

        public CFDOVM Parent { get; private set; }

        public tSDI? Model { get; protected set; }
    }
}
