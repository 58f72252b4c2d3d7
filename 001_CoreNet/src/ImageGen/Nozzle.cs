/*
 * Describes a nozzle pattern element whose settings live in a NozzleWrapper held in the inherited
 * obj field, with each property writing through to the wrapper, raising a change notification and
 * calling Render. A two-dimensional Boolean Fill grid holds the pattern's cell flags: FillCols
 * resizes its columns while keeping existing cells, and FillRows reports its row count. The
 * constructor installs defaults, a NozzleControl editor with this instance as its DataContext and
 * one byte map per colour mapping entry, then renders. Clone copies the settings, the grid and the
 * colour tables into a fresh instance.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using CoreNet.ImageGen.Screen;
using JasmineWrapper;
using JasmineWrapper.ImageGen;

namespace CoreNet.ImageGen
{
    public class Nozzle : imagesBase, INozzlePattern
    {
        private string _type;
        /// <summary>
        /// The field is static, so one collection is shared by every Nozzle; nothing in this class
        /// adds to it.
        /// </summary>
        private static ObservableCollection<UInt32> _supportedResolutions = new ObservableCollection<uint>();
        public static ObservableCollection<UInt32> SupportedResolutions
        {
            get { return _supportedResolutions; }
        }
        /// <summary>
        /// The setter ignores its value, so the vertical position always comes from the base class.
        /// </summary>
        public override string y_Position { get { return base.y_Position; } set {} }
        /// <summary>
        /// Each wrapper-backed setter returns early on an unchanged value; otherwise it writes the
        /// wrapper, notifies using the property name and calls Render.
        /// </summary>
        public double Width { get { return (obj as NozzleWrapper).Width; }
                               set { if ((obj as NozzleWrapper).Width == value) return;
                                (obj as NozzleWrapper).Width = value;
                                NotifyPropertyChanged("Width");
                                Render();
                               } } 
        public UInt32 Count { get { return (obj as NozzleWrapper).Count; }
                              set { if ((obj as NozzleWrapper).Count == value) return;
                                    (obj as NozzleWrapper).Count = value;
                                    NotifyPropertyChanged("Count");
                                    Render();
                               } }
        public UInt32 Rows { get { return (obj as NozzleWrapper).Rows; }
                               set { if ((obj as NozzleWrapper).Rows == value) return;
                                     (obj as NozzleWrapper).Rows = value;
                                     NotifyPropertyChanged("Rows");
                                     Render();
                               } }
        public UInt32 Resolution { get { return (obj as NozzleWrapper).Resolution; }
                               set { if ((obj as NozzleWrapper).Resolution == value) return;
                                     (obj as NozzleWrapper).Resolution = value;                                     
                                     NotifyPropertyChanged("Resolution");
                                     Render();
                               } }
        public string type
        {
            get { return _type; }
            set {_type = value;}
        }
        /// <summary>
        /// Colour is exposed as Int64 but stored as UInt32, and the comparison widens the stored
        /// value. In the default unchecked context the cast keeps only the low 32 bits, so values
        /// above UInt32.MaxValue are stored truncated and negative values wrap around.
        /// </summary>
        public Int64 color
        {
            get { return (obj as NozzleWrapper).color; }
            set { if ((obj as NozzleWrapper).color == value) return;
                  (obj as NozzleWrapper).color = (UInt32)value;
                  NotifyPropertyChanged("color");
                  Render();
            }
        }
        /// <summary>
        /// Fill has no equality check, so every assignment, even of the same array, notifies and
        /// calls Render. Changing cells inside the returned array does neither.
        /// </summary>
        public Boolean[,] Fill
        {   get { return (obj as NozzleWrapper).Fill; }
            set { (obj as NozzleWrapper).Fill = value;
                  NotifyPropertyChanged("Fill");
                  Render();
            }
        }
        /// <summary>
        /// Starts at 2 to match the two columns of the constructor's default Fill.
        /// </summary>
        private int _fillCols = 2;
        public int FillCols
        {
            get { return _fillCols; }
            set {
                    if (_fillCols == value) return;
                    _fillCols = value;
                    NotifyPropertyChanged("FillCols");
                    // The grid is rebuilt only when its column count differs from the new value.
                    // Fill must not be null here, or GetLength throws.
                    if (Fill.GetLength(1) != value)
                    {
                        // Array.Copy treats a rectangular array as flattened row-major storage:
                        // row r starts at r*oldCols in the source and at r*newCols in the target,
                        // and copyCount cells move per row. Growing a 2x2 grid to 3 columns copies
                        // source cells 0..1 to 0..1 and 2..3 to 3..4, leaving column 2 false;
                        // shrinking to 1 column keeps only column 0.
                        bool[,] temp = new Boolean[Fill.GetLength(0), _fillCols];
                        int copyCount = Math.Min(Fill.GetLength(1), _fillCols);

                        for (int row = 0; row < Fill.GetLength(0); ++row)
                        {
                            Array.Copy(Fill, row * Fill.GetLength(1), temp, row * _fillCols, copyCount);
                        }
                        // Assigning through Fill raises its own notification and calls Render,
                        // after the FillCols notification has already been sent.
                        Fill = temp;
                    }
                }
        }
        /// <summary>
        /// Read-only: the row count comes from Fill's first dimension, and is 0 when there is no
        /// grid.
        /// </summary>
        public int FillRows
        {
            get
            {
                if (Fill == null) return 0;
                return Fill.GetLength(0);
            }
        }
        /// <summary>
        /// Unlike Align, this constructor has no render flag and always calls Render at the end.
        /// </summary>
        public Nozzle() : base(null)
        {
            _enableRender = false;
            obj = new NozzleWrapper();
            type = "Nozzle";
            background = 0;
            color = 255;
            Resolution = 300;
            Rows = 10;
            Count = 300;
            Width = 1;
            // One row with two set cells, matching the initial FillCols of 2.
            Fill = new bool[,] { { true, true } };
            Edit = new NozzleControl();
            Edit.DataContext = this;
            // Byte map entry i takes the colour of ColorMapping entry i, with a shift of 8*i and a
            // mask of 0xFF.
            colormap = new Color2ByteMap[ColorMapping.Count];
            for (int i = 0; i < ColorMapping.Count; ++i)
            {
                colormap[i] = new Color2ByteMap();
                colormap[i].Color = ColorMapping[i].Color;
                colormap[i].shift = (byte)(8*i);
                colormap[i].mask = 0xFF;
            }
            _enableRender = true;
            Render();
        }
        public override object Clone()
        {
            // The constructor already calls Render once with default settings, before the wrapper
            // is swapped below.
            Nozzle clone = new Nozzle();
            clone._enableRender = false;
            // With a fresh wrapper, every setting, y_Height included, is copied explicitly below,
            // and setters skip values that already match the new wrapper.
            clone.obj = new NozzleWrapper();
            clone.obj.background = this.obj.background;
            clone.obj.color = this.obj.color;
            clone.obj.res = this.obj.res;
            clone.color = color;
            clone.y_Height = y_Height;
            clone.Resolution = Resolution;
            clone.Rows = Rows;
            clone.Count = Count;
            clone.Width = Width;
            // The Fill array is cloned so that the copy and the source never share pattern cells. The
            // column count goes with it, set directly so that the copied cells are not resized.
            clone._fillCols = _fillCols;
            clone.Fill = (bool[,])Fill.Clone();
            int count = 0;
            // The clone's ColorMapping is padded to the length of the source's colormap, then its
            // first colormap.Count() entries are overwritten with new ColorMap objects. The
            // source's ColorMapping must be at least that long.
            if (clone.ColorMapping.Count() < colormap.Count())
            {
				count = colormap.Count() - clone.ColorMapping.Count();
                for (int j=0; j<count; j++)
                {
                    clone.ColorMapping.Add(new ColorMap());
                }
            }

            for (int i = 0; i < colormap.Count(); ++i)
            {
                clone.ColorMapping[i] = new ColorMap();
                clone.ColorMapping[i].Color = ColorMapping[i].Color;
                clone.ColorMapping[i].Intensity = ColorMapping[i].Intensity;
            }
            // The byte maps are rebuilt with shifts recomputed from their index rather than shared
            // with the source.
            clone.colormap = new Color2ByteMap[colormap.Count()];
            for (int i = 0; i < colormap.Count(); ++i)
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
