// Stand-in for WinSCPnet (WinSCP .NET assembly): the option enumerations its callers set.
namespace WinSCP
{
    /// <summary>Protocol of a session.</summary>
    public enum Protocol
    {
        Sftp,
        Ftp,
    }

    /// <summary>FTP encryption; only plain FTP is used.</summary>
    public enum FtpSecure
    {
        None,
    }

    /// <summary>Transfers are always byte for byte.</summary>
    public enum TransferMode
    {
        Binary,
    }

    /// <summary>What happens to an existing target file.</summary>
    public enum OverwriteMode
    {
        Overwrite,
    }

    /// <summary>Resuming of interrupted transfers; this session never resumes.</summary>
    public enum TransferResumeSupportState
    {
        Off,
    }

    /// <summary>The side a transfer reads from: Local for an upload, Remote for a download.</summary>
    public enum ProgressSide
    {
        Local,
        Remote,
    }
}
