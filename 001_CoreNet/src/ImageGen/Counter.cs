using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Windows.Media;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows;
using System.Windows.Media.Animation;
using JasmineWrapper;
using JasmineWrapper.ImageGen;


using System.Windows.Threading;

using System.Runtime.CompilerServices;

namespace CoreNet.ImageGen
{
    /******************************************************************************************
     * Counter contains the properties to automatically generate an incrementing number. You
     * define a start number and an increment value. As for all image generation objects, the
     * properties can be bound to input data sources. In the example of a counter, the start 
     * number can for example come from a OPC data source such as a database or a programmable
     * logic controller.
     ******************************************************************************************/
    [HTMLWidget]
    public class Counter : imagesBase
    {
        /******************************************************************************************
         * Following are the specifics parameters which defines a Counter Text object.
         ******************************************************************************************/
        public Boolean bold_On;
        public Boolean italic_On;
        public Boolean underscore_On;

        public BitmapSource image;
        /******************************************************************************************
         * Start defines the start value of the counter.
         ******************************************************************************************/
        [PropertyRank(10.1)]
        public double start { get; set; }
        /******************************************************************************************
         * Repeat defines the value where the counter has completed one iteration and resume back
         * from start
         ******************************************************************************************/
        [PropertyRank(10.2)]
        public double repeat { get; set; }
        /******************************************************************************************
         * Increment_Value_By defines the increment step.
         ******************************************************************************************/
        [PropertyRank(10.3)]
        public double increment_Value_By { get; set; }
        /******************************************************************************************
         * Total_Digits defines the total number of Digits, e.g. such that numbers can be displayed
         * as 00001 instead of 1.
         ******************************************************************************************/
        [PropertyRank(10.4)]
        public int total_Digits { get; set; }
        /******************************************************************************************
         * Font_Type defines which font to use for the font generation. The font itself are placed
         * in the directory "\\adi\\Fonts\\Counter" and ends with .font. The font_Type therefor
         * expects the user to define which font to use. e.g. Font_Type = "Basic Latin" which will
         * utilize the Basic Latin.font in the directory "\\adi\\Fonts\\"
         ******************************************************************************************/
        [RequireFontAttribute] // Used to distinguish fonts from any other strings
        [PropertyRank(10.5)]
        public String font_Type
        {
            get
            {
                // The name is stored as ASCII bytes in the wrapped object, so any non-ASCII
                // character in a font path becomes '?' on a round trip.
                return System.Text.Encoding.ASCII.GetString(obj.font);
            }
            set
            {
                obj.font = System.Text.Encoding.ASCII.GetBytes(value);
                NotifyPropertyChanged();    // Done to make sure moving from the GUI is affecting the HTML
                Render();
            }
        }
        /******************************************************************************************
         * Pt_size_x defines the text height of the Counter text in pixels. The typical size is 30
         * for a height of 30 pixels. The physical distance will depend on the print engine resolution
         * such as typically 300 dpi or 600 dpi.
         ******************************************************************************************/
        [PropertyRank(10.6)]
        public int pt_Size
        {
            get
            {
                return obj.pt_size_x;
            }
            set
            {
                obj.pt_size_x = value;
                NotifyPropertyChanged();    // Done to make sure moving from the GUI is affecting the HTML
                Render();
            }
        }
        /******************************************************************************************
         * Insert_Text_Left_To_Right is used to define if the text is inserted from left to right or  
         * right to left.
         ******************************************************************************************/
        [PropertyRank(10.7)]
        public Boolean Insert_Text_Left_To_Right { get; set; }   // True; Left to Right, False; Right To Left
                                                                 /******************************************************************************************
                                                                  * Color is used to set the color of the text. The value represents a 32 bit ARGB color
                                                                  * format in HEX value. Examples:
                                                                  * Red =	0xFFFF0000
                                                                  * Green = 0xFF00FF00
                                                                  * Blue =	0xFF0000FF
                                                                  * White = 0xFFFFFFFF
                                                                  ******************************************************************************************/
        [PropertyRank(10.8)]
        public Int64 color
        {
            get
            {
                return obj.color;
            }
            set
            {
                // Only the low 32 bits are kept; the getter returns the stored UInt32, so negative
                // or larger values do not read back the same.
                obj.color = (UInt32)value;
                NotifyPropertyChanged();    // Done to make sure moving from the GUI is affecting the HTML
                Render();
            }
        }

