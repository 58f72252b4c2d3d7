/*
 * Wraps a native image object (obj) as an element of an image file that can be bound, saved and
 * loaded. Its properties read and write obj's fields and raise PropertyChanged. Render asks obj to
 * draw itself at the shared screen resolution and hands the result to the UI as Bmp. The ink list
 * ColorMapping is the editable source of colour: each add, remove or clear rebuilds obj.colormap
 * and the packed obj.color, recomputes the CMYK and RGB preview colours, and re-renders.
 * CreateXmlNode and LoadNode save and restore interface-declared properties as "parameter"
 * elements, while LoadIgObj fills obj from binary data; both loads clear the _enableRender field
 * first, so intermediate changes only clear Bmp, then render once at the end.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml.Linq;
using System.Xml.Serialization;
using CoreNet.Common;
using JasmineWrapper;
using JasmineWrapper.ImageGen;
using Microsoft.Win32;

namespace CoreNet.ImageGen
{
    public class imagesBase : IimagesBase, INotifyPropertyChanged, ICloneable
    {
        public enum color_Names
        {
            BLACK,
            NAVY,
            DARKGREEN,
            DARKCYAN,
            MAROON,
            PURPLE,
            OLIVE,
            LIGHTGREY,
            DARKGREY,
            BLUE,
            GREEN,
            CYAN,
            RED,
            MAGENTA,
            YELLOW,
            WHITE,
            ORANGE,
            GREENYELLOW,
            PINK
        }

        /// <summary>
        /// Screen resolution passed to obj.Render for previews; static, so it is shared by every
        /// instance and holds 0 until assigned.
        /// </summary>
        public static int x_dpi;
        /// <summary>
        /// Print resolution, used in this class only when AddIgObj registers obj with a file.
        /// </summary>
        public static int print_x_dpi;
        public static int y_dpi;
        public static int print_y_dpi;
        private UserControl _edit;
        public ImgObj obj;
        /// <summary>
        /// Bit depth requested from obj.Render.
        /// </summary>
        public int bpp = 8;
        private BitmapSource _bmp;
        private ImageFile _ig;
        /// <summary>
        /// 1 when the position itself lies past the file's edge; 0 otherwise, including when only
        /// the far edge overflows.
        /// </summary>
        private int _outOfBoundX;
        private int _outOfBoundY;
        /// <summary>
        /// 1 when the element starts inside the file but its far edge overflows on this axis. Each
        /// axis' setter checks the other axis' flag before clearing the shared message, so one axis
        /// never clears an error the other still has.
        /// </summary>
        private int xError;
        private int yError;
        /// <summary>
        /// Used by the Name getter to fill obj.name the first time it is read unset.
        /// </summary>
        protected string _name = "Obj";
        protected string _error;
        private double _x_Width;
        private double _y_Height;
        /// <summary>
        /// The position strings keep the text exactly as typed, while obj.x and obj.y hold the
        /// parsed, clamped numbers.
        /// </summary>
        private string _x_Position = "0.0";
        private string _y_Position = "0.0";

        /// <summary>
        /// The loads write this field directly, which skips both the notification and the
        /// background render that the EnableRender setter starts.
        /// </summary>
        protected bool _enableRender = true;
        private CmykColor _printColor = new CmykColor();
        private RgbColor _displayColor = new RgbColor();
        private ICommand _addColor;
        private ICommand _removeColor;

        public string Name
        {
            get
            {
                // Once obj.name is set it wins over _name. The first read of an unnamed obj stores
                // _name into it as ASCII, which turns non-ASCII characters into '?'.
                if (obj.name != null) return Encoding.ASCII.GetString(obj.name);
                obj.name = Encoding.ASCII.GetBytes(_name);
                return _name;
            }
            set
            {
                // Returns early only when the text matches and obj.name is already set; with
                // obj.name still null, even the same name is written and announced.
                if (_name == value && obj.name != null) return;
                _name = value;
                obj.name = Encoding.ASCII.GetBytes(_name);
                NotifyPropertyChanged("Name");
            }
        }

        public UserControl Edit
        {
            get => _edit;
            set
            {
                _edit = value;
                NotifyPropertyChanged("Edit");
            }
        }

        public JasmineWrapper.Image img
        {
            // The image obj renders into: Render builds Bmp from it, and the position setters read
            // its pixel size and dpi.
            get => obj.res;
            set => obj.res = value;
        }

        public BitmapSource Bmp
        {
            get => _bmp;
            set
            {
                _bmp = value;
                NotifyPropertyChanged("Bmp");
            }
        }

        public ImageFile Ig
        {
            // The file this element sits on; the position setters check bounds only when it is
            // set, and LoadIgObj fails without it.
            get => _ig;
            set => _ig = value;
        }

        public byte variable
        {
            get => obj.variable;
            set
            {
                obj.variable = value;
                NotifyPropertyChanged("variable");
            }
        }

        public int OutOfBoundX
        {
            get => _outOfBoundX;
            set => _outOfBoundX = value;
        }

        public int OutOfBoundY
        {
            get => _outOfBoundY;
            set => _outOfBoundY = value;
        }

        public string error
        {
            get => _error;
            set
            {
                _error = value;
                NotifyPropertyChanged("error");
            }
        }

        public double x_Width
        {
            get => _x_Width;
            set => _x_Width = value;
        }

        public double y_Height
        {
            get => _y_Height;
            set => _y_Height = value;
        }

        public virtual string x_Position
        {
            get => _x_Position;
            set
            {
                // Without obj the value is dropped entirely, not even kept as text.
                if (obj == null) return;
                double pos;
                // Text that does not parse is still stored in _x_Position but leaves obj.x at its
                // last value; a negative number stays in the text but becomes 0 in obj.x.
                if (double.TryParse(value, out pos))
                    obj.x = Math.Max(0, pos);

                _x_Position = value;
                // Bounds are checked only with a file and a non-zero dpi, since the width in
                // inches below divides pixels by dpi.
                if (Ig != null && img.dpi_x != 0)
                    if (obj.x > Ig.WidthInches)
                    {
                        error = "X Position Out of Bound";
                        OutOfBoundX = 1;
                    }
                    else if (obj.x + (double) img.width / img.dpi_x > Ig.WidthInches)
                    {
                        // At x 3.5 with a 300-pixel image at 300 dpi, 3.5 + 1 = 4.5 exceeds a
                        // 4-inch file, so the start is inside but the far edge overflows.
                        error = "X Position Out of Bound";
                        xError = 1;
                        OutOfBoundX = 0;
                    }
                    else if (yError == 0 && error == "X Position Out of Bound")
                    {
                        // The message is cleared only when it is this axis' own text and the Y
                        // axis has no far-edge overflow of its own.
                        error = null;
                        xError = 0;
                        OutOfBoundX = 0;
                    }
                    else
                    {
                        // Otherwise the flags reset, but any current message, such as the Y axis'
                        // text, is left as it is.
                        OutOfBoundX = 0;
                        xError = 0;
                    }

                NotifyPropertyChanged("x_Position");
            }
        }

        public virtual string y_Position
        {
            get => _y_Position;
            set
            {
                // Mirrors x_Position on the vertical axis, clearing its message only while xError
                // is 0.
                if (obj == null) return;
                double pos;
                if (double.TryParse(value, out pos))
                    obj.y = Math.Max(0, pos);

                _y_Position = value;
                if (Ig != null && img.dpi_y != 0)
                    if (obj.y > Ig.HeightInches)
                    {
                        error = "Y Position Out of Bound";
                        OutOfBoundY = 1;
                    }
                    else if (obj.y + (double) img.height / img.dpi_y > Ig.HeightInches)
                    {
                        error = "Y Position Out of Bound";
                        yError = 1;
                        OutOfBoundY = 0;
                    }
                    else if (xError == 0 && error == "Y Position Out of Bound")
                    {
                        error = null;
                        yError = 0;
                        OutOfBoundY = 0;
                    }
                    else
                    {
                        OutOfBoundY = 0;
                        yError = 0;
                    }

                NotifyPropertyChanged("y_Position");
            }
        }

        public double Rotation { get; set; }

        public long background
        {
            get => obj.background;
            set
            {
                // The uint cast drops anything above 32 bits, and the render here runs
                // synchronously on the calling thread.
                obj.background = (uint) value;
                NotifyPropertyChanged("background");
                Render();
            }
        }

        public long color
        {
            get => obj.color;
            // Packed ink intensities, one byte per ink at that ink's colormap shift. Only shifts 0
            // to 24 fit in the 32 bits obj keeps. Setting it neither notifies nor renders.
            set => obj.color = (uint) value;
        }

        public Color2ByteMap[] colormap
        {
            get => obj.colormap;
            set
            {
                obj.colormap = value;
                NotifyPropertyChanged("colormap");
            }
        }

        public double scale { get; set; }
        public bool good_to_save { get; set; }

        public bool EnableRender
        {
            get => _enableRender;
            set
            {
                _enableRender = value;
                // The designer's canvas hides an element whose flag is cleared.
                NotifyPropertyChanged("EnableRender");
                // Re-enabling renders on a thread-pool task. Disabling renders nothing here, so
                // Bmp keeps the old picture until the next Render clears it.
                if (_enableRender)
                    Task.Factory.StartNew(() => { Render(); });
            }
        }

        public ICommand AddColor
        {
            get
            {
                // Created on first use and reused afterwards.
                if (_addColor == null)
                    _addColor = new RelayCommand(AddColorObj);
                return _addColor;
            }
        }

        public ICommand RemoveColor
        {
            get
            {
                if (_removeColor == null)
                    _removeColor = new RelayCommand(RemoveColorObj);
                return _removeColor;
            }
        }

        public ItemsChangeObservableCollection<ColorMap> ColorMapping { get; set; }

        public RgbColor DisplayColor
        {
            get => _displayColor;
            set
            {
                _displayColor = value;
                NotifyPropertyChanged("DisplayColor");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public imagesBase(ImageFile igFile = null, double Scale = default(double))
        {
            scale = Scale;
            if (igFile != null)
                Ig = igFile;
            // The default ink is added before the handler is attached, so construction leaves
            // obj.colormap and obj.color untouched.
            ColorMapping = new ItemsChangeObservableCollection<ColorMap>();
            ColorMapping.Add(new ColorMap {Color = "K", Intensity = 255});
            ColorMapping.CollectionChanged += ColorMapping_OnCollectionChanged;
        }

        public virtual void Render()
        {
            if (!_enableRender)
            {
                // While rendering is disabled, a call clears the preview instead of drawing.
                Bmp = null;
                return;
            }

            // obj.Render writes its message straight into _error, bypassing the error setter, so
            // the notification below is raised on every call, success or failure. Bmp is assigned
            // through Common.Dispatcher so the bitmap is built and set on that dispatcher's
            // thread.
            if (obj.Render(x_dpi, y_dpi, bpp, out _error) == RESULT.CG_OK)
                Common.Dispatcher.Invoke(new Action(() => { Bmp = Helpers.LoadImage(obj.res); }));

            NotifyPropertyChanged("error");
        }

        protected void NotifyPropertyChanged([CallerMemberName] string info = "")
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(info));
        }

        public virtual XElement CreateXmlNode(ImageFile ig = null)
        {
            // Saving resets obj.background to 0 first, so a background property read later in this
            // loop saves 0x0.
            obj.background = 0;
            // The element is named after the runtime type, and only properties declared on the
            // interfaces it implements are written. Each goes into its own parameter element whose
            // single attribute is named after the property.
            XElement node = new XElement(GetType().Name);
            foreach (var iFace in GetType().GetInterfaces())
                foreach (var info in iFace.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                    if (info.PropertyType == typeof(imagesBase))
                    {
                        // Nested elements are saved recursively, without passing ig on.
                        node.Add(((imagesBase) info.GetValue(this)).CreateXmlNode());
                    }
                    else if (info.PropertyType == typeof(long))
                    {
                        // Longs are written as uppercase hex with a 0x prefix, e.g. 255 becomes
                        // "0xFF", which LoadNode recognises by that prefix.
                        node.Add(new XElement("parameter",
                            new XAttribute(info.Name, "0x" + ((long) info.GetValue(this, null)).ToString("X"))));
                    }
                    else if (info.PropertyType == typeof(bool[,]))
                    {
                        // A two-row grid {1,0,1},{0,0,1} is written as "1,0,1#0,0,1": cells are
                        // joined by commas and rows by '#'.
                        var res = "";
                        var colors = (bool[,]) info.GetValue(this, null);
                        for (var i = 0; i < colors.GetLength(0); i++)
                        {
                            for (var j = 0; j < colors.GetLength(1); j++)
                                res += (colors[i, j] ? "1" : "0") + ",";
                            res = res.TrimEnd(',');
                            res += "#";
                        }

                        res = res.TrimEnd('#');
                        node.Add(new XElement("parameter", new XAttribute(info.Name, res)));
                    }
                    else if (info.PropertyType == typeof(Color2ByteMap[]))
                    {
                        // Each ink becomes its name, decimal shift and hex mask, e.g. K at 0 and C
                        // at 8 give "K,0,0xFF#C,8,0xFF".
                        var res = "";
                        var colors = (Color2ByteMap[]) info.GetValue(this, null);
                        for (var i = 0; i < colors.GetLength(0); i++)
                            res = res + colors[i].Color + "," + colors[i].shift + ",0x" + colors[i].mask.ToString("X") +
                                  "#";
                        res = res.TrimEnd('#');
                        node.Add(new XElement("parameter", new XAttribute(info.Name, res)));
                    }
                    else if (TypeDescriptor.GetConverter(typeof(double)).IsValid(info))
                    {
                        // When this branch is taken, the value goes through its string form and is
                        // rounded to four places, e.g. 1.234567 is saved as 1.2346. A string that
                        // does not parse is not saved.
                        double result;
                        if (double.TryParse(info.GetValue(this, null).ToString(), out result))
                        {
                            result = Math.Round(result, 4);
                            node.Add(new XElement("parameter", new XAttribute(info.Name, result.ToString())));
                        }
                    }
                    else
                    {
                        node.Add(new XElement("parameter",
                            new XAttribute(info.Name, info.GetValue(this, null).ToString())));
                    }

            return node;
        }

        public virtual void LoadNode(XElement element, ImageFile ig = null)
        {
            // The field, not EnableRender, is cleared, so nothing is announced and the Clear and
            // inserts below only null Bmp instead of rendering.
            _enableRender = false;
            // Clear fires the collection handler, which empties colormap and sets color to 0
            // before any saved value is applied.
            ColorMapping.Clear();
            // Anchored only at the start, so any value beginning with 0 or 1 and a comma is read
            // as a grid.
            var byteMapRegex =
                new Regex(@"^(([0|1],)+([0|1]#){0,1})+");
            // Matches saved inks such as "K,0,0xFF#C1,8,0xFF": a channel letter, an optional
            // bracketed or bare digit, a decimal shift of up to three digits and a two-digit hex
            // mask.
            var colorMapRegex =
                new Regex(
                    "^(([Kk|Cc|Mm|Yy]){1}(\\[([0-9]){1}\\])?([0-9])?,([0-9]){1,3},0x([0-9a-fA-F]{2})#?)+");
            foreach (var iFace in GetType().GetInterfaces())
                foreach (var info in iFace.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
                {
                    // Only the first parameter element carrying this property's name is used; a
                    // property with none keeps its current value.
                    var parameters = element.Elements("parameter").Where(e1 => e1.Attribute(info.Name) != null);
                    if (parameters == null || parameters.Count() <= 0) continue;
                    var attributes = info.GetCustomAttributesData();
                    var savedValue = parameters.First().Attribute(info.Name).Value;

                    // Nullable properties convert to their underlying type.
                    var innerType = Nullable.GetUnderlyingType(info.PropertyType) ?? info.PropertyType;
                    object data;
                    // The 0x test comes first; Convert.ToInt64 with base 16 accepts the prefix, so
                    // "0xFF" gives 255.
                    if (savedValue.StartsWith("0x"))
                    {
                        data = savedValue == null ? null : (object) Convert.ToInt64(savedValue, 16);
                    }
                    else if (byteMapRegex.IsMatch(savedValue) || info.Name == "Fill")
                    {
                        // The first row fixes the column count, and any nonzero cell becomes true,
                        // so "1,0#0,1" gives a 2 by 2 grid. A property named "Fill" is always read
                        // this way, whether the pattern matches or not.
                        var rows = savedValue.Split('#');
                        var columns = rows[0].Split(',').Length;
                        var colorsBits = new bool[rows.Length, columns];
                        for (var i = 0; i < rows.Length; i++)
                        {
                            var row = rows[i].Split(',');
                            for (var j = 0; j < columns; j++) colorsBits[i, j] = Convert.ToBoolean(Convert.ToInt16(row[j]));
                        }

                        info.SetValue(this, colorsBits, null);
                        continue;
                    }
                    else if (colorMapRegex.IsMatch(savedValue))
                    {
                        // Each Insert fires the collection handler, which rebuilds colormap with
                        // shifts of 8 times the index. The SetValue after the loop then replaces
                        // that map with the saved shifts and masks. Inserted inks have intensity 0
                        // until the saved color is read back below.
                        var entries = savedValue.Split('#');
                        var mapping = new Color2ByteMap[entries.GetLength(0)];
                        for (var i = 0; i < mapping.GetLength(0); i++)
                        {
                            var map = entries[i].Split(',');
                            mapping[i] = new Color2ByteMap();
                            mapping[i].Color = map[0];
                            mapping[i].shift = byte.Parse(map[1]);
                            mapping[i].mask = (byte) Convert.ToInt32(map[2], 16);
                            ColorMapping.Insert(i, new ColorMap {Color = map[0]});
                        }

                        info.SetValue(this, mapping, null);
                        continue;
                    }
                    else if (info.PropertyType.IsEnum)
                    {
                        // Enums are saved by name and parsed back by name.
                        data = Enum.Parse(info.PropertyType, savedValue);
                    }
                    else if (attributes.Count > 0 && attributes[0].AttributeType == typeof(TypeConverterAttribute))
                    {
                        // Properties converted with DoubleConverter are stored as text rounded to
                        // four places; text that does not parse leaves the property unchanged.
                        if ((Type) attributes[0].ConstructorArguments[0].Value == typeof(DoubleConverter))
                        {
                            double dRes;
                            if (!double.TryParse(savedValue, out dRes)) continue;
                            dRes = Math.Round(dRes, 4);
                            data = dRes.ToString();
                        }
                        else
                        {
                            data = savedValue == null ? null : Convert.ChangeType(savedValue, innerType);
                        }
                    }
                    else
                    {
                        // Other values are converted from the string to the property's underlying
                        // type.
                        data = savedValue == null ? null : Convert.ChangeType(savedValue, innerType);
                    }

                    // Setting through reflection runs the property's own setter, including any
                    // checks, notifications and renders it performs.
                    info.SetValue(this, data, null);
                }

            // This reads each intensity back out of the packed color the element was saved with (the
            // colormap inserts above reset color), so ColorMapping and colormap must hold the same
            // channels in the same order. If not, the index runs past colormap or picks the wrong
            // shift.
            var savedColor = element.Elements("parameter").Attributes("color").Select(a => Convert.ToInt64(a.Value, 16)).DefaultIfEmpty(color).First();
            // DefaultIfEmpty falls back to the current color when no color parameter was saved.
            // With a saved 0x80FF and shifts 0 and 8, K gets 0xFF and C gets 0x80.
            for (var i = 0; i < ColorMapping.Count; i++)
                ColorMapping[i].Intensity = (byte) ((savedColor >> colormap[i].shift) & 0xff);

            // Sums the inks into one CMYK value. Each name counts toward the first of k, c, m or y
            // it contains, so "K1" counts as key. Math.Min against 255 never lowers a byte.
            var kcmyColor = new CmykColor {Key = 0, Cyan = 0, Magenta = 0, Yellow = 0};

            var index = 0;
            foreach (var color in ColorMapping)
            {
                if (color.Color.ToLower().Contains("k"))
                    kcmyColor.Key += Math.Min((byte) 255, color.Intensity);
                else if (color.Color.ToLower().Contains("c"))
                    kcmyColor.Cyan += Math.Min((byte) 255, color.Intensity);
                else if (color.Color.ToLower().Contains("m"))
                    kcmyColor.Magenta += Math.Min((byte) 255, color.Intensity);
                else if (color.Color.ToLower().Contains("y"))
                    kcmyColor.Yellow += Math.Min((byte) 255, color.Intensity);
                // this.color is needed because the loop variable shadows the property.
                this.color |= ((long) color.Intensity << colormap[index].shift);
                index++;
            }

            // _printColor is set directly; only DisplayColor is announced.
            _printColor = kcmyColor;

            var displayColor = new RgbColor();
            displayColor.Red = Helpers.KcmyToRed(_printColor);
            displayColor.Green = Helpers.KcmyToGreen(_printColor);
            displayColor.Blue = Helpers.KcmyToBlue(_printColor);
            DisplayColor = displayColor;

            // Rendering is re-enabled through the field and done once, synchronously.
            _enableRender = true;
            Render();
        }

        public virtual RESULT AddIgObj(ImageFile file)
        {
            // Registers obj with the native file at print resolution, unlike Render, which uses
            // screen dpi.
            if (obj == null)
                return RESULT.CG_GENERIC_ERROR;
            return obj.AddIgObj(file.IgFile, print_x_dpi, print_y_dpi);
        }

        public virtual RESULT LoadIgObj(byte[] data)
        {
            if (obj == null)
                return RESULT.CG_GENERIC_ERROR;
            RESULT result;
            // A file is required as well as obj; without either, nothing is loaded.
            if (Ig != null)
                result = obj.FillIgObj(Ig.IgFile, data);
            else
                return RESULT.CG_GENERIC_ERROR;
            _enableRender = false;
            // The ink list is rebuilt from the loaded colormap and color; each Add repacks color
            // from the list, which gives back the loaded value.
            var loadedMap = colormap;
            // colormap and color are copied before Clear, because the Clear handler replaces them
            // with an empty map and 0.
            var loadedColor = color;
            ColorMapping.Clear();
            foreach (var map in loadedMap ?? new Color2ByteMap[0])
                ColorMapping.Add(new ColorMap {Color = map.Color, Intensity = (byte) ((loadedColor >> map.shift) & 0xff)});
            // The position texts are written to the fields, so no bound checks or notifications
            // run and obj.x and obj.y keep their loaded values; 1.23456 shows as "1.2346".
            _y_Position = Math.Round(obj.y, 4).ToString();
            _x_Position = Math.Round(obj.x, 4).ToString();
            _enableRender = true;
            // The ink list and positions are rebuilt even when FillIgObj fails; only rendering
            // depends on success.
            if (result == RESULT.CG_OK)
                Render();

            return result;
        }

        public virtual object Clone()
        {
            // A shallow copy: the clone shares obj, ColorMapping, the commands and the
            // PropertyChanged subscribers, and ColorMapping's handler still updates the original.
            return MemberwiseClone();
        }

        private void RemoveColorObj(object val)
        {
            // A null parameter is ignored. Removal fires the handler, so each ink after the
            // removed one moves down 8 bits in color.
            if (val == null) return;
            ColorMapping.Remove((ColorMap) val);
        }

        private void AddColorObj(object val)
        {
            var colorToAdd = new ColorMap();
            // Only names exactly equal to a letter, in either case, are counted, so "K1" is not
            // counted.
            var ck = ColorMapping.Where(o => o.Color.ToLower() == "k").ToArray();
            var cc = ColorMapping.Where(o => o.Color.ToLower() == "c").ToArray();
            var cm = ColorMapping.Where(o => o.Color.ToLower() == "m").ToArray();
            var cy = ColorMapping.Where(o => o.Color.ToLower() == "y").ToArray();
            var max = Math.Max(ck.Count(), Math.Max(cc.Count(), Math.Max(cm.Count(), cy.Count())));

            // Picks the first letter, in K, C, M, Y order, that has fewer entries than the most
            // common one, and an empty list gives "K". From [K] this adds C, then M, then Y. The
            // count is appended only when some letter has more than one entry. When all four
            // letters are level and max is above 0, no branch runs and the entry keeps ColorMap's
            // default name.
            if (ck.Count() < max || max == 0)
                colorToAdd.Color = "K" + (max > 1 ? ck.Count().ToString() : "");
            else if (cc.Count() < max)
                colorToAdd.Color = "C" + (max > 1 ? cc.Count().ToString() : "");
            else if (cm.Count() < max)
                colorToAdd.Color = "M" + (max > 1 ? cm.Count().ToString() : "");
            else if (cy.Count() < max)
                colorToAdd.Color = "Y" + (max > 1 ? cy.Count().ToString() : "");

            ColorMapping.Add(colorToAdd);
        }

        /// <summary>
        /// Rebuilds everything from the list in order: ink i gets shift 8*i and mask 0xFF, so [K
        /// 255, C 128] gives color 0x80FF.
        /// </summary>
        private void ColorMapping_OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var kcmyColor = new CmykColor {Key = 0, Cyan = 0, Magenta = 0, Yellow = 0};

            colormap = new Color2ByteMap[ColorMapping.Count];
            // color is zeroed first because inks are ORed in. obj.color keeps only 32 bits, so a
            // fifth ink at shift 32 does not fit.
            color = 0;
            var i = 0;
            foreach (var color in ColorMapping)
            {
                if (color.Color.ToLower().Contains("k"))
                    kcmyColor.Key += Math.Min((byte) 255, color.Intensity);
                else if (color.Color.ToLower().Contains("c"))
                    kcmyColor.Cyan += Math.Min((byte) 255, color.Intensity);
                else if (color.Color.ToLower().Contains("m"))
                    kcmyColor.Magenta += Math.Min((byte) 255, color.Intensity);
                else if (color.Color.ToLower().Contains("y"))
                    kcmyColor.Yellow += Math.Min((byte) 255, color.Intensity);
                colormap[i] = new Color2ByteMap();
                colormap[i].Color = color.Color;
                colormap[i].mask = 0xFF;
                colormap[i].shift = (byte) (8 * i);

                this.color |= ((long) color.Intensity << colormap[i].shift);
                i++;
            }

            _printColor = kcmyColor;
            var displayColor = new RgbColor();
            displayColor.Red = Helpers.KcmyToRed(_printColor);
            displayColor.Green = Helpers.KcmyToGreen(_printColor);
            displayColor.Blue = Helpers.KcmyToBlue(_printColor);
            DisplayColor = displayColor;

            // Renders synchronously on the thread that changed the list.
            Render();
        }
        protected void ConvertBmptoGrey(string dst)
        {
            // Wraps img's raw pixels in a bitmap using its own size, dpi and row stride, with a
            // format and palette chosen from its bit depth, then converts it to 8-bit indexed
            // grey.
            var orgDstImage = BitmapSource.Create((int)img.width, (int)img.height, img.dpi_x, img.dpi_y, Helpers.BppToPixelFormat(img.bpp), Helpers.bppToBitmapPalette(img.bpp), img.data, img.rowStride);
            var result = new FormatConvertedBitmap(orgDstImage, System.Windows.Media.PixelFormats.Indexed8, System.Windows.Media.Imaging.BitmapPalettes.Gray256, 0);
            BitmapEncoder encoder = new BmpBitmapEncoder();  // For BMP
            encoder.Frames.Add(BitmapFrame.Create(result));
            // FileMode.Create replaces any existing file at dst.
            using (var outFile = new FileStream(dst, FileMode.Create))
            {
                encoder.Save(outFile);
            }
        }

        } // imagesBase 

}
