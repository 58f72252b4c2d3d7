using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Linq;

using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

using System.Drawing.Imaging;
using JasmineWrapper.ImageGen;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections;

namespace CoreNet.ImageGen
{
    /*******************************************************************************************
     * Date contains the properties to automatically generate a shift code. There are more than
     * 60 different possibilities in this regard. The user is required to set the required format.
     * Example of a shift code; "HH" -> will output in 24 hour format from 00 to 23
     *******************************************************************************************/
    [HTMLWidget]
    public class Date : imagesBase, IDate
    {
        /// <summary>
        /// This field is public and is not read or written anywhere in this class.
        /// </summary>
        public bool _useOffset;

        // Enumerator of the available date and time formats
        public enum dateTimeFormats
        {
            // Week and Julian Date
            Week_within_year = 1,
            Julian_date = 2,
            // DD/MM/YYYY
            DD_1MM_1YYYY = 3,   // Due to naming convention, some names are changed
            DD_1MMM_1YYYY = 4,
            // DD/MM/YY
            DD_1MM_1YY = 5,
            DD_1MMM_1YY = 6,
            // DD-MM-YY
            DD_2MM_2YY = 7,
            DD_2MMM_2YY = 8,
            // DDD/MM/YYYY
            DDD_1MM_1YYYY = 9,
            DDD_1MMM_1YYYY = 10,
            // DDD/MM/YY
            DDD_1MM_1YY = 11,
            DDD_1MMM_1YY = 12,
            // DDD-MM-YY
            DDD_2MM_2YY = 13,
            DDD_2MMM_2YY = 14,
            // DDDD/MM/YYYY
            DDDD_1MM_1YYYY = 15,
            DDDD_1MMM_1YYYY = 16,
            // DDDD/MM/YY
            DDDD_1MM_1YY = 17,
            DDDD_1MMM_1YY = 18,
            // DDDD-MM-YY
            DDDD_2MM_2YY = 19,
            DDDD_2MMM_2YY = 20,
            // MM/DD/YYYY
            MM_1DD_1YYYY = 21,
            MMM_1DD_1YYYY = 22,
            // MM/DD/YY
            MM_1DD_1YY = 23,
            MMM_1DD_1YY = 24,
            // MM-DD-YY
            MM_2DD_2YY = 25,
            MMM_2DD_2YY = 26,
            // MM/DDD/YYYY
            MM_1DDD_1YYYY = 27,
            MMM_1DDD_1YYYY = 28,
            // MM/DDD/YY
            MM_1DDD_1YY = 29,
            MMM_1DDD_1YY = 30,
            // MM-DDD-YY
            MM_2DDD_2YY = 31,
            MMM_2DDD_2YY = 32,
            // MM/DDDD/YYYY
            MM_1DDDD_1YYYY = 33,
            MMM_1DDDD_1YYYY = 34,
            // MM/DDDD/YY
            MM_1DDDD_1YY = 35,
            MMM_1DDDD_1YY = 36,
            // MM-DDDD-YY
            MM_2DDDD_2YY = 37,
            MMM_2DDDD_2YY = 38,
            // YYYY/MM/DD
            YYYY_1MM_1DD = 39,
            YYYY_1MMM_1DD = 40,
            // YY/MM/DD
            YY_1MM_1DD = 41,
            YY_1MMM_1DD = 42,
            // YY-MM-DD
            YY_2MM_2DD = 43,
            YY_2MMM_2DD = 44,
            // YYYY/MM/DDD
            YYYY_1MM_1DDD = 45,
            YYYY_1MMM_1DDD = 46,
            // YY/MM/DDD
            YY_1MM_1DDD = 47,
            YY_1MMM_1DDD = 48,
            // YY-MM-DDD
            YY_2MM_2DDD = 49,
            YY_2MMM_2DDD = 50,
            // YYYY/MM/DDDD
            YYYY_1MM_1DDDD = 51,
            YYYY_1MMM_1DDDD = 52,
            // YY/MM/DDDD
            YY_1MM_1DDDD = 53,
            YY_1MMM_1DDDD = 54,
            // YY-MM-DDDD
            YY_2MM_2DDDD = 55,
            YY_2MMM_2DDDD = 56,
            // H and M
            hh_3mm_3ss = 57,
            hh_3mm = 58,
            hh = 59,
            mm = 60,
            ss = 61,
        }

