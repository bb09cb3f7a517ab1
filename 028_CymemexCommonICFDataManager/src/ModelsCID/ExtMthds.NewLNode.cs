using System.Collections.Generic;
using System.Linq;

namespace Cymemex.Common.ICFDataManager.ModelsCID
{
    public static partial class ExtMthds
    {
        /// <summary>
        /// The functional constraints whose values an LN instance sets: configuration, description
        /// and settings. Their DAs get a DAI (empty: the type's value stands until one is set).
        /// </summary>
        private static readonly tFCEnum[] InstanceValueFCs = { tFCEnum.CF, tFCEnum.DC, tFCEnum.SP, tFCEnum.SG, tFCEnum.SE };

        /// <summary>
        /// A new LLN0 of the LN type lnType of this SCL's templates, not yet in any logical device.
        /// </summary>
        public static LN0 NewLNode(this SCL scl, tLNodeType lnType)
        {
            return new LN0 { lnType = lnType.id, DOI = scl.NewDOIs(lnType) };
        }

        /// <summary>
        /// A new logical node prefix + lnType.lnClass + inst of the LN type lnType of this SCL's
        /// templates, not yet in any logical device. Each DO of the type gets a DOI, each SDO and
        /// struct DA under it an SDI, and each DA of a CF, DC, SP, SG or SE constraint a DAI.
        /// </summary>
        public static tLN NewLNode(this SCL scl, string inst, string prefix, tLNodeType lnType)
        {
            return new tLN
            {
                lnType = lnType.id,
                lnClass = lnType.lnClass,
                inst = inst,
                prefix = prefix,
                DOI = scl.NewDOIs(lnType)
            };
        }

        private static tDOI[] NewDOIs(this SCL scl, tLNodeType lnType)
        {
            return (lnType.DO ?? new tDO[0]).Select(d => new tDOI { name = d.name, Items = scl.NewDOIItems(scl.DataTypeTemplates.GetDOType(d.type)) }).ToArray();
        }

        private static tUnNaming[] NewDOIItems(this SCL scl, tDOType doType)
        {
            List<tUnNaming> items = new List<tUnNaming>();
            foreach (tUnNaming item in doType?.Items ?? new tUnNaming[0])
            {
                if (item is tSDO sdo)
                {
                    items.Add(new tSDI { name = sdo.name, Items = scl.NewDOIItems(scl.DataTypeTemplates.GetDOType(sdo.type)) });
                }
                else if (item is tDA da && InstanceValueFCs.Contains(da.fc))
                {
                    items.Add(scl.NewDAIOrSDI(da));
                }
            }
            return items.Any() ? items.ToArray() : null;
        }

        private static tUnNaming NewDAIOrSDI(this SCL scl, tAbstractDataAttribute da)
        {
            if (da.bType != "Struct")
            {
                return new tDAI { name = da.name };
            }
            tDAType daType = scl.DataTypeTemplates.GetDAType(da.type);
            return new tSDI { name = da.name, Items = daType?.BDA?.Select(bda => scl.NewDAIOrSDI(bda)).ToArray() };
        }
    }
}
