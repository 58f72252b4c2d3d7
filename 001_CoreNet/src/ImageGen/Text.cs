/*
 * Holds a text image object whose message, font path, point sizes and color live in the
 * TextWrapper in obj. A static registry, Fonts, maps font display names to font file paths for
 * every Text. font_disp selects a registered name and copies its path into font_Type. Saving to
 * XML adds the chosen font as a resource of the image file, LoadNode turns a stored name into its
 * path, and LoadIgObj turns a loaded path back into its name. The constructor and Clone set up
 * everything with _enableRender off and then draw once.
 */
using CoreNet.Common;
using JasmineWrapper;
using JasmineWrapper.ImageGen;
using System;
using System.CodeDom.Compiler;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Linq;

namespace CoreNet.ImageGen
{
    public class Text : imagesBase, IText
    {
        private string _type;

        private string _font_disp = "";
        public string message
        {
            get
            {
                // Stored as ASCII bytes, so a character outside ASCII such as "é" reads back as
                // "?".
                return ASCIIEncoding.ASCII.GetString(((TextWrapper)obj).text);
            }
            set
            {
                ((TextWrapper)obj).text = ASCIIEncoding.ASCII.GetBytes(value);
                NotifyPropertyChanged();
                Render();
            }
        }

        public double scale { get; set; }

        public string font_disp
        {
            get
            {
                return _font_disp;
            }
            set
            {
                // An unknown name leaves the current display name in place, but the path is still
                // reset from it, so the current name must itself be registered. For example, with
                // "arial" selected, setting "xyz" keeps "arial" and writes its path again.
                if(Fonts.ContainsKey(value))
                {
                    _font_disp = value;
                }
                font_Type = Fonts[_font_disp];
                NotifyPropertyChanged();
            }
        }
        public string font_Type
        {
            get
            {
                return ASCIIEncoding.ASCII.GetString(((TextWrapper)obj).font);
            }

            set
            {
                ((TextWrapper)obj).font = ASCIIEncoding.ASCII.GetBytes(value);
                NotifyPropertyChanged();
                Render();
            }
        }

        /// <summary>
        /// The x and y point sizes are separate wrapper fields and can differ.
        /// </summary>
        public int pt_Size_x
        {
            get
            {
                return ((TextWrapper)obj).pt_size_x;
            }

            set
            {
                ((TextWrapper)obj).pt_size_x = value;
                NotifyPropertyChanged();
                Render();
            }
        }

        public int pt_Size_y
        {
            get
            {
                return ((TextWrapper)obj).pt_size_y;
            }

            set
            {
                ((TextWrapper)obj).pt_size_y = value;
                NotifyPropertyChanged();
                Render();
            }
        }

        public string type
        {
            get
            {
                return _type;
            }
            set
            {
                _type = value;
            }
        }

        public bool Insert_Text_Left_To_Right { get; set; }
        public bool bold_On { get; set; }
        public bool italic_On { get; set; }
        public bool underscore_On { get; set; }

        /// <summary>
        /// Static, so one registry is shared by every Text until ClearFonts empties it.
        /// </summary>
        private static ObservableDictionary<string,string> _fonts = new ObservableDictionary<string,string>();

        public static ObservableDictionary<string, string> Fonts
        {
            get
            {
                return _fonts;
            }
        }

        public static RESULT LoadFont(string name, string path)
        {
            // A name that is already present keeps its first path and still reports success. For
            // example, adding "arial" with a.ttf and then with b.ttf leaves a.ttf.
            if (Fonts.ContainsKey(name))
                return RESULT.SUCCESS;

            Fonts.Add(name,path);

            return RESULT.SUCCESS;

        }

        /// <summary>
        /// Objects already built keep their font paths in their wrappers, but their display names
        /// are no longer found in Fonts until they are registered again.
        /// </summary>
        public static void ClearFonts()
        {
            Fonts.Clear();
        }

        public override XElement CreateXmlNode(ImageFile ig=null)
        {
            // The lookup key is the font's display name. A matching entry is added to ig, so ig
            // must not be null in that case.
            if (Fonts.ContainsKey(font_disp))
                ig.LoadResource(IMAGE_FILE_RESOURCE.FONT, 0, font_disp, Fonts[font_disp]);
            
            return base.CreateXmlNode(ig);
        }

        public override void LoadNode(XElement element, ImageFile ig=null)
        {
            base.LoadNode(element, ig);
            // A font_Type that holds a registered display name instead of a path is replaced by
            // that name's path; for example, "arial" becomes Fonts["arial"]. A value not found as
            // a key stays as loaded.
            if (Fonts.ContainsKey(font_Type))
                font_Type = Fonts[font_Type];
        }

