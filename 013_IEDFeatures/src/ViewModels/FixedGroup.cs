/*
 * View model for a group whose feature header is shown, with a command that expands or collapses
 * all its children at once.
 */
using System.Windows.Input;
using ContinuousLinq;
using IEDFeatures.Commands;
using Cymemex.Common.ICFDataManager.Models;

namespace IEDFeatures.ViewModels
{
    public class FixedGroup : GroupVM
    {
        public FixedGroup(Group mgroup, CustomViewModelBase parent = null, bool expanded = true) : base(mgroup, parent)
        {
            IsFeaturesHeaderVisible = true;

            VMOperations.ExpandCollapseChildren(this, expanded);
        }

        #region Properties

        public bool IsFeaturesHeaderVisible { get; set; }

        #endregion 
               
        #region Commands

        public ICommand ExpandTreeCommand
        {
            // Each read builds a new command, and its bool parameter goes straight to
            // ExpandCollapseChildren, as in the constructor.
            get { return new DelegateCommand<bool>(action => { VMOperations.ExpandCollapseChildren(this,action); }); }
        }
        #endregion
    }
}
