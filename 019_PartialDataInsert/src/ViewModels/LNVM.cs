/*
 * Tree node for one logical node. It keeps the node's prefix and instance as editable choices and
 * adds fixed group nodes under it for DAI data, external references, datasets, report, GOOSE, SMV
 * and log control blocks. The GOOSE group is added only for LN0, and the SMV group only when the
 * static HasSMVOUT flag is true.
 */
using System;
using System.Collections.Generic;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.ModelsCID;
using Cymemex.Common.ResourceLibrary.Translation;

namespace PartialDataInsert.ViewModels
{
    public class LNVM : InsertableElementsVM
    {
        public tAnyLN LN;

        /// <summary>
        /// This static list is shared by every LNVM and is assigned by MainViewModel before each
        /// IEC61850 subtree is built.
        /// </summary>
        public static IList<tLDevice> targetLDs;

		public static bool HasSMVOUT;

		public LNVM(tAnyLN ln, LDVM lDVM) : base(lDVM)
		{
            LN = ln;

            selectedPrefix = ln.GetlnPrefix();
            // A null or empty instance becomes 0, while a non-numeric one makes Int32.Parse throw.
            selectedInst = String.IsNullOrEmpty(ln.GetLNodeInst()) ? 0 : Int32.Parse(ln.GetLNodeInst());
            Desc = ln.GetPrefixlnClassInst() + " " + ln.desc;

            Children.Add(DAIData = new InsertableElementsVM(this, "DAI Data"));
            Children.Add(ExtRefs = new InsertableElementsVM(this, UITextLookupConverter.Traduccion("trl:External Refs")));
            Children.Add(Datasets = new InsertableElementsVM(this, "Datasets"));
            Children.Add(RCBs = new InsertableElementsVM(this, UITextLookupConverter.Traduccion("trl:Report Control Blocks")));
            // The group order here sets the child order in the tree; GCBs and SMVs are added only
            // for LN0.
            if (ln is tLN0)
            {
                Children.Add(GCBs = new InsertableElementsVM(this, UITextLookupConverter.Traduccion("trl:GOOSEOUT")));
				if (LNVM.HasSMVOUT)
				{
					Children.Add(SMVs = new InsertableElementsVM(this, UITextLookupConverter.Traduccion("trl:SMVOUT")));
				}
            }
			Children.Add(LCBs = new InsertableElementsVM(this, UITextLookupConverter.Traduccion("trl:LCBs")));

		}

        public tLDevice TargetLD { get;  set; }

		public String LNClass { get => LN.GetlnClass(); }

		private String selectedPrefix;

        public String SelectedPrefix
        {
            get { return selectedPrefix; }
            set
            {
                // An invalid prefix is ignored silently and raises no change notification.
                if (CIDOperators.IsValidLnPrefix(value))
                {
                    selectedPrefix = value;
                    OnPropertyChanged(nameof(SelectedInst));
                    OnPropertyChanged(nameof(SelectedPrefix));
                }
            }
        }

        private int selectedInst;

        public int SelectedInst
        {
            get { return selectedInst; }
            set { selectedInst = value;
                OnPropertyChanged(nameof(SelectedInst));
            }
        }

		public InsertableElementsVM DAIData { get; private set; }

		public InsertableElementsVM ExtRefs { get; private set; }

        public InsertableElementsVM Datasets { get; private set; }

        public InsertableElementsVM RCBs { get; private set; }

        /// <summary>
        /// This is null unless the node is LN0; SMVs is also null unless HasSMVOUT was true when
        /// the node was built.
        /// </summary>
        public InsertableElementsVM GCBs { get; private set; }

        public InsertableElementsVM SMVs { get; private set; }

		public InsertableElementsVM LCBs { get; private set; }
	}
}