        /// <summary>
        /// Both tables are static and shared by every Date, and they start empty until the populate
        /// methods are called. Hashtable returns null for a key it does not hold.
        /// </summary>
        public static Hashtable translatorToDateLib = new Hashtable();
        public static Hashtable translatorFromDateLib = new Hashtable();

        /*******************************************************************************************
         * A string value representing the number of bytes which is to be used for the text
         * What you need to know about format strings is that every argument is introduced by 
         * a percent character % and then followed by one (or more) of these:
         * Any of the 12 reserved characters in the string literal.
         * Then finally comes one format specifier character.
         * These are a bit more complicated. If you want to print decimals, the most common one is 
         * f so you would write e.g. "%f". But that is just the beginning. You can set how many digits 
         * you want to display after the decimal point by writing for example ".2" before the f which 
         * would give you only two digits after the dot. Also you can set the minimal field width by 
         * putting a number before the specifier. That will pad the string to the desired length.
         *******************************************************************************************/
        [PropertyRank(11.1)]
        public string format { get; set; }
        [PropertyRank(11.2)]
        public int offset { get; set; }
        /******************************************************************************************
         * Font_Type defines which font to use for the font generation. The font itself are placed
         * in the directory "\\adi\\Fonts\\Counter" and ends with .font. The font_Type therefor
         * expects the user to define which font to use. e.g. Font_Type = "Basic Latin" which will
         * utilize the Basic Latin.font in the directory "\\adi\\Fonts\\"
         ******************************************************************************************/
        [RequireFontAttribute] // Used to distinguish fonts from any other strings
        [PropertyRank(11.3)]
        public String font_Type
        {
            get
            {
                // The name is held as ASCII bytes, so non-ASCII characters in the font path do not
                // survive a round trip.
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
         * Pt_size_x defines the text height of the Date text in pixels. The typical size is 30
         * for a height of 30 pixels. The physical distance will depend on the print engine resolution
         * such as typically 300 dpi or 600 dpi.
         ******************************************************************************************/
        [PropertyRank(11.4)]
        public int pt_Size
        {
            get
            {
                return obj.pt_size_x;
            }
            set
            {
                // Setting the size re-renders at once; code that sets several properties together
                // should turn rendering off first, as Counter.Clone does.
                obj.pt_size_x = value;
                NotifyPropertyChanged();    // Done to make sure moving from the GUI is affecting the HTML
                Render();
            }
        }


        [PropertyRank(11.5)]
        public Int64 color
        {
            get
            {
                // The stored UInt32 is widened to Int64, so values always read back as 0 to
                // 0xFFFFFFFF, even if a negative value was assigned.
                return obj.color;
            }
            set
            {
                // The setter keeps only the low 32 bits, like Counter.color, and re-renders on
                // every assignment.
                obj.color = (UInt32)value;
                NotifyPropertyChanged();    // Done to make sure moving from the GUI is affecting the HTML
                Render();
            }
        }

        /// <summary>
        /// Produces a standalone "Date" fragment, in a different parameter order than
        /// getXMLString_StringBuilder. The position is written as "0" unless WithLocation is set,
        /// and an empty string is returned if writing fails.
        /// </summary>
        public String getXMLString(Boolean WithLocation = false)
        {
            StringBuilder xmlString = new StringBuilder();

            try
            {
                // Create XML Document
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.OmitXmlDeclaration = true;
                settings.ConformanceLevel = ConformanceLevel.Document;
                settings.CloseOutput = false;

                using (XmlWriter writer = XmlWriter.Create(xmlString, settings))
                {
                    writer.WriteStartDocument();
                    writer.WriteStartElement("Date");

                    writer.WriteStartElement("parameter");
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
                    if (adi >= 0)      // The font is residing in /adi/fonts, use relative path
                    {
                        // The test ignores case, so "\\adi\\Fonts\\" is shortened too. Everything up
                        // to the adi folder is replaced by a dot, and the stored font is left as it
                        // is.
                        writer.WriteAttributeString("font_Type", "." + font_Type.Substring(adi + 4));
                    }
                    else
                    {
                        writer.WriteAttributeString("font_Type", font_Type);
                    }
                    writer.WriteEndElement();
                    writer.WriteStartElement("parameter");
                    writer.WriteAttributeString("color", "0x" + color.ToString("X"));
                    writer.WriteEndElement();
                    writer.WriteStartElement("parameter");
                    // format is written exactly as stored, with no translation through the lookup
                    // tables. A null format throws here, and the method then returns an empty
                    // string.
                    writer.WriteAttributeString("format", format.ToString());
                    writer.WriteEndElement();
                    writer.WriteStartElement("parameter");
                    writer.WriteAttributeString("offset", offset.ToString());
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
            xmlString.Replace(">", ">\r\n");
            // Entity references are turned back into raw characters, so a format string such as
            // "%d/%m/%Y" passes through unchanged, but a value containing '<' or '&' makes the
            // result ill-formed XML.
            xmlString.Replace("&amp;", "&");
            xmlString.Replace("&lt;", "<");
            xmlString.Replace("&gt;", ">");
            xmlString.Replace("&quot;", "\"");
            xmlString.Replace("&apos;", "'");
            return xmlString.ToString();

        }

        /// <summary>
        /// Appends a "Date" element to a writer owned by the caller. The scale argument is not
        /// read. Color is not written on this path, though getXMLString includes it. The result is
        /// false on any exception, possibly after a partial write.
        /// </summary>
        public bool getXMLString_StringBuilder(XmlWriter writer, double scale)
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
                writer.WriteAttributeString("offset", offset.ToString());
                writer.WriteEndElement();

                writer.WriteStartElement("parameter");
                writer.WriteAttributeString("pt_Size", pt_Size.ToString());
                writer.WriteEndElement();

                // The font is registered under its file name without extension, and that bare name
                // is what the element refers to. Fonts sharing a file name collide on this key.
                ImageGenModule.GetInstance().AddFont(System.IO.Path.GetFileNameWithoutExtension(font_Type), font_Type);
                writer.WriteStartElement("parameter");
                writer.WriteAttributeString("font_Type", System.IO.Path.GetFileNameWithoutExtension(font_Type));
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

        // Create a shallow copy of the Date object
        public Date ShallowCopy()
        {
            // This is a shallow copy: obj and the other references are shared with the original,
            // so setting font, size or color on either changes both.
            return (Date)this.MemberwiseClone();
        }

        /// <summary>
        /// Turns enum names into display names. The separator codes map as _1 to "/", _2 to "-", _3
        /// to ":", and any other underscore to a space, e.g. DD_1MMM_1YYYY becomes "DD/MMM/YYYY"
        /// and Week_within_year becomes "Week within year". Only the first matching rule applies to
        /// a name, so a name mixing two codes would keep one of them raw. Names come out in enum
        /// value order, and "Shift code" never appears because the enum has no entry for it.
        /// </summary>
        public static ObservableCollection<string> getAllDateTimeFormats()
        {
            ObservableCollection<string> NameList;
            string[] nameArray = Enum.GetNames(typeof(Date.dateTimeFormats));
            NameList = new ObservableCollection<string>();

            foreach (string name in nameArray)
            {
                if (name.Contains("_1"))
                {
                    NameList.Add(name.Replace("_1", "/"));
                }
                else if (name.Contains("_2"))
                {
                    NameList.Add(name.Replace("_2", "-"));
                }
                else if (name.Contains("_3"))
                {
                    NameList.Add(name.Replace("_3", ":"));
                }
                else if (name.Contains("_"))
                {
                    NameList.Add(name.Replace('_', ' '));
                }
                else
                {
                    NameList.Add(name);
                }
            }
            return NameList;
        }

        // Fill the lookup table from format names to date library format strings
        public static void populateTranslatorToDateLib()
        {
            // The keys must match the display strings from getAllDateTimeFormats exactly,
            // including case and separators, or a lookup returns null. "Shift code" is keyed here
            // but is not one of those display strings.
            translatorToDateLib.Add("Shift code", "%SC");
            translatorToDateLib.Add("Week within year", "%YW");
            translatorToDateLib.Add("Julian date", "%J");
            translatorToDateLib.Add("DD/MM/YYYY", "%d/%m/%Y");
            translatorToDateLib.Add("DD/MMM/YYYY", "%d/%b/%Y");
            translatorToDateLib.Add("DD/MM/YY", "%d/%m/%y");
            translatorToDateLib.Add("DD/MMM/YY", "%d/%b/%y");
            translatorToDateLib.Add("DD-MM-YY", "%d-%m-%y");
            translatorToDateLib.Add("DD-MMM-YY", "%d-%b-%y");

            // DDD and DDDD map to %w and %W. What those tokens print is decided by the date
            // library that reads them, not by this table.
            translatorToDateLib.Add("DDD/MM/YYYY", "%w/%m/%Y");
            translatorToDateLib.Add("DDD/MMM/YYYY", "%w/%b/%Y");
            translatorToDateLib.Add("DDD/MM/YY", "%w/%m/%y");
            translatorToDateLib.Add("DDD/MMM/YY", "%w/%b/%y");
            translatorToDateLib.Add("DDD-MM-YY", "%w-%m-%y");
            translatorToDateLib.Add("DDD-MMM-YY", "%w-%b-%y");

            translatorToDateLib.Add("DDDD/MM/YYYY", "%W/%m/%Y");
            translatorToDateLib.Add("DDDD/MMM/YYYY", "%W/%b/%Y");
            translatorToDateLib.Add("DDDD/MM/YY", "%W/%m/%y");
            translatorToDateLib.Add("DDDD/MMM/YY", "%W/%b/%y");
            translatorToDateLib.Add("DDDD-MM-YY", "%W-%m-%y");
            translatorToDateLib.Add("DDDD-MMM-YY", "%W-%b-%y");

            translatorToDateLib.Add("MM/DD/YYYY", "%m/%d/%Y");
            translatorToDateLib.Add("MMM/DD/YYYY", "%b/%d/%Y");
            translatorToDateLib.Add("MM/DD/YY", "%m/%d/%y");
            translatorToDateLib.Add("MMM/DD/YY", "%b/%d/%y");
            translatorToDateLib.Add("MM-DD-YY", "%m-%d-%y");
            translatorToDateLib.Add("MMM-DD-YY", "%b-%d-%y");

            translatorToDateLib.Add("MM/DDD/YYYY", "%m/%w/%Y");
            translatorToDateLib.Add("MMM/DDD/YYYY", "%b/%w/%Y");
            translatorToDateLib.Add("MM/DDD/YY", "%m/%w/%y");
            translatorToDateLib.Add("MMM/DDD/YY", "%b/%w/%y");
            translatorToDateLib.Add("MM-DDD-YY", "%m-%w-%y");
            translatorToDateLib.Add("MMM-DDD-YY", "%b-%w-%y");

            translatorToDateLib.Add("MM/DDDD/YYYY", "%m/%W/%Y");
            translatorToDateLib.Add("MMM/DDDD/YYYY", "%b/%W/%Y");
            translatorToDateLib.Add("MM/DDDD/YY", "%m/%W/%y");
            translatorToDateLib.Add("MMM/DDDD/YY", "%b/%W/%y");
            translatorToDateLib.Add("MM-DDDD-YY", "%m-%W-%y");
            translatorToDateLib.Add("MMM-DDDD-YY", "%b-%W-%y");

            translatorToDateLib.Add("YYYY/MM/DD", "%Y/%m/%d");
            translatorToDateLib.Add("YYYY/MMM/DD", "%Y/%b/%d");
            translatorToDateLib.Add("YY/MM/DD", "%y/%m/%d");
            translatorToDateLib.Add("YY/MMM/DD", "%y/%b/%d");
            translatorToDateLib.Add("YY-MM-DD", "%y-%m-%d");
            translatorToDateLib.Add("YY-MMM-DD", "%y-%b-%d");

            translatorToDateLib.Add("YYYY/MM/DDD", "%Y/%m/%w");
            translatorToDateLib.Add("YYYY/MMM/DDD", "%Y/%b/%w");
            translatorToDateLib.Add("YY/MM/DDD", "%y/%m/%w");
            translatorToDateLib.Add("YY/MMM/DDD", "%y/%b/%w");
            translatorToDateLib.Add("YY-MM-DDD", "%y-%m-%w");
            translatorToDateLib.Add("YY-MMM-DDD", "%y-%b-%w");

            translatorToDateLib.Add("YYYY/MM/DDDD", "%Y/%m/%W");
            translatorToDateLib.Add("YYYY/MMM/DDDD", "%Y/%b/%W");
            translatorToDateLib.Add("YY/MM/DDDD", "%y/%m/%W");
            translatorToDateLib.Add("YY/MMM/DDDD", "%y/%b/%W");
            translatorToDateLib.Add("YY-MM-DDDD", "%y-%m-%W");
            translatorToDateLib.Add("YY-MMM-DDDD", "%y-%b-%W");

            // The hh formats use %H, so hours print in 24-hour form, e.g. "hh:mm" gives "%H:%M".
            // "mm" maps to %M, which is minutes, not month.
            translatorToDateLib.Add("hh:mm:ss", "%H:%M:%S");
            translatorToDateLib.Add("hh:mm", "%H:%M");
            translatorToDateLib.Add("hh", "%H");
            translatorToDateLib.Add("mm", "%M");
            translatorToDateLib.Add("ss", "%S");
        }

        // Fill the lookup table from date library format strings to format names
        public static void populateTranslatorFromDateLib()
        {
            translatorFromDateLib.Add("%SC", "Shift code");
            translatorFromDateLib.Add("%YW", "Week within year");
            translatorFromDateLib.Add("%J", "Julian date");
            translatorFromDateLib.Add("%d/%m/%Y", "DD/MM/YYYY");
            translatorFromDateLib.Add("%d/%b/%Y", "DD/MMM/YYYY");
            translatorFromDateLib.Add("%d/%m/%y", "DD/MM/YY");
            translatorFromDateLib.Add("%d/%b/%y", "DD/MMM/YY");
            translatorFromDateLib.Add("%d-%m-%y", "DD-MM-YY");
            translatorFromDateLib.Add("%d-%b-%y", "DD-MMM-YY");

            translatorFromDateLib.Add("%w/%m/%Y", "DDD/MM/YYYY");
            translatorFromDateLib.Add("%w/%b/%Y", "DDD/MMM/YYYY");
            translatorFromDateLib.Add("%w/%m/%y", "DDD/MM/YY");
            translatorFromDateLib.Add("%w/%b/%y", "DDD/MMM/YY");
            translatorFromDateLib.Add("%w-%m-%y", "DDD-MM-YY");
            translatorFromDateLib.Add("%w-%b-%y", "DDD-MMM-YY");

            translatorFromDateLib.Add("%W/%m/%Y", "DDDD/MM/YYYY");
            translatorFromDateLib.Add("%W/%b/%Y", "DDDD/MMM/YYYY");
            translatorFromDateLib.Add("%W/%m/%y", "DDDD/MM/YY");
            translatorFromDateLib.Add("%W/%b/%y", "DDDD/MMM/YY");
            translatorFromDateLib.Add("%W-%m-%y", "DDDD-MM-YY");
            translatorFromDateLib.Add("%W-%b-%y", "DDDD-MMM-YY");

            translatorFromDateLib.Add("%m/%d/%Y", "MM/DD/YYYY");
            translatorFromDateLib.Add("%b/%d/%Y", "MMM/DD/YYYY");
            translatorFromDateLib.Add("%m/%d/%y", "MM/DD/YY");
            translatorFromDateLib.Add("%b/%d/%y", "MMM/DD/YY");
            translatorFromDateLib.Add("%m-%d-%y", "MM-DD-YY");
            translatorFromDateLib.Add("%b-%d-%y", "MMM-DD-YY");

            translatorFromDateLib.Add("%m/%w/%Y", "MM/DDD/YYYY");
            translatorFromDateLib.Add("%b/%w/%Y", "MMM/DDD/YYYY");
            translatorFromDateLib.Add("%m/%w/%y", "MM/DDD/YY");
            translatorFromDateLib.Add("%b/%w/%y", "MMM/DDD/YY");
            translatorFromDateLib.Add("%m-%w-%y", "MM-DDD-YY");
            translatorFromDateLib.Add("%b-%w-%y", "MMM-DDD-YY");

            translatorFromDateLib.Add("%m/%W/%Y", "MM/DDDD/YYYY");
            translatorFromDateLib.Add("%b/%W/%Y", "MMM/DDDD/YYYY");
            translatorFromDateLib.Add("%m/%W/%y", "MM/DDDD/YY");
            translatorFromDateLib.Add("%b/%W/%y", "MMM/DDDD/YY");
            translatorFromDateLib.Add("%m-%W-%y", "MM-DDDD-YY");
            translatorFromDateLib.Add("%b-%W-%y", "MMM-DDDD-YY");

            translatorFromDateLib.Add("%Y/%m/%d", "YYYY/MM/DD");
            translatorFromDateLib.Add("%Y/%b/%d", "YYYY/MMM/DD");
            translatorFromDateLib.Add("%y/%m/%d", "YY/MM/DD");
            translatorFromDateLib.Add("%y/%b/%d", "YY/MMM/DD");
            translatorFromDateLib.Add("%y-%m-%d", "YY-MM-DD");
            translatorFromDateLib.Add("%y-%b-%d", "YY-MMM-DD");

            translatorFromDateLib.Add("%Y/%m/%w", "YYYY/MM/DDD");
            translatorFromDateLib.Add("%Y/%b/%w", "YYYY/MMM/DDD");
            translatorFromDateLib.Add("%y/%m/%w", "YY/MM/DDD");
            translatorFromDateLib.Add("%y/%b/%w", "YY/MMM/DDD");
            translatorFromDateLib.Add("%y-%m-%w", "YY-MM-DDD");
            translatorFromDateLib.Add("%y-%b-%w", "YY-MMM-DDD");

            translatorFromDateLib.Add("%Y/%m/%W", "YYYY/MM/DDDD");
            translatorFromDateLib.Add("%Y/%b/%W", "YYYY/MMM/DDDD");
            translatorFromDateLib.Add("%y/%m/%W", "YY/MM/DDDD");
            translatorFromDateLib.Add("%y/%b/%W", "YY/MMM/DDDD");
            translatorFromDateLib.Add("%y-%m-%W", "YY-MM-DDDD");
            translatorFromDateLib.Add("%y-%b-%W", "YY-MMM-DDDD");

            translatorFromDateLib.Add("%H:%M:%S", "hh:mm:ss");
            translatorFromDateLib.Add("%H:%M", "hh:mm");
            translatorFromDateLib.Add("%H", "hh");
            translatorFromDateLib.Add("%M", "mm");
            translatorFromDateLib.Add("%S", "ss");
        }

        public Date()
            : base(null, 0)
        {
            obj = new TextWrapper();

        }
    }
}
