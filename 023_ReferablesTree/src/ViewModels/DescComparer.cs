/*
 * Orders tree nodes by ItemDescriptor in natural string order, so "Item2" sorts before "Item10".
 */
using System.Collections;
using Cymemex.Common.Infrastructure.IComparers;

namespace ReferablesTree.ViewModels
{
  public class DescComparer : IComparer
  {
    static NaturalStringComparer naturalComp = new NaturalStringComparer();
    public int Compare(object x, object y)
    {
      // Both arguments must be CustomViewModelBase, or the cast throws.
      var model_x = (CustomViewModelBase)x;
      var model_y = (CustomViewModelBase)y;
      return naturalComp.Compare(model_x.ItemDescriptor, model_y.ItemDescriptor);
    }
  }
}
