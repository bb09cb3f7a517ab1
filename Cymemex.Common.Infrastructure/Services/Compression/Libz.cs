namespace Cymemex.Common.Infrastructure.Services.Compression
{
    /// <summary>
    /// Compression in the gzip format of zlib (libz), used to pack TCF files, which GZip.Decompress
    /// unpacks again.
    /// </summary>
    public static class Libz
    {
        /// <summary>
        /// Writes <paramref name="destinationFile"/> as the gzip of <paramref name="sourceFile"/>,
        /// replacing it when it exists.
        /// </summary>
        public static void Compress(string sourceFile, string destinationFile)
        {
            GZip.Compress(sourceFile, destinationFile);
        }
    }
}
