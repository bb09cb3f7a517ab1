/*
 * Interface for a tree node with a settable DataUnit parent and order, a read-only id, and child
 * DataUnits exposed through getAllChildren.
 */
using System.Collections.ObjectModel;
using Cymemex.Common.ICFDataManager.Models;

namespace Cymemex.Common.ICFDataManager.Interfaces
{
    public interface IICFElement
    {
        ObservableCollection<DataUnit> getAllChildren { get; }
        DataUnit Parent { get; set; }
        string Id { get; }
        int Order { get; set; }
    }
}
