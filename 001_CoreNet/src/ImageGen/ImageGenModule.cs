using CoreNet.Common;
using CoreNet.ImageGen.Screen;
using JasmineWrapper;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using System.Windows.Media.Imaging;

namespace CoreNet.ImageGen
{
    public class ImageGenModule : Common.Module, IImageGenModule
    {
        private JasmineWrapper.ImageGenWrapper imager = JasmineWrapper.ImageGenWrapper.Instance;

        public string MessagePath
        {
            get
            {
                return _messagePath;
            }
            set
            {
                _messagePath = value;
                OnPropertyChanged("MessagePath");
            }
        }
 
        /// <summary>
        /// Keys are display font names; values are file extensions without the dot.
        /// </summary>
        public static Hashtable UsedToFindFontExtensions = new Hashtable(); // font name to font file extension
        public JasmineWrapper.Image Message
        {
            get
            {
                return _message;
            }
            set
            {
                _message = value;
                OnPropertyChanged("Message");
            }
        }

        CoreNet.ImageGen.Screen.ImageGenUserControl _userControl = new CoreNet.ImageGen.Screen.ImageGenUserControl();
        private JasmineWrapper.Image _message;

        public int NumberOfPrintZones
        {
            get
            {
                return _numberOfPrintZones;
            }

            set
            {
                // The value is only assigned when it changes, and no property-changed notification
                // is raised.
                if (value != _numberOfPrintZones)
                {
                    _numberOfPrintZones = value;
                }
            }
        }
                                                      
        public ItemsChangeObservableCollection<ImageFile> imgObjs { get; private set; }

        private static ImageGenModule _instance = null;

        public enum SupportedTypeOfImages { BarCode1D = 0, BarCode2D = 1, Counter = 2, Date = 3, Image = 4, Text = 5, shiftCode = 6 };

        private string _messagePath = "";

        private int _numberOfPrintZones;

        //Available Fonts
        public enum FontTypes { arial = 1, dejavusans = 2, dejavuserif = 3, times = 4, vera = 5, veramono = 6, verase = 7 };
        /// <summary>
        /// This table and fontTypesToFileNames are inverses of each other; an entry added to one
        /// needs its mirror in the other.
        /// </summary>
        public static Hashtable fileNamesToFontTypes = new Hashtable(); // font file name to font name
        public static Hashtable fontTypesToFileNames = new Hashtable(); // font name to font file name

        //Parameter of an image element with its type
        public struct params_t
        {
            public Type type;
            public object value;

            /// <summary>
            /// Each value is copied through its own ShallowCopy. For VDP, or any type not listed
            /// here, value is left null.
            /// </summary>
            public params_t ShallowCopy()
            {
                params_t copy = default(params_t);
                copy.type = type;
                switch (type)
                {
                    case Type.Barcode:
                        copy.value = ((Barcode)value).ShallowCopy();
                        break;
                    case Type.Date:
                        copy.value = ((Date)value).ShallowCopy();
                        break;
                    case Type.Image:
                        copy.value = ((Image)value).ShallowCopy();
                        break;
                    case Type.Text:
                        copy.value = ((Text)value).ShallowCopy();
                        break;
                    case Type.Counter:
                        copy.value = ((Counter)value).ShallowCopy();
                        break;
                    case Type.ShiftCode:
                        copy.value = ((ShiftCode)value).ShallowCopy();
                        break;
                }
                return copy;
            }

            public enum Type { Barcode = 0, Date = 1, Image = 2, Text = 3, Counter = 4, VDP = 5, ShiftCode = 6 };
        }


        //Constructor to instantiate imageGenModule
        public ImageGenModule()
        {
            _name = "ImageGen";
            Control = new CoreNet.ImageGen.Screen.ImageGenUserControl();
            Control.DataContext = this;
            imgObjs = new ItemsChangeObservableCollection<ImageFile>();
        }	

        //instance for image-gen module
        public static ImageGenModule GetInstance()
        {
            if (_instance == null)
            {
                _instance = new ImageGenModule();
            }

            return _instance;
        }


        public override void Dispose()
        {
            // This only clears the singleton, so the next GetInstance builds a new module. It does
            // not shut down the imager.
            _instance = null;
        }

        //Init image-gen module
        public override RESULT Init()
        {
            // The native imager is initialised first; if that fails, base.Init is never called and
            // the imager's result is returned.
            RESULT result = imager.Init();

            if (result != RESULT.OK)
            {
               
                return result;
            }

            return base.Init();
        }


        public override bool Shutdown()
        {
            // If the native shutdown fails, base.Shutdown is skipped and false is returned.
            if (!imager.Shutdown())
            {
                return false;
            }
            return base.Shutdown();
        }