        /******************************************************************************************
         * Returns a string representing an XML object for the counter object
         ******************************************************************************************/
        public String getXMLString(Boolean WithLocation = false)
        {
            StringBuilder myXMLString = new StringBuilder();

            try
            {
                // Create XML Document
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.OmitXmlDeclaration = true;
                settings.ConformanceLevel = ConformanceLevel.Document;
                settings.CloseOutput = false;

                using (XmlWriter writer = XmlWriter.Create(myXMLString, settings))
                {
                    writer.WriteStartDocument();
                    writer.WriteStartElement("Counter");

                    writer.WriteStartElement("parameter");
                    // When WithLocation is false the position is written as the literal "0" rather
                    // than omitted, so the element always carries both position parameters.
                    writer.WriteAttributeString("x_Position", WithLocation ? x_Position.ToString() : "0");     // 0 -> don't write value unless with location have been requested
                    writer.WriteEndElement();
                    writer.WriteStartElement("parameter");
                    writer.WriteAttributeString("y_Position", WithLocation ? y_Position.ToString() : "0");     // 0 -> don't write value unless with location have been requested
                    writer.WriteEndElement();
                    writer.WriteStartElement("parameter");
                    writer.WriteAttributeString("Rotation", Rotation.ToString());
                    writer.WriteEndElement();
                    writer.WriteStartElement("parameter");
                    writer.WriteAttributeString("pt_Size", pt_Size.ToString());
                    writer.WriteEndElement();
                    writer.WriteStartElement("parameter");
                    int adi = Math.Max(font_Type.IndexOf("/adi/fonts/", StringComparison.OrdinalIgnoreCase), font_Type.IndexOf("\\adi\\fonts\\", StringComparison.OrdinalIgnoreCase));
                    if (adi >= 0)      // The font is residing in /adi/fonts or \\adi\\fonts in case of network drive, use relative path
                    {
                        // The test ignores case, so "\\adi\\Fonts\\" as named in the property comment
                        // matches too. Everything up to the adi folder is replaced by a dot, e.g.
                        // "/adi/fonts/Basic Latin.font" becomes "./fonts/Basic Latin.font", and the
                        // live font_Type is left as it is.
                        writer.WriteAttributeString("font_Type", "." + font_Type.Substring(adi + 4));
                    }
                    else
                    {
                        writer.WriteAttributeString("font_Type", font_Type);
                    }
                    writer.WriteEndElement();
                    writer.WriteStartElement("parameter");
                    // The total digit count becomes a printf-style unsigned format with zero
                    // padding, e.g. total_Digits 5 gives "%05u", which prints 1 as 00001. A value
                    // of 0 gives "%00u", with no padding.
                    writer.WriteAttributeString("string_Format", "%0" + total_Digits.ToString() + "u");
                    writer.WriteEndElement();
                    writer.WriteStartElement("parameter");
                    writer.WriteAttributeString("start", start.ToString());
                    writer.WriteEndElement();
                    writer.WriteStartElement("parameter");
                    writer.WriteAttributeString("repeat", repeat.ToString());
                    writer.WriteEndElement();
                    writer.WriteStartElement("parameter");
                    writer.WriteAttributeString("increment_Value_By", increment_Value_By.ToString());
                    writer.WriteEndElement();
                    writer.WriteStartElement("parameter");
                    writer.WriteAttributeString("bold_On", bold_On.ToString());
                    writer.WriteEndElement();
                    writer.WriteStartElement("parameter");
                    writer.WriteAttributeString("italic_On", italic_On.ToString());
                    writer.WriteEndElement();
                    writer.WriteStartElement("parameter");
                    writer.WriteAttributeString("underscore_On", underscore_On.ToString());
                    writer.WriteEndElement();
                    writer.WriteStartElement("parameter");
                    // The ARGB value is written as upper-case hex without padding, e.g. 0xFFFF0000
                    // for red. A color whose alpha byte is 0 yields fewer than eight digits.
                    writer.WriteAttributeString("color", "0x" + color.ToString("X"));
                    writer.WriteEndElement();

                    writer.WriteEndDocument();
                }
            }
            catch (Exception e)
            {
                System.Console.WriteLine("Failed to translate an object into XML string.\r\nException: \r\n" + e.ToString());
                return "";
            }

            // Make sure there is a return after each tag. 
            // Remove this to make sure everything is in one line if required.
            myXMLString.Replace(">", ">\r\n");
            // These replacements undo the writer's escaping after the fact, so the returned text
            // is no longer well-formed XML whenever a value held &, <, >, quotes or apostrophes.
            // Any consumer must read it as plain text in this layout.
            myXMLString.Replace("&amp;", "&");
            myXMLString.Replace("&lt;", "<");
            myXMLString.Replace("&gt;", ">");
            myXMLString.Replace("&quot;", "\"");
            myXMLString.Replace("&apos;", "'");

            return myXMLString.ToString();
        }

