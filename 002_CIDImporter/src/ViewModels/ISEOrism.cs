/*
 * Presents a data object as either an ISE or an ISM view model, copying name, description, model
 * and parents from the given DOVM. The constructor derives the object's path from its parent
 * logical node and removes matching entries from the IED's ISEsMissingInCID list. Once
 * ISEorISMInICF is assigned, SetSelectedCilo follows the ICF item's MandoName to the IED's ISE
 * items and then their GenerateBlocks references, to pick a CILO node in the same logical device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.ModelsCID;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.Infrastructure.ExtensionMethods;

namespace CIDImporter.ViewModels
{
    public class ISEOrISM : CustomViewModelBase<tDOType>
    {

        public ISEOrISM(DOVM dovm, bool isISE)
        {
            this.DOVM = dovm;
            this.Parent = dovm.Parent;
            this.ParentIED = dovm.ParentIED;
            this.model = dovm.Model;
            this.DOI = dovm.tDOI;
            this.IsISE = isISE;
            this.IsISM = !isISE;
            this.Name = dovm.Name;
            this.Desc = dovm.Desc;
            // Parent must be an LNodeVM; e.g. a parent path "P" and a name "N" give "P.N".
            this.FCDAPath = (Parent as LNodeVM).FCDAPath + "." + Name;

            if (ParentIED.ISEsInIED != null)
            {
                // Every ICF ISE whose Tag equals this path counts as present in the CID and is
                // taken off the missing list.
                ParentIED.ISEsInIED.Where(it => it.Tag == FCDAPath).ForEach(it => ParentIED.ISEsMissingInCID.Remove(it));
            }
        }

        private tDOType model;
        public readonly bool IsISE;
        public string Name { get; private set; }
        public string Desc { get; private set; }
        public string FCDAPath { get; private set; }
        public DOVM DOVM;
        public tDOI DOI;
        public readonly bool IsISM;
        public Item ISEorISMInICF;
        private LNodeVM _selectedCilo;
        public LNodeVM SelectedCilo
        {
            get { return _selectedCilo; }
            set { _selectedCilo = value; OnPropertyChanged("SelectedCilo"); }
        }
        public override tDOType Model
        {
            get { return model; }
        }

        public void SetSelectedCilo()
        {
            if (ISEorISMInICF != null)
            {
                // Single throws unless each matched ISE has exactly one GenerateBlocks complex
                // attribute.
                var ggg = ParentIED.ISEsInIED.Where(ise => ise.Tag == ISEorISMInICF.GetAttribByName("MandoName")._value).Select((item) =>
                {
                    return item.ListComplexAttributes.Single(lca => lca.Name == "GenerateBlocks").ComplexAttributes;
                });

                SelectedCilo = ggg.SelectMany(s => s).Select(block =>
                {

                    // Each block needs exactly one IEDGenBlockRef attribute. Blocks are resolved
                    // lazily in order and the first that yields a CILO wins; if none does,
                    // SelectedCilo becomes null.
                    var possCilo = DataOperators.GetReferencedElement(block.Attributes.Single(at => at.Name == "IEDGenBlockRef")._value, block, false, true);

                    if (possCilo != null)
                    {
                        // Only the text of the referenced tag before its first dot is compared
                        // with the CILO node's FCDAPath, e.g. Tag "A.B" matches a node whose path
                        // is "A".
                        var cilo = (Parent.Parent as LDeviceVM).CiloLnodes.Cast<LNodeVM>().FirstOrDefault(c => possCilo.Tag.Split('.')[0] == c.FCDAPath);
                        return cilo;
                    }
                    return null;
                }
                     ).FirstOrDefault(c => c != null);
            }
        }
    }


}
