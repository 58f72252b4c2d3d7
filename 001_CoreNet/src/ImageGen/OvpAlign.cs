/*
 * Exposes the settings of an OverlapAlignmentWrapper, held in the base's obj, as properties of an
 * image object that an editor control binds to. Each numeric setter does nothing when the value is
 * unchanged. Otherwise it writes the wrapper, raises a change notification and calls Render, so
 * every real edit redraws. The constructor and Clone clear _enableRender while they fill in
 * defaults, copied settings and color maps, and set it again before their final Render. Next to
 * the base's ColorMapping list, the object keeps a colormap array with one Color2ByteMap per
 * entry, each with its own 8-bit field.
 */
using CoreNet.Common;
using JasmineWrapper;
using JasmineWrapper.ImageGen;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Xml.Linq;

namespace CoreNet.ImageGen
{
    public class OvpAlign : imagesBase, IOverlapAlignPattern
    {
        /// <summary>
        /// Static, so one collection is shared by all instances; it starts empty.
        /// </summary>
        static public ObservableCollection<uint> SupportedResolutions = new ObservableCollection<uint>();

        /// <summary>
        /// Reads come from the base, but the setter discards the value, so assigning y_Position on
        /// this object leaves the stored position unchanged.
        /// </summary>
        public override string y_Position
        {
            get
            {
                return base.y_Position;
            }
            set
            {                
            }
        }

        private string _type;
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


        public double Width
        {
            get
            {
                return ((OverlapAlignmentWrapper)obj).Width;
            }
            set
            {
                // An equal value returns here with no notification and no redraw. Every
                // wrapper-backed setter in this class follows the same rule.
                if (((OverlapAlignmentWrapper)obj).Width == value)
                {
                    return;
                }

                ((OverlapAlignmentWrapper)obj).Width = value;
                // Notification comes before Render, so bound controls already see the new value
                // even if Render throws.
                NotifyPropertyChanged();
                Render();
            }
        }

        public double Height
        {
            get
            {
                return ((OverlapAlignmentWrapper)obj).Height;
            }
            set
            {
                if (((OverlapAlignmentWrapper)obj).Height == value)
                {
                    return;
                }

                ((OverlapAlignmentWrapper)obj).Height = value;
                NotifyPropertyChanged();
                Render();
            }
        }

        public uint lineCount
        {
            get
            {
                return ((OverlapAlignmentWrapper)obj).lineCount;
            }
            set
            {
                if (((OverlapAlignmentWrapper)obj).lineCount == value)
                {
                    return;
                }

                ((OverlapAlignmentWrapper)obj).lineCount = value;
                NotifyPropertyChanged();
                Render();
            }
        }

        public uint lineOverlap
        {
            get
            {
                return ((OverlapAlignmentWrapper)obj).lineOverlap;
            }
            set
            {
                if (((OverlapAlignmentWrapper)obj).lineOverlap == value)
                {
                    return;
                }

                ((OverlapAlignmentWrapper)obj).lineOverlap = value;
                NotifyPropertyChanged();
                Render();
            }
        }
        public uint lineWidth
        {
            get
            {
                return ((OverlapAlignmentWrapper)obj).lineWidth;
            }
            set
            {
                if (((OverlapAlignmentWrapper)obj).lineWidth == value)
                {
                    return;
                }

                ((OverlapAlignmentWrapper)obj).lineWidth = value;
                NotifyPropertyChanged();
                Render();
            }
        }

        public uint lineThickness
        {
            get
            {
                return ((OverlapAlignmentWrapper)obj).lineThickness;
            }
            set
            {
                if (((OverlapAlignmentWrapper)obj).lineThickness == value)
                {
                    return;
                }

                ((OverlapAlignmentWrapper)obj).lineThickness = value;
                NotifyPropertyChanged();
                Render();
            }
        }
        public uint overlapArea
        {
            get
            {
                return ((OverlapAlignmentWrapper)obj).overlapArea;
            }
            set
            {
                if (((OverlapAlignmentWrapper)obj).overlapArea == value)
                {
                    return;
                }

                ((OverlapAlignmentWrapper)obj).overlapArea = value;
                NotifyPropertyChanged();
                Render();
            }
        }
        public uint Swaths
        {
            get
            {
                return ((OverlapAlignmentWrapper)obj).Swaths;
            }
            set
            {
                if (((OverlapAlignmentWrapper)obj).Swaths == value)
                {
                    return;
                }

                ((OverlapAlignmentWrapper)obj).Swaths = value;
                NotifyPropertyChanged();
                Render();
            }
        }

