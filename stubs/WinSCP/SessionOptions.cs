// Stand-in for WinSCPnet (WinSCP .NET assembly): where and how a session connects.
namespace WinSCP
{
    public sealed class SessionOptions
    {
        public Protocol Protocol { get; set; }

        public string HostName { get; set; }

        /// <summary>0 means the protocol's default port (22 for SFTP, 21 for FTP).</summary>
        public int PortNumber { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// Expected SSH host key, as ScanFingerprint gives it ("ssh-ed25519 255 base64sha256") or just its last
        /// part; an MD5 fingerprint (hex pairs with colons) is accepted too, and several may be listed with ';'.
        /// </summary>
        public string SshHostKeyFingerprint { get; set; }

        /// <summary>Accepts any SSH host key without checking it.</summary>
        public bool GiveUpSecurityAndAcceptAnySshHostKey { get; set; }

        public FtpSecure FtpSecure { get; set; }

        internal int ActualPort
        {
            get { return PortNumber != 0 ? PortNumber : (Protocol == Protocol.Sftp ? 22 : 21); }
        }
    }
}
