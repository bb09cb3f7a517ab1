
/*
 * Lets a drop target vet a dragged object, then insert it at an index.
 */
namespace IECConfig.ViewModels
{
    public interface IDropValidation
    {
        bool ValidateDragValues(object sourceElement);
        void ApplyDragValues(int index, object sourceElement);
    }
}
