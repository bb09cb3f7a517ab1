/*
 * Wraps an SCL data object type as a view model. The constructor classifies the type by its CDC,
 * sets the origin attribute aside and builds DAVM children. Those children are either every
 * remaining attribute or only the ones named by the CDC's entry in Consts.ValidDAs, with chains
 * that share a root attribute merged into one DAVM. DAChildSelected, called with a child DAVM,
 * enforces single selection for CON and MEA types and keeps special-bType attributes in step with
 * the others.
 */
using System.Collections.Generic;
using System.Linq;
using Cymemex.Common.ICFDataManager.ModelsCID;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using System.Collections;

namespace CIDImporter.ViewModels
{
#pragma warning disable
    public class BaseDOVM : CustomViewModelBase<tDOType>
    {

        public BaseDOVM(tDOType tDOType, IEDVM parentied = null)
        {
            model = tDOType;
            this.ParentIED = parentied;
            List<tDA> allDasList = tDOType.Items.OfType<tDA>().ToList();
            OriginDa = allDasList.FirstOrDefault(da => da.name == "origin");
            // A CDC listed as CON stops counting as CON when any attribute named stVal has a bType
            // from Consts.EnumDAbTypes.
            IsCON = Consts.CDCMapToCON.Contains(tDOType.cdc);
            IsMEA = Consts.CDCMapToMEA.Contains(tDOType.cdc);
            if (IsCON)
            {
                bool containsHisVal = allDasList.Any(tda => (tda.name == "stVal" && Consts.EnumDAbTypes.Contains(tda.bType)));
                IsCON = !containsHisVal;
            }
            // origin is kept only in OriginDa, and every DAVM built below comes from this filtered
            // list.
            var weDasList = allDasList.Where(da => da.name != "origin").ToList();
            if (Consts.ValidDAs.ContainsKey(tDOType.cdc)) //para CDC's pertencentes a Consts.ValidDAs
            {
                DAs = new List<DAVM>();
                foreach (string daChainString in Consts.ValidDAs[tDOType.cdc])
                {
                    // Each chain string is dotted, e.g. "a.b" gives segments a and b. The
                    // enumerator is placed on the first segment to pick the root attributes, and
                    // is then handed as it stands to DAVM or SetupChildren.
                    var daChain = daChainString.Split('.').GetEnumerator();
                    daChain.MoveNext();
                    var dasFromRootDa = weDasList.Where(tda => tda.name == daChain.Current.ToString()).ToList();
                    foreach (tDA da in dasFromRootDa)
                    {
                        // Rewound for every matching attribute, because the shared enumerator may
                        // have been advanced by the previous DAVM or SetupChildren call.
                        daChain.Reset();
                        daChain.MoveNext();
                        // When an earlier chain already created a DAVM for this root name, the new
                        // chain is merged into it rather than added as a second entry;
                        // SingleOrDefault throws if two entries ever share the name.
                        DAVM daAlreadyThere = DAs.SingleOrDefault(d => d.ComplexDaName == da.name);
                        if (daAlreadyThere == null)
                        {
                            var To4DaVM = new DAVM(da, this, daChain);

                            // A struct attribute is kept only when its chain produced children,
                            // while a non-struct attribute is always kept.
                            if (!To4DaVM.Model.IsStruct() || To4DaVM.Children != null)
                            {
                                DAs.Add(To4DaVM);
                            }
                        }
                        else
                        {
                            daAlreadyThere.SetupChildren(da, daChain);
                        }
                    }

                }
            }
            else
            {
                DAs = weDasList.Select(it => new DAVM(it, this)).ToList();
            }
            IsExpanded = true;
        }
        /// <summary>
        /// Assures that if a DA from a CON or MEA is selected, then all others are deselected. Also, the DAs of a special bType are selected if any other DA is selected, and deselected otherwise.
        /// </summary>
        /// <param name="da"></param>
        public void DAChildSelected(DAVM da)
        {
            // While running is true, nested calls return at once, so the IsSelected assignments
            // made below are not processed again through this method.
            if (!running)
            {
                running = true;

                if (!da.IsSpecialBtype)
                {

                    if (IsCON || IsMEA)
                    {
                        // Any state other than false counts as selected. The given DA is left as
                        // it is, and every DA with a different name is cleared.
                        if (da.IsSelected != false)
                        {
                            DAs.Where(d => d.Model.name != da.Model.name).ForEach(d => d.IsSelected = false);
                        }
                    }

                    // Special attributes end up selected exactly when some non-special DA is
                    // selected, e.g. clearing the only selected non-special DA clears them all. A
                    // call made for a special DA changes nothing.
                    var specialDAbTypesSelectedDict = DAs.Where(d => d.IsSpecialBtype).ToList();

                    var specialDaBtypeSelected = DAs.Except(specialDAbTypesSelectedDict).Any(d => d.IsSelected != false);

                    specialDAbTypesSelectedDict.ForEach(s => s.IsSelected = specialDaBtypeSelected);
                }
                running = false;
            }
        }
        private bool running;

        protected tDOType model;
        public readonly bool IsMEA;
        public readonly bool IsCON;
        public override tDOType Model
        {
            get { return model; }
        }
        public tDA OriginDa { get; private set; }
        protected bool OriginIndex { get; private set; }
        public string Name { get; set; }
        public string FullName { get; set; }
        public string FCDAPath { get; protected set; }
        public IList<DAVM> DAs { get; set; }
    }
}
