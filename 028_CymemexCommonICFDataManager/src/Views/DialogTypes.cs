/*
 * Enum of dialog kinds whose only value is UsedReferencesDialog, 0.
 */
namespace Cymemex.Common.ICFDataManager.Views
{
    public enum DialogTypes
    {
        UsedReferencesDialog,
    }
}
