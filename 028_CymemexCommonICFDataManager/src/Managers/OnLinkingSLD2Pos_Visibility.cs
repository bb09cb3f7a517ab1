namespace Cymemex.Common.ICFDataManager.Managers
{
    /// <summary>
    /// Where an element linked between a position page and its single-line diagram is shown;
    /// SVGManager.ProcessLink2PosOnSave turns it into the element's onPos/onSLD flags.
    /// </summary>
    public enum OnLinkingSLD2Pos_Visibility
    {
        Pos_SLD,
        Pos_OnlyPosition,
        Pos_OnlySLD,
    }
}
