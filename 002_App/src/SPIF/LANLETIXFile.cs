/*
 * Reads and writes a binary container file. The file holds a 32-byte NUL-padded ASCII alias naming
 * the file type, three 32-bit header values, a length-prefixed skip-data block padded to four
 * bytes, and a length-prefixed payload with the file padded to four bytes. A trailing 32-bit
 * checksum covers every byte before it. Init fills two hashtables that the Alias property uses to
 * translate between the alias text and the FileType enum. Write and Read share the _str stream,
 * which Checksum rereads from the start. Read checks the alias, the lengths and the checksum
 * before it loads the payload and copies image size bytes from fixed payload offsets.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;

namespace SPIF
{
    public class LANLETIXFile
    {
        /// <summary>
        /// Width of the alias field in bytes. Write pads to it with NUL and Read takes this many
        /// bytes, so the header values after it start at offset 32.
        /// </summary>
        public const int AliasLength = 32;
        /// <summary>
        /// Lookup used by the Alias setter; text missing from it yields NoType.
        /// </summary>
        private Hashtable _alias2Type;
        /// <summary>
        /// Lookup used by the Alias getter. It holds all eleven FileType values, so the getter's
        /// fallback only applies to values cast from outside the enum.
        /// </summary>
        private Hashtable _type2Alias;
        public const string LANLETIXNoType = "LANLETIXNoType";
        public const string LANLETIXConfig = "LANLETIXConfig";
        public const string LANLETIXSecurity = "LANLETIXSecurity";
        public const string LANLETIXTemplate = "LANLETIXTemplate";
        public const string LANLETIXTemplateImage = "LANLETIXTemplateImage";

        public const string LANLETIXCodeFirmware = "LANLETIXCodeFirmware";
        public const string HHPFPGAFirmware = "HHPFPGAFirmware";
        public const string LANLETIXImagerFirmware = "LANLETIXImagerFirmware";
        public const string LANLETIXCommunicationFirmware = "LANLETIXCommunicationFirmware";
        public const string LANLETIXParameterUpdate = "LANLETIXParameterUpdate";
        public const string LANLETIXSoftFont = "LANLETIXSoftFont";

        /// <summary>
        /// Stream opened by Write or Read and reread by Checksum, which relies on it still being
        /// open at that point.
        /// </summary>
        private FileStream _str;

        /// <summary>
        /// NoType marks an unknown or unset type: Write refuses it, and Read fails when the alias
        /// parses to it.
        /// </summary>
        public enum FileType
        {
            NoType = 0,
            Config,
            Security,
            Template,
            TemplateImage,
            CodeFirmware,
            FPGAFirmware,
            ImagerFirmware,
            CommunicationFirmware,
            ParameterUpdate,
            FontSet
        }

        protected FileType _type;
        public FileType Type
        {
            get => _type;
        }

        public string Alias
        {
            // A _type outside the table, such as an integer 20 cast to FileType, is reset to
            // NoType here, so reading Alias can change Type.
            get
            {
                if (!_type2Alias.ContainsKey(_type))
                {
                    _type = FileType.NoType;
                }
                return (string)_type2Alias[_type];
            }
            // Text from the file arrives NUL-padded, so everything from the first NUL on is
            // dropped before the lookup; "LANLETIXConfig" followed by 18 NULs yields Config. A
            // null value throws at IndexOf.
            set
            {
                int i = value.IndexOf('\0');
                if (i >= 0)
                {
                    value = value.Remove(i);
                }
                if (_alias2Type.ContainsKey(value))
                {
                    _type = (FileType)_alias2Type[value];
                }
                else
                {
                    _type = FileType.NoType;
                }
            }
        }

        private string _path;

        /// <summary>
        /// Starts at 1 for writing; Read overwrites it with the stored value and does not check it.
        /// </summary>
        protected uint _formatVersion = 1;
        protected uint _contentsVersion;

        protected uint _flags;

        private byte[] _skipData;
        private byte[] _payload;
        /// <summary>
        /// Two bytes by default, but Read replaces the width array with a four-byte one and fills
        /// only two height bytes.
        /// </summary>
        private byte[] _backgroundImg_Width = new byte[2];
        private byte[] _backgroundImg_Height = new byte[2];

        /// <summary>
        /// The two tables map in opposite directions. NoType appears only in type-to-alias, so the
        /// alias "LANLETIXNoType" still parses to NoType through the fallback.
        /// </summary>
        private void Init(string path, FileType type)
        {
            _type = type;
            _path = path;
            _alias2Type = new Hashtable(11);
            _alias2Type.Add(LANLETIXConfig, FileType.Config);
            _alias2Type.Add(LANLETIXSecurity, FileType.Security);
            _alias2Type.Add(LANLETIXTemplate, FileType.Template);
            _alias2Type.Add(LANLETIXTemplateImage, FileType.TemplateImage);
            _alias2Type.Add(LANLETIXCodeFirmware, FileType.CodeFirmware);
            _alias2Type.Add(HHPFPGAFirmware, FileType.FPGAFirmware);
            _alias2Type.Add(LANLETIXImagerFirmware, FileType.ImagerFirmware);
            _alias2Type.Add(LANLETIXCommunicationFirmware, FileType.CommunicationFirmware);
            _alias2Type.Add(LANLETIXParameterUpdate, FileType.ParameterUpdate);
            _alias2Type.Add(LANLETIXSoftFont, FileType.FontSet);
            _type2Alias = new Hashtable(11);
            _type2Alias.Add(FileType.NoType, LANLETIXNoType);
            _type2Alias.Add(FileType.Config, LANLETIXConfig);
            _type2Alias.Add(FileType.Security, LANLETIXSecurity);
            _type2Alias.Add(FileType.Template, LANLETIXTemplate);
            _type2Alias.Add(FileType.TemplateImage, LANLETIXTemplateImage);
            _type2Alias.Add(FileType.CodeFirmware, LANLETIXCodeFirmware);
            _type2Alias.Add(FileType.FPGAFirmware, HHPFPGAFirmware);
            _type2Alias.Add(FileType.ImagerFirmware, LANLETIXImagerFirmware);
            _type2Alias.Add(FileType.CommunicationFirmware, LANLETIXCommunicationFirmware);
            _type2Alias.Add(FileType.ParameterUpdate, LANLETIXParameterUpdate);
            _type2Alias.Add(FileType.FontSet, LANLETIXSoftFont);
        }

        /// <summary>
        /// Use this form to build a file for Write; the type decides the alias written into the
        /// header.
        /// </summary>
        public LANLETIXFile(string path, FileType type)
        {
            Init(path, type);
        }

        /// <summary>
        /// Starts as NoType, which Write refuses, so this form suits Read, which sets the type from
        /// the file.
        /// </summary>
        public LANLETIXFile(string path)
        {
            Init(path, FileType.NoType);
        }

        public uint ContentsVersion
        {
            get => _contentsVersion;
            set => _contentsVersion = value;
        }

        public uint Flags
        {
            get => _flags;
            set => _flags = value;
        }

        public byte[] SkipData
        {
            get => _skipData;
            set => _skipData = value;
        }

        public byte[] Payload
        {
            get => _payload;
            set => _payload = value;
        }

        public byte[] BackgroundImg_Width
        {
            get => _backgroundImg_Width;
            set => _backgroundImg_Width = value;
        }

        public byte[] BackgroundImg_Height
        {
            get => _backgroundImg_Height;
            set => _backgroundImg_Height = value;
        }

        /// <summary>
        /// Computes a Fletcher-32 style sum over little-endian 16-bit words. A accumulates the
        /// words and B accumulates A, both starting at 0xffff. After each block of up to 360 words,
        /// both are folded to 16 bits plus carry so neither exceeds 32 bits. For bytes {1,0,2,0}, A
        /// becomes 0x10002 and B becomes 0x30001; these fold to A=3 and B=4, returning 0x00040003.
        /// A trailing odd byte is ignored, and an empty buffer gives 0xffffffff.
        /// </summary>
        private uint CalcChecksum(byte[] buf)
        {
            uint A, B;
            int size, i, j;

            A = 0xffff;
            B = 0xffff;
            size = buf.Length / 2;
            i = 0;
            while (size > 0)
            {
                int tlen = (size > 360) ? 360 : size;
                size -= tlen;
                do
                {
                    ushort tmp = (ushort)((buf[i + 1] << 8) + buf[i]);
                    A += tmp;
                    B += A;
                    i += 2;
                } while (--tlen > 0);
                A = (A & 0xffff) + (A >> 16);
                B = (B & 0xffff) + (B >> 16);
            }
            // A second fold absorbs any carry left over from the last block's fold.
            A = (A & 0xffff) + (A >> 16);
            B = (B & 0xffff) + (B >> 16);

            return (B << 16) | A;
        }

        /// <summary>
        /// Reads the stream from offset 0, leaving out the last four bytes when they already hold a
        /// checksum. The position ends just after the bytes read: Write relies on this to append
        /// the checksum at the end, and Read seeks back afterwards.
        /// </summary>
        private uint Checksum(bool hasChecksum)
        {
            long pos = _str.Position;
            _str.Seek(0, SeekOrigin.Begin);
            int len = (int)_str.Length;
            if (hasChecksum) len -= 4;
            byte[] buf = new byte[len];
            _str.Read(buf, 0, len);

            return CalcChecksum(buf);
        }

        /// <summary>
        /// Returns false without touching the disk when the path, type or payload is missing;
        /// otherwise it replaces any existing file. Nothing is caught here, so I/O errors reach the
        /// caller.
        /// </summary>
        public bool Write()
        {
            if (_path == null)
                return false;

            if (_type == FileType.NoType)
                return false;

            if (_payload == null)
                return false;

            _str = new FileStream(_path, FileMode.Create);
            BinaryWriter w = new BinaryWriter(_str);

            // alias
            w.Write(Encoding.ASCII.GetBytes(Alias.PadRight(AliasLength, '\0')));
            // Three little-endian 32-bit values follow the alias, at offsets 32, 36 and 40.
            w.Write(_formatVersion);
            w.Write(_contentsVersion);
            w.Write(_flags);

            // skip data
            if (_skipData != null)
            {
                // The length goes out as a 4-byte int and Read takes it back as uint; with no skip
                // data, a zero length stands alone with no block after it.
                w.Write(_skipData.Length);
                w.Write(_skipData);
                // Pads to a multiple of four: a length of 5 leaves 1, so 3 zero bytes follow,
                // which Read skips with (4 - 5 % 4) % 4 = 3.
                int left = _skipData.Length % 4;
                if (left != 0)
                    for (; left < 4; left++)
                        w.Write((byte)0);
            }
            else
                w.Write(0);

            // payload

            w.Write(_payload.Length);
            w.Write(_payload);
            // Pads the whole file length rather than the payload alone. The 52 fixed header bytes
            // plus the padded skip data already end on a four-byte boundary, so this pads the
            // payload.
            int l = (int)_str.Length % 4;
            if (l != 0)
                for (; l < 4; l++)
                    w.Write((byte)0);

            // The checksum covers the padding as well and is written after it as the file's last
            // four bytes.
            uint checksum = Checksum(false);
            w.Write(checksum);
            // Closing the writer also closes _str.
            w.Close();

            return true;
        }

        /// <summary>
        /// Any failure, including an exception, returns false and closes the file. Fields read before
        /// the failure keep their new values.
        /// </summary>
        public bool Read()
        {
            if (_path == null)
                return false;


            try
            {
                _str = new FileStream(_path, FileMode.Open, FileAccess.Read);
                BinaryReader r = new BinaryReader(_str, Encoding.ASCII);

                // A short read still reaches the Alias setter; text that matches no alias leaves
                // NoType and Read fails.
                byte[] aliasBuf = r.ReadBytes(AliasLength);
                Alias = Encoding.ASCII.GetString(aliasBuf);
                if (Type == FileType.NoType)
                {
                    r.Close();
                    _str.Close();
                    return false;
                }

                // The format version is taken as stored and not compared with anything.
                _formatVersion = r.ReadUInt32();
                _contentsVersion = r.ReadUInt32();
                _flags = r.ReadUInt32();

                uint skipDataLen = r.ReadUInt32();
                // A length larger than the bytes left is rejected, so the buffer below is never
                // sized from it. A length of 0 skips the block and leaves any earlier SkipData in
                // place.
                if (skipDataLen > _str.Length - _str.Position)
                {
                    r.Close();
                    _str.Close();
                    return false;
                }
                if (skipDataLen > 0)
                {
                    _skipData = new byte[skipDataLen];
                    _str.Read(_skipData, 0, (int)skipDataLen);
                    // Write pads the skip data to a multiple of 4; the padding is skipped.
                    _str.Seek((4 - skipDataLen % 4) % 4, SeekOrigin.Current);
                }

                uint payloadLen = r.ReadUInt32();
                // Both an empty payload and one longer than the rest of the file are rejected.
                if (payloadLen == 0 || payloadLen > _str.Length - _str.Position)
                {
                    r.Close();
                    _str.Close();
                    return false;
                }

                // Remembers where the payload starts, because the checksum check below moves the
                // position.
                long beginOfPayload = _str.Position;

                // The stored checksum is the last four bytes of the file.
                _str.Seek(0, SeekOrigin.End);
                _str.Seek(-4, SeekOrigin.Current);
                uint checksum1 = r.ReadUInt32();
                // Checksum(true) sums everything before those four bytes and leaves the position
                // mid-file, hence the seek back to beginOfPayload.
                uint checksum2 = Checksum(true);
                if (checksum1 != checksum2)
                {
                    r.Close();
                    _str.Close();
                    return false;
                }

                _str.Seek(beginOfPayload, SeekOrigin.Begin);
                _payload = new byte[payloadLen];
                // Width is re-created with four bytes before the copy; Height keeps its existing
                // array, two bytes unless a caller replaced it.
                BackgroundImg_Width = new byte[4];
                r.Read(_payload, 0, (int)payloadLen);
                // Fixed payload offsets: bytes 5 to 8 go to Width and bytes 13 to 14 go to Height.
                // A payload shorter than 15 bytes makes Array.Copy throw, and Read returns false
                // through the catch.
                Array.Copy(_payload, 5, _backgroundImg_Width, 0, 4);
                Array.Copy(_payload, 13, _backgroundImg_Height, 0, 2);

                // The payload copy goes to the temp folder, which is writable wherever the program
                // runs from.
                File.WriteAllBytes(Path.Combine(Path.GetTempPath(), "Payload2"), _payload);

                r.Close();
                _str.Close();


                return true;
            }
            catch
            {
                // _str is null while no file has been opened through this object.
                if (_str != null)
                    _str.Close();
                return false;
            }
        }
    }
}
