/*
 * Tracks every attribute whose value can hold a reference, and finds where a set of elements is
 * referenced, either by such attributes or by variable boxes in each device's programmable logic.
 * The constructor fills a static list of those attributes from the whole model. Adding or removing
 * a subtree keeps that list in step, posting each change through the application dispatcher.
 * CheckWhereUsedAsReference matches the referable elements under its inputs against both sources
 * and returns a UsedRefsInfo, which the two Show methods pass to a dialog.
 * RemoveAttribsThatCanHoldRefs reuses that search to blank matching attribute values and delete
 * matching logic boxes.
 */
using Microsoft.Practices.Unity;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.ICFDataManager.Views;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.Translation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using static Cymemex.Common.ICFDataManager.Models.ExtMethodsForDataunit;
using Cymemex.Common.ICFDataManager.Views.CustomDialogs;
using Cymemex.Common.Infrastructure.DependencyInjection;
using Cymemex.Common.Infrastructure.UIHelpers;
using System.Windows.Input;
using System.Windows.Threading;
using Cymemex.Common.Infrastructure;


namespace Cymemex.Common.ICFDataManager.Models
{
    public class ReferenceChecker
    {
        /// <summary>
        /// Shared by all instances. Each constructor call replaces it with a fresh list built from
        /// the current model.
        /// </summary>
        static ObservableCollection<Attrib> allAttribs;

        /// <summary>
        /// Result of one search: attributes pointing at the searched elements, logic uses as
        /// (element, device Desc, program Name) tuples, and the elements treated as referable.
        /// </summary>
        public class UsedRefsInfo
        {
            public UsedRefsInfo()
            {
                AttribsWithReferences = new ObservableCollection<Attrib>();
                UsedInProgrammableLogic = new List<Tuple<DataUnit, string, string>>();
                ReferableElements = new List<DataUnit>();
            }

            public ObservableCollection<Attrib> AttribsWithReferences { get; set; }
            public IList<Tuple<DataUnit, string, string>> UsedInProgrammableLogic { get; set; }

            public bool HasLogic
            {
                get
                {
                    return UsedInProgrammableLogic.Any();
                }
            }
            /// <summary>
            /// ReferableElements is not considered, so a search that found referable elements but
            /// no uses still reports no info.
            /// </summary>
            public bool HasInfo
            {
                get
                {
                    return AttribsWithReferences.Any() || UsedInProgrammableLogic.Any();
                }
            }

            public List<DataUnit> ReferableElements { get; set; }
        }


        /// <summary>
        /// Resolved once from the Unity container when the type is first used, then shared by every
        /// instance.
        /// </summary>
        static WpfUIWindowDialogService dialogService = UnityContainerExtensions.Resolve<WpfUIWindowDialogService>(UnitySingleton.Container);
        readonly ICFModel icf;

        public ReferenceChecker()
        {
            icf = DataSource.ICF;
            // Runs on construction, so creating a checker walks the entire model tree.
            LoadAllAttribs();
        }

        private void LoadAllAttribs()
        {
            var stopWatch = CYMEMEXRegisterTime.Start();

            allAttribs = new ObservableCollection<Attrib>(GetAttribsThatCanHoldRefs(icf));

            CYMEMEXRegisterTime.StopAndLog(stopWatch, "Time elapsed loading attribs that accept refs:");
        }

        /// <summary>
        /// Calls SolveValue on each kept attribute before returning, so every attribute added to
        /// the shared list has had its value solved.
        /// </summary>
        private List<Attrib> GetAttribsThatCanHoldRefs(DataUnit element)
        {
            var result = element.GetAllChildrenDeep().OfType<Attrib>().Where(at => at.ValueCanHoldAReference()).ToList();
            result.ForEach(at => at.SolveValue());
            return result;
        }

