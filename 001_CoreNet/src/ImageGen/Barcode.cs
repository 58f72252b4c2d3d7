/*
 * Barcode element whose value and point size live in a TextWrapper held in obj, and whose type
 * lives in _type; each of these setters raises a property change and renders again. The type list
 * offered to the editor is one of two static collections shared by every barcode, chosen by the
 * oneD flag given at construction. The constructor fills in defaults with _enableRender false,
 * builds one colormap entry per colour mapping, and renders only at the end. Clone builds a fresh
 * barcode the same way and copies the settings across.
 */
using CoreNet.Common;
using JasmineWrapper;
using JasmineWrapper.ImageGen;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;

namespace CoreNet.ImageGen
{
    /// <summary>
    /// Barcode object. It renders its value through a text wrapper; the types offered are the ones
    /// registered in Supported1DBarcodes or Supported2DBarcodes.
    /// </summary>
    public class Barcode : imagesBase, IBarcode
    {
        private string _type;
        private bool _oneD;

        /// <summary>
        /// Display name of each barcode type the imager knows, to the type name stored in type.
        /// </summary>
        public static Dictionary<string, string> BarcodeTable { get; } = new Dictionary<string, string>
        {
            { "QR Code", "QR Code" }, { "Code One", "Code One" }, { "Maxicode", "Maxicode" },
            { "Datamatrix", "Datamatrix" }, { "Aztec", "Aztec" }, { "Code 128", "Code 128" },
            { "Code 39", "Code 39" }, { "POSTNET", "POSTNET" }, { "EAN 13", "EAN 13" },
            { "EAN 8", "EAN 8" }, { "MSI Plessey", "MSI Plessey" }, { "PDF417", "PDF417" }
        };

        public static ObservableCollection<string> Supported1DBarcodes { get; } = new ObservableCollection<string>();
        public static ObservableCollection<string> Supported2DBarcodes { get; } = new ObservableCollection<string>();

        public ObservableCollection<string> SupportedTypes
        {
            // Both lists are static, so every 1D barcode shows the same collection, and a type
            // added to it appears for all of them.
            get { return _oneD ? Supported1DBarcodes : Supported2DBarcodes; }
        }

        public string type
        {
            get { return _type; }
            set
            {
                _type = value;
                NotifyPropertyChanged();
                Render();
            }
        }

        public string barcode_Value
        {
            // Stored as ASCII bytes; characters outside ASCII come back as '?', so the getter may
            // not return exactly what was set.
            get { return Encoding.ASCII.GetString(((TextWrapper)obj).text); }
            set
            {
                ((TextWrapper)obj).text = Encoding.ASCII.GetBytes(value);
                NotifyPropertyChanged();
                Render();
            }
        }

        public int pt_Size
        {
            get { return ((TextWrapper)obj).pt_size_x; }
            set
            {
                ((TextWrapper)obj).pt_size_x = value;
                ((TextWrapper)obj).pt_size_y = value;
                NotifyPropertyChanged();
                Render();
            }
        }

        public bool text_On { get; set; }
        public int Option_1 { get; set; }
        public string Primary { get; set; }

        /// <summary>
        /// Renders at once, with no image file and a scale of 0.
        /// </summary>
        public Barcode(bool oneD = true) : this(true, null, 0, oneD)
        {
        }

        public Barcode(bool render, ImageFile igFile, double Scale, bool oneD) : base(igFile, Scale)
        {
            scale = Scale;
            _oneD = oneD;
            // Each setter below calls Render; _enableRender stays false until the whole element is
            // set up.
            _enableRender = false;
            obj = new TextWrapper();
            background = 0;
            variable = 0;
            type = oneD ? "Code 128" : "QR Code";
            barcode_Value = "12345678";
            pt_Size = 12;
            // The value renders through the text wrapper, in the default font of a Text element.
            ((TextWrapper)obj).font = Encoding.ASCII.GetBytes(Text.Fonts["arial"]);
            Primary = "";

            Edit = new CoreNet.ImageGen.Screen.BarcodeControl();
            Edit.DataContext = this;

            color = 255;
            colormap = new Color2ByteMap[ColorMapping.Count];
            for (int i = 0; i < ColorMapping.Count; i++)
            {
                colormap[i] = new Color2ByteMap();
                colormap[i].Color = ColorMapping[i].Color;
                // Each colour takes its own byte of the packed value: entry 0 shifts by 0, entry 1
                // by 8, entry 2 by 16, each masked to 0xFF.
                colormap[i].shift = (byte)(8 * i);
                colormap[i].mask = 0xFF;
            }

            _enableRender = true;
            if (render)
            {
                Render();
            }
        }

        public Barcode ShallowCopy()
        {
            // MemberwiseClone copies the reference in obj, so the copy shares the TextWrapper, and
            // setting barcode_Value or pt_Size on either one changes both.
            return (Barcode)this.MemberwiseClone();
        }

        public override object Clone()
        {
            Barcode clone = new Barcode(false, Ig, scale, _oneD);
            clone.Name = Name;
            clone._enableRender = false;
            clone.type = type;
            clone.barcode_Value = barcode_Value;
            clone.pt_Size = pt_Size;
            clone.text_On = text_On;
            clone.Option_1 = Option_1;
            clone.Primary = Primary;
            clone.x_Position = x_Position;
            clone.y_Position = y_Position;
            // Adds one entry fewer than this barcode has, so the copy loop below, which indexes
            // every position, needs the clone's ColorMapping to hold one entry already.
            for (int i = 1; i < ColorMapping.Count; i++)
                clone.ColorMapping.Add(new ColorMap());
            for (int i = 0; i < ColorMapping.Count; i++)
            {
                clone.ColorMapping[i].Color = ColorMapping[i].Color;
                clone.ColorMapping[i].Intensity = ColorMapping[i].Intensity;
            }
            clone._enableRender = true;
            clone.Render();
            return clone;
        }
    }
}
