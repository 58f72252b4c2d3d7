/*
 * Describes an alignment pattern element whose settings live in an AlignmentWrapper held in the
 * inherited obj field. Each setting is a property that writes through to the wrapper, raises a
 * change notification and calls Render. The constructor fills in defaults, derives the width from
 * the margin and stitch ranges, attaches an AlignControl editor with this instance as its
 * DataContext, and builds one byte map per colour mapping entry. Clone builds a fresh instance,
 * copies the wrapper fields, settings and colour tables across, then renders the copy.
 */
using System;
using System.Linq;
using CoreNet.ImageGen.Screen;
using JasmineWrapper;
using JasmineWrapper.ImageGen;

namespace CoreNet.ImageGen
{
    public class Align : imagesBase, IAlign
    {
        /// <summary>
        /// Vertical position is read from the base class, but the setter discards any value, so
        /// assigning y_Position on an alignment pattern has no effect.
        /// </summary>
        public override string y_Position { get { return base.y_Position; } set {} }
        private string _type;
        public string type
        {
            get { return _type; }
            set {_type = value;}
        }
        /// <summary>
        /// The wrapper-backed properties below share one pattern. Assigning a value equal to the
        /// stored one returns early with no notification and no Render. Otherwise the wrapper is
        /// updated first, listeners are told using the property's own name, and then Render runs.
        /// If obj holds something other than an AlignmentWrapper, the as-cast yields null and every
        /// access throws a NullReferenceException.
        /// </summary>
        public double Width { get { return (obj as AlignmentWrapper).Width; }
                               set { if ((obj as AlignmentWrapper).Width == value) return;
                                     (obj as AlignmentWrapper).Width = value;
                                     NotifyPropertyChanged("Width");
                                     Render();
                               } }
        public string Ref { get { return (obj as AlignmentWrapper).Ref; }
                               set { if ((obj as AlignmentWrapper).Ref == value) return;
                                     (obj as AlignmentWrapper).Ref = value;
                                     NotifyPropertyChanged("Ref");
                                     Render();
                               } }
        public int Swaths { get { return (obj as AlignmentWrapper).NumSwaths; }
                               set { if ((obj as AlignmentWrapper).NumSwaths == value) return;
                                     (obj as AlignmentWrapper).NumSwaths = value;
                                     NotifyPropertyChanged("Swaths");
                                     Render();
                               } }
        public UInt32 SwathHeight { get { return (obj as AlignmentWrapper).SwathHeight; }
                               set { if ((obj as AlignmentWrapper).SwathHeight == value) return;
                                     (obj as AlignmentWrapper).SwathHeight = value;
                                     NotifyPropertyChanged("SwathHeight");
                                     Render();
                               } }
        public ALIGN_MODE Mode { get { return (obj as AlignmentWrapper).Mode; }
                               set { if ((obj as AlignmentWrapper).Mode == value) return;
                                     (obj as AlignmentWrapper).Mode = value;
                                     NotifyPropertyChanged("Mode");
                                     Render();
                               } }
        /// <summary>
        /// The property names differ from the wrapper fields they use: NativeCross stores into
        /// Resolution, and the range properties below map onto Dw_Range, Cw_Range, Stitch_Dw_Range
        /// and Stitch_Cw_Range.
        /// </summary>
        public UInt32 NativeCross { get { return (obj as AlignmentWrapper).Resolution; }
                               set { if ((obj as AlignmentWrapper).Resolution == value) return;
                                     (obj as AlignmentWrapper).Resolution = value;
                                     NotifyPropertyChanged("NativeCross");
                                     Render();
                               } }
        public UInt32 DownWebRange { get { return (obj as AlignmentWrapper).Dw_Range; }
                               set { if ((obj as AlignmentWrapper).Dw_Range == value) return;
                                     (obj as AlignmentWrapper).Dw_Range = value;
                                     NotifyPropertyChanged("DownWebRange");
                                     Render();
                               } }
        public UInt32 CrossWebRange { get { return (obj as AlignmentWrapper).Cw_Range; }
                               set { if ((obj as AlignmentWrapper).Cw_Range == value) return;
                                     (obj as AlignmentWrapper).Cw_Range = value;
                                     NotifyPropertyChanged("CrossWebRange");
                                     Render();
                               } }
        public UInt32 DWStitchRange { get { return (obj as AlignmentWrapper).Stitch_Dw_Range; }
                               set { if ((obj as AlignmentWrapper).Stitch_Dw_Range == value) return;
                                     (obj as AlignmentWrapper).Stitch_Dw_Range = value;
                                     NotifyPropertyChanged("DWStitchRange");
                                     Render();
                               } }
        public UInt32 CWStitchRange { get { return (obj as AlignmentWrapper).Stitch_Cw_Range; }
                               set { if ((obj as AlignmentWrapper).Stitch_Cw_Range == value) return;
                                     (obj as AlignmentWrapper).Stitch_Cw_Range = value;
                                     NotifyPropertyChanged("CWStitchRange");
                                     Render();
                               } }
        public UInt32 Margin { get { return (obj as AlignmentWrapper).Margin; }
                               set { if ((obj as AlignmentWrapper).Margin == value) return;
                                     (obj as AlignmentWrapper).Margin = value;
                                     NotifyPropertyChanged("Margin");
                                     Render();
                               } }
        /// <summary>
        /// The render argument only controls the direct Render call at the end of construction;
        /// property assignments made during setup still call Render through their setters.
        /// </summary>
        public Align(bool render=true) : base(null)
        {
            // The flag stays cleared while the defaults, editor and colour maps are set up, and is
            // restored only after all of them are in place.
            _enableRender = false;
            obj = new AlignmentWrapper();
            type = "Align";
            background = 0;
            color = 255;
            NativeCross = 600;
            Swaths = 1;
            SwathHeight = 800;
            Mode = ALIGN_MODE.STITCH;
            DownWebRange = 5;
            CrossWebRange = 5;
            DWStitchRange = 5;
            CWStitchRange = 7;
            Margin = 120;
            // The width is a pixel count divided by x_dpi: the margin on both sides plus terms
            // built from the stitch ranges, summed in unsigned integers and only then converted to
            // double. With the defaults, 2*120 = 240, (2*5+1)*(2*5) = 110 and (2*7+1)*30 = 450, a
            // total of 800, so Width is 800 / x_dpi. This line reads Margin, DWStitchRange and
            // CWStitchRange back from the wrapper, so it has to come after they are assigned.
            Width = (double)(2 * Margin + (2 * DWStitchRange + 1) * (2 * DWStitchRange) + (2 * CWStitchRange + 1) * (30)) / x_dpi;
            Edit = new AlignControl();
            Edit.DataContext = this;
            // One Color2ByteMap is made per ColorMapping entry. Each pairs that entry's colour
            // with a shift of 8*i and a mask of 0xFF, giving shifts of 0, 8 and 16 for entries 0,
            // 1 and 2.
            colormap = new Color2ByteMap[ColorMapping.Count];
            for (int i = 0; i < ColorMapping.Count; ++i)
            {
                colormap[i] = new Color2ByteMap();
                colormap[i].Color = ColorMapping[i].Color;
                colormap[i].shift = (byte)(8*i);
                colormap[i].mask = 0xFF;
            }
            // First throws InvalidOperationException when ColorMapping is empty, so construction
            // needs at least one mapping entry. The reference colour defaults to the first entry's
            // colour.
            Ref = ColorMapping.First().Color;
            _enableRender = true;
            // Passing false leaves the new instance without this final Render until a later Render
            // call or property change.
            if (render)
                Render();
        }
        /// <summary>
        /// Returns a separate Align with its own wrapper and its own colour tables; the source is
        /// only read.
        /// </summary>
        public override object Clone()
        {
            // With true passed, the constructor already calls Render once with default settings,
            // before the wrapper is replaced below.
            Align clone = new Align(true);
            clone._enableRender = false;
            // A new wrapper replaces the one the constructor made, so every setting has to be
            // copied explicitly. Background, color, colormap and res are assigned directly on the
            // wrapper.
            clone.obj = new AlignmentWrapper();
            clone.obj.background = this.obj.background;
            clone.obj.color = this.obj.color;
            clone.obj.colormap = this.obj.colormap;
            clone.obj.res = this.obj.res;
            clone.color = color;
            // These go through the property setters, each comparing against the new wrapper and
            // skipping writes whose values already match.
            clone.NativeCross = NativeCross;
            clone.Swaths = Swaths;
            clone.SwathHeight = SwathHeight;
            clone.Mode = Mode;
            clone.Ref = Ref;
            clone.DownWebRange = DownWebRange;
            clone.CrossWebRange = CrossWebRange;
            clone.DWStitchRange = DWStitchRange;
            clone.CWStitchRange = CWStitchRange;
            clone.Margin = Margin;
            // Width is copied as stored rather than recomputed from the ranges, so the clone keeps
            // whatever width the source holds.
            clone.Width = Width;
            int count = 0;
            // The clone's ColorMapping is padded with blank entries until it is as long as the
            // source's colormap array. For example, with 4 source maps and 3 clone entries, count
            // is 1 and one entry is added.
            if (clone.ColorMapping.Count() < colormap.Count())
            {
				count = colormap.Count() - clone.ColorMapping.Count();
                for (int j=0; j<count; j++)
                {
                    clone.ColorMapping.Add(new ColorMap());
                }
            }

            // Each of the first colormap.Count() entries is replaced by a new ColorMap carrying
            // the source's colour and intensity. The source's ColorMapping must therefore have at
            // least that many entries, or indexing fails.
            for (int i = 0; i < colormap.Count(); ++i)
            {
                clone.ColorMapping[i] = new ColorMap();
                clone.ColorMapping[i].Color = ColorMapping[i].Color;
                clone.ColorMapping[i].Intensity = ColorMapping[i].Intensity;
            }
            // The byte maps are rebuilt rather than shared, with each shift recomputed from its
            // position exactly as in the constructor.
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
