// Stand-in for the native imaging wrapper's label classes (namespace JasmineWrapper.ImageGen), which
// are not available to this project. Elements render as blank white images sized from their
// properties; a label file keeps its resources and elements in memory and writes them in a simple
// form of its own, so that Save then Load gives them back. Only the members 001_CoreNet calls are here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace JasmineWrapper.ImageGen
{
    public enum ALIGN_MODE
    {
        STITCH
    }

    public enum IMAGE_FILE_RESOURCE
    {
        FONT,
        IMAGE_RESOURCE_ICON,
        XML
    }

    public enum IG_TYPES
    {
        image,
        text,
        shape
    }

    public struct IgObjEntry
    {
        public int idx;
        public IG_TYPES type;
    }

    public class ImgObj
    {
        public byte[] name;
        public byte variable;
        public double x;
        public double y;
        public uint background;
        public uint color;
        public Color2ByteMap[] colormap;
        public Image res;
        public byte[] font;
        public int pt_size_x;

        /// <summary>
        /// The element type a label file stores it under; null for elements a file cannot hold.
        /// </summary>
        internal virtual IG_TYPES? Kind
        {
            get { return null; }
        }

        /// <summary>
        /// The element's size in inches.
        /// </summary>
        protected virtual void Measure(out double width, out double height)
        {
            width = height = Math.Max(pt_size_x, 1) / 72.0;
        }

        public RESULT Render(int xDpi, int yDpi, int bpp, out string error)
        {
            if (xDpi <= 0 || yDpi <= 0)
            {
                error = "Render resolution is not set";
                return RESULT.CG_GENERIC_ERROR;
            }
            double width, height;
            Measure(out width, out height);
            res = Image.Blank(width, height, xDpi, yDpi);
            error = null;
            return RESULT.CG_OK;
        }

        public RESULT AddIgObj(ImageFileWrapper file, int printXDpi, int printYDpi)
        {
            if (Kind == null) return RESULT.CG_GENERIC_ERROR;
            MemoryStream stream = new MemoryStream();
            using (BinaryWriter w = new BinaryWriter(stream))
                Write(w);
            file.AddObject(Kind.Value, stream.ToArray());
            return RESULT.CG_OK;
        }

        public RESULT FillIgObj(ImageFileWrapper file, byte[] data)
        {
            if (data == null) return RESULT.CG_GENERIC_ERROR;
            using (BinaryReader r = new BinaryReader(new MemoryStream(data)))
                Read(r);
            return RESULT.CG_OK;
        }

        protected virtual void Write(BinaryWriter w)
        {
            WriteBytes(w, name);
            w.Write(variable);
            w.Write(x);
            w.Write(y);
            w.Write(background);
            w.Write(color);
            w.Write(colormap == null ? 0 : colormap.Length);
            foreach (Color2ByteMap map in colormap ?? new Color2ByteMap[0])
            {
                w.Write(map.Color ?? "");
                w.Write(map.shift);
                w.Write(map.mask);
            }
            WriteBytes(w, font);
            w.Write(pt_size_x);
        }

        protected virtual void Read(BinaryReader r)
        {
            name = ReadBytes(r);
            variable = r.ReadByte();
            x = r.ReadDouble();
            y = r.ReadDouble();
            background = r.ReadUInt32();
            color = r.ReadUInt32();
            colormap = new Color2ByteMap[r.ReadInt32()];
            for (int i = 0; i < colormap.Length; i++)
                colormap[i] = new Color2ByteMap { Color = r.ReadString(), shift = r.ReadByte(), mask = r.ReadByte() };
            font = ReadBytes(r);
            pt_size_x = r.ReadInt32();
        }

        internal static void WriteBytes(BinaryWriter w, byte[] bytes)
        {
            w.Write(bytes == null ? -1 : bytes.Length);
            if (bytes != null) w.Write(bytes);
        }

        internal static byte[] ReadBytes(BinaryReader r)
        {
            int length = r.ReadInt32();
            return length < 0 ? null : r.ReadBytes(length);
        }
    }

    public class TextWrapper : ImgObj
    {
        public byte[] text;
        public int pt_size_y;

        internal override IG_TYPES? Kind
        {
            get { return IG_TYPES.text; }
        }

        protected override void Measure(out double width, out double height)
        {
            // about 0.6 em a character, one em high
            int length = Math.Max(text == null ? 0 : text.Length, 1);
            width = length * Math.Max(pt_size_x, 1) * 0.6 / 72.0;
            height = Math.Max(pt_size_y > 0 ? pt_size_y : pt_size_x, 1) / 72.0;
        }

        protected override void Write(BinaryWriter w)
        {
            base.Write(w);
            WriteBytes(w, text);
            w.Write(pt_size_y);
        }

        protected override void Read(BinaryReader r)
        {
            base.Read(r);
            text = ReadBytes(r);
            pt_size_y = r.ReadInt32();
        }
    }

    public class ShapeWrapper : ImgObj
    {
        public double Width;
        public double Height;
        public CoreNet.ImageGen.SHAPES Type;
        public bool[,] Fill;

        internal override IG_TYPES? Kind
        {
            get { return IG_TYPES.shape; }
        }

        protected override void Measure(out double width, out double height)
        {
            width = Width;
            height = Height;
        }

        protected override void Write(BinaryWriter w)
        {
            base.Write(w);
            w.Write(Width);
            w.Write(Height);
            w.Write((int)Type);
            bool[,] fill = Fill ?? new bool[0, 0];
            w.Write(fill.GetLength(0));
            w.Write(fill.GetLength(1));
            foreach (bool cell in fill)
                w.Write(cell);
        }

        protected override void Read(BinaryReader r)
        {
            base.Read(r);
            Width = r.ReadDouble();
            Height = r.ReadDouble();
            Type = (CoreNet.ImageGen.SHAPES)r.ReadInt32();
            Fill = new bool[r.ReadInt32(), r.ReadInt32()];
            for (int row = 0; row < Fill.GetLength(0); row++)
                for (int col = 0; col < Fill.GetLength(1); col++)
                    Fill[row, col] = r.ReadBoolean();
        }
    }

    public class IconWrapper : ImgObj
    {
        public byte[] icon;
        public double width;
        public double height;

        internal override IG_TYPES? Kind
        {
            get { return IG_TYPES.image; }
        }

        protected override void Measure(out double width, out double height)
        {
            width = this.width;
            height = this.height;
        }

        protected override void Write(BinaryWriter w)
        {
            base.Write(w);
            WriteBytes(w, icon);
            w.Write(width);
            w.Write(height);
            // The picture itself goes into the label too: the file at the path may be a temporary copy.
            string path = Encoding.ASCII.GetString(icon);
            WriteBytes(w, File.Exists(path) ? File.ReadAllBytes(path) : null);
        }

        protected override void Read(BinaryReader r)
        {
            base.Read(r);
            icon = ReadBytes(r);
            width = r.ReadDouble();
            height = r.ReadDouble();
            // The picture goes back to the path the element reads it from.
            byte[] picture = ReadBytes(r);
            if (picture == null) return;
            string path = Encoding.ASCII.GetString(icon);
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllBytes(path, picture);
        }
    }

    public class NozzleWrapper : ImgObj
    {
        public double Width;
        public uint Count;
        public uint Rows;
        public uint Resolution;
        public bool[,] Fill;

        protected override void Measure(out double width, out double height)
        {
            width = Width;
            height = Resolution > 0 ? Math.Max(Rows, 1u) / (double)Resolution : 0;
        }
    }

    public class AlignmentWrapper : ImgObj
    {
        public double Width;
        public string Ref;
        public int NumSwaths;
        public ALIGN_MODE Mode;
        public uint SwathHeight;
        public uint Resolution;
        public uint Dw_Range;
        public uint Cw_Range;
        public uint Stitch_Dw_Range;
        public uint Stitch_Cw_Range;
        public uint Margin;

        protected override void Measure(out double width, out double height)
        {
            width = Width;
            height = Resolution > 0 ? (double)NumSwaths * SwathHeight / Resolution : 0;
        }
    }

    public class OverlapAlignmentWrapper : ImgObj
    {
        public double Width;
        public double Height;
        public uint lineCount;
        public uint lineOverlap;
        public uint lineWidth;
        public uint lineThickness;
        public uint overlapArea;
        public uint Swaths;
        public uint Resolution;

        protected override void Measure(out double width, out double height)
        {
            width = Width;
            height = Height;
        }
    }

    public class ImageFileWrapper
    {
        private class Resource
        {
            public IMAGE_FILE_RESOURCE Kind;
            public byte SubType;
            public string Name;
            public byte[] Data;
        }

        private List<Resource> _resources = new List<Resource>();
        private List<KeyValuePair<IG_TYPES, byte[]>> _objects = new List<KeyValuePair<IG_TYPES, byte[]>>();
        private Image _background;

        public Image Background
        {
            get { return _background; }
        }

        public double WidthInches { get; set; }

        public IEnumerable<string> Icons
        {
            get { return _resources.Where(r => r.Kind == IMAGE_FILE_RESOURCE.IMAGE_RESOURCE_ICON).Select(r => r.Name).ToList(); }
        }

        /// <summary>
        /// Fonts keep their path; icons and XML are read from the file at the path.
        /// </summary>
        public RESULT AddResource(IMAGE_FILE_RESOURCE rsrc, byte subType, byte[] name, byte[] path)
        {
            string file = Encoding.ASCII.GetString(path);
            if (rsrc == IMAGE_FILE_RESOURCE.FONT)
                return AddResource(rsrc, subType, name, path, (uint)path.Length);
            if (!File.Exists(file)) return RESULT.ERROR;
            byte[] data = File.ReadAllBytes(file);
            return AddResource(rsrc, subType, name, data, (uint)data.Length);
        }

        public RESULT AddResource(IMAGE_FILE_RESOURCE rsrc, byte subType, byte[] name, byte[] data, uint length)
        {
            if (data == null || length > data.Length) return RESULT.ERROR;
            string key = Encoding.ASCII.GetString(name);
            _resources.RemoveAll(r => r.Kind == rsrc && r.Name == key);
            _resources.Add(new Resource { Kind = rsrc, SubType = subType, Name = key, Data = data.Take((int)length).ToArray() });
            return RESULT.OK;
        }

        /// <summary>
        /// Drops the resources and elements; the background stays.
        /// </summary>
        public void ClearResources()
        {
            _resources.Clear();
            _objects.Clear();
        }

        internal void AddObject(IG_TYPES type, byte[] data)
        {
            _objects.Add(new KeyValuePair<IG_TYPES, byte[]>(type, data));
        }

        public RESULT Save(byte[] path)
        {
            try
            {
                File.WriteAllBytes(Encoding.ASCII.GetString(path), CreateFile());
                return RESULT.OK;
            }
            catch (Exception)
            {
                return RESULT.ERROR;
            }
        }

        public RESULT Load(byte[] path, int xDpi, int yDpi)
        {
            string file = Encoding.ASCII.GetString(path);
            if (!File.Exists(file)) return RESULT.ERROR;
            return Load(new MemoryStream(File.ReadAllBytes(file)));
        }

        internal RESULT Load(Stream stream)
        {
            try
            {
                using (BinaryReader r = new BinaryReader(stream))
                {
                    if (Encoding.ASCII.GetString(r.ReadBytes(4)) != "IGF1") return RESULT.ERROR;
                    WidthInches = r.ReadDouble();
                    _background = Image.Read(r);
                    _resources = new List<Resource>();
                    for (int i = r.ReadInt32(); i > 0; i--)
                        _resources.Add(new Resource { Kind = (IMAGE_FILE_RESOURCE)r.ReadByte(), SubType = r.ReadByte(), Name = r.ReadString(), Data = ImgObj.ReadBytes(r) });
                    _objects = new List<KeyValuePair<IG_TYPES, byte[]>>();
                    for (int i = r.ReadInt32(); i > 0; i--)
                        _objects.Add(new KeyValuePair<IG_TYPES, byte[]>((IG_TYPES)r.ReadByte(), ImgObj.ReadBytes(r)));
                }
                return RESULT.OK;
            }
            catch (EndOfStreamException)
            {
                return RESULT.ERROR;
            }
        }

        public byte[] CreateFile()
        {
            MemoryStream stream = new MemoryStream();
            using (BinaryWriter w = new BinaryWriter(stream))
            {
                w.Write(Encoding.ASCII.GetBytes("IGF1"));
                w.Write(WidthInches);
                _background.Write(w);
                w.Write(_resources.Count);
                foreach (Resource resource in _resources)
                {
                    w.Write((byte)resource.Kind);
                    w.Write(resource.SubType);
                    w.Write(resource.Name);
                    ImgObj.WriteBytes(w, resource.Data);
                }
                w.Write(_objects.Count);
                foreach (KeyValuePair<IG_TYPES, byte[]> igObj in _objects)
                {
                    w.Write((byte)igObj.Key);
                    ImgObj.WriteBytes(w, igObj.Value);
                }
            }
            return stream.ToArray();
        }

        public void GetXml(out byte[] xml)
        {
            Resource resource = _resources.FirstOrDefault(r => r.Kind == IMAGE_FILE_RESOURCE.XML);
            xml = resource == null ? null : resource.Data;
        }

        public RESULT GetIcon(byte[] name, ref Image img, out byte id)
        {
            string key = Encoding.ASCII.GetString(name);
            List<Resource> icons = _resources.Where(r => r.Kind == IMAGE_FILE_RESOURCE.IMAGE_RESOURCE_ICON).ToList();
            id = (byte)Math.Max(icons.FindIndex(r => r.Name == key), 0);
            Resource icon = icons.FirstOrDefault(r => r.Name == key);
            return icon != null && Image.FromBytes(icon.Data, 96, 96, out img) ? RESULT.OK : RESULT.ERROR;
        }

        public IgObjEntry[] ListIgObjs()
        {
            return _objects.Select((o, i) => new IgObjEntry { idx = i, type = o.Key }).ToArray();
        }

        public byte[] GetIgObj(int idx)
        {
            return idx >= 0 && idx < _objects.Count ? _objects[idx].Value : null;
        }

        /// <summary>
        /// Takes a BMP file's size as the background, blank, at the given dpi.
        /// </summary>
        public RESULT SetBackground(byte[] path, int xDpi, int yDpi)
        {
            string file = Encoding.ASCII.GetString(path);
            Image img;
            if (!File.Exists(file) || !Image.FromBytes(File.ReadAllBytes(file), xDpi, yDpi, out img)) return RESULT.ERROR;
            _background = Image.Blank(img.width / (double)xDpi, img.height / (double)yDpi, xDpi, yDpi);
            return RESULT.OK;
        }
    }
}
