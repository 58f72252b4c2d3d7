/*
 * Writes LANLETIXFile firmware packages to temporary files and reads them back through fresh
 * instances. The tests check that every field survives the round trip, that Read returns false
 * after one byte is changed or the first byte is replaced, and that a refused package leaves no
 * handle open on the file.
 */
using System;
using System.IO;
using System.Linq;
using SPIF;
using Xunit;

namespace Tests
{
    public class LANLETIXFileTests
    {
        private static string WritePackage(byte[] skipData, int payloadLength = 17)
        {
            string path = Path.GetTempFileName();
            LANLETIXFile file = new LANLETIXFile(path, LANLETIXFile.FileType.CodeFirmware);
            file.ContentsVersion = 7;
            file.Flags = 0x11;
            file.SkipData = skipData;
            // Take trims the fixed 1..17 sequence, so a payloadLength of 10 gives bytes 1 to 10,
            // and any value above 17 still gives all 17 bytes.
            file.Payload = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17 }.Take(payloadLength).ToArray();
            Assert.True(file.Write());
            return path;
        }

        [Fact]
        public void WriteThenReadGivesThePackageBack()
        {
            string path = WritePackage(new byte[] { 9, 8, 7, 6, 5 });

            LANLETIXFile read = new LANLETIXFile(path);
            Assert.True(read.Read());
            Assert.Equal(LANLETIXFile.FileType.CodeFirmware, read.Type);
            Assert.Equal(7u, read.ContentsVersion);
            Assert.Equal(0x11u, read.Flags);
            Assert.Equal(new byte[] { 9, 8, 7, 6, 5 }, read.SkipData);
            Assert.Equal(17, read.Payload.Length);
            Assert.Equal(17, read.Payload[16]);
        }

        [Fact]
        public void ChangedByteOrUnknownAliasIsRefused()
        {
            string changed = WritePackage(null);
            byte[] bytes = File.ReadAllBytes(changed);
            // XOR with 0xFF flips every bit, so byte 60 always differs from the value that was
            // written.
            bytes[60] ^= 0xFF;
            File.WriteAllBytes(changed, bytes);
            Assert.False(new LANLETIXFile(changed).Read());

            string unknown = WritePackage(null);
            bytes = File.ReadAllBytes(unknown);
            bytes[0] = (byte)'X';
            File.WriteAllBytes(unknown, bytes);
            Assert.False(new LANLETIXFile(unknown).Read());
        }

        [Fact]
        public void RefusedPackageIsNotLeftOpen()
        {
            string path = WritePackage(null, 10);
            LANLETIXFile read = new LANLETIXFile(path);

            Assert.False(read.Read());
            // Opening with FileShare.None throws while any other handle holds the file, so
            // reaching Dispose shows that Read let go of it; KeepAlive stops read from being
            // collected and finalized before this check.
            new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
            GC.KeepAlive(read);
        }
    }
}
