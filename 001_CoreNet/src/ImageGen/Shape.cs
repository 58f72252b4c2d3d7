/*
 * Holds a shape image object whose width and height are kept as the text that was entered. Each
 * size is checked for zero or negative values before it reaches the ShapeWrapper in obj, and a
 * Fill grid of booleans is resized through Rows and Cols. Setters write the wrapper, raise a
 * change notification and call Render. Render does nothing while _enableRender is false. Otherwise
 * it checks the size and the object's extent against the image file's page, and either sets error
 * and stops or hands over to the base. The constructor and Clone build everything with rendering
 * off and then draw once.
 */
using CoreNet.Common;
using JasmineWrapper;
using JasmineWrapper.ImageGen;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;

namespace CoreNet.ImageGen
{
    public class Shape : imagesBase, IShape
    {
        /// <summary>
        /// Width and height start as "0.0", but the constructor sets both to "0.5". _cols and _rows
        /// start at 2 to match the constructor's 2 by 2 Fill.
        /// </summary>
        private string _width = "0.0";
        private string _height = "0.0";
        private int _cols = 2;
        private int _rows = 2;

        /// <summary>
        /// The setters and Render compare error against these exact strings to tell their own size
        /// messages apart from any other error.
        /// </summary>
        private const string WidthZeroError = "Width cannot be '0'";
        private const string WidthNegativeError = "Width cannot be less than '0'";
        private const string HeightZeroError = "Height cannot be '0'";
        private const string HeightNegativeError = "Height cannot be less than '0'";

        public string Width
        {
            get
            {
                return _width;
            }
            set
            {
                // The text is stored before parsing. A value that double.Parse rejects throws a
                // FormatException after _width has already changed and before the wrapper is
                // touched.
                _width = value;
                double parsed = double.Parse(value);

                // Zero and negative sizes each set their own message. A valid size clears error
                // only if it holds a width message, so a height error stays in place. For example,
                // "0" sets WidthZeroError, and a later "0.5" clears it and writes 0.5 to the
                // wrapper.
                if (parsed == 0d)
                {
                    error = WidthZeroError;
                }
                else if (parsed < 0d)
                {
                    error = WidthNegativeError;
                }
                else if (error == WidthNegativeError || error == WidthZeroError)
                {
                    error = null;
                }

                // Only a width error blocks the write. With a height error still set, a valid
                // width is still written, and Render then reports the height problem.
                if (error != WidthNegativeError && error != WidthZeroError)
                {
                    ((ShapeWrapper)obj).Width = parsed;
                    NotifyPropertyChanged();
                    Render();
                }
            }
        }

        public double scale { get; set; }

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
        public string Height
        {
            get
            {
                return _height;
            }
            set
            {
                // Mirrors Width with the height messages. Both setters share the single error
                // field, so whichever ran last decides the message until Render checks both.
                _height = value;
                double parsed = double.Parse(value);

                if (parsed == 0d)
                {
                    error = HeightZeroError;
                }
                else if (parsed < 0d)
                {
                    error = HeightNegativeError;
                }
                else if (error == HeightNegativeError || error == HeightZeroError)
                {
                    error = null;
                }

                if (error != HeightNegativeError && error != HeightZeroError)
                {
                    ((ShapeWrapper)obj).Height = parsed;
                    NotifyPropertyChanged();
                    Render();
                }
            }
        }

        private string _shape_error;
        public string Shape_error
        {
            get
            {
                return _shape_error;
            }

            set
            {
                _shape_error = value;
            }
        }

        public SHAPES Type
        {
            get
            {
                return ((ShapeWrapper)obj).Type;
            }
            set
            {
                if (((ShapeWrapper)obj).Type == value)
                {
                    return;
                }

                ((ShapeWrapper)obj).Type = value;
                NotifyPropertyChanged();
                Render();
            }
        }

        public bool[,] Fill
        {
            get
            {
                return ((ShapeWrapper)obj).Fill;
            }
            // There is no equality check, so every assignment, including the grid that Rows or
            // Cols rebuilds, raises a notification and calls Render.
            set
            {
                ((ShapeWrapper)obj).Fill = value;
                NotifyPropertyChanged();
                Render();
            }
        }

