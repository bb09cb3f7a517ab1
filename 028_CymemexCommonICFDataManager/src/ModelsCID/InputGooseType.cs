namespace Cymemex.Common.ICFDataManager.ModelsCID
{
    /// <summary>
    /// Kind of GOOSE input LN (the GIGGIO resource groups of the device): single point, double point, integer or
    /// analog. It selects the device limits (allowed CDCs and DA types) that apply to a subscription.
    /// </summary>
    public enum InputGooseType
    {
        SP,
        DP,
        INT,
        ANA
    }
}
