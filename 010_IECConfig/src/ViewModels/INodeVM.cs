/*
 * Defines small view-model interfaces: a described item, and a described group that holds
 * attributes and items. It also defines a reference chain that exposes its parent logical node,
 * its parent reference, and data object and attribute names.
 */
using System.Collections;
using System.Collections.Generic;

namespace IECConfig.ViewModels
{
    public interface IItem
    {
        string Desc { get; }
    }

    public interface IGroup
    {
        string Desc { get; }
        IList<IECAttributeVM> Attributes { get; }
        IList<IItem> Items { get; }
    }

    public interface IintRef
    {
        LNodeInternalVM ParentLN { get; }
        IintRef Parent { get; }
        string DOName { get; }
        string DAName { get; }
    }
}