        /// <summary>
        /// Appends a "Counter" element to a writer the caller owns and leaves open. Unlike
        /// getXMLString, it always writes the real position and escapes values normally. The scale
        /// argument is not read here. It returns false if writing throws, and the writer may then
        /// hold a half-written element.
        /// </summary>
        public bool getXMLString_StringBuilder(XmlWriter writer, double scale)
        {
            try
            {
                writer.WriteStartElement("Counter");

                writer.WriteStartElement("parameter");
                writer.WriteAttributeString("x_Position", x_Position.ToString());
                writer.WriteEndElement();
                writer.WriteStartElement("parameter");
                writer.WriteAttributeString("y_Position", y_Position.ToString());
                writer.WriteEndElement();
                writer.WriteStartElement("parameter");
                writer.WriteAttributeString("Rotation", Rotation.ToString());
                writer.WriteEndElement();
                writer.WriteStartElement("parameter");
                writer.WriteAttributeString("pt_Size", pt_Size.ToString());
                writer.WriteEndElement();

                // The font is registered with the shared module under its bare file name, and only
                // that name is written, so the full path travels through the registration alone.
                // Two fonts with the same file name in different folders would share one key.
                ImageGenModule.GetInstance().AddFont(System.IO.Path.GetFileNameWithoutExtension(font_Type), font_Type);
                writer.WriteStartElement("parameter");
                writer.WriteAttributeString("font_Type", System.IO.Path.GetFileNameWithoutExtension(font_Type));
                writer.WriteEndElement();

                writer.WriteStartElement("parameter");
                writer.WriteAttributeString("string_Format", "%0" + total_Digits.ToString() + "u");
                writer.WriteEndElement();
                writer.WriteStartElement("parameter");
                writer.WriteAttributeString("start", start.ToString());
                writer.WriteEndElement();
                writer.WriteStartElement("parameter");
                writer.WriteAttributeString("repeat", repeat.ToString());
                writer.WriteEndElement();
                writer.WriteStartElement("parameter");
                writer.WriteAttributeString("increment_Value_By", increment_Value_By.ToString());
                writer.WriteEndElement();
                writer.WriteStartElement("parameter");
                writer.WriteAttributeString("bold_On", bold_On.ToString());
                writer.WriteEndElement();
                writer.WriteStartElement("parameter");
                writer.WriteAttributeString("italic_On", italic_On.ToString());
                writer.WriteEndElement();
                writer.WriteStartElement("parameter");
                writer.WriteAttributeString("underscore_On", underscore_On.ToString());
                writer.WriteEndElement();
                writer.WriteStartElement("parameter");
                writer.WriteAttributeString("color", "0x" + color.ToString("X"));
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            catch (Exception e)
            {
                System.Console.WriteLine("Failed add to add elements to XmlWriter in getXMLString_StringBuilder.\r\nException: \r\n" + e.ToString());
                return false;
            }

            return true;
        }

        public override Object Clone()
        {
            Counter NewObject = new Counter();

            // Rendering stays off while the properties are copied, because every font, size and
            // color setter calls Render.
            NewObject._enableRender = false;            // To reduce amount of calculations and images being saved, NormalRender is disabled

            // Client Data
            NewObject.obj = new TextWrapper();

            NewObject.obj.background = obj.background;
            NewObject.obj.color = obj.color;
            NewObject.obj.res = obj.res;

            NewObject.color = color;
            NewObject.y_Height = y_Height;
            NewObject.pt_Size = pt_Size;
            NewObject.bold_On = bold_On;
            NewObject.italic_On = italic_On;
            NewObject.underscore_On = underscore_On;
            NewObject.font_Type = font_Type;
            NewObject.total_Digits = total_Digits;
            NewObject.increment_Value_By = increment_Value_By;
            NewObject.repeat = repeat;
            NewObject.start = start;
            NewObject.image = image;
            NewObject.Insert_Text_Left_To_Right = Insert_Text_Left_To_Right;
            int i = 0;
            // ColorMapping is padded until it is at least as long as colormap, so the indexed
            // assignments below stay in range.
            if (NewObject.ColorMapping.Count() < colormap.Count()) // When colors were added, the new object needs a mapping entry for each of them.
            {
                i = colormap.Count() - NewObject.ColorMapping.Count();
                for (int h = 0; h < i; h++)
                {
                    NewObject.ColorMapping.Add(new ColorMap());
                }
            }
            for (i = 0; i < colormap.Count(); ++i)
            {
                NewObject.ColorMapping[i] = new ColorMap();
                NewObject.ColorMapping[i].Color = ColorMapping[i].Color;
                NewObject.ColorMapping[i].Intensity = ColorMapping[i].Intensity;

            }
            NewObject.colormap = new Color2ByteMap[colormap.Count()];

            for (i = 0; i < colormap.Count(); ++i)
            {
                NewObject.colormap[i] = new Color2ByteMap();
                NewObject.colormap[i].Color = colormap[i].Color;
                // Each channel gets its own byte of a packed value, e.g. entry 2 has shift 16 and
                // mask 0xff. The cast to byte overflows once there are 32 or more entries.
                NewObject.colormap[i].shift = (byte)(8 * i);
                NewObject.colormap[i].mask = 0xff;
            }

            NewObject._enableRender = true;
            // The copy is drawn once, with the properties copied above.
            NewObject.Render();               // Only lets the generation of image once, in stead of for each property that is set.
            // Otherwise the application become very sluggish.

            return NewObject;
        }

        // Create a shallow copy of the Counter object
        public Counter ShallowCopy()
        {
            // MemberwiseClone copies references, so the copy shares obj, the color maps and the
            // image with this instance, and a change made through one is seen through the other.
            return (Counter)this.MemberwiseClone();
        }

        public Counter()
            : base(null, 0)
        {
            obj = new TextWrapper();

        }
    }
}
