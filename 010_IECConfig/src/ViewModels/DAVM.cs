/*
 * Builds one data attribute node for the internal-mapping tree. It recurses into the BDAs of
 * complex types, so each sub-attribute becomes a child DAVM.
 */
using System.Linq;
using IECConfig.ViewModels;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.ICFDataManager.ModelsCID;

namespace IECConfig.ViewModels
{
    public class DAVM : IECDataViewModel, IintRef
    {
        #region Constructors
        public DAVM(tAbstractDataAttribute tDA, IintRef parentDOVM)
        {
            #region Init variables
            Name = tDA.name;
            BType = tDA.bType;
            Parent = parentDOVM;
            #endregion

            #region Definicion del diagrma
            // creo los nodos y en caso de corresponder a un tipo complejo, creo las hojas
            if (CIDOperators.ComplexDAbTypes.Contains(tDA.bType))
                MainViewModel.IED.RelatedSCL.DataTypeTemplates.GetDAType(tDA.type).BDA.ForEach(bda => Children.Add(new DAVM(bda, this)));

            #endregion
        }
        #endregion

        #region IintRef Members

        public IintRef Parent { get; private set; }

        public LNodeInternalVM ParentLN => Parent.ParentLN;

        public string Name { get; private set; }

        public string BType { get; private set; }

        public string DOName => Parent.DOName;
        /// <summary>
        /// A DOVM parent returns a null DAName, so a top attribute is just its Name. A BDA y under
        /// attribute x gives x.y, and deeper levels keep appending with dots.
        /// </summary>
        public string DAName => Parent.DAName == null ? Name : Parent.DAName + "." + Name;
        #endregion
    }
}
