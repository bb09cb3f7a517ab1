/*
 * Passes its description and layout flag to the base complex attribute view model, and exposes its
 * Children split by type into attribute and complex-attribute sequences.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace IECConfig.ViewModels
{
    public class IECListComplexAttribVM : IECComplexAttribVM
    {
        public IECListComplexAttribVM(string desc, bool isHorizontal = true) : base(desc, isHorizontal)
        {
           
        }

        /// <summary>
        /// Filtered lazily, so each enumeration reflects Children as it is at that moment.
        /// </summary>
        public IEnumerable<IECAttributeVM> ChildrenAttrib => Children.OfType<IECAttributeVM>();
        public IEnumerable<IECComplexAttribVM> ChildrenComplex => Children.OfType<IECComplexAttribVM>();
    }
}