        public int Cols
        {
            get
            {
                return _cols;
            }
            set
            {
                if (_cols == value)
                {
                    return;
                }

                // The counter is updated and announced first. The grid is rebuilt only when its
                // column count differs from the new value, so a grid that is already that wide is
                // left alone.
                _cols = value;
                NotifyPropertyChanged();
                if (Fill.GetLength(1) != value)
                {
                    // The new grid keeps the old row count, takes the new column count and starts
                    // all true. Each row then copies its first min(old, new) cells. Array.Copy
                    // treats a 2-D array as one row-major run, hence the offsets r times the old
                    // width and r times the new width. For example, going from 2 by 2 to 3 columns
                    // copies two cells per row, to offsets 0 and 3, and the third column stays
                    // true.
                    bool[,] new_grid = new bool[Fill.GetLength(0), _cols];
                    

                    for (int r = 0; r < new_grid.GetLength(0); r++)
                    {
                        for (int c = 0; c < new_grid.GetLength(1); c++)
                        {
                            new_grid[r, c] = true;
                        }
                    }

                    int min = Math.Min(Fill.GetLength(1), _cols);
                    

                    for (int r = 0; r < Fill.GetLength(0); r++)
                    {
                        Array.Copy(Fill, r * Fill.GetLength(1), new_grid, r * _cols, min);
                    }
                    Fill = new_grid;
                }
            }
        }

        public int Rows
        {
            get
            {
                return _rows;
            }

            set
            {
                if (_rows == value)
                {
                    return;
                }

                _rows = value;
                NotifyPropertyChanged();
                if (Fill.GetLength(0) != value)
                {
                    // The grid keeps its column count, and rows up to min(old, new) are copied
                    // whole at offset r times the width; added rows stay all true. For example, 2
                    // rows to 3 keeps rows 0 and 1 and adds a true row 2, while 3 rows to 1 keeps
                    // only row 0.
                    bool[,] new_grid = new bool[_rows, Fill.GetLength(1)];

                    for (int r = 0; r < new_grid.GetLength(0); r++)
                    {
                        for (int c = 0; c < new_grid.GetLength(1); c++)
                        {
                            new_grid[r, c] = true;
                        }
                    }

                    int min = Math.Min(Fill.GetLength(0), _rows);
                    

                    for (int r = 0; r < min; r++)
                    {
                        Array.Copy(Fill, r * Fill.GetLength(1), new_grid, r * Fill.GetLength(1), Fill.GetLength(1));
                    }
                    Fill = new_grid;
                }
            }
        }

        public override XElement CreateXmlNode(ImageFile ig=null)
        {
            return base.CreateXmlNode(ig);
        }

        public override void LoadNode(XElement element, ImageFile ig=null)
        {
            // Rendering is off while the base reads the node; one Render then draws the result.
            _enableRender = false;
            base.LoadNode(element, ig);
            _enableRender = true;
            Render();
        }

        public override RESULT LoadIgObj(byte[] data)
        {
            RESULT r = base.LoadIgObj(data);
            if (r != RESULT.SUCCESS)
                return r;

            // After a successful base load, the loaded sizes are fed back through the string
            // setters. This keeps _width and _height in line with the wrapper and runs the zero
            // and negative checks on the loaded values.
            Width = ((ShapeWrapper)obj).Width.ToString();
            Height = ((ShapeWrapper)obj).Height.ToString();

            return RESULT.SUCCESS;
        }

