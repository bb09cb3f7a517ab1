// Stand-in for WinSCPnet (WinSCP .NET assembly): options of one transfer operation.
namespace WinSCP
{
    public sealed class TransferOptions
    {
        public TransferOptions()
        {
            TransferMode = TransferMode.Binary;
            OverwriteMode = OverwriteMode.Overwrite;
            PreserveTimestamp = true;
            ResumeSupport = new TransferResumeSupport();
        }

        public TransferMode TransferMode { get; set; }

        public OverwriteMode OverwriteMode { get; set; }

        /// <summary>Gives the target file the modification time of the source (the default).</summary>
        public bool PreserveTimestamp { get; set; }

        /// <summary>
        /// Which files take part: masks separated by ';' or ',' ("*.cid;*.icd"), then optionally '|' and masks of
        /// files to leave out. A mask ending with '/' applies to directories. Null or empty takes every file.
        /// </summary>
        public string FileMask { get; set; }

        public TransferResumeSupport ResumeSupport { get; private set; }
    }

    public sealed class TransferResumeSupport
    {
        public TransferResumeSupportState State { get; set; }
    }
}