        //Method used for setting the printZone_ resolution
        //This method will be used when the UI is building an ImageFile
        //to setting the render resolution, the user won't have to pass in x and y dimensions
        public void SetRenderResolution(int x_dpi, int y_dpi)
        {
            // These values apply to files built afterwards; RenderFile takes its own dpi values
            // instead.
            imagesBase.y_dpi = y_dpi;
            imagesBase.x_dpi = x_dpi;
        }
     
        //Renders an image file to a bitmap
        public BitmapSource RenderFile(ImageFile file, int x_dpi, int y_dpi)
        {
            // The file is serialised to a buffer first and then rendered at the given dpi.
            return Helpers.LoadImage(imager.RenderFileFromBuffer(file.CreateFile(), x_dpi, y_dpi));
        }

        //Loads a file from a path
        public JasmineWrapper.RESULT LoadFile(string path)
        {
            // Encoding.ASCII turns any non-ASCII character into '?', so paths with such characters
            // reach the native side changed.
            return imager.LoadFile(Encoding.ASCII.GetBytes(path));
        }

        //Gets the xml string
        public string GetXml()
        {
            byte[] xml;

            // On failure an empty string is returned, so callers cannot tell it apart from an
            // empty XML document.
            if (imager.GetXml(out xml) != RESULT.OK)
            {
                return "";
            }

            return Encoding.UTF8.GetString(xml);
        }

        //Clear the resources
        public void ClearResources()
        {
            imager.ClearResources();
        }

        //Add font to resources
        public RESULT AddFont(string name, string filepath)
        {
            // Both the name and the path go through ASCII, so non-ASCII characters are replaced by
            // '?'.
            return imager.AddFont(Encoding.ASCII.GetBytes(name), Encoding.ASCII.GetBytes(filepath));
        }

        //Add xml to resources
        public RESULT AddXml(string xml)
        {
            // UTF-8, the encoding GetXml reads back, so non-ASCII text survives.
            return imager.AddXml(Encoding.UTF8.GetBytes(xml));
        }

        //Creates the file
        public byte[] CreateFile()
        {
            byte[] file;

            // Returns null when the native call fails.
            if (imager.CreateFile(out file) != RESULT.OK)
            {
                return null;
            }

            return file;
        }

