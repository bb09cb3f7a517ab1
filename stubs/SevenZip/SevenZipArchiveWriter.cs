// Stand-in for SevenZipSharp (SevenZip): the 7z container writer behind SevenZipCompressor (signature header, packed stream, header).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using SharpCompress.Compressors;
using SharpCompress.Compressors.BZip2;
using SharpCompress.Compressors.LZMA;

namespace SevenZip
{
    /// <summary>
    /// Builds one 7z archive: the files that have data go through one coder into one packed stream
    /// (a solid folder whose sub-streams are the files, each with its size and CRC); empty files are
    /// listed as empty streams.
    /// </summary>
    internal sealed class SevenZipArchiveWriter
    {
        private static readonly byte[] Signature = { (byte)'7', (byte)'z', 0xBC, 0xAF, 0x27, 0x1C };

        // Property ids of the 7z header.
        private const byte kEnd = 0x00;
        private const byte kHeader = 0x01;
        private const byte kMainStreamsInfo = 0x04;
        private const byte kFilesInfo = 0x05;
        private const byte kPackInfo = 0x06;
        private const byte kUnPackInfo = 0x07;
        private const byte kSubStreamsInfo = 0x08;
        private const byte kSize = 0x09;
        private const byte kCRC = 0x0A;
        private const byte kFolder = 0x0B;
        private const byte kCodersUnPackSize = 0x0C;
        private const byte kNumUnPackStream = 0x0D;
        private const byte kEmptyStream = 0x0E;
        private const byte kEmptyFile = 0x0F;
        private const byte kName = 0x11;

        private class Entry
        {
            public string Name;
            public long Size;
            public uint Crc;
        }

        private readonly CompressionMethod method;
        private readonly CompressionLevel level;
        private readonly long expectedLength;
        private readonly List<Entry> entries = new List<Entry>();
        private readonly MemoryStream packed = new MemoryStream();
        private Stream coder;
        private byte[] coderProperties;

        /// <param name="expectedLength">Bytes that will be added in all, or -1 when unknown: bounds the LZMA dictionary.</param>
        public SevenZipArchiveWriter(CompressionMethod method, CompressionLevel level, long expectedLength)
        {
            this.method = method;
            this.level = level;
            this.expectedLength = expectedLength;
        }

        /// <summary>Packs the rest of data as the next file; name may be null for an unnamed file.</summary>
        public void AddFile(string name, Stream data)
        {
            var entry = new Entry { Name = name };
            uint crc = Crc32.Initial;
            byte[] buffer = new byte[81920];
            int read;
            while ((read = data.Read(buffer, 0, buffer.Length)) > 0)
            {
                if (coder == null)
                    coder = CreateCoder();
                coder.Write(buffer, 0, read);
                crc = Crc32.Update(crc, buffer, 0, read);
                entry.Size += read;
            }
            entry.Crc = Crc32.Final(crc);
            entries.Add(entry);
        }

        private Stream CreateCoder()
        {
            if (method == CompressionMethod.BZip2)
                return new BZip2Stream(new NonClosingStream(packed), CompressionMode.Compress, false);

            // 7-Zip's dictionaries: 16 MiB at Normal, 64 MiB at Ultra; never bigger than the data needs.
            int dictionary = level == CompressionLevel.Ultra ? 1 << 26 : 1 << 24;
            if (expectedLength >= 0)
            {
                int needed = 1 << 12;
                while (needed < expectedLength && needed < dictionary)
                    needed <<= 1;
                dictionary = Math.Min(dictionary, needed);
            }
            int fastBytes = level == CompressionLevel.Ultra ? 64 : 32;
            var lzma = new LzmaStream(new LzmaEncoderProperties(false, dictionary, fastBytes), false, new NonClosingStream(packed));
            coderProperties = lzma.Properties;
            return lzma;
        }

        /// <summary>Ends the coder and writes the whole archive to output.</summary>
        public void WriteTo(Stream output)
        {
            if (coder != null)
            {
                coder.Dispose();
                coder = null;
            }
            byte[] packedData = packed.ToArray();
            byte[] header = BuildHeader(packedData.Length);

            // Start header: where the header lies after the packed data, its size and CRC.
            var start = new byte[20];
            BitConverter.GetBytes((ulong)packedData.Length).CopyTo(start, 0);
            BitConverter.GetBytes((ulong)header.Length).CopyTo(start, 8);
            BitConverter.GetBytes(Crc32.Compute(header, 0, header.Length)).CopyTo(start, 16);

            output.Write(Signature, 0, Signature.Length);
            output.WriteByte(0); // format version 0.4
            output.WriteByte(4);
            output.Write(BitConverter.GetBytes(Crc32.Compute(start, 0, start.Length)), 0, 4);
            output.Write(start, 0, start.Length);
            output.Write(packedData, 0, packedData.Length);
            output.Write(header, 0, header.Length);
            output.Flush();
        }

