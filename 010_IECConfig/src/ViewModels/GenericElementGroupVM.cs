/*
 * Base node of the IEC navigation tree. It keeps an id, a description translated on each read, and
 * child nodes. It also offers an add command gated by an optional maximum child count. Subclasses
 * override AddElement, RemoveElement, Editable and MaxChildren, and use GetNewInstance to number
 * new elements.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Cymemex.Common.ICFDataManager.Interfaces;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.Infrastructure.Wpf.Commands;
using Cymemex.Common.Infrastructure.ViewModel;
using Cymemex.Common.ResourceLibrary.Translation;

namespace IECConfig.ViewModels
{
    public class GenericElementGroupVM : ViewModelBase, INavTreeChild
    {
        public IECInfo iecInfo;
        string desc;
        public GenericElementGroupVM(IECInfo iecInfo, string id, string desc)
        {
            Id = id;
            this.desc = desc;
            this.iecInfo = iecInfo;
            Children = new ObservableCollection<INavTreeChild>();
        }
        public virtual IED ParentIED => iecInfo.ParentIED;

        public ObservableCollection<INavTreeChild> Children { get; set; }

        public string Id { get; private set; }
        /// <summary>
        /// The setter does nothing, so Desc only changes through the constructor's desc.
        /// </summary>
        public string Desc { get => UITextLookupConverter.Traduccion(desc); private set { } }
        public virtual bool Editable => false;

        protected virtual uint? MaxChildren { get; } = null;

        public virtual void RemoveElement(GenericElementVM elem)
        {
            Children.Remove(elem);
        }
        #region AddElement
        public ICommand AddElementCommand
        {
            get
            {
                // A new DelegateCommand is created on every read and stored in _addElement.
                _addElement = new DelegateCommand(AddElement, CanAddElement);
                return _addElement;
            }
        }
        /// <summary>
        /// Assign this metod to the rows that want to add children using the up button.
        /// </summary>
        public virtual void AddElement()
        {            
        }

        public virtual bool CanAddElement()
        {
            if (MaxChildren != null)
            {
                long current = Children.Count();
                long? max = MaxChildren;
                // Example: a maximum of 5 with 5 children returns false; with no maximum, adding
                // is allowed.
                return current < max.GetValueOrDefault() && max != null;
            }
            return true;
        }

        DelegateCommand _addElement;

        /// <summary>
        /// Returns the next possible instance
        /// </summary>
        /// <param name="offSet">without offsets: if there are 2 GSEControl elements instances of the elements in order are 01 and 02</param>
        public string GetNewInstance(int offSet = 0)
        {
            // Numbering starts at 1. With two children and no offset this yields 3, formatted as
            // 03; past 99 it gets three digits.
            int count = Children.Count() + (1 + offSet);
            return count.ToString("D2");
        }

        public string GetNewInstance(System.Collections.Generic.IEnumerable<byte> usedInsts, byte offSet = 0)
        {
            try
            {
                // Walks the used instances in ascending order from offSet and stops at the first
                // gap; for used 0, 1 and 3 with offSet 0 it returns 02.
                byte nextInst = offSet;
                foreach (byte inst in usedInsts.OrderBy(s => s))
                {
                    if (inst == nextInst)
                    {
                        nextInst++;
                    }
                    else if (!usedInsts.Contains(nextInst))
                        break;
                }
                return nextInst.ToString("D2");
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion
    }
}
