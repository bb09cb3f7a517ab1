/*
 * Builds the selection tree for inserting parts of an external ICF into a target IED, and collects
 * what the user checked. The constructor wraps the ICF in InsertableElementsVM nodes and enables
 * only IEDs of the target's type. It replaces logic children with POU nodes, drops protection
 * settings, and disables diagrams whose HMI resolution differs. It then appends IEC61850 and SoE
 * nodes when both sides have them. These added nodes are tracked in lists so that
 * GetElementsToInsert can leave them out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.Infrastructure.ViewModel;
using System.Windows;
using System.Windows.Input;
using Cymemex.Common.Infrastructure.Wpf.Commands;
using Cymemex.Common.Infrastructure;
using System.ComponentModel.Design;
using Cymemex.Common.ResourceLibrary.Translation;
using Cymemex.Common.ICFDataManager.ModelsCID;
using Cymemex.Common.ICFDataManager.Utils;

namespace PartialDataInsert.ViewModels
{
    public class MainViewModel : ViewModelBase
    {
        public readonly List<InsertableElementsVM> logicList = new List<InsertableElementsVM>();
        public readonly List<IECModelVM> iecModelList = new List<IECModelVM>();
        public readonly List<SoE_FRVM> soeFrList = new List<SoE_FRVM>();

        public MainViewModel(ICFModel icfExterno, IED target, string fileName)
        {
            TargetIED = target;
            // Single throws unless there is exactly one ConfigInfo group with exactly one
            // configName attribute; a null value leaves only the file name and the separator.
            ConfigName = fileName + "  -  " + (from grp in icfExterno.Header.Info.Groups where grp.Name == "ConfigInfo" select grp).Single().Attributes.Where(at => at.Id == "configName").Single().Value?.ToString();
            bool hasIecModel = false;
            if (target.RelatedSCL != null)
            {
                // The IEC61850 branch is offered only when the target's first SCL IED uses a
                // dynamic model.
                hasIecModel = target.RelatedSCL.IED[0].IsDynamicModel();
            }
            bool hasSoEFR = target.SoE_FR != null;
            ICF = new InsertableElementsVM(icfExterno, null);
            PouList = new List<PouVM>();
            foreach (var ied in ICF.Children)
            {
                if(((IED)ied.Model).IEDType == TargetIED.IEDType)
                {
                    ied.IsExpanded = true;
                }
                else
                {
                    // IEDs of another type stay in the tree, but they are skipped when a check
                    // spreads down from the root.
                    ied.IsEnabled = false;
                }
                var logic = ied.Children.SingleOrDefault(child => child.Model is ProgrammableLogic);
                if (logic != null)
                {
                    var pous = ((ProgrammableLogic)logic.Model).Programs.Pous.Select(pou => new PouVM(pou, logic)).ToList();
                    // The logic node keeps only POU children. When it has none it is removed from
                    // the IED, but it is still recorded in logicList.
                    logic.Children = pous.ToList<InsertableElementsVM>();
                    if(!logic.Children.Any())
                    {
                        ied.Children.Remove(logic);
                    }
                    logicList.Add(logic);
                    pous.ForEach(at => PouList.Add(at));
                }
                var protLogic = ied.Children.SingleOrDefault(child => child.Model is ProtectionSettings);
                if (protLogic != null) ied.Children.Remove(protLogic);
                CheckHMI(ied);
                if (hasIecModel && (ied.Model as IED).RelatedSCL != null)
                {
                    LNVM.targetLDs = target.RelatedSCL.IED[0].GetAllLDevices().ToList();
                    IECModelVM IECModel = new IECModelVM(ied);
                    ied.Children.Add(IECModel);
                    iecModelList.Add(IECModel);
                }
                if (hasSoEFR && (ied.Model as IED).SoE_FR != null)
                {
                    var soeFR = new SoE_FRVM(ied);
                    ied.Children.Add(soeFR);
                    soeFrList.Add(soeFR);
                }
            }
        }

        private void CheckHMI(InsertableElementsVM ied)
        {
            var hmi = ied.Children.SingleOrDefault(ch => ch.Model is HMI);
            if (hmi != null)
            {
                var diagram = hmi.Children.SingleOrDefault(ch => ch.Model is GraphicalDiagrams);
                if (diagram == null) return;
                try
                {
                    // Single throws if either HMI lacks exactly one resolutionDef, and a null
                    // target HMI throws too; the catch disables the diagram in all these cases.
                    var targetedIEDRes = TargetIED.HMI.screenProp.pageDefs.OfType<resolutionDef>().Single();
                    var iedRes = ((HMI)hmi.Model).screenProp.pageDefs.OfType<resolutionDef>().Single();
                    if (iedRes._x != targetedIEDRes._x || iedRes._y != targetedIEDRes._y)
                    {
                        diagram.IsEnabled = false;
                    }
                }
                catch (Exception)
                {
                    diagram.IsEnabled = false;
                }
            }
        }

        public IED TargetIED { get; private set; }

        public object ConfigName { get; private set; }

        public System.Windows.Input.ICommand StartInsertionCommand
        {
            // A new command is built on each get, and insertion is allowed while anything is
            // checked, including the partial null state.
            get => new DelegateCommand(CloseAction, () => this.ICF.IsChecked != false);
        }

        public InsertableElementsVM ICF { get; private set; }

        public Action CloseAction { get; set; }

        public IList<PouVM> PouList { get; private set; }

        public IEnumerable<InsertableElementsVM> GetElementsToInsert()
        {
            // This starts at the second tree level, the children of each IED, and leaves out the
            // added logic, IEC61850 and SoE nodes.
            var wholeModel = ICF.Children.SelectMany(ch => ch.Children).Except(logicList).Except(iecModelList).Except(soeFrList);
            return GetSelected(wholeModel);
        }

        /// <summary>
        /// Walks the checked tree. A checked node whose whole subtree is visible is returned as one
        /// unit, while partial nodes and checked nodes with hidden data are descended into. For
        /// example, a checked dataset whose model has a hidden child is not returned itself, but
        /// its checked children are. Whole picks come after the nested results.
        /// </summary>
        private IEnumerable<InsertableElementsVM> GetSelected(IEnumerable<InsertableElementsVM> elements)
        {
            List<InsertableElementsVM> res = new List<InsertableElementsVM>();
            List<InsertableElementsVM> other = new List<InsertableElementsVM>();
            foreach (var selectedElement in elements.Where(el => el.IsChecked == true))
            {
                if (IsTrulyselected(selectedElement))
                {
                    res.Add(selectedElement);
                }
                else
                {
                    other.Add(selectedElement);
                }
            }
            return elements.Where(el => el.IsChecked == null).Concat(other).SelectMany(el => GetSelected(el.Children)).Concat(res);
        }

        private Boolean IsTrulyselected(InsertableElementsVM elem)
        {
            // A leaf always counts as whole; otherwise every model child must be shown in the tree
            // and every child node must itself be whole.
            return !elem.Children.Any() || (elem.Model.getAllChildren.All(ch => ch.Show && ICFStructure_utility_fns.ShowInTree(ch)) && elem.Children.All(IsTrulyselected));
        }
    }
}
