using GongSolutions.Wpf.DragDrop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using static Cymemex.Common.Infrastructure.Wpf.Controls.MultiSelectTreeView;
using Cymemex.Common.Infrastructure.ViewModel;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.ModelsCID;

namespace SCLDataTree.ViewModels
{
    /// <summary>
    /// Root view-model and drag source; the loaded SCL and the filters are static so every node can
    /// reach them without a reference.
    /// </summary>
    public class MainViewModel: ViewModelBase, IDragSource
    {
        public static SCL SCL { get; private set; }

        private IEDVM _ied;
        public IEDVM IED
        {
            get
            {
                return this._ied;
            }
            set
            {
                if(value != this._ied)
                {
                    this._ied = value;
                    this.OnPropertyChanged(nameof(this.IED));
                }
            }
        }

        public static IEnumerable<tFCEnum> AllowedFCs { get; private set; }

        public static Dictionary<tFCEnum, tFCEnum> ModifiedFCs { get; private set; }

        /// <summary>
        /// Dictionary of the allowed complex CDCs and for each CDC the allowed DAs. If the string array is null, every complex DA is allowed whithin the DOType for a DO.
        /// But if a DO element is involved in this dictionary, all allowed DAs have to be defined by element name of which must match the end of their path
        /// </summary>
        public static Dictionary<string, string[]> AllowedCDCsAndDAs { get; private set; }

        List<ISelectable> selectedElements = new List<ISelectable>();
        public List<ISelectable> SelectedElements
        {
            get { return this.selectedElements; }
            set
            {
                this.selectedElements = value;
                this.OnPropertyChanged(nameof(this.SelectedElements));
            }
        }

        public void LoadSCL(IED ied, IEnumerable<tFCEnum> allowedFCs, Dictionary<string, string[]> allowedCDCsAndDAs)
        {
            // Rebuilds the tree only when the SCL or the FC list reference changes; a new
            // allowedCDCsAndDAs passed alone is ignored, and comparison is by reference, not by
            // content.
            if(ied.RelatedSCL != SCL || allowedFCs != AllowedFCs)
            {
                SCL = ied.RelatedSCL;
                AllowedFCs = allowedFCs;
                AllowedCDCsAndDAs = allowedCDCsAndDAs;
                // Version 2 files map FCs through the Ed2 table; other files leave ModifiedFCs
                // null.
                ModifiedFCs = ied.RelatedSCL.IsVersion2() ? CIDOperators.ModifiedFCsEd2 : null;
                // Only the first IED of the file is shown, and First throws if the file has none.
                this.IED = new IEDVM(ied.RelatedSCL.IED.First());
            }
        }

        /// <summary>
        /// Reset all loaded data
        /// </summary>
        public void ClearData()
        {
            // The filter fields keep their values, so reloading the same FC list still rebuilds
            // because SCL is now null.
            SCL = null;
            this.IED = null;
        }

        public void StartDrag(IDragInfo dragInfo)
        {
            // The drag carries data only when every selected element is an FCDA; a mixed selection
            // drags nothing.
            if(this.SelectedElements.All(elem => elem is IFCDA))
                dragInfo.Data = this.SelectedElements.Cast<IFCDA>();
            Console.WriteLine("StartDrag");
        }

        public bool CanStartDrag(IDragInfo dragInfo)
        {
            return true;
        }

        public void Dropped(IDropInfo dropInfo)
        {
            // not applicable here
        }

        public void DragCancelled()
        {
            // nothing to to
        }

        public bool TryCatchOccurredException(Exception exception)
        {
            return true;
        }
    }
}