        //Create swath of the file
        public byte[] CreateSwath(int yStart, int yEnd)
        {
            byte[] swath;

            // Returns null when the native call fails. yStart and yEnd are passed to the native
            // generator unchanged.
            if (imager.CreateSwath(yStart, yEnd, out swath) != RESULT.OK)
            {
                return null;
            }

            return swath;
        }
        public bool configureImageGenModuleWithINI(String filePath)
        {
            unsafe
            {
                // fixed pins the ASCII bytes so the native call gets a pointer that stays valid
                // until the call returns. The closing NUL ends the C string.
                fixed (byte* filePath2 = Encoding.ASCII.GetBytes(filePath + "\0"))
                {

                  return imager.LoadAndConfigureResources(ImageGenWrapper.IMAGE_GEN_RESOURCE.IMAGE_GEN_INFO_FROM_INI_FILE, (sbyte*)filePath2);
                }
            }           
        }
        /*			Begin helper functions
                    Helper functions populates Hashtables with font names to file names
                        fontTypesToFileNames: font names goes to file names
                        fileNamesToFontTypes: file names goes to font names
        */
        #region HelperMethods
        //populates UsedToFindFontExtensions class level Hashtable with font name to extensions of font name
        public static void populateUsedToFindFontExtensionsLib()
        {
            // Hashtable.Add throws on a duplicate key, so each populate method can run only once
            // per process unless its table is cleared first.
            UsedToFindFontExtensions.Add("Batang", "ttc");
            UsedToFindFontExtensions.Add("Cambria", "ttc");
            UsedToFindFontExtensions.Add("Gulim", "ttc");
            UsedToFindFontExtensions.Add("MingLiU", "ttc");
            UsedToFindFontExtensions.Add("MingLiU-ExtB", "ttc");
            UsedToFindFontExtensions.Add("MS Gothic", "ttc");
            UsedToFindFontExtensions.Add("MS Mincho", "ttc");
            UsedToFindFontExtensions.Add("SimSun", "ttc");
            UsedToFindFontExtensions.Add("TeamViewer11", "otf");
        }
        // populates fontTypesToFileNames class level HashTable to contain the fonttypes and file names
        public static void populateFontTypesToFileNamesLib()
        {
            fontTypesToFileNames.Add("Arial", "arial");
            fontTypesToFileNames.Add("DejaVu Sans", "dejavusans");
            fontTypesToFileNames.Add("DejaVu Serif", "dejavuserif");
            fontTypesToFileNames.Add("Times New Roman", "times");
            fontTypesToFileNames.Add("Bitstream Vera Sans", "vera");
            fontTypesToFileNames.Add("Bitstream Vera Sans Mono", "veramono");
            fontTypesToFileNames.Add("Bitstream Vera Serif", "verase");
            return;
        }
        // populates fileNamesToFontTypes class level HashTable to contain the file names and fonttypes
        public static void populateFileNamesToFontTypesLib()
        {
            fileNamesToFontTypes.Add("arial", "Arial");
            fileNamesToFontTypes.Add("dejavusans", "DejaVu Sans");
            fileNamesToFontTypes.Add("dejavuserif", "DejaVu Serif");
            fileNamesToFontTypes.Add("times", "Times New Roman");
            fileNamesToFontTypes.Add("vera", "Bitstream Vera Sans");
            fileNamesToFontTypes.Add("veramono", "Bitstream Vera Sans Mono");
            fileNamesToFontTypes.Add("verase", "Bitstream Vera Serif");
            return;
        }
        //gets all the fonts from FontTypesToFileNames
        public ObservableCollection<string> getAllFonts()
        {
            ObservableCollection<String> returnFonts = new ObservableCollection<string>();
            // Hashtable keys come back in no defined order, so the font list order is not
            // guaranteed.
            foreach (String type in fontTypesToFileNames.Keys)
            {
                returnFonts.Add(type);
            }
            return returnFonts;
        }
        //loads an image chosen in a dialog on the local machine, or from an image parameter
        private BitmapImage addImage(out String imagePath, Object value ,out int error, out double scale, double maxHeight)
        {
            
            imagePath = "";
            // error stays -1 if loading throws or the dialog returns neither OK nor Cancel. A null
            // return with error 0 means the user cancelled.
            error = -1;
            scale = 1.0;
            try
            {
                // The value's runtime type is compared by its full name string. Only a
                // CoreNet.ImageGen.Image uses its stored path; null or any other object opens the
                // file dialog.
                if (value == null || value.GetType().ToString() != "CoreNet.ImageGen.Image")
                {
                    var dialog = new System.Windows.Forms.OpenFileDialog
                    {
                        Filter = "Image Files(*.jpg; *.jpeg; *.gif; *.bmp)|*.jpg; *.jpeg; *.gif; *.bmp"
                    };
                    System.Windows.Forms.DialogResult result = System.Windows.Forms.DialogResult.None;
                    result = dialog.ShowDialog();

                    if (result == System.Windows.Forms.DialogResult.OK)
                    {
                        var uri = new Uri(dialog.FileName);
                        var load = new System.Windows.Media.Imaging.BitmapImage();
                        load.BeginInit();
                        load.UriSource = uri;
                        // OnLoad reads the whole file during EndInit, so the file is not kept open
                        // afterwards. IgnoreImageCache makes WPF decode the file again rather than
                        // reuse a cached image for the same URI.
                        load.CacheOption = BitmapCacheOption.OnLoad;
                        load.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                        load.EndInit();

                        // PixelHeight / DpiY is the image height in inches. For example, 1200 px
                        // at 300 dpi is 4 in; with maxHeight 2 the scale is 2 / 4 = 0.5. Images
                        // that already fit keep a scale of 1.0.
                        if ((load.PixelHeight / load.DpiY) > maxHeight)
                        {
                            scale = maxHeight / (load.PixelHeight / load.DpiY);
                        }

                        error = 0;
                        return (load);
                    }
                    else if (result == System.Windows.Forms.DialogResult.Cancel)
                    {
                        // Cancel is reported as no error, which lets callers tell a cancelled
                        // dialog apart from a failed load.
                        error = 0;
                        return null;
                    }
                }
                else
                {
                    error = 0;
                    imagePath = ((Image)value).image_Path;

                    // Everything up to the adi folder is replaced by "."; for example,
                    // "/adi/images/logo.bmp" becomes "./images/logo.bmp". The result is then
                    // resolved against the application base directory.
                    int adi = Math.Max(imagePath.IndexOf("/adi/images/"), imagePath.IndexOf("\\adi\\images\\"));
                    if (adi >= 0)
                    {
                        imagePath = "." + imagePath.Substring(adi + 4);
                    }

                    var load = new System.Windows.Media.Imaging.BitmapImage();
                    load.BeginInit();
                    load.UriSource = new Uri((System.AppDomain.CurrentDomain.BaseDirectory) + imagePath);
                    load.CacheOption = BitmapCacheOption.OnLoad;
                    load.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                    load.EndInit();

                    if ((load.PixelHeight / load.DpiY) > maxHeight)
                    {
                        scale = maxHeight / (load.PixelHeight / load.DpiY);
                    }

                    return (load);
                }
            }
            catch (Exception)
            {
                Console.WriteLine("Failed to load Image with addImage");
            }
            return (null);
        }
        #endregion
    }
}
