namespace FWToolWrapper {
    /// <summary>
    /// These values match the bitmask returned by opt_parser.
    /// </summary>
    internal static class Constants {
        public const int ENCRYPT_MASK = 1;
        public const int SIGN_MASK = 2;
        public const int RESIGN_MASK = 4;
        public const int VERIFY_MASK = 8;
        public const int DECRYPT_MASK = 16;
        public const int INFO_MASK = 32;
        public const int HELP_MASK = 64;
    }
}
