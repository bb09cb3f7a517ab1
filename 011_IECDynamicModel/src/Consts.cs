namespace IECDynamicModel.NSDSchemaV2
{
    /// <summary>
    /// Data objects an LLN0 must hold (IEC 61850-7-4): a root logical device's LLN0 carries the
    /// common ones; the LLN0 of any other logical device also names its parent in GrRef, which is
    /// how LDeviceVM.IsRootLD tells them apart.
    /// </summary>
    public static class Consts
    {
        public static readonly string[] MandatoryInRootLN0 = { "Mod", "Beh", "Health", "NamPlt" };
        public static readonly string[] MandatoryInLN0 = { "Mod", "Beh", "Health", "NamPlt", "GrRef" };
    }
}
