using System;
using System.IO;
using System.IO.Compression;
using System.IO.Packaging;

namespace Cymemex.Common.Infrastructure.Services.Compression
{
    /// <summary>
    /// Zip archives built in streams: one entry per archive, and the clearing of the time and date
    /// stored for each entry, so that equal contents give equal bytes.
    /// </summary>
    public static class ZipFunctions
    {
        private const uint LocalHeaderSignature = 0x04034b50;
        private const uint CentralHeaderSignature = 0x02014b50;
        private const uint EndOfCentralDirSignature = 0x06054b50;

        /// <summary>
        /// Writes to <paramref name="output"/> a zip archive holding one entry, <paramref name="entryName"/>,
        /// with the bytes of <paramref name="input"/> from its current position to its end. The output
        /// stream stays open, positioned after the archive.
        /// </summary>
        public static void ZipStream(Stream input, Stream output, string entryName, CompressionOption option)
        {
            using (ZipArchive archive = new ZipArchive(output, ZipArchiveMode.Create, true))
            {
                ZipArchiveEntry entry = archive.CreateEntry(entryName, ToCompressionLevel(option));
                using (Stream entryStream = entry.Open())
                {
                    input.CopyTo(entryStream);
                }
            }
        }

        /// <summary>
        /// Sets to zero the modification time and date of every entry of the zip archive held in
        /// <paramref name="zip"/>, in its central directory and in its local header. The stream must be
        /// seekable, readable and writable; its position is left where it was.
        /// </summary>
        public static void ClearTimeAndDate(Stream zip)
        {
            long previousPosition = zip.Position;
            BinaryReader reader = new BinaryReader(zip);
            long endRecord = FindEndOfCentralDirectory(zip, reader);
            if (endRecord < 0)
            {
                throw new InvalidDataException("The stream holds no zip archive.");
            }

            zip.Position = endRecord + 10;
            int entries = reader.ReadUInt16();
            zip.Position = endRecord + 16;
            long entryPosition = reader.ReadUInt32();

            for (int i = 0; i < entries; i++)
            {
                zip.Position = entryPosition;
                if (reader.ReadUInt32() != CentralHeaderSignature)
                {
                    throw new InvalidDataException("Broken zip central directory.");
                }
                zip.Position = entryPosition + 28;
                int nameLength = reader.ReadUInt16();
                int extraLength = reader.ReadUInt16();
                int commentLength = reader.ReadUInt16();
                zip.Position = entryPosition + 42;
                long localHeader = reader.ReadUInt32();

                WriteZeros(zip, entryPosition + 12, 4);
                zip.Position = localHeader;
                if (reader.ReadUInt32() == LocalHeaderSignature)
                {
                    WriteZeros(zip, localHeader + 10, 4);
                }

                entryPosition += 46 + nameLength + extraLength + commentLength;
            }

            zip.Flush();
            zip.Position = previousPosition;
        }

        private static long FindEndOfCentralDirectory(Stream zip, BinaryReader reader)
        {
            // The end record is 22 bytes long plus a comment of up to 65535 bytes.
            long lowest = Math.Max(0, zip.Length - 22 - 65535);
            for (long position = zip.Length - 22; position >= lowest; position--)
            {
                zip.Position = position;
                if (reader.ReadUInt32() == EndOfCentralDirSignature)
                {
                    return position;
                }
            }
            return -1;
        }

        private static void WriteZeros(Stream zip, long position, int count)
        {
            zip.Position = position;
            zip.Write(new byte[count], 0, count);
        }

        private static CompressionLevel ToCompressionLevel(CompressionOption option)
        {
            switch (option)
            {
                case CompressionOption.NotCompressed:
                    return CompressionLevel.NoCompression;
                case CompressionOption.Fast:
                case CompressionOption.SuperFast:
                    return CompressionLevel.Fastest;
                default:
                    return CompressionLevel.Optimal;
            }
        }
    }
}
