// Stand-in for the native imaging wrapper (namespace JasmineWrapper), which is not available to this
// project. It does no real rendering: every render gives a blank white 8-bit image whose size follows
// its input. Only the members that 001_CoreNet calls are here.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using JasmineWrapper.ImageGen;

namespace JasmineWrapper
{
    public enum RESULT
    {
        OK = 0,
        SUCCESS = 0,
        Success = 0,
        CG_OK = 0,
        ERROR = 1,
        CG_GENERIC_ERROR = 2,
        CHECKSUM_DIFFERENT = 3,
        ERROR_TOO_LARGE = 4,
        ERROR_WRITE_OVERFLOW = 5
    }

    public struct Image
    {
        public byte[] data;
        public uint width;
        public uint height;
        public double dpi_x;
        public double dpi_y;
        public int bpp;
        public int rowStride;

        /// <summary>
        /// A blank (white) 8-bit image of the given size in inches at the given dpi.
        /// </summary>
        public static Image Blank(double widthInches, double heightInches, double dpiX, double dpiY)
        {
            Image img = new Image();
            img.width = (uint)Math.Max(1, Math.Round(widthInches * dpiX));
            img.height = (uint)Math.Max(1, Math.Round(heightInches * dpiY));
            img.dpi_x = dpiX;
            img.dpi_y = dpiY;
            img.bpp = 8;
            img.rowStride = ((int)img.width + 3) / 4 * 4;
            img.data = Enumerable.Repeat((byte)0xFF, img.rowStride * (int)img.height).ToArray();
            return img;
        }

        public RESULT Save(byte[] asciiPath)
        {
            try
            {
                using (BinaryWriter w = new BinaryWriter(File.Create(Encoding.ASCII.GetString(asciiPath))))
                {
                    w.Write(Encoding.ASCII.GetBytes("IMG1"));
                    Write(w);
                }
                return RESULT.OK;
            }
            catch (Exception)
            {
                return RESULT.ERROR;
            }
        }

        internal void Write(BinaryWriter w)
        {
            w.Write(width);
            w.Write(height);
            w.Write(dpi_x);
            w.Write(dpi_y);
            w.Write(bpp);
            w.Write(rowStride);
            w.Write(data == null ? -1 : data.Length);
            if (data != null) w.Write(data);
        }

        internal static Image Read(BinaryReader r)
        {
            Image img = new Image { width = r.ReadUInt32(), height = r.ReadUInt32(), dpi_x = r.ReadDouble(), dpi_y = r.ReadDouble(), bpp = r.ReadInt32(), rowStride = r.ReadInt32() };
            int length = r.ReadInt32();
            img.data = length < 0 ? null : r.ReadBytes(length);
            return img;
        }

        /// <summary>
        /// Reads an image written by Save, or gives a blank image of a BMP file's size. False for anything else.
        /// </summary>
        internal static bool FromBytes(byte[] bytes, double dpiX, double dpiY, out Image img)
        {
            img = default(Image);
            if (bytes == null || bytes.Length < 30) return false;
            if (Encoding.ASCII.GetString(bytes, 0, 4) == "IMG1")
            {
                img = Read(new BinaryReader(new MemoryStream(bytes, 4, bytes.Length - 4)));
                return true;
            }
            if (bytes[0] != 'B' || bytes[1] != 'M') return false;
            int width = BitConverter.ToInt32(bytes, 18);
            int height = Math.Abs(BitConverter.ToInt32(bytes, 22));
            if (bytes.Length >= 46)
            {
                // pixels per metre, when the file gives them
                int ppmX = BitConverter.ToInt32(bytes, 38), ppmY = BitConverter.ToInt32(bytes, 42);
                if (ppmX > 0) dpiX = Math.Round(ppmX * 0.0254);
                if (ppmY > 0) dpiY = Math.Round(ppmY * 0.0254);
            }
            img = Blank(width / dpiX, height / dpiY, dpiX, dpiY);
            return true;
        }
    }

