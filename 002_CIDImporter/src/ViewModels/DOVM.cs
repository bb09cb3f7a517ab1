/*
 * Models a data object or sub data object as a tree node built from its DOType template and, when
 * present, from its DOI or SDI instance. The constructor classifies the object, recursively builds
 * sub-object nodes through the private constructor, and derives its first check state from its
 * children. Sub-objects share the root's AllowedFCs list, which filters the attributes offered by
 * AllowedDAs, SelectableItems and ContainsFCValidData. Signal matching and FCDA assignment recurse
 * through sub-objects and attributes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Cymemex.Common.Infrastructure.ExtensionMethods;

namespace CIDImporter.ViewModels
{
    public class DOVM : BaseDOVM
    {
        public tDOI tDOI;

        public tSDI tSDI;

        public readonly bool IsISE;
        public readonly bool IsISM;
        public bool IsTransient;

        public IList<tFCEnum> AllowedFCs = new List<tFCEnum>();

        private ObservableCollection<ISelectable> _selectableItems = new ObservableCollection<ISelectable>();

        public DOVM(tDOType tDOType, ISelectable parent, IEDVM parentied, bool expanded = true, tDO tDO = null, tDOI tDoi = null ) : base(tDOType, parentied)
        {
            Parent = parent;
            if (tDoi != null)
            {
                tDOI = tDoi;
                Desc = tDoi.desc;
            }

            if (tDO != null) //if it has an instance
            {
                Name = tDO.name;
                FullName = tDO.name;
                IsTransient = tDO.transient == null ? false : Convert.ToBoolean(tDO.transient);
                
                LNodeVM lNodeVM = parent as LNodeVM;
                FCDAPath = lNodeVM.FCDAPath + "." + Name;
            }



            IList<tDA> das = tDOType.Items.OfType<tDA>().ToList();

            // Both parts are evaluated (non-short-circuit &). An object counts only when its CDC
            // is listed and it has at least one attribute with that functional constraint.
            IsISE = Consts.CDCMapToISE.Contains(tDOType.cdc)
                    & das.Any(da => da.fc == tFCEnum.EX);

            IsISM = Consts.CDCMapToISM.Contains(tDOType.cdc)
            & das.Any(da => da.fc == tFCEnum.MX);


            SDOs = new List<DOVM>();
            foreach (tSDO sdo in tDOType.Items.OfType<tSDO>())
            {

                tDOType sdoType = MainViewModel.SCL.DataTypeTemplates.DOType.SingleOrDefault(dot => dot.id == sdo.type);

                // With instance data, one sub-object node is built for each SDI whose name
                // matches, so a template sub-object with no matching SDI gets no node. Failures
                // are recorded as loading errors and flag the IED invalid.
                if (tDoi != null && tDoi.SDI !=null)
                {
                    try
                    {
                        tDoi.SDI.Where(tsdi => tsdi.name == sdo.name)
                        .ForEach(tsdi => SDOs.Add(new DOVM(sdoType, this, sdo, tsdi)));
                    }
                    catch (Exception)
                    {

                        AddCIDLoadingError(parentied.Name + " - Error in SDI node in instance of " + FCDAPath);
                        parentied.InvalidIED = true;

                    }
                    
                }
                else
                {
                    SDOs.Add(new DOVM(sdoType, this, sdo, null));
                }
            }
            // Objects classified as ISE or ISM get no Children, so the VerifyCheckState call below
            // leaves their state unchanged.
            if (!IsISE & !IsISM)
            {
                Children = SDOs.Concat(DAs.Cast<ISelectable>()).ToList();
            }



            // The children's default selections set the starting state: all selected gives true, a
            // mix gives null.
            VerifyCheckState();
            IsExpanded = expanded;
        }


        /// <summary>
        /// Chains to the public constructor without a DO, so the name, description and paths are
        /// set here afterward.
        /// </summary>
        private DOVM(tDOType tDOType, DOVM parentDO, tSDO tSdo, tSDI tSdi) : this(tDOType, parentDO, parentDO.ParentIED, false, null, tSdi)
        {
            tSDI = tSdi;
            Name = tSdo.name;
            if (tSDI != null)
                Desc = tSDI.desc;
            FullName = Name;
            DOVM internalParent = parentDO;
            // Prefixes the names of enclosing data objects, so sub-object "b" under data object
            // "a" gives "a.b". The walk stops at the first parent that is not a DOVM.
            while (internalParent!=null)
            {
                FullName = internalParent.Name + "." + FullName;
                internalParent = internalParent.Parent as DOVM;
            }


            FCDAPath = parentDO.FCDAPath + "." + Name;
            // Sharing one list instance lets FCs added at the root apply to every sub-object. The
            // recursion reaches nested sub-objects, which were built with their own lists before
            // this one received the parent's.
            ShareAllowedFCs(parentDO.AllowedFCs);
        }

        private void ShareAllowedFCs(IList<tFCEnum> allowedFCs)
        {
            AllowedFCs = allowedFCs;
            SDOs.ForEach(sdo => sdo.ShareAllowedFCs(allowedFCs));
        }

        public string Desc { get; private set; }

        public IList<DOVM> SDOs {get; private set;}

        public IEnumerable<DAVM> AllowedDAs => DAs.Where(da => AllowedFCs.Contains(((tDA)da.Model).fc));

        public ObservableCollection<ISelectable> SelectableItems => _selectableItems;

        public bool ContainsFCValidData
        {
            get
            {
                if (AllowedDAs.Any())
                    return true;
                return SDOs.Any(sdo => sdo.ContainsFCValidData);
            }
        }


        public void SetSelectableItems(DAVM davm)
        {
            if (davm != null)
            {
                if (AllowedFCs.Contains(davm.FC))
                {
                    SelectableItems.AddUnique(davm);
                }

            }
            else
            {
                // Without an attribute, every sub-object is added and filled recursively, followed
                // by all allowed attributes. With an attribute, it is added only when its FC is
                // allowed.
                foreach (DOVM dovm in SDOs)
                {
                    SelectableItems.AddUnique(dovm);
                    dovm.SetSelectableItems(null);
                }

                AllowedDAs.ForEach(da => SelectableItems.AddUnique(da));
            }
        }

        public void SetValuesSignalsAndSelect()
        {
            SDOs.ForEach(sdo => sdo.SetValuesSignalsAndSelect());
            DAs.ForEach(da => da.SetValuesSignalsAndSelect());

        }

        public void AssignUsedFCDA(FCDAVM fcdavm)
        {
            SDOs.ForEach(sdo => sdo.AssignUsedFCDA(fcdavm));
            DAs.ForEach(da => da.AssignUsedFCDA(fcdavm));
        }

        
    }
}
