/*
 * Recursive read-only tree node that gives an IED parent, an id, a description and an observable
 * collection of further INavTreeChild nodes.
 */
using System.Collections.ObjectModel;
using Cymemex.Common.ICFDataManager.Models;

namespace Cymemex.Common.ICFDataManager.Interfaces
{
    public interface INavTreeChild
    {
        IED ParentIED { get; }
        ObservableCollection<INavTreeChild> Children { get; }
        string Id { get; }
        string Desc { get; }
    }
}
