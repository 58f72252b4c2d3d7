/*
 * Code-behind for a WPF label designer that holds one ImageFile at a time and lets the user create
 * one, open an .ig file, import a zipped XML label, place and drag objects, save, and export a
 * grayscale bitmap. Click handlers ask for a path with a file dialog, store it in OpenPath,
 * SavePath, BackgroundPath or BmpPath, and then execute a cached RelayCommand that calls the
 * matching private method. Objects sit in IgFile.imgObjs under int keys; each add and each non-cut
 * paste uses the largest key plus one, or 0 when the collection is empty. Mouse handlers turn
 * pointer movement into inch positions through the system DPI and Scale. Changing Scale reruns
 * UpdateIGDim, and SmartRuler recomputes the ruler and grid spacing; both depend on the DPI fields
 * that DesignerControl_Loaded fills.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.ComponentModel;
using Microsoft.Win32;
using System.IO;
using System.Windows.Media.Imaging;
using System.Xml;
using CoreNet.ImageGen;
using CoreNet.Common;
using App.Resources.Helpers;
using System.Windows.Threading;
using System.Windows.Media;
using App.Models;
using System.IO.Compression;


namespace App.Views
{
    /// <summary>
    /// Interaction logic for DesignerControl.xaml
    /// </summary>
    public partial class DesignerControl : UserControl, INotifyPropertyChanged
    {
        
        #region Member Variables

        /// <summary>
        /// Backing field for IgFile; null until NewFile, OpenFile or ConvertFile runs, and most
        /// methods below return early while it is null.
        /// </summary>
        private ImageFile _igFile;
        /// <summary>
        /// Default label width in render pixels; divided by RenderDpi it gives 750 / 300 = 2.5
        /// inches for new files and for opened files that load with width 0.
        /// </summary>
        private double _maxIgWidth = 750;
        /// <summary>
        /// Starting value only; every load or new file replaces it with HeightInches * RenderDpi,
        /// for example 0.56 * 300 = 168.
        /// </summary>
        private double _maxIgHeight = 50.5;
        /// <summary>
        /// Zoom factor where 1 means 100 percent; the wheel and the zoom buttons keep it between
        /// min and max.
        /// </summary>
        private double _scale = 1;
        /// <summary>
        /// Minor and major ruler spacing in device-independent units; SmartRuler sets both from the
        /// system DPI and the zoom.
        /// </summary>
        private double _smallStep = 4;
        private double _step = 4;
        /// <summary>
        /// Pointer position, in ObjectsList coordinates, at the last drag step; each move measures
        /// from it and then overwrites it.
        /// </summary>
        private Point Relative;
        /// <summary>
        /// True only while a drag that Image_MouseLeftButtonDown started is running; mouse-up,
        /// leaving the list or going out of bounds clears it.
        /// </summary>
        private bool isMouseCapture;

        private double _x_dpi;
        private double _y_dpi;
        /// <summary>
        /// System DPI written by DesignerControl_Loaded; it is 0 before then, so UpdateIGDim gives
        /// the label a size of 0 until the control has loaded.
        /// </summary>
        public uint _x_dpi_int;
        public uint _y_dpi_int;

        /// <summary>
        /// Display units per inch at the current zoom, system DPI times Scale; at 96 DPI and Scale
        /// 1.5 this is 144.
        /// </summary>
        private double _xScale;
        private double _yScale;

        /// <summary>
        /// Designer preview resolution exposed as RenderDpi; the two print values below are written
        /// into imagesBase when the control loads.
        /// </summary>
        private const int _renderDpi = 300;
        private const int _printXDpi = 300;
        private const int _printYDpi = 1200;

        /// <summary>
        /// PasteCount numbers copy names; PasteCountX and PasteCountY count the 0.1 inch steps that
        /// button pastes add to a position and go back to 0 when a paste wraps to the edge.
        /// </summary>
        private int  PasteCount = 0;
        private int PasteCountX = 0;
        private int PasteCountY = 0;
        /// <summary>
        /// Flipped by the snap checkbox; _MouseMove reads it to round the dragged position down to
        /// the grid.
        /// </summary>
        private bool snapToGrid = false;

        private bool _advMode;

        /// <summary>
        /// Pointer offset in display units from the dragged object's origin, set when a drag
        /// starts; snapping adds it back so the pointer keeps its place on the object.
        /// </summary>
        private double _x_Diff;
        private double _y_Diff;

        /// <summary>
        /// Origin and tile size of the background grid brush; SmartRuler, NewFile and ConvertFile
        /// compute them from the ruler widths and the zoom.
        /// </summary>
        private double _gridXStartViewPort;
        private double _gridXViewPort;
        private double _gridYStartViewPort;
        private double _gridYViewPort;

        private bool _pasteEnable;

        public GridView grid { get; set; }

        private ICommand _openCommand;
        private ICommand _convertCommand;

        private ICommand _openBackgroundCommand;

        /// <summary>
        /// Rendering module obtained in the constructor from ImageGenModule.GetInstance and used
        /// for bitmap export and render resolution.
        /// </summary>
        public IImageGenModule _imageGen { get; set; }

        // Layer0 storage of our ImageGen file
        public ImageFile IgFile
        {
            get { return _igFile; }
            set
            {
                _igFile = value;
                NotifyPropertyChanged("IgFile");
            }
        }

        public bool AdvMode { get { return _advMode; } set { _advMode = value; NotifyPropertyChanged("AdvMode"); } }

        public double X_Diff
        {
            get { return _x_Diff; }
            set
            {
                _x_Diff = value;
            }
        }

        public double Y_Diff
        {
            get { return _y_Diff; }
            set
            {
                _y_Diff = value;
            }
        }

        public double GridXStartViewPort
        {
            get { return _gridXStartViewPort; }
            set
            {
                _gridXStartViewPort = value;
                NotifyPropertyChanged("GridXStartViewPort");
            }
        }
        public double GridXViewPort
        {
            get { return _gridXViewPort; }
            set
            {
                _gridXViewPort = value;
                NotifyPropertyChanged("GridXViewPort");
            }
        }
        public double GridYStartViewPort
        {
            get { return _gridYStartViewPort; }
            set
            {
                _gridYStartViewPort = value;
                NotifyPropertyChanged("GridYStartViewPort");
            }
        }
        public double GridYViewPort
        {
            get { return _gridYViewPort; }
            set
            {
                _gridYViewPort = value;
                NotifyPropertyChanged("GridYViewPort");
            }
        }
        public double maxIgWidth
        {
            get { return _maxIgWidth; }
            set
            {
                _maxIgWidth = value;
                NotifyPropertyChanged("maxIgWidth");
            }
        }
        public double maxIgHeight
        {
            get { return _maxIgHeight; }
            set
            {
                _maxIgHeight = value;
            }
        }
        /// <summary>
        /// Each zoom change reruns UpdateIGDim so the label's pixel size follows the new factor
        /// right away.
        /// </summary>
        public double Scale
        {
            get { return _scale; }
            set
            {
                _scale = value;
                NotifyPropertyChanged("Scale");
                UpdateIGDim();
            }
        }
        public double SmallStep
        {
            get { return _smallStep; }
            set
            {
                _smallStep = value;
                NotifyPropertyChanged("SmallStep");
            }
        }
        public double Step
        {
            get { return _step; }
            set
            {
                _step = value;
                NotifyPropertyChanged("Step");
            }
        }
        public bool PasteEnable { get { return _pasteEnable; } set { _pasteEnable = value; NotifyPropertyChanged("PasteEnable"); } }

        public ObservableCollection<ImgGenObjs> ImgTypes { get; set; }

        ////New file Button command
        private ICommand _newCommand;
        /// <summary>
        /// NewCommand only opens this popup; NewCreateButton_Click creates the file and closes it.
        /// </summary>
        private bool _newPopupOpen = false;
        //New Command
        public ICommand NewCommand
        {
            get
            {
                if (_newCommand == null)
                {
                    _newCommand = new RelayCommand(param => {
                        NewPopupOpen = true;
                    });
                }
                return _newCommand;
            }
        }

        //New popup bool
        public bool NewPopupOpen
        {
            get { return _newPopupOpen; }
            set
            {
                // Returning when the value is unchanged raises no PropertyChanged for repeated
                // writes of the same value.
                if (_newPopupOpen == value) return;
                _newPopupOpen = value;
                NotifyPropertyChanged("NewPopupOpen");
            }
        }

        /// <summary>
        /// An empty clipboard is a default KeyValuePair whose Value is null; paste checks CutObject
        /// first, so a pending cut wins over a stored copy.
        /// </summary>
        public KeyValuePair<int, CoreNet.ImageGen.imagesBase> CutObject { get; set; }
        public KeyValuePair<int, CoreNet.ImageGen.imagesBase> CopyObject { get; set; }

        private string _newName = "";

        //New file Name
        public string NewName
        {
            // When no name was typed the getter builds one from the current local time, so two
            // reads a second apart can give different names.
            get { if (_newName == "") return DateTime.Now.ToString("dd_MM_yyyy - hh-mm-ss"); else return _newName; }
            set
            {
                if (_newName == value) return;
                _newName = value;
                NotifyPropertyChanged("NewName");
            }
        }


        //Save file button command
        private ICommand _saveCommand;
        private ICommand _saveAsCommand;
        private bool _savePopupOpen = false;

        /// <summary>
        /// Target path for SaveAsCommand; NewFile sets it back to null, and SaveAsFile then keeps
        /// the file's current path and name.
        /// </summary>
        public string SavePath { get; set; }
        public ICommand SaveCommand
        {
            get
            {
                if (_saveCommand == null)
                {
                    _saveCommand = new RelayCommand(param => {
                        SaveFile();
                    });
                }
                return _saveCommand;
            }
        }

        public ICommand SaveAsCommand
        {
            get
            {
                if (_saveAsCommand == null)
                {
                    _saveAsCommand = new RelayCommand(param => {
                        // Passes whatever SavePath holds at execution time; SaveAsButton_Click
                        // sets it just before.
                        SaveAsFile(SavePath);
                    });
                }
                return _saveAsCommand;
            }
        }


        //save popup bool
        public bool SavePopupOpen
        {
            get { return _savePopupOpen; }
            set
            {
                if (_savePopupOpen == value) return;
                _savePopupOpen = value;
                NotifyPropertyChanged("SavePopupOpen");
            }
        }

        //Open File
        public string OpenPath { get; set; }
        public ICommand OpenCommand
        {
            get
            {
                if (_openCommand == null)
                {
                    // Each command is created on first read and cached, so bindings and Execute
                    // calls share one instance.
                    _openCommand = new RelayCommand(param => {
                        OpenFile();
                    });
                }
                return _openCommand;
            }
        }



        public ICommand ConvertCommand
        {
            get
            {
                if (_convertCommand == null)
                {
                    _convertCommand = new RelayCommand(param => {
                        ConvertFile();
                    });
                }
                return _convertCommand;
            }
        }
        //Background Open File
        public string BackgroundPath { get; set; }
        public ICommand OpenBackgroundCommand
        {
            get
            {
                if (_openBackgroundCommand == null)
                {
                    _openBackgroundCommand = new RelayCommand(param => {
                        OpenBackgroundFile();
                    });
                }
                return _openBackgroundCommand;
            }
        }
        /// <summary>
        /// Horizontal and vertical resolutions passed to RenderFile for bitmap export; both start
        /// at 300.
        /// </summary>
        private uint _dwRes = 300;
        private uint _cwRes = 300;

        public uint DwRes { get { return _dwRes; } set { _dwRes = value; NotifyPropertyChanged("DwRes"); } }
        public uint CwRes { get { return _cwRes; } set { _cwRes = value; NotifyPropertyChanged("CwRes"); } }

        //CreateBmp
        private ICommand _createBmpCommand;
        private bool _createBmpOpen = false;
        /// <summary>
        /// Last rendered preview; SaveBmp writes it and CancelBmpCommand clears it.
        /// </summary>
        private BitmapSource _bmp;
        private bool _saveEnable;
        private bool _saveNewEnable;
        private ICommand _cancelBmpCommand;
        private ICommand _saveBmpCommand;

        //CreateBmp Command
        public ICommand CreateBmpCommand
        {
            get
            {
                if (_createBmpCommand == null)
                {
                    _createBmpCommand = new RelayCommand(param => {
                        CreateBmp();
                    });
                }
                return _createBmpCommand;
            }
        }

        //CreateBmp popup bool
        public bool CreateBMPOpen
        {
            get { return _createBmpOpen; }
            set
            {
                _createBmpOpen = value;
                NotifyPropertyChanged("CreateBMPOpen");
            }
        }

        public BitmapSource Bmp
        {
            get { return _bmp; }
            set
            {
                _bmp = value;
                NotifyPropertyChanged("Bmp");
            }
        }

        /// <summary>
        /// Starts empty; SaveBmp writes a file only when this is not empty.
        /// </summary>
        private string _bmpPath = "";
        public string BmpPath
        {
            get { return _bmpPath; }
            set
            {
                _bmpPath = value;
                NotifyPropertyChanged("BmpPath");
            }
        }

        public bool SaveEnable
        {
            get { return _saveEnable; }
            set
            {
                _saveEnable = value;
                NotifyPropertyChanged("SaveEnable");
            }
        }

        public bool SaveNewEnable
        {
            get { return _saveNewEnable; }
            set
            {
                _saveNewEnable = value;
                NotifyPropertyChanged("SaveNewEnable");
            }
        }

        //BMP Generation/cancel commands
        public ICommand CancelBmpCommand
        {
            get
            {
                if (_cancelBmpCommand == null)
                {
                    // Closing the export popup also drops the preview, so the next CreateBmp
                    // renders again.
                    _cancelBmpCommand = new RelayCommand(param => {
                        CreateBMPOpen = false;
                        Bmp = null;
                    });
                }
                return _cancelBmpCommand;
            }
        }

        public ICommand SaveBmpCommand
        {
            get
            {
                if (_saveBmpCommand == null)
                {
                    _saveBmpCommand = new RelayCommand(param => {
                        SaveBmp();
                    });
                }
                return _saveBmpCommand;
            }
        }

        #endregion

        public DesignerControl()
        {
            // Fetches the rendering module before anything that reads _imageGen; the file stays
            // null until the user makes or opens one.
            _imageGen = ImageGenModule.GetInstance();
            IgFile = null;
            
            // The relative path resolves against the process working directory, not the
            // executable's folder.
            if (!Directory.Exists("." + "\\messages"))
            {
                Directory.CreateDirectory("." + "\\messages");
            }                

            // Load fonts for ImageGen to use (either in building ImageGen object or rendering preview)
            CoreNet.ImageGen.Text.LoadFont("arial", @"C:\Windows\Fonts\arial.ttf");
            CoreNet.ImageGen.Text.LoadFont("impact", @"C:\Windows\Fonts\impact.ttf");

            // Add all supported barcode types to ImageGen class
            Barcode.Supported2DBarcodes.Add(Barcode.BarcodeTable["QR Code"]);
            Barcode.Supported2DBarcodes.Add(Barcode.BarcodeTable["Code One"]);
            Barcode.Supported2DBarcodes.Add(Barcode.BarcodeTable["Maxicode"]);
            Barcode.Supported2DBarcodes.Add(Barcode.BarcodeTable["Datamatrix"]);
            Barcode.Supported2DBarcodes.Add(Barcode.BarcodeTable["Aztec"]);

            Barcode.Supported1DBarcodes.Add(Barcode.BarcodeTable["Code 128"]);
            Barcode.Supported1DBarcodes.Add(Barcode.BarcodeTable["Code 39"]);
            Barcode.Supported1DBarcodes.Add(Barcode.BarcodeTable["POSTNET"]);
            Barcode.Supported1DBarcodes.Add(Barcode.BarcodeTable["EAN 13"]);
            Barcode.Supported1DBarcodes.Add(Barcode.BarcodeTable["EAN 8"]);
            Barcode.Supported1DBarcodes.Add(Barcode.BarcodeTable["MSI Plessey"]);
            Barcode.Supported1DBarcodes.Add(Barcode.BarcodeTable["PDF417"]);


            // Adds 300, 600 and 1200 to Nozzle's static list of resolutions.
            Nozzle.SupportedResolutions.Add(300);
            Nozzle.SupportedResolutions.Add(600);
            Nozzle.SupportedResolutions.Add(1200);


            //Object types that can be added
            ImgTypes = new ObservableCollection<ImgGenObjs>();
            // Every entry starts disabled and is enabled by NewFile, OpenFile or ConvertFile; each
            // Handler calls the matching Add method, which itself returns while IgFile is null.
            ImgTypes.Add(new ImgGenObjs(){Name = "Text", Enabled = false, Handler = new RelayCommand(param => {
                        AddText();
                    })});
            ImgTypes.Add(new ImgGenObjs() { Name = "Shapes", Enabled = false, Handler = new RelayCommand(param => {
                        AddShape();
                    }) });
            ImgTypes.Add(new ImgGenObjs() { Name = "Icon", Enabled = false, Handler = new RelayCommand(param => {
                        AddIcon();
                    }) });
            ImgTypes.Add(new ImgGenObjs() { Name = "1_D_Barcode", Enabled = false, Handler = new RelayCommand(param => {
                Add1DBarcode();
            }) });
            ImgTypes.Add(new ImgGenObjs() { Name = "QR_Code", Enabled = false, Handler = new RelayCommand(param => {
                        Add2DBarcode();
                    }) });
           
            // Must run before the DataContext lines and the handler wiring, because ObjectsList
            // and the other named elements exist only after it.
            InitializeComponent();
            this.DataContext = this;
            ObjectsList.DataContext = this;

            // Preview events tunnel, so these handlers see clicks and moves on ObjectsList before
            // its items handle them.
            ObjectsList.PreviewMouseLeftButtonUp += _MouseLeftButtonUp;
            ObjectsList.PreviewMouseLeftButtonDown += _MouseLeftButtonDown;
            ObjectsList.PreviewMouseMove += _MouseMove;

        }

        /// <summary>
        /// Ends a drag: releases the capture taken in Image_MouseLeftButtonDown and recomputes the
        /// label size, but only while an item is selected.
        /// </summary>
        private void _MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (ObjectsList.SelectedItem!=null)
            {
                ObjectsList.ReleaseMouseCapture();

                UpdateIGDim();

                isMouseCapture = false;
            }
        }

        /// <summary>
        /// Records where a press started so _MouseMove can measure from it; a press outside the
        /// list is marked handled and ignored.
        /// </summary>
        private void _MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (IgFile == null)
            {
                return;
            }
            if (!ObjectsList.IsMouseOver) { e.Handled = true; return; }
            Point p = e.GetPosition(ObjectsList);
            Relative.X = p.X;
            Relative.Y = p.Y;
        }

        private void _MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Leaving the list ends any drag at once, releasing capture so the list stops
            // receiving moves.
            if (!ObjectsList.IsMouseOver) { e.Handled = true; ObjectsList.ReleaseMouseCapture(); isMouseCapture = false; return; }
            if (isMouseCapture)
            {                
                if (ObjectsList.SelectedItem != null && e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
                {
                    Point p = e.GetPosition(ObjectsList);  
                    // Items are KeyValuePairs of key and object, so the selected item is unpacked
                    // to reach the object itself.
                    var element = ((KeyValuePair<int, CoreNet.ImageGen.imagesBase>)ObjectsList.SelectedItem).Value;

                    // A pointer left or above the list, or an object the library flagged out of
                    // bounds, ends the drag; the flags are cleared so the next drag can start.
                    if (p.X < 0 || p.Y < 0 || element.OutOfBoundX == 1 || element.OutOfBoundY == 1)
                    {
                        element.OutOfBoundX = 0;
                        element.OutOfBoundY = 0;
                        e.Handled = true;
                        ObjectsList.ReleaseMouseCapture();
                        isMouseCapture = false;
                        return;
                    }

                    uint sysDpiXint, sysDpiYint;

                    CoreNet.Common.Helpers.GetSystemDpi(out sysDpiXint, out sysDpiYint);
                            

                    // Ratio of render DPI to screen DPI, 300 / 96 = 3.125, used to match the grid
                    // tile size that SmartRuler sets.
                    double dpiFactorX = RenderDpi / (double)sysDpiXint;
                    double dpiFactorY = RenderDpi / (double)sysDpiYint;

                    _xScale = (sysDpiXint) * Scale;
                    _yScale = (sysDpiYint) * Scale;

                    // Moves the object by the pointer delta converted to inches and rounded to 5
                    // places; moving 48 units at 96 DPI and Scale 1 adds 0.5 inch.
                    element.x_Position = (element.obj.x + Math.Round((p.X - Relative.X) / _xScale, 5)).ToString();
                    element.y_Position = (element.obj.y + Math.Round((p.Y - Relative.Y) / _yScale, 5)).ToString();


                    // Rounds down to a grid multiple; with obj.x 0.5, _xScale 96 and a tile of 6 *
                    // 1 * 3.125 = 18.75, 48 % 18.75 = 10.5, so snapTox is 37.5 / 96 = 0.390625.
                    double snapTox = (element.obj.x * _xScale - element.obj.x * _xScale % (SmallStep * Scale * dpiFactorX)) / _xScale;
                    double snapToy = (element.obj.y * _yScale - element.obj.y * _yScale % (SmallStep * Scale * dpiFactorY)) / _yScale;
                    if (snapToGrid)
                    {
                        

                        // When snapping changes a coordinate, the pointer is moved to the snapped
                        // origin plus X_Diff or Y_Diff so the next delta is measured from the
                        // snapped place.
                        if (element.obj.x != snapTox)
                        {
                            element.x_Position = snapTox.ToString();                            
                            p.X = element.obj.x * _xScale + X_Diff;
                        }
                        if (element.obj.y != snapToy)
                        {
                            element.y_Position = snapToy.ToString();
                            p.Y = element.obj.y * _yScale + Y_Diff;
                        }
                    }
                    // Saves this step's position, adjusted or not, as the start of the next delta.
                    Relative = p;
                }
            }
           
        }
        private void OpenFile()
        {
            // Does nothing when OpenPath is null or the file is missing.
            if (!File.Exists(OpenPath)) return;

            // Exact, case-sensitive comparison; files with other extensions skip loading, but
            // SmartRuler and UpdateIGDim still run on the current file.
            if (Path.GetExtension(OpenPath) == ".ig")
            {

                // The file is named from the path without extension, and the width handler is
                // attached before any width is set so those changes already resize the canvas.
                IgFile = new ImageFile(Path.GetFileNameWithoutExtension(OpenPath));
                IgFile.PropertyChanged += IgFile_PropertyChanged;
                // Defaults applied before Load; values the file carries replace them.
                IgFile.HeightInches = 0.56;
                IgFile.WidthInches = maxIgWidth / RenderDpi;

                IgFile.Load(OpenPath);                


                // A file that loads with width 0 gets the default 750 / 300 = 2.5 inches.
                if(IgFile.WidthInches == 0)
                    IgFile.WidthInches = maxIgWidth / RenderDpi;

                // Keeps the height limit matched to the loaded file at render resolution.
                maxIgHeight =  IgFile.HeightInches*RenderDpi;

                //Enable squares
                foreach (var img in ImgTypes)
                {
                    img.Enabled = true;
                }
                //Show full image
                Scale = 1;

                // SaveEnable on and SaveNewEnable off, the reverse of a new file's SaveNewEnable.
                SaveNewEnable = false;
                SaveEnable = true;
            }
            SmartRuler();
            UpdateIGDim();

        }

        /// <summary>
        /// Only width changes resize the canvas; other property changes on the file are ignored
        /// here.
        /// </summary>
        private void IgFile_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "WidthInches") UpdateIGDim();
        }

        /// <summary>
        /// Builds a new file from Temp/label.xml inside a zip: the root Width sets the label width
        /// and each Dynamic or Text child becomes a Text object.
        /// </summary>
        private void ConvertFile()
        {
            if (!File.Exists(OpenPath)) return;

            // Creates Temp under the working directory; nothing happens if it already exists.
            Directory.CreateDirectory("Temp");

            try
            {
                // Files left in Temp by an earlier import are overwritten. Any other extraction
                // error is ignored, and label.xml is then read from whatever Temp holds.
                ZipFile.ExtractToDirectory(OpenPath, "Temp", true);
            }
            catch { }

            XmlDocument xmlDoc=new XmlDocument();
            // With no resolver the document loads without fetching external DTDs or entities it
            // references.
            xmlDoc.XmlResolver = null;
            xmlDoc.Load("Temp/label.xml");
            XmlElement root=xmlDoc.DocumentElement;
            

            //Create IG file
            IgFile = new ImageFile(NewName);
            IgFile.PropertyChanged += IgFile_PropertyChanged;
            // The root Width is divided by 1200 before being stored in inches; a Width of 2400
            // becomes 2 inches and maxIgWidth then 2 * 300 = 600.
            IgFile.WidthInches = double.Parse(root.Attributes["Width"].Value)/1200;
            IgFile.HeightInches = 0.56; 
            maxIgHeight = IgFile.HeightInches * RenderDpi;
            maxIgWidth = IgFile.WidthInches * RenderDpi;
            // Saved like a new label, under its name in the user's Documents folder.
            IgFile.OpenedFilePath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), IgFile.Name + ".ig");
            SaveEnable = true;
            #region Some copy
            //Enable squares
            foreach (var img in ImgTypes)
            {
                img.Enabled = true;
            }
            //Show full image
            Scale = 1;

            uint sysDpiXint, sysDpiYint;
            CoreNet.Common.Helpers.GetSystemDpi(out sysDpiXint, out sysDpiYint);

            double dpiFactorX = RenderDpi / (double)sysDpiXint;
            double dpiFactorY = RenderDpi / (double)sysDpiYint;

            // Same grid tile and origin formula as SmartRuler, which runs right after and sets the
            // brush from them.
            GridXViewPort = SmallStep * Scale * dpiFactorX;
            GridYViewPort = SmallStep * Scale * dpiFactorY;

            // Half the gap between the ruler and the list, which places the grid origin on the
            // left edge of a list centred under the ruler.
            GridXStartViewPort = (HoriontalRuler.ActualWidth - ObjectsList.Width) / 2;
            GridYStartViewPort = (VerticalRuler.ActualWidth - ObjectsList.Height) / 2;
            
            SmartRuler();
            UpdateIGDim();
            #endregion
            // Both minimums start at 0, so only negative coordinates shift the layout; with Y
            // values -600 and 300 every Y gains 600.
            int minY = 0;
            int minX = 0;
            foreach (XmlNode node in xmlDoc.DocumentElement.ChildNodes)
            {
                // Every child must have numeric X and Y attributes; int.Parse throws otherwise and
                // the import stops partway.
                minY = Math.Min(minY, int.Parse(node.Attributes["Y"].Value));
                minX = Math.Min(minX, int.Parse(node.Attributes["X"].Value));
            }
            foreach (XmlNode node in xmlDoc.DocumentElement.ChildNodes)
            {
                //properties from the xml
                
                if (node.Name == "Dynamic" || node.Name == "Text")
                { 
                    // AddText gives the new object the largest key plus one, and the keys here run
                    // 0, 1, 2 without gaps, so key Count - 1 is the object just added.
                    AddText();
                    IgFile.imgObjs[IgFile.imgObjs.Count-1].Name = node.Attributes["Name"].Value;
                    // A blank Name becomes Obj. The FontSize lines below scale by 72 / 96 with
                    // integer math: 16 gives 12, and 13 gives 936 / 96 = 9.
                    if (IgFile.imgObjs[IgFile.imgObjs.Count - 1].Name == "")
                    {
                        IgFile.imgObjs[IgFile.imgObjs.Count - 1].Name = "Obj";
                    }
                    (IgFile.imgObjs[IgFile.imgObjs.Count - 1] as CoreNet.ImageGen.Text).pt_Size_x = int.Parse(node.Attributes["FontSize"].Value) * 72 / 96;
                    (IgFile.imgObjs[IgFile.imgObjs.Count - 1] as CoreNet.ImageGen.Text).pt_Size_y = int.Parse(node.Attributes["FontSize"].Value) * 72 / 96;
                    (IgFile.imgObjs[IgFile.imgObjs.Count - 1] as CoreNet.ImageGen.Text).message = node.Attributes["Content"].Value;

                    // Positions are shifted by the minimums and divided by 1200.0; a Y of 300 with
                    // minY -600 becomes 900 / 1200 = 0.75.
                    IgFile.imgObjs[IgFile.imgObjs.Count - 1].y_Position = ((int.Parse(node.Attributes["Y"].Value) - minY) / 1200.0).ToString();
                    IgFile.imgObjs[IgFile.imgObjs.Count - 1].x_Position = ((int.Parse(node.Attributes["X"].Value) - minX) / 1200.0).ToString();

                }

            }
            // Second resize pass so the canvas reflects the objects just added.
            SmartRuler();
            UpdateIGDim();
        }

        /// <summary>
        /// Asks for a file path with the dialog; false when the user cancels.
        /// </summary>
        private static bool AskPath(FileDialog dialog, string filter, out string path)
        {
            // ShowDialog returns a nullable bool, so only an explicit true counts as a choice;
            // false or null gives a null path and a false result.
            dialog.Filter = filter;
            path = dialog.ShowDialog() == true ? dialog.FileName : null;
            return path != null;
        }

        /// <summary>
        /// The click handlers share one pattern: a dialog with its filter, the path stored in a
        /// property, then the command that reads that property.
        /// </summary>
        private void OpenButton_Click(object sender, RoutedEventArgs e)
        {
            string path;
            if (!AskPath(new OpenFileDialog(), "IG files (*.ig)|*.ig", out path)) return;
            OpenPath = path;
            OpenCommand.Execute(null);
        }

        /// <summary>
        /// Zip files go through ConvertCommand, which unpacks them and rebuilds a label.
        /// </summary>
        private void ImportButton_Click(object sender, RoutedEventArgs e)
        {
            string path;
            if (!AskPath(new OpenFileDialog(), "Zipped labels (*.zip)|*.zip", out path)) return;
            OpenPath = path;
            ConvertCommand.Execute(null);
        }

        private void SaveAsButton_Click(object sender, RoutedEventArgs e)
        {
            string path;
            if (!AskPath(new SaveFileDialog(), "IG files (*.ig)|*.ig", out path)) return;
            SavePath = path;
            SaveAsCommand.Execute(null);
        }

        private void BackgroundButton_Click(object sender, RoutedEventArgs e)
        {
            string path;
            if (!AskPath(new OpenFileDialog(), "Image files (*.bmp;*.png;*.jpg;*.jpeg)|*.bmp;*.png;*.jpg;*.jpeg", out path)) return;
            BackgroundPath = path;
            OpenBackgroundCommand.Execute(null);
        }

        /// <summary>
        /// The chosen path feeds SaveBmp; a cancelled dialog leaves BmpPath and the popup
        /// unchanged.
        /// </summary>
        private void SaveBmpButton_Click(object sender, RoutedEventArgs e)
        {
            string path;
            if (!AskPath(new SaveFileDialog(), "Bitmap files (*.bmp)|*.bmp", out path)) return;
            BmpPath = path;
            SaveBmpCommand.Execute(null);
        }

        /// <summary>
        /// Needs both an existing file and an open label; otherwise it does nothing.
        /// </summary>
        private void OpenBackgroundFile()
        {
            if (!File.Exists(BackgroundPath)) return;
            if (IgFile == null) return;

            IgFile.LoadBackground(BackgroundPath);
            UpdateIGDim();
        }

        /// <summary>
        /// Renders at the export resolutions, DwRes and CwRes, rather than the designer's
        /// RenderDpi, and shows the result in the popup.
        /// </summary>
        private void CreateBmp()
        {
            if (IgFile == null) return;

            Bmp = _imageGen.RenderFile(IgFile, (int)DwRes, (int)CwRes);
            CreateBMPOpen = true;
        }

        private void SaveBmp()
        {
            // An empty path writes nothing but still closes the popup below.
            if (BmpPath != "")
            {
                // The user can change DwRes or CwRes after the preview; when the bitmap DPI no
                // longer matches, it is rendered again at the new values.
                if(Bmp.DpiX != DwRes || Bmp.DpiY != CwRes)
                {
                    Bmp = _imageGen.RenderFile(IgFile, (int)DwRes, (int)CwRes);
                }
                // Converts to 8-bit gray with the 256-entry gray palette before encoding, so the
                // BMP holds one byte per pixel.
                FormatConvertedBitmap newFormatedBitmapSource = new FormatConvertedBitmap(Bmp, System.Windows.Media.PixelFormats.Gray8, System.Windows.Media.Imaging.BitmapPalettes.Gray256, 0);
                BitmapEncoder encoder = new BmpBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(newFormatedBitmapSource));
                // FileMode.Create replaces any existing file at the path.
                using (var fileStream = new System.IO.FileStream(BmpPath, System.IO.FileMode.Create))
                {
                    encoder.Save(fileStream);
                }
            }
            CreateBMPOpen = false;
        }

        /// <summary>
        /// Saves with a null path and no flag; on failure shows a message box, turning the two
        /// known codes into readable text and any other code into its enum name.
        /// </summary>
        private void SaveFile()
        {
            if (IgFile == null) return;
            JasmineWrapper.RESULT res;

            if ((res=IgFile.Save(null, false)) != JasmineWrapper.RESULT.SUCCESS)
            {
                string sResult;
                switch (res)
                {
                    case JasmineWrapper.RESULT.ERROR_TOO_LARGE:
                        sResult = "File size is too large, reduce icons and unique font types";
                        break;

                    case JasmineWrapper.RESULT.ERROR_WRITE_OVERFLOW:
                        sResult = "One or more objects has an error";
                        break;

                    default:
                        sResult = res.ToString();
                        break;
                }
                MessageBox.Show("Failed to Save IG file: " + sResult, "IG File Save Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        /// <summary>
        /// Same error mapping as SaveFile; on failure it returns before the file's path or name is
        /// changed.
        /// </summary>
        private void SaveAsFile(string path)
        {
            if (IgFile == null) return;

            JasmineWrapper.RESULT res;

            if ((res = IgFile.Save(path, false)) != JasmineWrapper.RESULT.SUCCESS)
            {
                string sResult;
                switch (res)
                {
                    case JasmineWrapper.RESULT.ERROR_TOO_LARGE:
                        sResult = "File size is too large, reduce icons and unique font types";
                        break;

                    case JasmineWrapper.RESULT.ERROR_WRITE_OVERFLOW:
                        sResult = "One or more objects has an error";
                        break;

                    default:
                        sResult = res.ToString();
                        break;
                }
                MessageBox.Show("Failed to Save IG file: " + sResult, "IG File Save Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            // A null path, as after NewFile, keeps the file's current path and name.
            if (path != null)
            {
                IgFile.OpenedFilePath = path;
                IgFile.Name = Path.GetFileNameWithoutExtension(path);
                SaveEnable = true;
                SaveNewEnable = false;
            }

        }

        /// <summary>
        /// Replaces any open file without saving it, at the default 2.5 inch width, and points its
        /// save path into the user's Documents folder under its name plus .ig.
        /// </summary>
        private void NewFile()
        {
            IgFile = new ImageFile(NewName);
            IgFile.PropertyChanged += IgFile_PropertyChanged;
            IgFile.WidthInches = (maxIgWidth / RenderDpi);
            IgFile.HeightInches = 0.56;
            maxIgHeight = IgFile.HeightInches*RenderDpi;
            IgFile.OpenedFilePath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), IgFile.Name + ".ig");
            
            //Enable squares
            foreach (var img in ImgTypes)
            {
                img.Enabled = true;
            }
            //Show full image
            Scale = 1;

            uint sysDpiXint, sysDpiYint;
            CoreNet.Common.Helpers.GetSystemDpi(out sysDpiXint, out sysDpiYint);

            double dpiFactorX = RenderDpi / (double)sysDpiXint;
            double dpiFactorY = RenderDpi / (double)sysDpiYint;

            // Grid tile and origin values; SmartRuler below computes them again and applies them
            // to the brush.
            GridXViewPort = SmallStep * Scale * dpiFactorX;
            GridYViewPort = SmallStep * Scale * dpiFactorY;

            GridXStartViewPort = (HoriontalRuler.ActualWidth - ObjectsList.Width) / 2;
            GridYStartViewPort = (VerticalRuler.ActualWidth - ObjectsList.Height) / 2;

            // Both save flags on, unlike OpenFile which turns SaveNewEnable off.
            SaveNewEnable = true;
            SaveEnable = true;

            //resize ruler to fit standard size image
            SmartRuler();
            UpdateIGDim();

            // Tweak the file name button displays
            if (SaveButton.Resources.Contains("FileName"))
                SaveButton.Resources["FileName"] = IgFile.Name;
            else
                SaveButton.Resources.Add("FileName", IgFile.Name);

            // Clears any earlier Save As target so a new file does not inherit it.
            SavePath = null;

        }

        /// <summary>
        /// Sets the appropriate Steps and SmallSteps, and grids to display depending on the scale of the image
        /// </summary>
        /// 

        private void SmartRuler()
        {
            // Picks ruler spacing from five zoom bands, then derives the grid tile and origin; at
            // 96 DPI and Scale 1 this gives SmallStep 6, Step 24 and a tile of 6 * 1 * 3.125 =
            // 18.75.
            Point systemDpi = DipHelper.GetSystemDpi();

            // Lower zoom gets wider spacing so labels do not crowd: below 0.5 a minor step is a
            // quarter inch, and from 4 up it is 1/64 inch.
            if (Scale < 0.5)
            {
                SmallStep = systemDpi.X / 4;
                Step = systemDpi.X;
            }
            else if (Scale < 1)
            {
                SmallStep = systemDpi.X / 8;
                Step = systemDpi.X / 2;
            }
            else if (Scale < 2)
            {
                SmallStep = systemDpi.X/16;
                Step = systemDpi.X / 4;
            }
            else if (Scale < 4)
            {
                SmallStep = systemDpi.X / 32;
                Step = systemDpi.X / 8;
            }
            else
            {
                SmallStep = systemDpi.X / 64;
                Step = systemDpi.X / 16;
            }

            uint sysDpiXint, sysDpiYint;
            CoreNet.Common.Helpers.GetSystemDpi(out sysDpiXint, out sysDpiYint);

            double dpiFactorX = RenderDpi / (double)sysDpiXint;
            double dpiFactorY = RenderDpi / (double)sysDpiYint;

            GridXViewPort = SmallStep * Scale * dpiFactorX;
            GridYViewPort = SmallStep * Scale * dpiFactorY;

            // HoriontalRuler and VerticalRuler ActualWidth are 0 before layout, which changes the
            // origin computed here.
            GridXStartViewPort = (HoriontalRuler.ActualWidth - ObjectsList.Width) / 2;
            GridYStartViewPort = (VerticalRuler.ActualWidth - ObjectsList.Height) / 2;
            // The brush viewport is what moves and resizes the grid drawn behind the canvas.
            gridBackgroundBrush.Viewport = new Rect(GridXStartViewPort, GridYStartViewPort, GridXViewPort, GridYViewPort);

            UpdateIGDim();

        }

        /// <summary>
        /// Keys start at 0 on an empty file and otherwise take the largest key plus one; with keys
        /// 0, 1 and 4 the new one gets 5.
        /// </summary>
        private void AddText()
        {
            if (IgFile == null) return;

            if (IgFile.imgObjs.Count == 0)
            {
                Text image = new Text(true, IgFile, Scale);
                // The suffix is the count plus one, not the key; with keys 0, 1 and 4 the new
                // object's name ends in 4 while its key is 5.
                image.Name += (IgFile.imgObjs.Count + 1).ToString();
                IgFile.imgObjs.Add(0, image);
            }
            else
            {
                Text image = new Text(true, IgFile, Scale);
                image.Name += (IgFile.imgObjs.Count + 1).ToString();
                IgFile.imgObjs.Add(IgFile.imgObjs.Aggregate((l, r) => l.Key > r.Key ? l : r).Key + 1, image);
            }

            UpdateIGDim();
        }

        /// <summary>
        /// Same key and name rules as AddText; the last constructor argument is false here and true
        /// in Add1DBarcode.
        /// </summary>
        private void Add2DBarcode()
        {
            if (IgFile == null) return;

            if (IgFile.imgObjs.Count == 0)
            {
                Barcode image = new Barcode(true, IgFile, Scale, false);
                image.Name += (IgFile.imgObjs.Count + 1).ToString();
                IgFile.imgObjs.Add(0, image);
            }
            else
            {
                Barcode image = new Barcode(true, IgFile, Scale, false);
                image.Name += (IgFile.imgObjs.Count + 1).ToString();
                IgFile.imgObjs.Add(IgFile.imgObjs.Aggregate((l, r) => l.Key > r.Key ? l : r).Key + 1, image);
            }

            UpdateIGDim();
        }

        private void Add1DBarcode()
        {
            if (IgFile == null) return;

            if (IgFile.imgObjs.Count == 0)
            {
                Barcode image = new Barcode(true, IgFile, Scale, true);
                image.Name += (IgFile.imgObjs.Count + 1).ToString();
                IgFile.imgObjs.Add(0, image);
            }
            else
            {
                Barcode image = new Barcode(true, IgFile, Scale, true);
                image.Name += (IgFile.imgObjs.Count + 1).ToString();
                IgFile.imgObjs.Add(IgFile.imgObjs.Aggregate((l, r) => l.Key > r.Key ? l : r).Key + 1, image);
            }

            UpdateIGDim();
        }
        /// <summary>
        /// The Image object is built before the dialog, so cancelling discards it and changes
        /// nothing.
        /// </summary>
        private void AddIcon()
        {
            if (IgFile == null) return;

            CoreNet.ImageGen.Image image = new CoreNet.ImageGen.Image(false, IgFile, 0);
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "Image Files (*.png, *.jpg, *.jpeg, *.bmp) | *.png; *.jpg; *.jpeg; *.bmp";
            if (openFileDialog.ShowDialog() != true) return;

            // We will check that the icon will fit inside the reference sizes, otherwise adjust down to fit.
            var img = new BitmapImage(new Uri(openFileDialog.FileName));

            image.image_Path = openFileDialog.FileName;
            // BitmapImage size is in 1/96 inch units, so 192 wide is 2 inches; the value is capped
            // at the label width when that is above 0 and rounded to 4 places.
            image.image_Width = Math.Round(IgFile.WidthInches > 0 ? Math.Min(IgFile.WidthInches,img.Width / 96) : img.Width / 96, 4).ToString();
            image.image_Height = Math.Round(IgFile.HeightInches > 0 ? Math.Min(IgFile.HeightInches,img.Height / 96): img.Height / 96, 4).ToString();

            // Named and keyed like the other adds, with the count plus one as the suffix.
            image.Name += (IgFile.imgObjs.Count + 1).ToString();

            if (IgFile.imgObjs.Count == 0)
            {
                IgFile.imgObjs.Add(0, image);
            }
            else
            {
                IgFile.imgObjs.Add(IgFile.imgObjs.Aggregate((l, r) => l.Key > r.Key ? l : r).Key + 1, image);
            }

            UpdateIGDim();
        }

        /// <summary>
        /// Adds a Nozzle with the same key rule but no numbered name.
        /// </summary>
        private void AddNozzle()
        {
            if (IgFile == null) return;

            if (IgFile.imgObjs.Count == 0)
            {
                IgFile.imgObjs.Add(0, new Nozzle());
            }
            else
            {
                IgFile.imgObjs.Add(IgFile.imgObjs.Aggregate((l, r) => l.Key > r.Key ? l : r).Key + 1, new Nozzle());
            }

            UpdateIGDim();
        }

        /// <summary>
        /// Same key rule for an OvpAlign object, built with true and given no numbered name.
        /// </summary>
        private void AddOverlapAlignment()
        {
            if (IgFile == null) return;

            if (IgFile.imgObjs.Count == 0)
            {
                IgFile.imgObjs.Add(0, new OvpAlign(true));
            }
            else
            {
                IgFile.imgObjs.Add(IgFile.imgObjs.Aggregate((l, r) => l.Key > r.Key ? l : r).Key + 1, new OvpAlign(true));
            }

            UpdateIGDim();
        }
        /// <summary>
        /// Same key and name rules as AddText, for a Shape.
        /// </summary>
        private void AddShape()
        {

            if (IgFile == null) return;

            if (IgFile.imgObjs.Count == 0)
            {
                Shape image = new Shape(true, IgFile, Scale);
                image.Name += (IgFile.imgObjs.Count + 1).ToString();
                IgFile.imgObjs.Add(0, image);
            }
            else
            {
                Shape image = new Shape(true, IgFile, Scale);
                image.Name += (IgFile.imgObjs.Count + 1).ToString();
                IgFile.imgObjs.Add(IgFile.imgObjs.Aggregate((l, r) => l.Key > r.Key ? l : r).Key + 1, image);
            }

            UpdateIGDim();
        }

        /// <summary>
        /// Same key rule for an Align object, built with true and given no numbered name.
        /// </summary>
        private void AddAlign()
        {

            if (IgFile == null) return;

            if (IgFile.imgObjs.Count == 0)
            {
                IgFile.imgObjs.Add(0, new Align(true));
            }
            else
            {
                IgFile.imgObjs.Add(IgFile.imgObjs.Aggregate((l, r) => l.Key > r.Key ? l : r).Key + 1, new Align(true));
            }

            UpdateIGDim();
        }


        /// <summary>
        /// Pixel size is inches times system DPI times zoom, truncated: 2.5 * 96 * 1.5 = 360 wide
        /// and 0.56 * 96 * 1.5 = 80.64, so 80 high.
        /// </summary>
        private void UpdateIGDim()
        {
            if (IgFile == null)
                return;
            IgFile.Width = (int)(IgFile.WidthInches * _x_dpi_int * Scale);
            IgFile.Height = (int)(IgFile.HeightInches * _y_dpi_int * Scale);
        }


        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copies nothing and checks for subscribers first, so raising with no listeners does
        /// nothing.
        /// </summary>
        protected void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// This is the constant rendering resolution when rendering the designer.  Changing this resolution will not affect
        /// the outputed contents.  Should be leaving this at 300 (DpiX with 300).
        /// </summary>
        public int RenderDpi { get { return _renderDpi; } }

        /// <summary>
        /// Reads the monitor dpi and sets the render and print resolutions
        /// </summary>
        private void DesignerControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Without a presentation source the DPI fields stay 0, while the print resolutions
            // below are still set.
            var presentationSource = PresentationSource.FromVisual(this);
            if (presentationSource != null)
            {
                //Find monitor dpi
                CoreNet.Common.Helpers.GetSystemDpi(out _x_dpi_int, out _y_dpi_int);
                _x_dpi = _x_dpi_int;
                _y_dpi = _y_dpi_int;
                _imageGen.SetRenderResolution(RenderDpi, RenderDpi);
                
            }
            //Printer Rendering resolution
            CoreNet.ImageGen.imagesBase.print_x_dpi = _printXDpi;
            // Static fields on imagesBase, so every object shares 300 by 1200 for printing.
            CoreNet.ImageGen.imagesBase.print_y_dpi = _printYDpi;
        }

        /// <summary>
        /// Zoom in function.Active when mouse scroll moves
        /// </summary>

        readonly double step = 0.2;
        /// <summary>
        /// Zoom limits shared by the wheel, the buttons and the typed percent; step is the wheel
        /// increment.
        /// </summary>
        readonly double max = 2.0;
        readonly double min = 0.4;
        /// <summary>
        /// Each notch moves Scale by 0.2 and clamps to the limits: 1.9 up gives 2.0, and 0.5 down
        /// gives 0.4.
        /// </summary>
        private void Canvas_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
            {
                if (_scale + step <= max)
                {
                    Scale = Scale + step;
                }
                else { Scale = max; }
            }
            else
            {
                if (_scale - step >= min)
                {
                    Scale = Scale - step;
                }
                else
                {
                    Scale = min;
                }
            }
            // Rerun after every zoom change so ruler spacing matches the new band.
            SmartRuler();
        }

        /// <summary>
        /// Key press events for grid
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Delete:
                case Key.Back:
                    if (ObjectsList.SelectedItem != null && IgFile != null)
                    {
                        // Removing by key leaves a gap; later adds still take the largest key plus
                        // one, and Tab navigation stops at the gap.
                        IgFile.imgObjs.Remove(((KeyValuePair<int, CoreNet.ImageGen.imagesBase>)ObjectsList.SelectedItem).Key);
                    }
                    break;
            }
        }

        /// <summary>
        /// New File event handlers
        /// </summary>
        private void NewCancelButton_Click(object sender, RoutedEventArgs e)
        {
            NewPopupOpen = false;
        }

        private void NewCreateButton_Click(object sender, RoutedEventArgs e)
        {
            // Creates the file before closing the popup, so NewName is read while the popup's name
            // is still in place.
            NewFile();
            NewPopupOpen = false;
        }

        /// <summary>
        /// Selects the clicked object and, when something was already selected before this press,
        /// starts a drag.
        /// </summary>
        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            uint sysDpiXint, sysDpiYint;
            CoreNet.Common.Helpers.GetSystemDpi(out sysDpiXint, out sysDpiYint);

            _xScale = sysDpiXint * Scale;
            _yScale = sysDpiYint * Scale;

            KeyValuePair<int, CoreNet.ImageGen.imagesBase> rawdata = (KeyValuePair<int, CoreNet.ImageGen.imagesBase>)((sender as ListBoxItem).Content);

            // The check runs before the new selection is set, so a press when nothing was selected
            // only selects.
            if (ObjectsList.SelectedItem != null)
            {
                Point p = e.GetPosition(ObjectsList);
                Relative.X = p.X;
                Relative.Y = p.Y;
                // Pointer offset from the object origin in display units; with obj.x 0.5, _xScale
                // 96 and p.X 60, X_Diff is 12.
                X_Diff = p.X - rawdata.Value.obj.x * _xScale;
                Y_Diff = p.Y - rawdata.Value.obj.y * _yScale;
                isMouseCapture = true;
            }

            ObjectsList.SelectedItem = rawdata;

            // Keeps the tree's selection in step with the list's.
            ObjectsTree.Focus();
            ObjectsTree.SelectedItem = rawdata;

            // Capture keeps moves coming to ObjectsList while the button is down, even over child
            // items.
            ObjectsList.CaptureMouse();

            e.Handled = true;
        }

        /// <summary>
        /// Swaps the name label for an edit box filled with the current name.
        /// </summary>
        private void FileName_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            FileName.Visibility = Visibility.Collapsed;
            FileNameEdit.Text = IgFile.Name;
            FileNameEdit.Visibility = Visibility.Visible;
        }
        private void FileNameEdit_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only Return commits the new name; other keys type into the box.
            if (e.Key == Key.Return)
            {
                FileNameEdit.Visibility = Visibility.Hidden;
                IgFile.Name = FileNameEdit.Text;
                FileName.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Relies on the label's StackPanel holding the edit box at index 2; the label's text is
        /// copied in and the box takes focus.
        /// </summary>
        private void ObjNameLabel_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;

            Label label = sender as Label;
            TextBox box = (TextBox)((StackPanel)label.Parent).Children[2];
            box.Text = (string)label.Content;
            label.Visibility = Visibility.Collapsed;
            box.Visibility = Visibility.Visible;
            box.Focus();
        }
        private void CheckBox_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }
        /// <summary>
        /// Return commits the name straight to the object; the duplicate check runs in
        /// ObjNameTextBox_LostFocus instead.
        /// </summary>
        private void ObjNameTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                e.Handled = true;

                TextBox box = sender as TextBox;
                // Relies on the label sitting at index 1 of the same StackPanel, and its
                // DataContext being the key and object pair.
                Label label = (Label)((StackPanel)box.Parent).Children[1];
                var labelobj = (KeyValuePair<int, CoreNet.ImageGen.imagesBase>)label.DataContext;

                labelobj.Value.Name = box.Text;

                box.Visibility = Visibility.Collapsed;
                label.Visibility = Visibility.Visible;
            }
        }

        //Helper
        private void CheckDuplicateName(CoreNet.ImageGen.imagesBase obj)
        {
            // The first name match is taken as the object itself; each later match bumps the last
            // character if it is a digit, otherwise appends 1, and rechecks: Obj9 becomes Obj10,
            // Box becomes Box1.
            int count = 0;
            foreach (var item in obj.Ig.imgObjs.Values)
            {
                if(obj.Name == item.Name)
                {
                    if(count >= 1)
                    {
                        UInt32 n = 0;
                        if (UInt32.TryParse(obj.Name.Substring(obj.Name.Length - 1), out n))
                        {
                            obj.Name = obj.Name.Remove(obj.Name.Length - 1);
                            obj.Name += (n + 1).ToString();
                        }
                        else
                        {
                            obj.Name += "1";
                        }
                        CheckDuplicateName(obj);
                    }
                    count++;
                }
            }
        }
        /// <summary>
        /// Any exception is swallowed, which leaves the edit box showing and the label hidden.
        /// </summary>
        private void ObjNameTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            TextBox box = sender as TextBox;
            Label label = (Label)((StackPanel)box.Parent).Children[1];                
            try
            {
                var labelobj = (KeyValuePair<int, CoreNet.ImageGen.imagesBase>)label.DataContext;
                labelobj.Value.Name = box.Text;
                CheckDuplicateName(labelobj.Value);
                box.Visibility = Visibility.Collapsed;
                label.Visibility = Visibility.Visible;
            }
            catch
            {

            }
        }

        /// <summary>
        /// Depth-first search returning the first descendant of type childItem, or null if none is
        /// found.
        /// </summary>
        private childItem FindVisualChild<childItem>(DependencyObject obj)
                                        where childItem : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i) as DependencyObject;
                if (child is childItem)
                    return (childItem)child;

                childItem childOfChild = FindVisualChild<childItem>(child);

                if (childOfChild != null)
                    return childOfChild;
            }

            return null;
        }

        private void ExpandObjectSingle_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var rawdata = (KeyValuePair<int, CoreNet.ImageGen.imagesBase>)(sender as Expander).DataContext;
            // Relies on the third item of the expander's ListBox being the variable checkbox.
            CheckBox chk = ((sender as Expander).Content as ListBox).Items[2] as CheckBox;
            ObjectsList.SelectedItem = rawdata;
            //Check/Uncheck variable checkboxe
            if(rawdata.Value.variable == 1)
            {
                chk.IsChecked = true;
            }
            else
            {
                chk.IsChecked = false;
            }
            ObjectsTree.SelectedItem = rawdata;
            // Left unhandled so the expander still toggles after the selection is set.
            e.Handled = false;
        }

        private void Grid_KeyDown(object sender, KeyEventArgs e)
        {
            // Tab selects the object under the next key, or under key 0 when nothing is selected.
            if (e.Key == Key.Tab)
            {
                if (ObjectsTree.SelectedItem!=null)
                {
                    KeyValuePair<int, CoreNet.ImageGen.imagesBase> rawdata = (KeyValuePair<int, CoreNet.ImageGen.imagesBase>)(ObjectsTree.SelectedItem);
                    CoreNet.ImageGen.imagesBase element;
                    // Looks up key + 1 exactly, so after deleting key 2, Tab from key 1 finds
                    // nothing and the selection stays.
                    if ((ObjectsList.ItemsSource as ObservableDictionary<int, CoreNet.ImageGen.imagesBase>).TryGetValue
                        (rawdata.Key + 1, out element))
                    {
                        KeyValuePair<int, CoreNet.ImageGen.imagesBase> data = new KeyValuePair<int, CoreNet.ImageGen.imagesBase>(rawdata.Key + 1, element);
                        ObjectsList.Focus();
                        ObjectsList.SelectedItem = data;
                        ObjectsTree.SelectedItem = data;
                    }
                }
                else
                {
                    CoreNet.ImageGen.imagesBase element;
                    if ((ObjectsList.ItemsSource as ObservableDictionary<int, CoreNet.ImageGen.imagesBase>).TryGetValue(0, out element))
                    {
                        KeyValuePair<int, CoreNet.ImageGen.imagesBase> data = new KeyValuePair<int, CoreNet.ImageGen.imagesBase>(0, element);
                        ObjectsList.Focus();
                        ObjectsList.SelectedItem = data;
                        ObjectsTree.SelectedItem = data;
                    }
                }
                e.Handled = true;
            }
            // Escape clears both selections, or only the list's when the tree has none.
            if (e.Key == Key.Escape)
            {
                if (ObjectsTree.SelectedItem != null)
                {
                    ObjectsList.SelectedItem = null;
                    ObjectsTree.SelectedItem = null;
                }
                else if(ObjectsList.SelectedItem != null)
                {
                    ObjectsList.SelectedItem=null;
                }
            }

            // Shortcuts work only while the cut or copy button is enabled, and Keyboard.IsKeyDown
            // reads the live key states, not this event's key.
            if ((cut.IsEnabled || copy.IsEnabled))
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    if (Keyboard.IsKeyDown(Key.X))
                    {
                        PasteCount = 0;
                        CopyObject = new KeyValuePair<int, CoreNet.ImageGen.imagesBase>();
                        // Ctrl+X stores the selected pair as is, neither cloned nor removed;
                        // PasteCut later takes the original out before inserting the clone.
                        CutObject = ((KeyValuePair<int, CoreNet.ImageGen.imagesBase>)ObjectsList.SelectedItem);

                        PasteEnable = true;
                        paste.IsEnabled = true;
                    }
                    else if (Keyboard.IsKeyDown(Key.C))
                    {
                        PasteCount = 0;
                        CutObject = new KeyValuePair<int, CoreNet.ImageGen.imagesBase>();
                        CopyObject = ((KeyValuePair<int, CoreNet.ImageGen.imagesBase>)ObjectsList.SelectedItem);

                        PasteEnable = true;
                        paste.IsEnabled = true;
                    }
                    else if (Keyboard.IsKeyDown(Key.V))
                    {
                        if (paste.IsEnabled)
                        {
                            if (CutObject.Value != null)
                            {
                                // After a cut paste the pair moves to CopyObject, so further
                                // Ctrl+V presses make numbered copies.
                                var data = (CoreNet.ImageGen.imagesBase)(CutObject.Value.Clone());
                                PasteCut(data);
                                NotifyPropertyChanged("IgFile.imgObjs");
                                data.EnableRender = true;
                                CopyObject = CutObject;
                                CutObject = new KeyValuePair<int, CoreNet.ImageGen.imagesBase>();
                            }
                            else if (CopyObject.Value != null)
                            {
                                // Keyboard copies keep the source position; only the paste button
                                // adds the 0.1 inch offset.
                                PasteCount++;
                                var data = (CoreNet.ImageGen.imagesBase)(CopyObject.Value.Clone());
                                data.Name += "-Copy(" + PasteCount + ")";
                                IgFile.imgObjs.Add(IgFile.imgObjs.Aggregate((l, r) => l.Key > r.Key ? l : r).Key + 1, data);
                                NotifyPropertyChanged("IgFile.imgObjs");
                                data.EnableRender = true;
                            }
                            
                            UpdateIGDim();
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Clears all paste counters, so numbering and offsets start again for the new clipboard
        /// content.
        /// </summary>
        private void cut_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            PasteCount = 0;
            PasteCountX = 0;
            PasteCountY = 0;
            if (ObjectsList.SelectedItem != null)
            {
                CopyObject = new KeyValuePair<int, CoreNet.ImageGen.imagesBase>();
                // Stores the selection's key with the result of Clone(), then removes the original
                // so the object leaves the label until it is pasted.
                CutObject = new KeyValuePair<int, CoreNet.ImageGen.imagesBase>(((KeyValuePair<int, CoreNet.ImageGen.imagesBase>)ObjectsList.SelectedItem).Key, (CoreNet.ImageGen.imagesBase)((KeyValuePair<int, CoreNet.ImageGen.imagesBase>)ObjectsList.SelectedItem).Value.Clone());
                // Removing the key here lets the later paste add under the same key while it is free.
                IgFile.imgObjs.Remove(CutObject.Key);
                NotifyPropertyChanged("IgFile.imgObjs");

                PasteEnable = true;
                paste.IsEnabled = true;

            }
        }

        /// <summary>
        /// Puts the cut object's clone back under its own key. Ctrl+X leaves the object in place,
        /// so it is taken out first. A key that an Add took after the Cut button stays with that
        /// object, and the clone then takes the largest key plus one.
        /// </summary>
        private void PasteCut(CoreNet.ImageGen.imagesBase data)
        {
            CoreNet.ImageGen.imagesBase held;
            if (IgFile.imgObjs.TryGetValue(CutObject.Key, out held) && held == CutObject.Value)
                IgFile.imgObjs.Remove(CutObject.Key);
            IgFile.imgObjs.Add(IgFile.imgObjs.ContainsKey(CutObject.Key) ? IgFile.imgObjs.Aggregate((l, r) => l.Key > r.Key ? l : r).Key + 1 : CutObject.Key, data);
        }

        /// <summary>
        /// Unlike cut, copy leaves the original in place and clears any pending cut.
        /// </summary>
        private void copy_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            PasteCount = 0;
            PasteCountX = 0;
            PasteCountY = 0;
            if (ObjectsList.SelectedItem != null)
            {
                CutObject = new KeyValuePair<int, CoreNet.ImageGen.imagesBase>();
                CopyObject = new KeyValuePair<int, CoreNet.ImageGen.imagesBase>(((KeyValuePair<int, CoreNet.ImageGen.imagesBase>)ObjectsList.SelectedItem).Key, (CoreNet.ImageGen.imagesBase)((KeyValuePair<int, CoreNet.ImageGen.imagesBase>)ObjectsList.SelectedItem).Value.Clone());
                PasteEnable = true;
                paste.IsEnabled = true;
            }
        }

        /// <summary>
        /// Pastes the clipboard with a diagonal 0.1 inch offset per paste, wrapping an axis to 0.0
        /// when the object would pass the label edge.
        /// </summary>
        private void paste_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (CutObject.Value != null)
            {
                PasteCountX++;
                PasteCountY++;
                var data = (CoreNet.ImageGen.imagesBase)(CutObject.Value.Clone());
                // The offset grows by paste count: an object at x 1.0 lands at 1.1, then 1.2.
                data.x_Position = (data.obj.x + 0.1 * PasteCountX).ToString();
                data.y_Position = (data.obj.y + 0.1 * PasteCountY).ToString();
                if (data.img.dpi_x > 0)
                {
                    // The object's width divided by its DPI gives its extent in inches: 300 pixels
                    // at 300 DPI is 1 inch, so on a 2 inch label 1.1 + 1 reaches the edge and x
                    // goes back to 0.0.
                    if (data.obj.x + data.img.width / (double)data.img.dpi_x >= data.Ig.WidthInches)
                    {
                        data.x_Position = "0.0";
                        PasteCountX = 0;
                    }
                }
                else if (data.obj.x >= data.Ig.WidthInches)
                {
                    data.x_Position = "0.0";
                    PasteCountX = 0;
                }
                if (data.img.dpi_y > 0)
                {
                    if (data.obj.y + data.img.height / (double)data.img.dpi_y >= data.Ig.HeightInches)
                    {
                        data.y_Position = "0.0";
                        PasteCountY = 0;
                    }
                }
                else if (data.obj.y >= data.Ig.HeightInches)
                {
                    data.y_Position = "0.0";
                    PasteCountY = 0;
                }
                PasteCut(data);
                NotifyPropertyChanged("IgFile.imgObjs");
                data.EnableRender = true;
                // The cut item becomes the copy source so later pastes duplicate it instead of
                // moving it.
                CopyObject = CutObject;
                CutObject = new KeyValuePair<int, CoreNet.ImageGen.imagesBase>();
            }
            else if (CopyObject.Value != null)
            {

                PasteCount++;
                PasteCountX++;
                PasteCountY++;
                var data = (CoreNet.ImageGen.imagesBase)(CopyObject.Value.Clone());
                // Copy names get a running suffix: Text1 pasted twice gives Text1-Copy(1) and
                // Text1-Copy(2).
                data.Name += "-Copy(" + PasteCount + ")";
                data.x_Position = (data.obj.x + 0.1 * PasteCountX).ToString();
                data.y_Position = (data.obj.y + 0.1 * PasteCountY).ToString();
                if (data.img.dpi_x > 0)
                {
                    if (data.obj.x + data.img.width / (double)data.img.dpi_x >= data.Ig.WidthInches)
                    {
                        data.x_Position = "0.0";
                        PasteCountX = 0;
                    }
                }
                else if (data.obj.x >= data.Ig.WidthInches)
                {
                    data.x_Position = "0.0";
                    PasteCountX = 0;
                }
                if (data.img.dpi_y > 0)
                {
                    if (data.obj.y + data.img.height / (double)data.img.dpi_y >= data.Ig.HeightInches)
                    {
                        data.y_Position = "0.0";
                        PasteCountY = 0;
                    }
                }
                else if (data.obj.y >= data.Ig.HeightInches)
                {
                    data.y_Position = "0.0";
                    PasteCountY = 0;
                }
                // Copies always go under the largest key plus one, never over an existing object.
                IgFile.imgObjs.Add(IgFile.imgObjs.Aggregate((l, r) => l.Key > r.Key ? l : r).Key + 1, data);
                NotifyPropertyChanged("IgFile.imgObjs");
                data.EnableRender = true;
            }
            UpdateIGDim();
        }

        /// <summary>
        /// Steps shrink at lower zoom: 0.8 becomes 0.75 and 0.5 becomes 0.48; a Scale at or under
        /// min is set to min.
        /// </summary>
        private void ZoomOut_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Scale > min)
            {
                if (Scale <= 0.6)
                {
                    Scale -= 0.02;
                }
                else if (Scale <= 1)
                {
                    Scale -= 0.05;
                }
                else if (Scale <= 3)
                {
                    Scale -= 0.1;
                }
                else
                {
                    Scale -= step;
                }
            }
            else if (Scale <= min)
            {
                Scale = min;
            }
            SmartRuler();
        }

        /// <summary>
        /// Below min the zoom jumps to min; up to 1.8 it grows in the same bands as zoom out; from
        /// above 1.8 up to 2 it jumps to max, and above max nothing changes.
        /// </summary>
        private void ZoomIn_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Scale < min)
            {
                Scale = min;
            }
            else if (Scale <= 1.8)
            {
                if (Scale <= 0.6)
                {
                    Scale += 0.02;
                }
                else if (Scale <= 1)
                {
                    Scale += 0.05;
                }
                else if (Scale <= 3)
                {
                    Scale += 0.1;
                }
                else
                {
                    Scale += step;
                }
            }
            else if (Scale <= max)
            {
                Scale = max;
            }
            SmartRuler();
        }

        /// <summary>
        /// Shows the zoom as a percent in an edit box, 1.5 as 150, and hides the display text.
        /// </summary>
        private void TextBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ScaleEdit.Text = (Scale * 100).ToString();
            ScaleDisp.Visibility = Visibility.Collapsed;
            ScaleEdit.Visibility = Visibility.Visible;
            ScaleEditPercent.Visibility = Visibility.Visible;
            ScaleEdit.Focus();
        }

        private void ScaleEdit_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only Return applies the typed value; the box then closes and focus goes to the
            // slider.
            if (e.Key == Key.Return)
            {
                double doubleResult;
                Double.TryParse(ScaleEdit.Text, out doubleResult);
                // The edit box holds a percent: 150 becomes 1.5. 0, or text that is not a number,
                // gives the smallest zoom.
                Scale = Math.Max(min, doubleResult / 100);
                ScaleDisp.Visibility = Visibility.Visible;
                ScaleEdit.Visibility = Visibility.Collapsed;
                ScaleEditPercent.Visibility = Visibility.Collapsed;
                ZoomSlider.Focus();
            }
        }

        /// <summary>
        /// Flips the flag on every press of the checkbox, whatever its checked state.
        /// </summary>
        private void SnapToGridCheckBox_PreviewMouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            snapToGrid = !snapToGrid;
        }
        private void GridCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Shows or hides the grid canvas; snapping does not depend on whether the grid is
            // visible.
            GridCanvas.Visibility = Visibility.Visible;
        }

        private void GridCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            GridCanvas.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Marks the bound object variable with 1; unchecking sets 0, and ExpandObjectSingle reads
        /// the same value back into the box.
        /// </summary>
        private void ObjVariable_Checked(object sender, RoutedEventArgs e)
        {
            (((CheckBox)sender).DataContext as CoreNet.ImageGen.imagesBase).variable = 1;
        }

        private void ObjVariable_Unchecked(object sender, RoutedEventArgs e)
        {
            (((CheckBox)sender).DataContext as CoreNet.ImageGen.imagesBase).variable = 0;
        }

    }
}