        public void AddAttribsThatCanHoldRefs(DataUnit element)
        {
            var attribsWithRefs = GetAttribsThatCanHoldRefs(element);
            foreach (var at in attribsWithRefs)
            {
                // Each attribute is posted separately through the dispatcher helper rather than
                // added inline.
                GlobalVariables.GetAppDispatcher().InvokeInBackgroundIfRequired(delegate () { allAttribs.Add(at); });
            }
        }

        public void RemoveAttribsThatCanHoldRefs(DataUnit element)
        {
            var attribsWithRefs = GetAttribsThatCanHoldRefs(element);
            foreach (var at in attribsWithRefs)
            {
                GlobalVariables.GetAppDispatcher().InvokeInBackgroundIfRequired(delegate () { allAttribs.Remove(at); });
            }

            // Children are included here, so attributes pointing at any referable descendant of
            // the removed element are found too.
            var info = CheckWhereUsedAsReference(element, false);
            if (info != null)
            {
                
                // Iterates over a copy because matching entries are removed from the same
                // collection inside the loop. Each match has its value cleared.
                foreach (var attribWithRef in info.AttribsWithReferences.ToList())
                {
                    if (info.ReferableElements.Contains(attribWithRef.referencedElement))
                    {
                        info.AttribsWithReferences.Remove(attribWithRef);
                        attribWithRef.Value = String.Empty;
                    }
                }
                // For each logic use, deletes every variable box in all devices whose symbol
                // matches that element's reference.
                foreach (var progLogicInfo in info.UsedInProgrammableLogic.ToList())
                {
                    RemoveAttribInProGrammableLogic(progLogicInfo.Item1.GetReferenceToElement());
                }
            }

        }
        /// <summary>
        /// Wraps the single element in a list and delegates to the list overload.
        /// </summary>
        public UsedRefsInfo CheckWhereUsedAsReference(DataUnit element, bool doNotCheckChildren)
        {
            return CheckWhereUsedAsReference(new List<DataUnit>() { element }, doNotCheckChildren);
        }

        public UsedRefsInfo CheckWhereUsedAsReference(IList<DataUnit> elements, bool doNotCheckChildren)
        {

            var result = new UsedRefsInfo();

            Cursor prevCursor = MouseExt.SafeOverrideCursor();
            MouseExt.SafeOverrideCursor(Cursors.Wait);

            // With doNotCheckChildren set, the inputs are used as given, with no Referable or Show
            // filter. Otherwise the inputs and all their descendants are kept only when Referable
            // is the string "true" and Show is true.
            if (doNotCheckChildren)
            {

                result.ReferableElements = elements.ToList();
            }
            else
            {
                result.ReferableElements = elements.Concat(elements.SelectMany(element => element.GetAllChildrenDeep())).Where(du => du.Referable == "true" && du.Show==true).ToList();
            }

            // Deferred query, so it is enumerated again for each attribute tested below.
            var usedReferences = result.ReferableElements.Select((elem) => elem.GetReferenceToElement(elem));

            // Reference-capable attributes inside the searched subtrees, so references from within
            // the checked set itself are not reported.
            var excludedAttribs = elements.SelectMany(el => el.GetAllChildrenDeep().OfType<Attrib>()).Where(at => at.ValueCanHoldAReference()).ToArray();

           


            // An attribute is reported only when three conditions hold: its referenced element is
            // referable, its raw value equals one of the reference strings, and it lies outside
            // the searched subtrees.
            result.AttribsWithReferences = new ObservableCollection<Attrib>(allAttribs.Where(attrib => result.ReferableElements.Contains(attrib.ReferencedElement) && usedReferences.Contains(attrib._value) && !excludedAttribs.Contains(attrib)));

            // Union drops duplicates, so an input that also appears among the referable elements
            // is searched only once.
            result.UsedInProgrammableLogic= CheckWhereUsedInProGrammableLogic(elements.Union(result.ReferableElements)).ToList();

            MouseExt.SafeOverrideCursor(prevCursor);

            return result;
        }



