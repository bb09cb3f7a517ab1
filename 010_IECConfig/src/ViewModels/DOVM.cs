/*
 * Builds one data object node for the internal-mapping tree from its DOType. Sub data objects
 * become nested DOVMs and attributes become DAVMs. Only attributes whose functional constraint is
 * in the allowed list are kept, and those matched by IsQ or IsT are excluded.
 */
using System.Collections.Generic;
using System.Linq;
using IECConfig.ViewModels;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.ICFDataManager.ModelsCID;

namespace IECConfig.ViewModels
{
    public class DOVM : IECDataViewModel, IintRef
    {
        /// <summary>
        /// This field is static, so the allowed functional constraints are read once from
        /// MainViewModel.IED when the type is first used.
        /// </summary>
        static List<tFCEnum> allowedfcs = MainViewModel.IED.GetAllowedFCsForIntMaps();

        private LNodeInternalVM parentLN;
        #region Constructors
        public DOVM(tDO doModel, LNodeInternalVM parent) : this(doModel.name, doModel.type, null)
        {
            parentLN = parent;
        }

        public DOVM(tSDO doModel, IintRef parent) : this(doModel.name, doModel.type, parent)
        {
        }

        private DOVM(string name, string type, IintRef parent)
        {
            Parent = parent;
            Name = name;

            var doType = MainViewModel.IED.RelatedSCL.DataTypeTemplates.GetDOType(type);

            var subDOs = doType.Items.OfType<tSDO>();
            var das = doType.Items.OfType<tDA>();

            #region Definicion del diagrama

            subDOs.ForEach(sdo => Children.Add(new DOVM(sdo, this)));

            das.Where(tda => allowedfcs.Contains(tda.fc) && !tda.IsQ() && !tda.IsT()).ForEach(tda => Children.Add(new DAVM(tda, this)));

            #endregion
        }
        #endregion

        #region IintRef Members
        /// <summary>
        /// Only a top DO stores parentLN; nested ones walk up through Parent until a node returns
        /// it.
        /// </summary>
        public LNodeInternalVM ParentLN => parentLN ?? Parent.ParentLN;

        public IintRef Parent { get; private set; }

        public string Name { get; private set; }

        /// <summary>
        /// A sub DO b under DO a gives a.b.
        /// </summary>
        public string DOName => Parent is DOVM ? Parent.DOName+"."+Name : Name;

        public string DAName => null;
        #endregion
    }
}