        public override RESULT LoadIgObj(byte[] data)
        {
            RESULT r = base.LoadIgObj(data);
            if (r != RESULT.SUCCESS)
                return r;
            // Any earlier error is cleared on a successful load. The display name is then set
            // again to the registered name whose path the font value holds.
            error = null;
            // FirstOrDefault yields a default pair when no path matches, and that pair's Key is
            // null, hence the check. If several names share the path, the first one enumerated
            // wins.
            var fontName = Fonts.FirstOrDefault(f => f.Value == font_Type).Key;
            if (fontName != null)
                font_disp = fontName;

            return RESULT.SUCCESS;
        }


        public Text ShallowCopy()
        {
            // MemberwiseClone copies references, so the copy shares the same TextWrapper; a
            // message, font or size set on either object shows on both.
            return (Text)this.MemberwiseClone();
        }

       
        public Text(bool render = true, ImageFile igFile = null,double Scale=0) : base(igFile, Scale)
        {
            // Sets font_disp to "arial", so "arial" must be in Fonts before a Text is built;
            // otherwise the setter falls back to looking up the initial display name. The other
            // defaults are the message "Text" in color 255 at 12 by 12 points.
            scale = Scale;
            _enableRender = false;
            // The wrapper must exist before any property below is set, because each of them casts
            // obj to TextWrapper.
            obj = new TextWrapper();
            background = 0;
            type = "Text";
            variable = 0;
            message = "Text";

            font_disp = "arial";
            pt_Size_x = 12;
            pt_Size_y = 12;


            Edit = new CoreNet.ImageGen.Screen.TextControl();
            Edit.DataContext = this;

           
            color = 255;


            // One Color2ByteMap is built per ColorMapping entry, with shift 8*i and mask 0xFF, so
            // entries 0 to 3 take shifts 0, 8, 16 and 24, one byte each.
            colormap = new Color2ByteMap[ColorMapping.Count];
            for (int i = 0; i < ColorMapping.Count; i++)
            {
                colormap[i] = new Color2ByteMap();
                colormap[i].Color = ColorMapping[i].Color;
                colormap[i].shift = (byte)(8 * i);
                colormap[i].mask = 0xFF;
            }

            _enableRender = true;

            if (render)
            {
                Render();
            }
        }


        public override object Clone()
        {
            // The new Text draws once with its defaults against the same Ig and scale. Its wrapper
            // is then swapped for a fresh one and filled in with rendering off.
            Text clone = new Text(true,Ig,scale);
            clone.Name = Name;
            clone._enableRender = false;
            clone.obj = new TextWrapper();
            clone.obj.background = this.obj.background;
            clone.obj.color = this.obj.color;
            clone.obj.res = this.obj.res;
            clone.color = color;
            clone.message = message;
            // font_disp is set before font_Type, so the clone ends with the source's actual path
            // even when that differs from the path registered for its display name.
            clone.font_disp = font_disp;
            clone.font_Type = font_Type;
            clone.pt_Size_x = pt_Size_x;
            clone.pt_Size_y = pt_Size_y;
            clone.x_Position = x_Position;
            clone.y_Position = y_Position;

            int count = 0;

            // Pads the clone's ColorMapping list up to the source's colormap count, so the indexed
            // writes below stay in range; the source's ColorMapping must be at least that long.
            if (clone.ColorMapping.Count() < colormap.Count())
            {
                count = colormap.Count() - clone.ColorMapping.Count();
                for (int i = 0; i < count; i++)
                {
                    clone.ColorMapping.Add(new ColorMap());
                }
            }

            for (int i = 0; i < colormap.Count(); i++)
            {
                clone.ColorMapping[i] = new ColorMap();
                clone.ColorMapping[i].Color = ColorMapping[i].Color;
                clone.ColorMapping[i].Intensity = ColorMapping[i].Intensity;
            }

            // The colormap array is rebuilt with the constructor's 8*i shifts rather than shared
            // with the source.
            clone.colormap = new Color2ByteMap[colormap.Count()];

            for (int i = 0; i < colormap.Count(); i++)
            {
                clone.colormap[i] = new Color2ByteMap();
                clone.colormap[i].Color = colormap[i].Color;
                clone.colormap[i].shift = (byte)(8 * i);
                clone.colormap[i].mask = 0xFF;
            }

            clone._enableRender = true;
            // The copy is drawn once, with the settings copied above.
            clone.Render();
            return clone;
        }
    }
}