    public class Color2ByteMap
    {
        public string Color;
        public byte shift;
        public byte mask;
    }

    public class ImageGenWrapper
    {
        public enum IMAGE_GEN_RESOURCE
        {
            IMAGE_GEN_INFO_FROM_INI_FILE
        }

        private static readonly ImageGenWrapper _instance = new ImageGenWrapper();
        private ImageFileWrapper _file = new ImageFileWrapper();

        public static ImageGenWrapper Instance
        {
            get { return _instance; }
        }

        public RESULT Init()
        {
            return RESULT.OK;
        }

        public bool Shutdown()
        {
            return true;
        }

        /// <summary>
        /// A blank image of the label's size: the width and height its XML gives, else the width
        /// the file stores and its background's size.
        /// </summary>
        public Image RenderFileFromBuffer(byte[] file, int xDpi, int yDpi)
        {
            ImageFileWrapper igFile = new ImageFileWrapper();
            if (file == null || xDpi <= 0 || yDpi <= 0 || igFile.Load(new MemoryStream(file)) != RESULT.OK)
                return default(Image);
            Image background = igFile.Background;
            byte[] xml;
            igFile.GetXml(out xml);
            XElement root = xml == null ? null : XElement.Parse(Encoding.ASCII.GetString(xml));
            Func<string, IFormatProvider, double, double> size = (name, culture, fallback) =>
            {
                double inches;
                XAttribute attribute = root == null ? null : root.Elements("parameter").Attributes(name).FirstOrDefault();
                return attribute != null && double.TryParse(attribute.Value, NumberStyles.Float | NumberStyles.AllowThousands, culture, out inches) ? inches : fallback;
            };
            // ImageFile.CreateXmlString writes the width invariantly and the height in the current culture.
            double width = size("Width", CultureInfo.InvariantCulture, igFile.WidthInches > 0 || background.data == null ? igFile.WidthInches : background.width / background.dpi_x);
            double height = size("Height", CultureInfo.CurrentCulture, background.data == null ? 0 : background.height / background.dpi_y);
            if (width <= 0 || height <= 0) return default(Image);
            return Image.Blank(width, height, xDpi, yDpi);
        }

        public RESULT LoadFile(byte[] path)
        {
            ImageFileWrapper file = new ImageFileWrapper();
            RESULT result = file.Load(path, 0, 0);
            if (result == RESULT.OK) _file = file;
            return result;
        }

        public RESULT GetXml(out byte[] xml)
        {
            _file.GetXml(out xml);
            return xml == null ? RESULT.ERROR : RESULT.OK;
        }

        public void ClearResources()
        {
            _file.ClearResources();
        }

        public RESULT AddFont(byte[] name, byte[] path)
        {
            return _file.AddResource(IMAGE_FILE_RESOURCE.FONT, 0, name, path, (uint)path.Length);
        }

        public RESULT AddXml(byte[] xml)
        {
            return _file.AddResource(IMAGE_FILE_RESOURCE.XML, 0, Encoding.ASCII.GetBytes("MSG"), xml, (uint)xml.Length);
        }

        public RESULT CreateFile(out byte[] file)
        {
            file = _file.CreateFile();
            return RESULT.OK;
        }

        /// <summary>
        /// Rows yStart to yEnd of the current file rendered at 300 dpi.
        /// </summary>
        public RESULT CreateSwath(int yStart, int yEnd, out byte[] swath)
        {
            swath = null;
            Image img = RenderFileFromBuffer(_file.CreateFile(), 300, 300);
            if (img.data == null || yStart < 0 || yEnd < yStart || yEnd > img.height) return RESULT.ERROR;
            swath = img.data.Skip(yStart * img.rowStride).Take((yEnd - yStart) * img.rowStride).ToArray();
            return RESULT.OK;
        }

        public unsafe bool LoadAndConfigureResources(IMAGE_GEN_RESOURCE resource, sbyte* path)
        {
            return File.Exists(new string(path));
        }
    }
}
