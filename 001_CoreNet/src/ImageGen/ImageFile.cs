/*
 * Wraps a native ImageFileWrapper and keeps a managed view of its contents: placed layout objects
 * in imgObjs, named icons in Icons, and the page size in inches. Load wipes the files in the
 * application's images folder and loads through the wrapper. It then takes the page size from the
 * background, fills Icons, and rebuilds imgObjs from the embedded XML if there is any, or else
 * from the wrapper's binary objects. Save reverses this: it clears the wrapper's resources, writes
 * either one XML resource or one binary object per entry, then saves. Setters raise
 * PropertyChanged so WPF bindings follow page-size and background changes.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Xml.Serialization;
using System.Xml.Linq;

using JasmineWrapper;
using JasmineWrapper.ImageGen;
using CoreNet.Common;
using DrawingImage = System.Drawing.Image;
using DrawingBitmap = System.Drawing.Bitmap;
using WpfSystem = System.Windows;

namespace CoreNet.ImageGen
{
    public class ImageFile : INotifyPropertyChanged
    {
        /// <summary>
        /// Created once with the instance and never replaced; background, resources, icons and the
        /// final file all live in this native object.
        /// </summary>
        private ImageFileWrapper _igFile = new ImageFileWrapper();
        private double _widthInches;
        private double _heightInches;

        private string _name = "";
        private int _maxIgWidth = 2400;
        /// <summary>
        /// Set only after a successful Load; Save uses it when called with a null path.
        /// </summary>
        private string _openedFilePath = "";
        private int _maxIgHeight = 672;

        #region "props"

        public ImageFileWrapper IgFile
        {
            get { return _igFile; }
        }
        public bool good_to_save { get; set; }
        /// <summary>
        /// Keys are the dictionary's Count at insertion time, so after a Clear they run 0, 1, 2… in
        /// load order.
        /// </summary>
        public ObservableDictionary<int, imagesBase> imgObjs { get; private set;  }
        /// <summary>
        /// Filled by icon name from the wrapper on each Load, after being cleared at its start.
        /// </summary>
        public ObservableDictionary<string, JasmineWrapper.Image> Icons { get; private set; }

        /// <summary>
        /// Has no setter, so Load and LoadBackground raise PropertyChanged("Background") by hand
        /// after the wrapper's background changes.
        /// </summary>
        public JasmineWrapper.Image Background
        {
            get { return _igFile.Background; }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                if (_name == value) return;
                _name = value;
                NotifyPropertyChanged();
            }
        }

        public int maxIgWidth
        {
            get { return _maxIgWidth; }
            set { _maxIgWidth = value; }
        }

        public string OpenedFilePath
        {
            get { return _openedFilePath; }
            set { _openedFilePath = value; }
        }

        public int maxIgHeight
        {
            get { return _maxIgHeight; }
            set { _maxIgHeight = value; }
        }

        /// <summary>
        /// Unlike Width and Height, this setter notifies on every assignment, even an unchanged
        /// value, so each Math.Max update in LoadXml raises an event.
        /// </summary>
        public double WidthInches
        {
            get { return _widthInches; }
            set
            {
                _widthInches = value;
                NotifyPropertyChanged();
            }
        }

        public double HeightInches
        {
            get { return _heightInches; }
            set
            {
                _heightInches = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Pixel size of the background, set by LoadBackground; the page size in inches is kept
        /// separately in WidthInches and HeightInches.
        /// </summary>
        private double _width;
        public double Width
        {
            get { return _width; }
            set
            {
                if (_width == value) return;
                _width = value;
                NotifyPropertyChanged();
            }
        }

        private double _height;
        public double Height
        {
            get { return _height; }
            set
            {
                if (_height == value) return;
                _height = value;
                NotifyPropertyChanged();
            }
        }

        #endregion

        public ImageFile()
        {
            imgObjs = new ObservableDictionary<int, imagesBase>();
            Icons = new ObservableDictionary<string, JasmineWrapper.Image>();
        }

        public ImageFile(string name)
        {
            imgObjs = new ObservableDictionary<int, imagesBase>();
            Icons = new ObservableDictionary<string, JasmineWrapper.Image>();
            this.Name = name;
        }

        /// <summary>
        /// Name and path are ASCII-encoded for the native call, so any non-ASCII character reaches
        /// the wrapper as '?'.
        /// </summary>
        public RESULT LoadResource(IMAGE_FILE_RESOURCE rsrc, byte subType, string name, string path)
        {
            return _igFile.AddResource(rsrc, subType, Encoding.ASCII.GetBytes(name), Encoding.ASCII.GetBytes(path));
        }

        /// <summary>
        /// Returns CHECKSUM_DIFFERENT, before touching the wrapper, if any object carries an error.
        /// With xmlBased the whole layout goes in as one XML resource named "MSG"; otherwise each
        /// object adds itself through AddIgObj. Any failure stops the save before a file is
        /// written.
        /// </summary>
        public RESULT Save(string filePath, bool xmlBased = true)
        {
            // check if switch alignment correct
            if (imgObjs.Any(o => o.Value.error != null))
            {
                return RESULT.CHECKSUM_DIFFERENT;
            }
            // Starts from an empty resource set so only the content added below is written.
            _igFile.ClearResources();

            string path;
            if (xmlBased)
            {
                string xml = CreateXmlString();
                // The length passed equals the ASCII byte count, one byte per character of the XML
                // text.
                var res = _igFile.AddResource(IMAGE_FILE_RESOURCE.XML,
                                    0, Encoding.ASCII.GetBytes("MSG"),
                                    Encoding.ASCII.GetBytes(xml), (uint)Encoding.ASCII.GetByteCount(xml));
                if (res != RESULT.OK) return res;
            }
            else
            {
                var res = SaveIgObjs();
                if (res != RESULT.OK) return res;
            }

            // A null filePath falls back to OpenedFilePath, which stays empty until a Load succeeds.
            if (filePath != null)
                path = filePath;
            else
                path = OpenedFilePath;
            // Only the width is pushed into the wrapper; the height reaches the file only through
            // the XML parameters.
            _igFile.WidthInches = WidthInches;
            return _igFile.Save(Encoding.ASCII.GetBytes(path));
        }

        /// <summary>
        /// Order matters. Icons and the images folder are emptied first, then the wrapper loads,
        /// and only on success is the path recorded. The page size comes from the background and
        /// then from the wrapper's own width; icons are read next, and objects last.
        /// </summary>
        public RESULT Load(string path)
        {
            Icons.Clear();

            // Files and subdirectories under the application's images folder are deleted. Any
            // deletion that throws, such as a non-empty subdirectory, is only written to the
            // console, and loading continues.
            if(Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + @"images\"))
            {
                DirectoryInfo di = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory + @"images\");

                foreach (FileInfo file in di.GetFiles())
                {
                    try { file.Delete(); } catch (Exception ex) { Console.WriteLine("Failed to delete file: " + file.Name + "-" + ex.Message); }
                }
                foreach (DirectoryInfo subDirectory in di.EnumerateDirectories())
                {
                    try { subDirectory.Delete(); } catch (Exception ex) { Console.WriteLine("Failed to delete file: " + subDirectory.Name + "-" + ex.Message); }
                }
            }

            RESULT res = _igFile.Load(Encoding.ASCII.GetBytes(path), imagesBase.x_dpi, imagesBase.y_dpi);
            // On failure Icons and the images folder are already emptied, while OpenedFilePath and
            // imgObjs keep their previous values.
            if (res != RESULT.OK) return res;

            this.OpenedFilePath = path;

            // Size in inches is pixels divided by dpi: a 2400-pixel-wide background at 300 dpi
            // gives WidthInches 8.0.
            if (Background.data != null)
            {
                WidthInches = (double)Background.width / Background.dpi_x;
                HeightInches = (double)Background.height / Background.dpi_y;
                NotifyPropertyChanged("Background");
            }
            byte[] rawXml;
            // The XML is fetched here but only parsed after icons are read, so a failing icon
            // returns before any object is rebuilt.
            _igFile.GetXml(out rawXml);
            if (_igFile.Icons != null)
            {
                foreach (string icon in _igFile.Icons)
                {
                    JasmineWrapper.Image img = default(JasmineWrapper.Image);
                    byte id = 0;
                    // The first icon that fails ends Load with that result, leaving Icons partly
                    // filled.
                    res = _igFile.GetIcon(Encoding.ASCII.GetBytes(icon), ref img, out id);
                    if (res != RESULT.OK) return res;
                    Icons[icon] = img;
                }
            }
            // A nonzero width stored in the wrapper overrides the width derived from the
            // background.
            if (_igFile.WidthInches != 0) WidthInches = _igFile.WidthInches;

            // Embedded XML wins; the binary object list is read only when the file has no XML
            // resource.
            if (rawXml != null) return LoadXml(Encoding.ASCII.GetString(rawXml));

            return LoadIgObjs();
        }

        /// <summary>
        /// Both outputs are reset before the native call, so they hold defaults if the call fails.
        /// </summary>
        public RESULT GetIcon(string name, out JasmineWrapper.Image icon, out byte id)
        {
            icon = default(JasmineWrapper.Image);
            id = 0;
            return _igFile.GetIcon(Encoding.ASCII.GetBytes(name), ref icon, out id);
        }

        /// <summary>
        /// Builds a root "MSG" element with Width and Height parameter children, then appends each
        /// object's own node in dictionary order. Width is formatted by XAttribute's conversion of
        /// a double, Height by ToString().
        /// </summary>
        public string CreateXmlString()
        {
            XElement root = new XElement("MSG");
            root.Add(new XElement("parameter", new XAttribute("Width", WidthInches))
                , new XElement("parameter", new XAttribute("Height", HeightInches.ToString()))
                );

            foreach (var item in imgObjs.Values)
            {
                root.Add(item.CreateXmlNode(this));
            }
            return root.ToString();
        }

        /// <summary>
        /// Accepts either XML text, recognised by a '&lt;' after leading whitespace, or the path of
        /// an existing file. Anything else returns ERROR with imgObjs untouched. Malformed XML
        /// throws from the parser before imgObjs is cleared.
        /// </summary>
        public RESULT LoadXml(string xml)
        {
            XDocument doc;

            if (!string.IsNullOrEmpty(xml) && xml.TrimStart().StartsWith("<"))
            {
                doc = XDocument.Parse(xml);
            }
            else if (File.Exists(xml))
            {
                doc = XDocument.Load(xml);
            }
            else
            {
                return RESULT.ERROR;
            }

            // Elements with an unrecognised name match no case and are skipped without error.
            imgObjs.Clear();
            // The root itself is the "MSG" element that holds the page size.
            foreach (var node in doc.Root.Elements().Prepend(doc.Root))
            {
                switch (node.Name.ToString())
                {
                    case "MSG":
                        // Only the first parameter carrying a Width attribute is used; a value
                        // that fails to parse leaves WidthInches as it was.
                        var widthEl = node.Elements("parameter").Where(e1 => e1.Attribute("Width") != null);
                        if (widthEl != null && widthEl.Count() > 0)
                        {
                            double w;
                            if (double.TryParse(widthEl.First().Attribute("Width").Value, out w)) WidthInches = w;
                        }
                        var heightEl = node.Elements("parameter").Where(e1 => e1.Attribute("Height") != null);
                        if (heightEl != null && heightEl.Count() > 0)
                        {
                            double h;
                            if (double.TryParse(heightEl.First().Attribute("Height").Value, out h)) HeightInches = h;
                        }
                        break;

                    case "Text":
                        // Every object case sets good_to_save and adds the object under the next
                        // key. It then widens the page so the object fits, growing it and never
                        // shrinking it. Example: WidthInches 4.0 and a text at x 3.5 whose image
                        // is 300 px wide at 200 dpi gives 3.5 + 1.5 = 5.0.
                        Text text = new Text(false, this);
                        text.LoadNode(node);
                        text.good_to_save = true;
                        imgObjs.Add(imgObjs.Count, text);
                        this.WidthInches = Math.Max(text.obj.x + (double)text.img.width / text.img.dpi_x, WidthInches);
                        this.HeightInches = Math.Max(text.obj.y + (double)text.img.height / text.img.dpi_y, HeightInches);
                        break;

                    case "Image":
                        Image image = new Image(true, this);
                        image.LoadNode(node);
                        image.good_to_save = true;
                        imgObjs.Add(imgObjs.Count, image);
                        this.WidthInches = Math.Max(image.obj.x + (double)image.img.width / image.img.dpi_x, WidthInches);
                        this.HeightInches = Math.Max(image.obj.y + (double)image.img.height / image.img.dpi_y, HeightInches);
                        break;

                    case "Barcode":
                        // The node is loaded twice: first into a default Barcode to read its type,
                        // then into a fresh instance. That instance is built with Barcode(false)
                        // for "QR Code" or "Maxicode" and with the default constructor otherwise.
                        Barcode barcode = new Barcode();
                        barcode.LoadNode(node);
                        if (barcode.type == "QR Code" || barcode.type == "Maxicode")
                            barcode = new Barcode(false);
                        else
                            barcode = new Barcode();
                        barcode.LoadNode(node);
                        barcode.good_to_save = true;
                        imgObjs.Add(imgObjs.Count, barcode);
                        this.WidthInches = Math.Max(barcode.obj.x + (double)barcode.img.width / barcode.img.dpi_x, WidthInches);
                        this.HeightInches = Math.Max(barcode.obj.y + (double)barcode.img.height / barcode.img.dpi_y, HeightInches);
                        break;

                    case "Nozzle":
                        Nozzle nozzle = new Nozzle();
                        nozzle.LoadNode(node);
                        nozzle.good_to_save = true;
                        imgObjs.Add(imgObjs.Count, nozzle);
                        this.WidthInches = Math.Max(nozzle.obj.x + (double)nozzle.img.width / nozzle.img.dpi_x, WidthInches);
                        this.HeightInches = Math.Max(nozzle.obj.y + (double)nozzle.img.height / nozzle.img.dpi_y, HeightInches);
                        break;

                    case "Shape":
                        Shape shape = new Shape(false, this);
                        shape.LoadNode(node);
                        shape.good_to_save = true;
                        imgObjs.Add(imgObjs.Count, shape);
                        this.WidthInches = Math.Max(shape.obj.x + (double)shape.img.width / shape.img.dpi_x, WidthInches);
                        this.HeightInches = Math.Max(shape.obj.y + (double)shape.img.height / shape.img.dpi_y, HeightInches);
                        break;

                    case "OvpAlign":
                        OvpAlign ovpAlign = new OvpAlign(false);
                        ovpAlign.LoadNode(node);
                        ovpAlign.good_to_save = true;
                        imgObjs.Add(imgObjs.Count, ovpAlign);
                        this.WidthInches = Math.Max(ovpAlign.obj.x + (double)ovpAlign.img.width / ovpAlign.img.dpi_x, WidthInches);
                        this.HeightInches = Math.Max(ovpAlign.obj.y + (double)ovpAlign.img.height / ovpAlign.img.dpi_y, HeightInches);
                        break;

                    case "Align":
                        Align align = new Align(false);
                        align.LoadNode(node);
                        align.good_to_save = true;
                        imgObjs.Add(imgObjs.Count, align);
                        this.WidthInches = Math.Max(align.obj.x + (double)align.img.width / align.img.dpi_x, WidthInches);
                        this.HeightInches = Math.Max(align.obj.y + (double)align.img.height / align.img.dpi_y, HeightInches);
                        break;
                }
            }
            return RESULT.OK;
        }

        /// <summary>
        /// Stops at the first object whose AddIgObj does not return OK, so later objects are not
        /// added.
        /// </summary>
        public RESULT SaveIgObjs()
        {
            foreach (var item in imgObjs.Values)
            {
                var res = item.AddIgObj(this);
                if (res != RESULT.OK) return res;
            }
            return RESULT.OK;
        }

        /// <summary>
        /// Appends to imgObjs without clearing it, continuing keys from the current Count. Only
        /// image, text and shape entries are rebuilt; other types are passed over.
        /// </summary>
        public RESULT LoadIgObjs()
        {
            var igObjs = _igFile.ListIgObjs();
            for (int i = 0; i < igObjs.Length; i++)
            {
                var buf = _igFile.GetIgObj(igObjs[i].idx);
                switch (igObjs[i].type)
                {
                    case IG_TYPES.image:
                        Image image = new Image(false, this);
                        image.LoadIgObj(buf);
                        imgObjs.Add(imgObjs.Count, image);
                        break;
                    case IG_TYPES.text:
                        Text text = new Text(false, this);
                        text.LoadIgObj(buf);
                        imgObjs.Add(imgObjs.Count, text);
                        break;

                    case IG_TYPES.shape:
                        Shape shape = new Shape(false, this);
                        shape.LoadIgObj(buf);
                        imgObjs.Add(imgObjs.Count, shape);
                        break;
                }
            }
            return RESULT.OK;
        }

        /// <summary>
        /// DPI is 96 times the main window's device scale (a 1.25 scale gives 120), or 300 when the
        /// window has no presentation source. The picture is converted to a BMP named tmp.bmp in
        /// the current directory, handed to the wrapper, then deleted.
        /// </summary>
        public RESULT LoadBackground(string path)
        {
            var presentationSource = PresentationSource.FromVisual(System.Windows.Application.Current.MainWindow);
            int x_dpi = 0;
            int y_dpi = 0;

            if (presentationSource != null)
            {
                x_dpi = (int)Math.Round(96.0 * presentationSource.CompositionTarget.TransformToDevice.M11);
                y_dpi = (int)Math.Round(96.0 * presentationSource.CompositionTarget.TransformToDevice.M22);
            }
            else
            {
                x_dpi = 300;
                y_dpi = 300;
            }

            // The using block disposes the bitmap before the wrapper reads tmp.bmp.
            using (DrawingBitmap image = new DrawingBitmap(path))
                image.Save("tmp.bmp", System.Drawing.Imaging.ImageFormat.Bmp);
            RESULT result = _igFile.SetBackground(Encoding.ASCII.GetBytes("tmp.bmp"), x_dpi, y_dpi);
            // Pixel size is copied from the wrapper's background whatever result SetBackground
            // returned.
            Width = (int)Background.width;
            Height = (int)Background.height;
            NotifyPropertyChanged("Background");

            File.Delete("tmp.bmp");

            return result;
        }

        /// <summary>
        /// Adds the XML resource without clearing existing resources first, unlike Save, and
        /// returns null instead of a RESULT when adding fails.
        /// </summary>
        public byte[] CreateFile()
        {
            string xml = CreateXmlString();
            var res = _igFile.AddResource(IMAGE_FILE_RESOURCE.XML,
                                    0, Encoding.ASCII.GetBytes("MSG"),
                                    Encoding.ASCII.GetBytes(xml), (uint)Encoding.ASCII.GetByteCount(xml));
            if (res != RESULT.OK) return null;

            return _igFile.CreateFile();
        }

        #region "NotifyPropertyChanged implementation"
        /// <summary>
        /// Event triggered when a property value is changed
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies when a property value is changed
        /// </summary>
        /// <param name="info">Name of the property bound to</param>
        protected void NotifyPropertyChanged([CallerMemberName]String info = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }
        #endregion
    }
}
