/*
 * Wraps an icon element of a Jasmine image file, keeping the icon path and size as strings for
 * binding and mirroring them into an IconWrapper held in the shared obj field. Setters push values
 * into that wrapper and call Render, which checks page bounds and hands base.Render a greyscale
 * temporary bitmap in place of the user's file. AddIgObj and CreateXmlNode also convert the source
 * to greyscale before loading it into an ImageFile, and the _enableRender flag keeps renders from
 * running while paths or fields are being swapped. Two XML writers give a flat parameter list of
 * the element's settings, each with its own way of writing the image path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Windows.Media.Imaging;
using System.Windows.Media;
// Jasmine & CoreNet References
using JasmineWrapper;
using JasmineWrapper.ImageGen;
using CoreNet.Common;
using CoreNet.ImageGen.Screen;

namespace CoreNet.ImageGen
{
    public class Image : imagesBase, IImage, IimagesBase
    {
        /// <summary>
        /// Text form of the icon width as last set, kept even when it does not parse; the wrapper's
        /// width changes only for parseable values.
        /// </summary>
        private string _image_Width;
        private string _image_Height;
        public BitmapImage image;
        public double image_y_scale;
        public double image_x_scale;
        public bool deleteImage;
        public bool _copy;
        private string _type;

        public string image_Path
        {
            // The path is not kept in a field of this class; it is the wrapper's icon bytes read
            // back as ASCII.
            get { return Encoding.ASCII.GetString(((IconWrapper)obj).icon); }
            set
            {
                ((IconWrapper)obj).icon = Encoding.ASCII.GetBytes(value);
                this.NotifyPropertyChanged("image_Path");
                // Each change of path renders again unless _enableRender is false, in which case
                // Render returns at once.
                Render();
            }
        }

        public string image_Width
        {
            get { return this._image_Width; }
            set { 
                this._image_Width = value;
                // The new text is stored and announced before parsing, so "abc" shows in the
                // binding while the wrapper keeps its old width and nothing is rendered.
                NotifyPropertyChanged("image_Width");
                double width;
                if (!double.TryParse(value, out width))
                    return;
                ((IconWrapper)this.obj).width = width;
                this.Render();
            }
        }

        public string image_Height
        {
            get { return this._image_Height; }
            set
            {
                this._image_Height = value;
                // Same rule as the width: only a value that parses reaches the wrapper and
                // triggers Render.
                NotifyPropertyChanged("image_Height");
                double height;
                if (!double.TryParse(value, out height))
                    return;
                ((IconWrapper)this.obj).height = height;
                this.Render();
            }
        }

        public string type
        {
            get { return _type; }
            set { _type = value; }
        }
        public static ObservableDictionary<string, string> Icons { get { return _icons; } }
        private static ObservableDictionary<string, string> _icons = new ObservableDictionary<string, string>();

        public override System.Xml.Linq.XElement CreateXmlNode(ImageFile ig = null)
        {	
            String filename = Path.GetFileNameWithoutExtension(image_Path);
            // Three cases by ImageFile state: a file on disk whose name is not yet cached gets
            // converted and loaded; a name already cached is reloaded from that cached copy, even
            // if the file is gone; otherwise no resource is loaded.
            if (ig != null && File.Exists(image_Path) && !ig.Icons.ContainsKey(filename))
            {
                // gray scale convert too
                this.ConvertBmpPathtoGrey(image_Path, "tmp.bmp");
                if (ig.LoadResource(IMAGE_FILE_RESOURCE.IMAGE_RESOURCE_ICON, 0, filename, "tmp.bmp") != JasmineWrapper.RESULT.Success)
                {
                    File.Delete("tmp.bmp");
                    return null;
                }
                File.Delete("tmp.bmp");
                JasmineWrapper.Image img;
                byte res;
                if (ig.GetIcon(filename, out img, out res) != JasmineWrapper.RESULT.Success)
                {
                    return null;
                }
                // Caches the icon under its extension-less name, so a later image with the same
                // name takes the else branch and reuses this copy.
                ig.Icons[filename] = img;
            }
            else if (ig != null && ig.Icons.ContainsKey(filename))
            {
                // Saves the cached icon to a temporary file so it can be loaded again as a
                // resource of this ImageFile.
                ig.Icons[filename].Save(Encoding.ASCII.GetBytes("tmp.img"));
                if (ig.LoadResource(IMAGE_FILE_RESOURCE.IMAGE_RESOURCE_ICON, 0, filename, "tmp.img") != JasmineWrapper.RESULT.Success)
                {
                    File.Delete("tmp.img");
                    return null;
                }
                File.Delete("tmp.img");
            }
            // The path is replaced by the bare name before serializing, e.g. "C:\pics\logo.bmp"
            // becomes "logo"; because the setter renders, File.Exists then fails on that name and
            // the greyscale swap in Render is skipped.
            this.image_Path = filename;
            return base.CreateXmlNode(ig);
        }
        public override void LoadNode(System.Xml.Linq.XElement element, ImageFile ig = null)
        {
            base.LoadNode(element, ig);
        }
        /// <summary>
        /// Updates the Icon Width and Height on Object Load
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override JasmineWrapper.RESULT LoadIgObj(byte[] data)
        {
            JasmineWrapper.RESULT result = base.LoadIgObj(data);
            if (result != JasmineWrapper.RESULT.Success)
                return result;
            // Writes the backing fields directly, so no change notification or Render follows the
            // load; sizes are rounded to four places, e.g. 1.234567 becomes "1.2346".
            this._image_Height = Math.Round(((IconWrapper)obj).height, 4).ToString();
            this._image_Width = Math.Round(((IconWrapper)obj).width, 4).ToString();
            this.error = null;
            return JasmineWrapper.RESULT.Success;
        }
        /// <summary>
        /// Converts the image to greyscale and adds it to the image file
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public override RESULT AddIgObj(ImageFile file)
        {
            string filename = Path.GetFileNameWithoutExtension(image_Path);
            // gray scale convert 
            if (!System.IO.Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + "images\\"))
                System.IO.Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "images\\");
            // The greyscale copy goes to an images folder under the application base directory,
            // named after the source file with "-cpy.bmp", e.g. logo.png gives
            // images\logo-cpy.bmp.
            string tmpPath = AppDomain.CurrentDomain.BaseDirectory + "images\\" + filename + "-cpy.bmp";
            ConvertBmpPathtoGrey(image_Path, tmpPath);
            string originalPath = image_Path;
            // Render is switched off before the path is swapped, so pointing image_Path at the
            // temporary copy, and back again, does not trigger a render.
            this._enableRender = false;
            image_Path = tmpPath;


            // The base class reads the icon through image_Path, so at this point it sees the
            // greyscale copy rather than the user's file.
            JasmineWrapper.RESULT r = base.AddIgObj(file);
            // remove tmp file
            File.Delete(tmpPath);
            // Forces a full collection and waits for finalizers after the temporary file is
            // deleted and before the original path is restored.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            image_Path = originalPath;
            // Rendering is enabled again without a render call, so the view is not refreshed by
            // this method.
            this._enableRender = true;
            return r;
        }
        /// <summary>
        /// Renders the IG object to image, and updates the core rendering object
        /// .
        /// </summary>
       public override void Render()
        {
            if (!_enableRender)
                return;
            // update bounding
            double width = 0;
            double height = 0;
            // A failed parse leaves the value at 0, so bounds are checked against the position
            // alone.
            double.TryParse(this.image_Width, out width);
            double.TryParse(this.image_Height, out height);
            // An element whose right or bottom edge lands exactly on the page edge still fits.
            // Unparsable width or height counts as 0 here, so only the position is tested.
            if (this.obj.x + width > Ig.WidthInches)
            { error = "Object Width Out of Bound"; return; }
            // Example: y of 10.5 with a height of 0.6 on an 11-inch page gives 11.1, which exceeds
            // 11, so the error is set and nothing is drawn.
            if (this.obj.y + height > Ig.HeightInches)
            { error = "Object Height Out of Bound"; return; }
            error = null;
            // Keeps the real path so it can be put back in the wrapper after the base render has
            // used the temporary one.
            string iconPath = image_Path;
            // this is a workaround to load the icon at the right size after load

            if (image_Path != null && File.Exists(image_Path) && Path.GetExtension(image_Path) != ".raw")
            {
                BitmapImage tmpImage = new BitmapImage(new Uri(image_Path));
                // The file is re-encoded as 8-bit grey into tmp.bmp in the working directory, and
                // the wrapper points there only for the base render.
                this.SaveBitmapImage(tmpImage, "tmp.bmp");
                ((IconWrapper)obj).icon = Encoding.ASCII.GetBytes("tmp.bmp");
            }

            // If base.Render throws, the next line does not run and the wrapper keeps pointing at
            // tmp.bmp.
            base.Render();
            ((IconWrapper)obj).icon = Encoding.ASCII.GetBytes(iconPath);
        }

        public Image(bool render = true, ImageFile igFile = null, double Scale = 0) : base(igFile,Scale)
        {
            this.scale = Scale;
            // Rendering stays off while defaults are set, so the setters below do not each trigger
            // a render on a half-built object.
            this._enableRender = false;
            this.obj = new IconWrapper();
            this.background = 0x00;
            // "0.0" parses, so the wrapper's width and height are set to 0 as well.
            this.image_Width = "0.0";
            this.image_Height = "0.0";
            this.image_Path = "";
            this.Edit = new IconControl();
            this.Edit.DataContext = this;
            this.color = 0xff;
            // Builds one byte map per entry of ColorMapping, each taking a full byte at the next
            // 8-bit offset: entry 0 shifts by 0, entry 1 by 8, entry 2 by 16.
            colormap = new JasmineWrapper.Color2ByteMap[this.ColorMapping.Count];
            for (int i = 0; i < this.ColorMapping.Count; i++)
            {
                colormap[i] = new Color2ByteMap();
                colormap[i].Color = this.ColorMapping[i].Color;
                // The byte cast keeps only the low 8 bits, so index 32 gives 8 * 32 = 256, which
                // becomes a shift of 0.
                colormap[i].shift = (byte)(8 * i);
                colormap[i].mask = 0xFF;
            }
            this._enableRender = true;
            // With render false the object is fully built but not drawn until a later Render call
            // or setter.
            if (render)
                this.Render();
        }

        /// <summary>
        /// This functions is used to get xml serialized string of image object type.
        /// This only supports image source in .bmp format
        /// Creates a XMLNode Object.
        /// </summary>
        /// <param name="WithLocation">This boolean Variable controls the serialization of x and y position.</param>
        /// <returns></returns>
        public string getXMLString(bool WithLocation = false)
        {
        StringBuilder sb = new StringBuilder();
        try
        {
            // The writer emits no declaration and leaves the StringBuilder usable after it is
            // disposed.
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.OmitXmlDeclaration = true;
            settings.ConformanceLevel = System.Xml.ConformanceLevel.Document;
            settings.CloseOutput = false;

            using (XmlWriter writer = XmlWriter.Create(sb, settings))
            {
                writer.WriteStartDocument();

                // Produces a single Image element whose settings are separate parameter children,
                // each holding one attribute.
                writer.WriteStartElement("Image");

                writer.WriteStartElement("parameter");
                writer.WriteAttributeString("type", this.type);
                writer.WriteEndElement();

                writer.WriteStartElement("parameter");
                writer.WriteAttributeString("x_Width", this.x_Width.ToString());
                writer.WriteEndElement();

                writer.WriteStartElement("parameter");
                writer.WriteAttributeString("y_Height", this.y_Height.ToString());
                writer.WriteEndElement();

                writer.WriteStartElement("parameter");
                // Without WithLocation both positions are written as "0", so the text describes
                // the image but not where it sits.
                writer.WriteAttributeString("x_Position", ((WithLocation) ? x_Position.ToString() : "0"));
                writer.WriteEndElement();

                writer.WriteStartElement("parameter");
                writer.WriteAttributeString("y_Position", ((WithLocation) ? y_Position.ToString() : "0"));
                writer.WriteEndElement();

                writer.WriteStartElement("parameter");
                writer.WriteAttributeString("Rotation", this.Rotation.ToString());
                writer.WriteEndElement();

                writer.WriteStartElement("parameter");
                // Everything up to the adi folder is replaced by ".", so "/adi/images/a.bmp" and
                // "E:\adi\images\a.bmp" are written as "./images/a.bmp" and ".\images\a.bmp". The
                // object's own path is left as it is.
                int adi = Math.Max(image_Path.IndexOf("/adi/images/"), image_Path.IndexOf("\\adi\\images\\"));
                if (adi >= 0)
                {
                    writer.WriteAttributeString("image_Path", "." + image_Path.Substring(adi + 4));
                }
                else
                    writer.WriteAttributeString("image_Path", image_Path);

                writer.WriteEndElement();

                writer.WriteEndDocument();
            }
        }
        catch (Exception e)
        {
            Console.WriteLine("Failed to translate an object into XML string.\r\nException: \r\n" + e.ToString());
            // Any exception while writing is logged to the console and gives an empty string
            // instead of XML.
            return "";
        }

        // to translate the special character which are invalid for XML document
        sb.Replace("&amp;", "&");
        sb.Replace("&lt;", "<");
        sb.Replace("&gt;", ">");
        sb.Replace("&quot;", "\"");
        sb.Replace("&apos;", "'");
        return sb.ToString();
    }
    /// <summary>
    /// Correctly Generate Path for the Image Source File
    /// </summary>
    /// <param name="writer"></param>
    /// <returns></returns>
    public bool getXMLString_StringBuilder(XmlWriter writer, double scale)
    {
        // Writes into the caller's writer without starting or ending a document, so the caller
        // owns the surrounding structure.
        try
        {
            writer.WriteStartElement("Image");

            writer.WriteStartElement("parameter");
            // The scale field is a percentage: an x_Width of 2 with image_x_scale 50 gives 1; a
            // scale left at 0 writes 0.
            writer.WriteAttributeString("image_Width", (this.x_Width * (image_x_scale / 100)).ToString());
            writer.WriteEndElement();

            writer.WriteStartElement("parameter");
            writer.WriteAttributeString("image_Height", (this.y_Height * (image_y_scale / 100)).ToString());
            writer.WriteEndElement();

            writer.WriteStartElement("parameter");
            writer.WriteAttributeString("type", this.type);	
            writer.WriteEndElement();

            writer.WriteStartElement("parameter");
            writer.WriteAttributeString("x_Position", x_Position.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement("parameter");
            writer.WriteAttributeString("y_Position", y_Position.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement("parameter");
            writer.WriteAttributeString("Rotation", this.Rotation.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement("parameter");
            // Only backslashes split the path, so "C:\adi\images\a.bmp" becomes
            // "/adi/images/a.bmp", while "/x/a.bmp" becomes "/adi/images//x/a.bmp".
            writer.WriteAttributeString("image_Path", "/adi" + ("/images/" + image_Path.Split('\\').Last()).Replace("\\", "/"));
            writer.WriteEndElement();

            writer.WriteEndElement();
        }
        catch (Exception e)
        {
            Console.WriteLine("Failed add to add elements to XmlWriter in getXMLString_StringBuilder.\r\nException: \r\n" + e.ToString());
            // On failure an Image element may already be open in the caller's writer when false is
            // returned.
            return false;
        }
        return true;
    }

        //Does Not move file to Local Folder
        private void CopyFile(string sourcePath, string destinationPath)
        {
            // File.Copy without the overwrite flag throws if the destination already exists.
            File.Copy(sourcePath, destinationPath);
        }

        public Image ShallowCopy()
        {
            // MemberwiseClone copies references, so the copy shares the wrapper, edit control and
            // colormap array with this object.
            return (Image)this.MemberwiseClone();
        }

        private bool moveFileToLocalFolder(ref BitmapImage tmpImage, ref String filePath, ref bool _copy)
        {
            try
            {
                // This IF statement check whether source file and the destination files are the same ?
                // If Yes --> we do not conduct any action, If No -->we move the source file to the destinations folder
                if (tmpImage.UriSource.LocalPath == AppDomain.CurrentDomain.BaseDirectory + "images\\" + tmpImage.UriSource.LocalPath.Split('/', '\\').Last() && _copy == false)
                    return true;
                // Turn Copy Flag off
                _copy = false;
                // Default Name of Copy File
                String new_Name_File = tmpImage.UriSource.LocalPath;
                // This Statement checks for the existence of the File in the Local Folder
                // if Yes -> we create a copy of the couneterpart file with different name
                if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + "images\\" + tmpImage.UriSource.LocalPath.Split('/', '\\').Last().Split('.').First() + ".bmp"))
                {
                    int counter = 0;
                    // Takes the first unused counter starting at 0: if photo_0.bmp and photo_1.bmp
                    // exist, the copy becomes photo_2.bmp.
                    while (File.Exists(AppDomain.CurrentDomain.BaseDirectory + "images\\" + tmpImage.UriSource.LocalPath.Split('/', '\\').Last().Split('.').First() + "_" + counter + ".bmp"))
                    {
                        counter++;
                    }
                    // The copy is always 8-bit grey, whatever the source format.
                    SaveBitmapImage(tmpImage, AppDomain.CurrentDomain.BaseDirectory + "images\\" + tmpImage.UriSource.LocalPath.Split('/', '\\').Last().Split('.').First() + "_" + counter + ".bmp");
                    new_Name_File = AppDomain.CurrentDomain.BaseDirectory + "images\\" + tmpImage.UriSource.LocalPath.Split('/', '\\').Last().Split('.').First() + "_" + counter + ".bmp";
                    // All this code is just to disable locking of the file by the BitMapImage
                    using (FileStream stream = new FileStream(new_Name_File, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        tmpImage.CacheOption = BitmapCacheOption.OnLoad;
                        tmpImage.StreamSource = stream;
                    }
                    // Replaces the caller's image with one read from the new file; OnLoad caching
                    // reads it fully at EndInit so the file is not held open, and IgnoreImageCache
                    // avoids reusing an earlier decode of the same path.
                    tmpImage = new BitmapImage();
                    tmpImage.BeginInit();
                    tmpImage.UriSource = new Uri(new_Name_File);
                    tmpImage.CacheOption = BitmapCacheOption.OnLoad;
                    tmpImage.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                    tmpImage.EndInit();
                    // The caller's path is updated only after the new image has loaded.
                    filePath = new_Name_File;
                }
                // if No -> we just save it with the same name
                else
                {
                    // With no clash the copy keeps the stem name, overwriting nothing since the
                    // exists check above was false.
                    SaveBitmapImage(tmpImage, AppDomain.CurrentDomain.BaseDirectory + "images\\" + tmpImage.UriSource.LocalPath.Split('/', '\\').Last().Split('.').First() + ".bmp");
                    new_Name_File = AppDomain.CurrentDomain.BaseDirectory + "images\\" + tmpImage.UriSource.LocalPath.Split('/', '\\').Last().Split('.').First() + ".bmp";
                    tmpImage = new BitmapImage();
                    tmpImage.BeginInit();
                    tmpImage.UriSource = new Uri(new_Name_File);
                    tmpImage.CacheOption = BitmapCacheOption.OnLoad;
                    tmpImage.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                    tmpImage.EndInit();
                    filePath = new_Name_File;
                }
                
            }
            catch (Exception e)
            {
                // Any error, including a failed save or load, is logged and reported as false;
                // filePath is left as it was if the failure came before it was assigned.
                Console.WriteLine("moveFileToLocalFolder have thrown excption :\r\n" + e.ToString());
                return false;
            }
            return true;
        }

        public void SaveBitmapImage(BitmapImage image, string filePath)
        {
            // Converts to 8-bit greyscale with a 256-step grey palette; FileMode.Create overwrites
            // any file already at filePath.
            var bitmap = new FormatConvertedBitmap(image, PixelFormats.Gray8, BitmapPalettes.Gray256, 0);
            var myEncoder = new BmpBitmapEncoder();
            myEncoder.Frames.Add(BitmapFrame.Create(bitmap));
            using (var fileStream = new FileStream(filePath, FileMode.Create))
            {
                myEncoder.Save(fileStream);
            }
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }
        /// <summary>
        /// Convert BMP to BMP in greyscale
        /// </summary>
        /// <param name="src"> The source of bitmap</param>
        /// <param name="dst">The destination of bitmap</param>
        private void ConvertBmpPathtoGrey(string src, string dst)
        {
            BitmapImage b = new BitmapImage();
            b.BeginInit();
            // OnLoad caching decodes the whole source at EndInit, so the source file is not held
            // open once the method returns.
            b.CacheOption = BitmapCacheOption.OnLoad;
            b.UriSource = new Uri(src);
            b.EndInit();
            // Unlike SaveBitmapImage this writes an indexed 8-bit image that uses the grey
            // palette, not a Gray8 pixel format.
            System.Windows.Media.Imaging.FormatConvertedBitmap grayBmp = new FormatConvertedBitmap(b, System.Windows.Media.PixelFormats.Indexed8, System.Windows.Media.Imaging.BitmapPalettes.Gray256, 0);
            var encoder = new BmpBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(grayBmp));
            using (var fs = new FileStream(dst, FileMode.Create))
            {
                encoder.Save(fs);
            }
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        public override object Clone()
        {
            // The constructor renders once with default values before the copied settings are
            // applied.
            Image returnValue = new Image(true, this.Ig, this.scale);
            returnValue._enableRender = false;
            // A fresh wrapper keeps the copy from sharing native state with this object; the
            // setters below write into it without rendering.
            returnValue.obj = new IconWrapper();
            returnValue.obj.background = this.obj.background;
            returnValue.obj.color = this.obj.color;
            returnValue.obj.res = this.obj.res;
            returnValue.color = color;
            returnValue.x_Position = this.x_Position;
            returnValue.y_Position = this.y_Position;
            returnValue.image_Path = this.image_Path;
            returnValue.type = this.type;
            returnValue.image_Width = image_Width;
            returnValue.image_Height = image_Height;
            int count = 0;
            // Grows the clone's ColorMapping until it has at least as many entries as this
            // colormap, so the indexed writes below stay in range.
            if (returnValue.ColorMapping.Count() < colormap.Count())
            {
                count = colormap.Count() - returnValue.ColorMapping.Count();
                for (int i = 0; i < count; i++)
                {
                    returnValue.ColorMapping.Add(new ColorMap());
                }
            }
            for (int i = 0; i < colormap.Count(); i++)
            {
                // Each entry is a new ColorMap object with the color and intensity copied, not a
                // shared reference.
                returnValue.ColorMapping[i] = new ColorMap();
                returnValue.ColorMapping[i].Color = this.ColorMapping[i].Color;
                returnValue.ColorMapping[i].Intensity = this.ColorMapping[i].Intensity;
            }
            returnValue.colormap = new Color2ByteMap[colormap.Count()];
            for (int i = 0; i < colormap.Count(); i++)
            {
                returnValue.colormap[i] = new Color2ByteMap();
                returnValue.colormap[i].Color = this.colormap[i].Color;
                // Shifts are rebuilt by position in the same way as the constructor, rather than
                // copied from this object's maps.
                returnValue.colormap[i].shift = (byte)(8 * i);
                returnValue.colormap[i].mask = 0xFF;
            }
            returnValue._enableRender = true;
            // One render with all copied values in place, now that rendering is enabled again.
            returnValue.Render();
            return returnValue;
        }
    }
}