        /// <summary>
        /// Iterator method: nothing runs until the caller enumerates it, which happens through
        /// ToList.
        /// </summary>
        private IEnumerable<Tuple<DataUnit, string, string>> CheckWhereUsedInProGrammableLogic(IEnumerable<DataUnit> referableElements)
        {

            // A use names the searched element itself; looking its reference up again finds
            // nothing once the element is detached for removal.
            var referables = referableElements.ToList();
            var elementsRef = referables.Select(el => el.GetReferenceToElement()).ToList();
      
            IEnumerable<String> intersect;

            foreach (var ied in icf.IEDs)
            {
   
                var iedId = ied.Id;
                
                if (ied.ProgrammableLogic != null)
                    foreach (var pou in ied.ProgrammableLogic.Programs.Pous)
                    {


                        if (pou.SourceFBD == null)
                            continue;

                        // A "$" in a symbol is replaced by the device Id before comparing. For
                        // example, with Id "D1" the symbol "$/X" becomes "D1/X". Intersect yields
                        // each distinct match once per program.
                        intersect = pou.SourceFBD.FBDList.OfType<FBDvarbox>().Select((FBDvarbox vb) => vb.Symbol).Where(sy=>sy!=null).Select((string sy) => sy.Replace("$", iedId)).ToList().Intersect(elementsRef);
                        foreach (var e in intersect)
                        {
                            // IndexOf returns the first position, so if two referables share a
                            // reference string, only the first one is reported.
                            yield return new Tuple<DataUnit, string, string>(referables[elementsRef.IndexOf(e)], ied.Desc, pou.Name);

                        }
                 
                    }
            }
        }

        /// <summary>
        /// Compares symbol against the "$"-expanded symbol of every variable box in every program.
        /// Each match is deleted along with any line whose IdFrom or IdTo is that box's Id.
        /// </summary>
        private void RemoveAttribInProGrammableLogic(String symbol)
        {

            foreach (var ied in icf.IEDs)
            {

                var iedId = ied.Id;

                if (ied.ProgrammableLogic != null)
                    foreach (var pou in ied.ProgrammableLogic.Programs.Pous)
                    {
                        if (pou.SourceFBD == null)
                            continue;
                        // The ToList copy allows boxes to be removed from FBDList during the loop.
                        // A box with a null Symbol gives null here and matches only a null symbol.
                        foreach (var varbox in pou.SourceFBD.FBDList.OfType<FBDvarbox>().ToList())
                        {
                            string loopSymbol = varbox.Symbol?.Replace("$", iedId);
                            if (symbol == loopSymbol)
                            {

                                pou.SourceFBD.FBDList.Remove(varbox);


                                // The lines are gathered into a list first, for the same reason.
                                foreach (var line in pou.SourceFBD.FBDList.OfType<FBDline>().Where(ln => ln.IdFrom == varbox.Id || ln.IdTo == varbox.Id).ToList())
                                {
                                    
                                    pou.SourceFBD.FBDList.Remove(line);
                                }

                            }
                        }

                    }
            }

        }

        /// <summary>
        /// Non-modal: the call returns without waiting for the dialog.
        /// </summary>
        public void ShowWhereUsedAsReference(UsedRefsInfo usedRefsInfo)
        {
            ReferenceChecker.dialogService.Show(DialogTypes.UsedReferencesDialog, UITextLookupConverter.Traduccion("UsedReferences"), usedRefsInfo);
        }

        /// <summary>
        /// Modal: returns the dialog's result, which the bool? type allows to be null.
        /// </summary>
        public bool? ShowWhereUsedAsReferenceModal(UsedRefsInfo usedRefsInfo)
        {
            return ReferenceChecker.dialogService.ShowDialog(DialogTypes.UsedReferencesDialog, UITextLookupConverter.Traduccion("ReferencesWarning"), usedRefsInfo);
        }
    }
}
