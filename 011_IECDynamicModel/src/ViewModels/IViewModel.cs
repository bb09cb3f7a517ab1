using System.Windows;
using Cymemex.Common.Infrastructure.Wpf;

namespace IECDynamicModel.ViewModels
{
  /// <summary>
  /// If the ViewModel have children that have the same type of that ViewModel, and that it is able to move them, the vm must implement this.
  /// </summary>
  public interface IMoveChild
  {
    /// <summary>
    /// Test with CanMoveChild before calling MoveChild, since MoveChild has no way to report a
    /// rejected child.
    /// </summary>
    bool CanMoveChild(object source);
    void MoveChild(object child);
  }

  public interface ICanAddChild
  {
    IModel<object> AddChild();
    bool CanAddChild { get; }
  }

  public interface IMapeable<out T>
  {
    /// <summary>
    /// The out modifier is allowed because T appears only as a result, so an IMapeable of a derived
    /// type can be used where one of a base type is expected.
    /// </summary>
    IEDVM ParentIED { get; }
    bool CanMapElement(object source);
    void MapElement(object source);
    T MappedElement { get; }
  }

  public interface IReorderable
  {
    /// <summary>
    /// CanReorder is meant to be checked before Reorder, which takes only the target position and
    /// relies on that earlier check.
    /// </summary>
    bool CanReorder(object source);
    void Reorder(int newIndex);
    int Index { get; }
  }

}
