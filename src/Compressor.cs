/*
 * Compresses a byte array with GZip and puts a 4-byte header holding the uncompressed length in
 * front of it, so Decompress can size its output buffer before reading. Decompress expects exactly
 * the layout Compress produces.
 */
using System;
using System.IO;
using System.IO.Compression;

namespace BellaRia {
    public class Compressor {
        public static byte[] Compress(byte[] buffer) {
            var ms = new MemoryStream();
            // leaveOpen is true so that Close can flush the gzip footer into ms while ms stays
            // readable for the copy below.
            var zs = new GZipStream(ms, CompressionMode.Compress, true);
            zs.Write(buffer, 0, buffer.Length);
            zs.Close();
            ms.Position = 0;

            // Write int32 before
            byte[] compressed = new byte[ms.Length];
            ms.Read(compressed, 0, compressed.Length);
            byte[] compressedWithSize = new byte[compressed.Length + 4];
            Buffer.BlockCopy(compressed, 0, compressedWithSize, 4, compressed.Length);
            // For example, a 1000-byte input gives BitConverter's bytes for 1000, followed by the
            // gzip data from offset 4.
            Buffer.BlockCopy(BitConverter.GetBytes(buffer.Length), 0, compressedWithSize, 0, 4);

            return compressedWithSize;
        }

        public static byte[] Decompress(byte[] gzBuffer) {
            var ms = new MemoryStream();
            int msgLength = BitConverter.ToInt32(gzBuffer, 0);
            ms.Write(gzBuffer, 4, gzBuffer.Length - 4);

            byte[] buffer = new byte[msgLength];

            ms.Position = 0;
            var zs = new GZipStream(ms, CompressionMode.Decompress);
            // a single Read may return fewer bytes than asked, so read until the buffer is full
            int read = 0, n;
            while (read < buffer.Length && (n = zs.Read(buffer, read, buffer.Length - read)) > 0) read += n;
            return buffer;
        }
    }
}