        private byte[] BuildHeader(long packedSize)
        {
            var h = new MemoryStream();
            var streams = entries.FindAll(e => e.Size > 0);

            h.WriteByte(kHeader);
            if (streams.Count > 0)
            {
                h.WriteByte(kMainStreamsInfo);

                h.WriteByte(kPackInfo);
                WriteNumber(h, 0);            // pack position
                WriteNumber(h, 1);            // one packed stream
                h.WriteByte(kSize);
                WriteNumber(h, (ulong)packedSize);
                h.WriteByte(kEnd);

                long unpackSize = 0;
                foreach (Entry e in streams)
                    unpackSize += e.Size;

                h.WriteByte(kUnPackInfo);
                h.WriteByte(kFolder);
                WriteNumber(h, 1);            // one folder
                h.WriteByte(0);               // not external
                WriteNumber(h, 1);            // one coder, simple (one in, one out stream)
                if (method == CompressionMethod.BZip2)
                {
                    h.WriteByte(0x03);        // id size 3, no properties
                    h.Write(new byte[] { 0x04, 0x02, 0x02 }, 0, 3);
                }
                else
                {
                    h.WriteByte(0x23);        // id size 3, has properties
                    h.Write(new byte[] { 0x03, 0x01, 0x01 }, 0, 3);
                    WriteNumber(h, (ulong)coderProperties.Length);
                    h.Write(coderProperties, 0, coderProperties.Length);
                }
                h.WriteByte(kCodersUnPackSize);
                WriteNumber(h, (ulong)unpackSize);
                h.WriteByte(kEnd);

                h.WriteByte(kSubStreamsInfo);
                if (streams.Count > 1)
                {
                    h.WriteByte(kNumUnPackStream);
                    WriteNumber(h, (ulong)streams.Count);
                    h.WriteByte(kSize);
                    for (int i = 0; i < streams.Count - 1; i++)
                        WriteNumber(h, (ulong)streams[i].Size);
                }
                h.WriteByte(kCRC);
                h.WriteByte(1);               // all defined
                foreach (Entry e in streams)
                    h.Write(BitConverter.GetBytes(e.Crc), 0, 4);
                h.WriteByte(kEnd);

                h.WriteByte(kEnd);
            }

            h.WriteByte(kFilesInfo);
            WriteNumber(h, (ulong)entries.Count);
            if (streams.Count < entries.Count)
            {
                var empty = new bool[entries.Count];
                for (int i = 0; i < entries.Count; i++)
                    empty[i] = entries[i].Size == 0;
                WriteBitsProperty(h, kEmptyStream, empty);
                // Every empty stream is a file, not a folder.
                var files = new bool[entries.Count - streams.Count];
                for (int i = 0; i < files.Length; i++)
                    files[i] = true;
                WriteBitsProperty(h, kEmptyFile, files);
            }
            if (entries.Exists(e => e.Name != null))
            {
                var names = new MemoryStream();
                names.WriteByte(0);           // not external
                foreach (Entry e in entries)
                {
                    byte[] name = Encoding.Unicode.GetBytes((e.Name ?? string.Empty) + "\0");
                    names.Write(name, 0, name.Length);
                }
                h.WriteByte(kName);
                WriteNumber(h, (ulong)names.Length);
                names.WriteTo(h);
            }
            h.WriteByte(kEnd);

            h.WriteByte(kEnd);
            return h.ToArray();
        }

        private static void WriteBitsProperty(Stream h, byte id, bool[] bits)
        {
            var bytes = new byte[(bits.Length + 7) / 8];
            for (int i = 0; i < bits.Length; i++)
                if (bits[i])
                    bytes[i / 8] |= (byte)(0x80 >> (i % 8));
            h.WriteByte(id);
            WriteNumber(h, (ulong)bytes.Length);
            h.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// 7z's variable-length number: the count of leading one bits of the first byte tells how many
        /// little-endian bytes follow; the first byte's remaining bits are the value's highest ones.
        /// </summary>
        private static void WriteNumber(Stream s, ulong value)
        {
            int extra = 0;
            while (extra < 8 && value >= (1UL << (7 * (extra + 1))))
                extra++;
            byte first = (byte)(0xFF00 >> extra);
            if (extra < 8)
                first |= (byte)(value >> (8 * extra));
            s.WriteByte(first);
            for (int i = 0; i < extra; i++)
                s.WriteByte((byte)(value >> (8 * i)));
        }

        /// <summary>Lets a coder close its output without closing the buffer under it.</summary>
        private sealed class NonClosingStream : Stream
        {
            private readonly Stream inner;

            public NonClosingStream(Stream inner) { this.inner = inner; }

            public override bool CanRead { get { return false; } }
            public override bool CanSeek { get { return false; } }
            public override bool CanWrite { get { return true; } }
            public override long Length { get { return inner.Length; } }
            public override long Position { get { return inner.Position; } set { throw new NotSupportedException(); } }
            public override void Flush() { inner.Flush(); }
            public override int Read(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
            public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
            public override void SetLength(long value) { throw new NotSupportedException(); }
            public override void Write(byte[] buffer, int offset, int count) { inner.Write(buffer, offset, count); }
            public override void WriteByte(byte value) { inner.WriteByte(value); }
        }
    }
}