        public Shape(bool render = true, ImageFile igFile = null, double Scale = 0) : base(igFile, Scale)
        {
            // Scale goes to the base and is also kept in scale, which Clone passes on. The
            // defaults are a Rect in color 255 with a 2 by 2 diagonal Fill and a 0.5 by 0.5 size.
            scale = Scale;

            _enableRender = false;
            // The wrapper is created before Type, Fill, Width and Height are set, because each of
            // them casts obj to ShapeWrapper.
            obj = new ShapeWrapper();
            type = "Shape";
            background = 0;
            Type = SHAPES.Rect;
            variable = 0;
            
            color = 255;

            // The diagonal grid matches the 2 by 2 that _rows and _cols start with, so Rows and
            // Cols find nothing to rebuild until they are changed.
            Fill = new bool[2, 2] { { true, false }, { false, true } };

            Width = "0.5";
            Height = "0.5";

            Edit = new CoreNet.ImageGen.Screen.ShapeControl();
            Edit.DataContext = this;
            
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

        public override void Render()
        {
            if (!_enableRender)
            {
                return;
            }

            // Sizes are taken from the stored text. TryParse leaves 0 for text it can't read,
            // which then reports the zero message. Width is checked before height, so when both
            // are bad only the width message shows.
            double pWidth = 0;
            double pHeight = 0;

            double.TryParse(Width, out pWidth);
            double.TryParse(Height, out pHeight);

            // A size that the Width or Height setter refused keeps its error, and nothing is drawn
            // from the wrapper's last good size.
            if (pWidth <= 0d)
            {
                error = pWidth < 0d ? WidthNegativeError : WidthZeroError;
                return;
            }

            if (pHeight <= 0d)
            {
                error = pHeight < 0d ? HeightNegativeError : HeightZeroError;
                return;
            }

            // The object's far edge must lie within the page, in the units of Ig.WidthInches;
            // equal is allowed. For example, x 0.8 plus width 0.5 is 1.3, past a 1.0 page, so
            // nothing is drawn. Ig is read here, so it must be set whenever rendering is on.
            if (obj.x + pWidth > Ig.WidthInches)
            {
                error = "Object Width Out of Bound";
                return;
            }

            if (obj.y + pHeight > Ig.HeightInches)
            {
                error = "Object Height Out of Bound";
                return;
            }

            // Every check passed, so any earlier message, including one this class did not set, is
            // cleared before the base draws.
            error = null;
            base.Render();
        }

        public override object Clone()
        {
            // The new Shape draws once with its defaults against the same Ig and scale. Its
            // wrapper is then swapped for a fresh one and filled in with rendering off.
            Shape clone = new Shape(true, Ig, scale);

            clone.Name = Name;
            
            clone._enableRender = false;
            clone.obj = new ShapeWrapper();
            clone.obj.background = this.obj.background;
            clone.obj.color = this.obj.color;
            
            clone.obj.colormap = this.obj.colormap;
            clone.obj.res = this.obj.res;
            clone.color = color;
            clone.Type = Type;
            clone.x_Position = x_Position;
            clone.y_Position = y_Position;
            // The grid is first cut to 1 by 1 and the counters reset to 1. Without this, the Cols
            // and Rows setters below would return early on a value equal to the constructor's 2.
            // For example, a 3 by 2 source grows from 1 by 1 to 1 by 2 through Cols, then to 3 by
            // 2 through Rows, before all six cells are copied.
            clone.Fill = new bool[1, 1] { { Fill[0, 0] } };
            clone.Rows = 1;
            clone.Cols = 1;

            if (Cols != 1)
            {
                clone.Cols = Cols;
            }

            if (Rows != 1)
            {
                clone.Rows = Rows;
            }

            // The loop indexes the source's Fill by the clone's Rows and Cols, so the source's
            // grid must be at least as large as its own counters.
            for (int r = 0; r < clone.Rows; r++)
            {
                for (int c = 0; c < clone.Cols; c++)
                {
                    clone.Fill[r, c] = this.Fill[r, c];
                }
            }

            // Sizes come last and go through the validating setters while rendering is still off.
            clone.Width = Width;
            clone.Height = Height;

            // The colormap array is rebuilt with the same 8*i shifts the constructor uses, not
            // shared with the source.
            clone.colormap = new Color2ByteMap[colormap.Count()];

            for (int i = 0; i < colormap.Count(); i++)
            {
                clone.colormap[i] = new Color2ByteMap();
                clone.colormap[i].Color = colormap[i].Color;
                clone.colormap[i].shift = (byte)(8 * i);
                clone.colormap[i].mask = 0xFF;
            }

            int count = 0;

            // Pads the clone's ColorMapping list up to the source's colormap count, so the indexed
            // writes below stay in range. The source's ColorMapping must be at least that long.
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

            clone._enableRender = true;

            // The copy is drawn once, with the settings copied above.
            clone.Render();
            return clone;
        }

    }
}
