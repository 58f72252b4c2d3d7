/*
 * Describes a date code by the font path, point size and color held in a TextWrapper, plus a
 * format string and the base's position and rotation. It writes them as a "Date" element whose
 * "parameter" children carry one attribute each. getXMLString builds that element as standalone
 * text, with positions optionally zeroed and the font path shortened. getXMLString_StringBuilder
 * appends it to a caller's XmlWriter with the real positions and only the font's file name, first
 * registering the full path with ImageGenModule. Both catch any exception, log it to the console
 * and report failure instead of throwing.
 */
using CoreNet.Common;
using JasmineWrapper;
using JasmineWrapper.ImageGen;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Xml;
using System.Xml.Linq;

namespace CoreNet.ImageGen
{
    /// <summary>
    /// Date shift code. Its font, size and color live in the TextWrapper its constructor creates.
    /// </summary>
    public class ShiftCode : imagesBase
    {
        public string format { get; set; }
        /// <summary>
        /// The path is stored as ASCII bytes, so any non-ASCII character in it comes back as '?'.
        /// </summary>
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
        /// Only the wrapper's x point size is read and written here; pt_size_y is not touched.
        /// </summary>
        public int pt_Size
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

        public bool Insert_Text_Left_To_Right { get; set; }

        public bool bold_On;

        public bool italic_On;

        public bool underscore_On;

        public BitmapSource image;

        /// <summary>
        /// Reads the wrapper's color and writes it through a uint cast. In the default unchecked
        /// context, a long outside the uint range keeps only its low 32 bits, so -1 becomes
        /// 0xFFFFFFFF.
        /// </summary>
        public long color
        {
            get
            {
                return obj.color;
            }
            set
            {
                ((TextWrapper)obj).color = (uint)value;
                NotifyPropertyChanged();
                Render();
            }
        }

        /// <summary>
        /// Only the wrapper is created here. format stays null, so until it is set getXMLString
        /// returns "" and getXMLString_StringBuilder returns false.
        /// </summary>
        public ShiftCode() : base(null, 0)
        {
            obj = new TextWrapper();
        }

        /// <summary>
        /// With WithLocation false, both positions are written as "0".
        /// </summary>
        public string getXMLString(bool WithLocation = false)
        {

            StringBuilder sb = new StringBuilder();

            try
            {
                XmlWriterSettings settings = new XmlWriterSettings();
                // No XML declaration is written even though WriteStartDocument is called.
                // CloseOutput false leaves sb usable, and sb is read only after the using block
                // has disposed and so flushed the writer.
                settings.OmitXmlDeclaration = true;
                settings.ConformanceLevel = ConformanceLevel.Document;
                settings.CloseOutput = false;

                using (XmlWriter writer = XmlWriter.Create(sb, settings))
                {
                    writer.WriteStartDocument();

                    writer.WriteStartElement("Date");
                    writer.WriteStartElement("parameter");
                    writer.WriteAttributeString("x_Position", WithLocation ? x_Position.ToString() : "0");
                    writer.WriteEndElement();
                    writer.WriteStartElement("parameter");
                    writer.WriteAttributeString("y_Position", WithLocation ? y_Position.ToString() : "0");
                    writer.WriteEndElement();
                    writer.WriteStartElement("parameter");
                    writer.WriteAttributeString("Rotation", Rotation.ToString());
                    writer.WriteEndElement();
                    writer.WriteStartElement("parameter");
                    writer.WriteAttributeString("pt_Size", pt_Size.ToString());
                    writer.WriteEndElement();
                    writer.WriteStartElement("parameter");
                    // A path under an adi/fonts folder, in any case and with either slash style, is
                    // written relative: everything up to the adi folder is replaced by a dot. The
                    // object's own font path is left as it is.
                    int adi = Math.Max(font_Type.IndexOf("/adi/fonts/", StringComparison.OrdinalIgnoreCase), font_Type.IndexOf("\\adi\\fonts\\", StringComparison.OrdinalIgnoreCase));
                    // Math.Max picks whichever slash style matched, and gives -1 when neither did.
                    // For example, "C:/x/adi/fonts/a.ttf" finds the marker at 4, keeps
                    // "/fonts/a.ttf" from index 8, and writes "./fonts/a.ttf".
                    if (adi >= 0)
                    {
                        writer.WriteAttributeString("font_Type", "." + font_Type.Substring(adi + 4));
                    }
                    else
                    {
                        writer.WriteAttributeString("font_Type", font_Type);
                    }
                    writer.WriteEndElement();
                    writer.WriteStartElement("parameter");
                    // The color is written in upper-case hex with a 0x prefix; for example, 255
                    // gives "0xFF".
                    writer.WriteAttributeString("color", "0x" + color.ToString("X"));
                    writer.WriteEndElement();
                    writer.WriteStartElement("parameter");
                    writer.WriteAttributeString("format", format.ToString());
                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                }
            }
            catch (Exception ex)
            {
                // On any failure the exception is logged and an empty string is returned, never a
                // partial document.
                Console.WriteLine("Failed to translate an object into XML string.\r\nException: \r\n" + ex.ToString());
                return "";
            }

            // A line break follows every '>', so each tag ends its own line. The escaped entities
            // are then turned back into plain characters, so values read as typed: a format of
            // "a&b" appears as a&b instead of a&amp;b.
            sb.Replace(">", ">\r\n");

            sb.Replace("&amp;", "&");
            sb.Replace("&lt;", "<");
            sb.Replace("&gt;", ">");
            sb.Replace("&quot;", "\"");
            sb.Replace("&apos;", "'");

            return sb.ToString();
        }
        /// <summary>
        /// Writes into a writer that the caller owns, which must be at a point where an element may
        /// start. On failure, whatever was written before the exception stays in the writer, and
        /// false is returned.
        /// </summary>
        public bool getXMLString_StringBuilder(XmlWriter writer,double scale)
        {
            try
            {
                writer.WriteStartElement("Date");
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
                writer.WriteAttributeString("format", format.ToString());
                writer.WriteEndElement();
                writer.WriteStartElement("parameter");
                writer.WriteAttributeString("pt_Size", pt_Size.ToString());
                writer.WriteEndElement();

                // The C++ code doesn't expect the full path of the font such as 
                // "C:/workspaces/debug/../font/arial.ttf",that's why we change the
                // font name and register it with CoreNet dll
                ImageGenModule.GetInstance().AddFont(System.IO.Path.GetFileNameWithoutExtension(font_Type), font_Type);

                // The short name written here is the one just registered; for example,
                // "C:/f/arial.ttf" is registered and written as "arial".
                writer.WriteStartElement("parameter");
                writer.WriteAttributeString("font_Type", System.IO.Path.GetFileNameWithoutExtension(font_Type));
                writer.WriteEndElement();
                writer.WriteEndElement();

                
            }
            catch (Exception ex)
            {
                Console.WriteLine("Failed add to add elements to XmlWriter in getXMLString_StringBuilder.\r\nException: \r\n" + ex.ToString());
                return false;
            }

            return true;
        }

        public ShiftCode ShallowCopy()
        {
            // MemberwiseClone copies references, so the copy shares the same TextWrapper. A font,
            // size or color set on either object shows on both.
            return (ShiftCode)this.MemberwiseClone();
        }
    }
}