        public uint Resolution
        {
            get
            {
                return ((OverlapAlignmentWrapper)obj).Resolution;
            }
            set
            {
                if (((OverlapAlignmentWrapper)obj).Resolution == value)
                {
                    return;
                }

                ((OverlapAlignmentWrapper)obj).Resolution = value;
                NotifyPropertyChanged();
                Render();
            }
        }

        public override XElement CreateXmlNode(ImageFile ig =null)
        {
            return base.CreateXmlNode(ig);
        }

        /// <summary>
        /// Rendering is off while the base reads the node. Whatever the base restores is then drawn
        /// once, by the Render at the end, after _enableRender is true again.
        /// </summary>
        public override void LoadNode(XElement element, ImageFile ig=null)
        {
            _enableRender = false;
            base.LoadNode(element, ig);
            _enableRender = true;
            Render();
        }

        /// <summary>
        /// Passes a null image file and a zero scale to the base. With render false, the object
        /// ends with _enableRender true but is not drawn yet; the first Render is left to the
        /// caller.
        /// </summary>
        public OvpAlign(bool render = true) : base(null, 0)
        {
            _enableRender = false;
            // The wrapper must exist before any property below is set, because each of them casts
            // obj to OverlapAlignmentWrapper.
            obj = new OverlapAlignmentWrapper();
            type = "OvpAlign";
            background = 0;

            // Each default goes through its setter and so raises a notification, with
            // _enableRender still false; drawing waits for the Render at the end.
            Resolution = 300;
            Swaths = 2;
            lineCount = 4;
            lineOverlap = 8;
            lineThickness = 1;
            lineWidth = 16;
            overlapArea = 16;
            Width = 1.0d;
            Height = 1.0d;

            // The editor control gets this object as its DataContext, so its bindings read and
            // write the properties above.
            Edit = new CoreNet.ImageGen.Screen.OverlapAlignmentControl();
            Edit.DataContext = this;


            // One Color2ByteMap is built per ColorMapping entry. Entry i copies that entry's color
            // and gets shift 8*i with mask 0xFF, so entries 0 to 3 take shifts 0, 8, 16 and 24,
            // one byte each.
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

        /// <summary>
        /// Starts from a fresh OvpAlign, which draws itself once with the defaults. Its wrapper is
        /// then replaced, and the source's settings are copied in with rendering off.
        /// </summary>
        public override object Clone()
        {
            OvpAlign clone = new OvpAlign();
            clone._enableRender = false;
            // Background, color, colormap and res are taken from the source's wrapper. The numeric
            // settings follow through the setters, which write into the new wrapper.
            clone.obj = new OverlapAlignmentWrapper();
            clone.obj.background = this.obj.background;
            clone.obj.color = this.obj.color;

            clone.obj.colormap = this.obj.colormap;
            clone.obj.res = this.obj.res;
            clone.color = color;
            clone.Resolution = Resolution;
            clone.Swaths = Swaths;
            clone.lineCount = lineCount;
            clone.lineOverlap = lineOverlap;
            clone.lineThickness = lineThickness;
            clone.lineWidth = lineWidth;
            clone.overlapArea = overlapArea;
            clone.Width = Width;
            clone.Height = Height;
            int count = 0;

            // Pads the clone's ColorMapping list to as many entries as the source's colormap
            // array. For example, 3 entries against 4 maps adds one blank ColorMap, so the indexed
            // writes below stay in range.
            if (clone.ColorMapping.Count() < colormap.Count())
            {
                count = colormap.Count() - clone.ColorMapping.Count();
                for (int i = 0; i < count; i++)
                {
                    clone.ColorMapping.Add(new ColorMap());
                }
            }

            // Each entry is replaced by a new ColorMap carrying the source's color and intensity,
            // so the two objects share no entries. The source's ColorMapping must hold at least
            // colormap.Count() entries.
            for (int i = 0; i < colormap.Count(); i++)
            {
                clone.ColorMapping[i] = new ColorMap();
                clone.ColorMapping[i].Color = ColorMapping[i].Color;
                clone.ColorMapping[i].Intensity = ColorMapping[i].Intensity;
            }

            // The colormap array is rebuilt rather than shared, with the same 8*i shifts the
            // constructor uses.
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
