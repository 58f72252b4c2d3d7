/*
 * Builds a QR code bitmap from network-server and Wi-Fi settings typed into this WPF panel, or
 * from a row of a CSV file, and saves it with a text copy of its payload in a ConfigureByBarcode
 * folder beside the program. Keystroke, key-up and focus handlers screen the octet, port, SSID and
 * password boxes and switch the PrintConfig button on or off as the enabled grids gain or lose
 * acceptable input. PrintConfig_Click checks every enabled field again, joins the values into a
 * semicolon-separated payload (optionally passing each through SymmetricalEncrypt), renders it
 * through the host's designer settings and writes the files. Both generation handlers share the
 * result flag and the host's wait window, and every handler that touches the host needs
 * UserControl_Loaded to have run first.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using CoreNet.Common;
using CoreNet.ImageGen;
using LumenWorks.Framework.IO.Csv;
using System.Text.RegularExpressions;
using System.Windows.Input;

namespace App.Views
{
    public partial class BarcodeConfig : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Host window, set in UserControl_Loaded; the handlers that log, show the wait window or
        /// size the image all read it, so they depend on Loaded having run before them.
        /// </summary>
        private MainWindow _parent = null;

        /// <summary>
        /// Outcome flag shared by both generation handlers: each sets it to 1 at the start and to 0
        /// when validation or generation fails, then reads it to pick the wait window's success or
        /// error text.
        /// </summary>
        private int result;
        private int resultResponse;
        /// <summary>
        /// Image document made by the latest generation; each click replaces it with a new one.
        /// </summary>
        private ImageFile _igFile;

        private string _openPathCsv = "";
        private string _newName = "";
        /// <summary>
        /// Security suite shown until the binding changes it; sent in the payload under Wifi,SUITE.
        /// </summary>
        private string _secString = "WPA2";
        /// <summary>
        /// Band choice shown until the binding changes it; sent in the payload under Wifi,BAND.
        /// </summary>
        private string _bString = "2.4 GHz Only";
        private bool _advMode = false;
        /// <summary>
        /// When true, every typed payload value goes through SymmetricalEncrypt and the text copy
        /// gets the encrypted prefix; the CSV path does not read it.
        /// </summary>
        private bool _enableEnc = true;

        /// <summary>
        /// Binds the XAML to this instance so the properties below notify their controls; the CSV
        /// button's handler is attached here in code rather than in markup.
        /// </summary>
        public BarcodeConfig()
        {
            InitializeComponent();
            DataContext = this;
            this.Loaded += UserControl_Loaded;
            GenerateFromCSVButton.Click += GenerateFromCSVButton_Click;
        }

        /// <summary>
        /// Path of the CSV file last chosen in GenerateFromCSVButton_Click; setting it notifies the
        /// binding.
        /// </summary>
        public string OpenPathCsv
        {
            get { return _openPathCsv; }
            set
            {
                _openPathCsv = value;
                NotifyPropertyChanged("OpenPathCsv");
            }
        }

        public ImageFile IgFile
        {
            get { return _igFile; }
            set { _igFile = value; }
        }
        /// <summary>
        /// Name handed to each new ImageFile; while empty it yields a timestamp of day_month_year
        /// followed by 12-hour time, computed on every read, so two reads can differ. The setter
        /// raises no change notice.
        /// </summary>
        public string NewName
        {
            get { if (_newName == "") { return DateTime.Now.ToString("dd_MM_yyyy - hh-mm-ss"); } return _newName; }
            set
            {
                if (_newName == value)
                    return;
                _newName = value;
            }
        }

        public string SecString
        {
            get
            {
                return _secString;
            }
            set
            {
                // Comparing first means assigning the current value raises no notice.
                if (_secString != value)
                {
                    _secString = value;
                    NotifyPropertyChanged("SecString");
                }
            }
        }

        public string BString
        {
            get
            {
                return _bString;
            }
            set
            {
                if (_bString != value)
                {
                    _bString = value;
                    NotifyPropertyChanged("BString");
                }
            }
        }

        /// <summary>
        /// Unlike SecString and BString, this setter notifies even when the value is unchanged.
        /// </summary>
        public bool AdvMode
        {
            get
            {
                return _advMode;
            }
            set
            {
                _advMode = value;
                NotifyPropertyChanged("AdvMode");
            }
        }

        public bool EnableEnc
        {
            get
            {
                return _enableEnc;
            }
            set
            {
                _enableEnc = value;
                NotifyPropertyChanged("EnableEnc");
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the named property; with no subscriber nothing happens.
        /// </summary>
        protected void NotifyPropertyChanged(string info)
        {

            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        /// <summary>
        /// The cast throws if the control is hosted by anything other than MainWindow.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            _parent = (MainWindow)Window.GetWindow(this);
        }


        /// <summary>
        /// Screens each character typed into an address octet box before it lands: it builds the
        /// text the box would hold given the caret and selection, and refuses the keystroke unless
        /// that text parses as 0 to 255.
        /// </summary>
        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (((TextBox)sender).CaretIndex == 0)
            {
                if (((TextBox)sender).SelectionLength != 0
                    && ((TextBox)sender).Text.Length == 2)
                {
                    // Caret at 0 in a two-character text with a selection: the first character is
                    // taken as replaced, so typing "9" over the "2" of "25" is checked as "95" and
                    // allowed.
                    e.Handled = !IsValid(e.Text + ((TextBox)sender).Text[1].ToString());
                }
                else if (((TextBox)sender).SelectionLength != 0
                    && ((TextBox)sender).Text.Length == 3)
                {
                    // The typed character replaces the selected ones, so "255" with "2" selected
                    // and "9" typed is checked as "955".
                    e.Handled = !IsValid(e.Text + ((TextBox)sender).Text.Substring(((TextBox)sender).SelectionLength));
                }
                else
                {
                    // Caret at 0 with no selection inserts in front: "55" with "3" typed is
                    // checked as "355" and refused.
                    e.Handled = !IsValid(e.Text + ((TextBox)sender).Text);
                }
            }
            else if (((TextBox)sender).CaretIndex == 1)
            {
                if (((TextBox)sender).Text.Length == 2
                    && ((TextBox)sender).SelectionLength != 0)
                {
                    // Caret 1 in a two-character text with a selection: the second character is
                    // taken as replaced, so "25" with "5" selected and "3" typed is checked as
                    // "23".
                    e.Handled = !IsValid(((TextBox)sender).Text[0].ToString() + e.Text);
                }
                else if (((TextBox)sender).Text.Length == 2)
                {
                    // Caret between the two characters with no selection inserts there: "25" with
                    // "9" typed is checked as "295" and refused.
                    e.Handled = !IsValid(((TextBox)sender).Text[0].ToString() + e.Text + ((TextBox)sender).Text[1].ToString());
                }
                else
                {
                    // Shorter text, such as one digit, is checked as its first character plus the
                    // typed one: "2" then "5" gives "25".
                    e.Handled = !IsValid(((TextBox)sender).Text[0].ToString() + e.Text);
                }
            }
            else if (((TextBox)sender).CaretIndex == 2)
            {
                // At caret 2 the typed character is appended: "25" plus "6" is checked as "256"
                // and refused.
                e.Handled = !IsValid(((TextBox)sender).Text + e.Text);
            }
            else
            {
                e.Handled = !IsValid(((TextBox)sender).Text + e.Text);
            }



            // Handled stops WPF from applying the keystroke, so when the whole text was selected
            // the typed character is written in by hand with the caret after it; any other refusal
            // is logged and shown as a message.
            if (e.Handled
                && ((TextBox)sender).SelectionLength == ((TextBox)sender).Text.Length)
            {
                ((TextBox)sender).Text = e.Text;
                ((TextBox)sender).CaretIndex = 1;
            }
            else if (e.Handled)
            {
                _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Stop, " Server Settings: {0}", "The value you are trying to enter into the textbox is higher than 255! Please Enter a value between 0-255");
                MessageBox.Show("The value you are trying to enter into the textbox is higher than 255!\n Please Enter a value between 0-255", "Error Message", MessageBoxButton.OK, MessageBoxImage.Hand);
            }

            // Runs on the text already in the box, which the preview has not yet changed;
            // non-numeric content is reported and the box emptied, while an empty box passes.
            if (!IsValidNum(((TextBox)sender).Text) && ((TextBox)sender).Text != "")
            {
                _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Stop, " Server Settings: {0}", "The input has to be an integer type! Please Enter a value between 0-255");
                MessageBox.Show("The input has to be an integer type!\n Please Enter a value between 0-255", "Error Message", MessageBoxButton.OK, MessageBoxImage.Hand);
                ((TextBox)sender).Text = "";
            }



        }
        /// <summary>
        /// True only when int.TryParse accepts the text and the value lies in 0 to 255; "" and "-1"
        /// fail, and a leading sign or surrounding whitespace is accepted by TryParse, so "+7"
        /// passes.
        /// </summary>
        public static bool IsValid(string str)
        {
            int val;
            return int.TryParse(str, out val)
                && val >= 0
                && val <= 255;
        }

        /// <summary>
        /// Any text int.TryParse accepts, with no range; numbers beyond the int range fail.
        /// </summary>
        public static bool IsValidNum(string str)
        {
            int val;
            return int.TryParse(str, out val);
        }


        /// <summary>
        /// Port boxes treat the typed character as appended whatever the caret or selection: "6553"
        /// plus "6" is checked as "65536" and refused.
        /// </summary>
        private void TextBox_PreviewTextInput_FileServerPort(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !IsValidPort(((TextBox)sender).Text + e.Text);
            // The hand-written replacement applies only when the selection length equals the box's
            // MaxLength.
            if (e.Handled
               && ((TextBox)sender).SelectionLength == ((TextBox)sender).MaxLength)
            {
                ((TextBox)sender).Text = e.Text;
                ((TextBox)sender).CaretIndex = 1;
            }
        }

        public static bool IsValidPort(string str)
        {
            int val;
            // A port number is 0 to 65535.
            return int.TryParse(str, out val)
                && val >= 0
                && val <= 65535;
        }

        /// <summary>
        /// Cancels the close and hides this control instead, so the entered values remain for the
        /// next showing.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
            this.Visibility = Visibility.Hidden;

        }

        /// <summary>
        /// Empties the file server's four octet boxes and its port; the next three handlers do the
        /// same for their own groups.
        /// </summary>
        private void EraseFileServerButton_Click(object sender, RoutedEventArgs e)
        {
            FileServer1.Text = "";
            FileServer2.Text = "";
            FileServer3.Text = "";
            FileServer4.Text = "";
            FilePortNum.Text = "";
        }
        private void ErasePrimServerButton_Click(object sender, RoutedEventArgs e)
        {
            PrimServer1.Text = "";
            PrimServer2.Text = "";
            PrimServer3.Text = "";
            PrimServer4.Text = "";
            PrimPortNum.Text = "";
        }
        private void EraseAltServerButton_Click(object sender, RoutedEventArgs e)
        {
            AltServer1.Text = "";
            AltServer2.Text = "";
            AltServer3.Text = "";
            AltServer4.Text = "";
            AltPortNum.Text = "";
        }
        private void EraseListenPortButton_Click(object sender, RoutedEventArgs e)
        {
            ListenPortNum.Text = "";
        }
        /// <summary>
        /// Show-password on: the PasswordBox passed as the CheckBox's CommandParameter is copied
        /// into the visible PasswordShow box and the two swap visibility.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            var passwordBox = (sender as CheckBox).CommandParameter as PasswordBox;
            String password = passwordBox.Password;           //Assign textbox data to field1
            Passwordtxt.Visibility = System.Windows.Visibility.Hidden;
            PasswordShow.Visibility = System.Windows.Visibility.Visible; //Set the textbox1 to visible
            PasswordShow.Text = password;             // Assign field1 to the textbox2
        }

        /// <summary>
        /// Copying back before hiding keeps edits made in the visible box.
        /// </summary>
        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            var passwordBox = (sender as CheckBox).CommandParameter as PasswordBox; //Assign the passwordbox that is binded using commandparameter
            passwordBox.Password = PasswordShow.Text;          //Assign the textbox2 data to passwordbox
            Passwordtxt.Visibility = System.Windows.Visibility.Visible; //set the passwordbox to visible
            PasswordShow.Visibility = System.Windows.Visibility.Hidden;    //Hide the textbox2
        }

        /// <summary>
        /// Runs the typed-settings path: show the wait window, publish the addresses to the host,
        /// validate the enabled grids, then size, render and save the QR code and its text copy.
        /// </summary>
        private void PrintConfig_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            // Starts as success; the checks below can only lower it to 0.
            result = 1;
            PasswordBox passwordBox = button.CommandParameter as PasswordBox; //Assign the passwordbox that is binded using commandparameter
            // While the password is shown, edits live only in PasswordShow, so they are copied
            // into the PasswordBox that the checks and the payload read.
            if (ShowPasswordBox.IsChecked == true)
            {
                passwordBox.Password = PasswordShow.Text;          //Assign the textbox2 data to passwordbox
            }
            // The wait window is shown before validation so a failure can reuse it for the error
            // text.
            _parent.WaitWindow.Title = "Processing...";
            _parent.WaitWindow.RedText.Text = "QR Code is being generated!";
            _parent.WaitWindow.RedText.Foreground = new SolidColorBrush(Colors.Blue);
            _parent.WaitWindow.Description.Text = "Wait until the unit is ready...";
            _parent.WaitWindow.OK.IsEnabled = false;
            _parent.WaitWindow.Topmost = true;
            _parent.CenterWindowOnScreen(_parent.WaitWindow);
            _parent.WaitWindow.Show();

            _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Debug, " Barcode Config: {0}", "QR Code is being generated");
            _parent.FileServerIP = FileServer1.Text + "." + FileServer2.Text + "." + FileServer3.Text + "." + FileServer4.Text;
            _parent.FileServerPort = FilePortNum.Text;
            _parent.PrimServerIP = PrimServer1.Text + "." + PrimServer2.Text + "." + PrimServer3.Text + "." + PrimServer4.Text;
            _parent.PrimServerPort = PrimPortNum.Text;
            _parent.AltServerIP = AltServer1.Text + "." + AltServer2.Text + "." + AltServer3.Text + "." + AltServer4.Text;
            _parent.AltServerPort = AltPortNum.Text;
            _parent.ListenPort = ListenPortNum.Text;

            //if everything filled result =1 if not 0
            if (WifiGrid.IsEnabled)
            {
                // Wi-Fi values are required only while the Wi-Fi grid is enabled.
                if (SSIDTextBox.Text == ""
                || BString == ""
                || SecString == ""
                || passwordBox.Password == "")
                {
                    result = 0;
                }
            }
            if (ServerGrid.IsEnabled)
            {
                // Server values are required only while the server grid is enabled; all twelve
                // octets and four ports must be present.
                if (FileServer1.Text == ""
                || FileServer2.Text == ""
                || FileServer3.Text == ""
                || FileServer4.Text == ""

                || PrimServer1.Text == ""
                || PrimServer2.Text == ""
                || PrimServer3.Text == ""
                || PrimServer4.Text == ""

                || AltServer1.Text == ""
                || AltServer2.Text == ""
                || AltServer3.Text == ""
                || AltServer4.Text == ""

                || ListenPortNum.Text == ""
                || FilePortNum.Text == ""
                || PrimPortNum.Text == ""
                || AltPortNum.Text == "")

                {
                    result = 0;
                }
                // Pasted text skips the keystroke checks, so the ranges are checked again here.
                TextBox[] addresses = { FileServer1, FileServer2, FileServer3, FileServer4, PrimServer1, PrimServer2, PrimServer3, PrimServer4,
                    AltServer1, AltServer2, AltServer3, AltServer4 };
                TextBox[] ports = { ListenPortNum, FilePortNum, PrimPortNum, AltPortNum };
                // Each octet must pass IsValid and each port IsValidPort; an empty box fails here
                // as well.
                if (Array.Exists(addresses, f => !IsValid(f.Text)) || Array.Exists(ports, f => !IsValidPort(f.Text)))
                {
                    result = 0;
                }
            }

            // On failure the wait window shows the error with OK enabled and nothing is written;
            // when neither grid is enabled no check runs and the payload below stays empty.
            if (result == 0)
            {
                _parent.WaitWindow.RedText.Text = "Error Message";
                _parent.WaitWindow.RedText.Foreground = new SolidColorBrush(Colors.Red);
                _parent.WaitWindow.Description.Text = "Generating the QR Code is not allowed! All enabled data fields must be filled with proper data, no empty data fields must be present.";
                _parent.WaitWindow.OK.IsEnabled = true;
                return;
            }

            IgFile = new ImageFile(NewName);

            // Width in inches is the designer's maximum width over its render dpi and height is
            // fixed at 0.56 inch; pixels are inches × device dpi × Scale, with Scale forced to 1
            // on the shared designer. For example 600 / 300 gives 2 inches, or 600 px at 300 dpi,
            // and 0.56 × 300 truncates to 168 px.
            IgFile.WidthInches = _parent.DesignerView.maxIgWidth / _parent.DesignerView.RenderDpi;
            IgFile.HeightInches = 0.56;
            _parent.DesignerView.Scale = 1;
            IgFile.Width = (int)(IgFile.WidthInches * (_parent.DesignerView._x_dpi_int) * _parent.DesignerView.Scale);
            IgFile.Height = (int)(IgFile.HeightInches * (_parent.DesignerView._y_dpi_int) * _parent.DesignerView.Scale);

            Barcode myBarcode = new Barcode(false, IgFile, 0, false);

            // Payload entries read "Group,KEY:value" joined by ";"; only values are encrypted,
            // keys stay readable, and SymmetricalEncrypt never turns a character into ":" or ";",
            // so the separators keep their meaning.
            myBarcode.barcode_Value = "";
            if (ServerGrid.IsEnabled)
            {
                myBarcode.barcode_Value += "Server,FILE_SERVER_IP:" + (_enableEnc ? SymmetricalEncrypt(_parent.FileServerIP) : _parent.FileServerIP)
                   + ";Server,FILE_SERVER_PORT:" + (_enableEnc ? SymmetricalEncrypt(_parent.FileServerPort) : _parent.FileServerPort)
                   + ";Server,PRIM_SERVER_IP:" + (_enableEnc ? SymmetricalEncrypt(_parent.PrimServerIP) : _parent.PrimServerIP)
                   + ";Server,PRIM_SERVER_PORT:" + (_enableEnc ? SymmetricalEncrypt(_parent.PrimServerPort) : _parent.PrimServerPort)
                   + ";Server,ALT_SERVER_IP:" + (_enableEnc ? SymmetricalEncrypt(_parent.AltServerIP) : _parent.AltServerIP)
                   + ";Server,ALT_SERVER_PORT:" + (_enableEnc ? SymmetricalEncrypt(_parent.AltServerPort) : _parent.AltServerPort)
                   + ";Server,LISTEN_PORT:" + (_enableEnc ? SymmetricalEncrypt(_parent.ListenPort) : _parent.ListenPort);

            }

            // With both grids the Wi-Fi part starts with ";" to follow the server part; with Wi-Fi
            // alone it starts without one, so the payload never opens with a separator.
            if (WifiGrid.IsEnabled && ServerGrid.IsEnabled)
            {
                myBarcode.barcode_Value += ";Wifi,SSID:" + (_enableEnc ? SymmetricalEncrypt(SSIDTextBox.Text) : SSIDTextBox.Text)
                + ";Wifi,PASSWORD:" + (_enableEnc ? SymmetricalEncrypt(passwordBox.Password) : passwordBox.Password)
                + ";Wifi,BAND:" + (_enableEnc ? SymmetricalEncrypt(BString) : BString)
                + ";Wifi,SUITE:" + (_enableEnc ? SymmetricalEncrypt(SecString) : SecString);

            }
            else if (WifiGrid.IsEnabled)
            {
                myBarcode.barcode_Value += 
                  "Wifi,SSID:" + (_enableEnc ? SymmetricalEncrypt(SSIDTextBox.Text) : SSIDTextBox.Text)
                + ";Wifi,PASSWORD:" + (_enableEnc ? SymmetricalEncrypt(passwordBox.Password) : passwordBox.Password)
                + ";Wifi,BAND:" + (_enableEnc ? SymmetricalEncrypt(BString) : BString)
                + ";Wifi,SUITE:" + (_enableEnc ? SymmetricalEncrypt(SecString) : SecString);

            }
           


            // The barcode sits at key 0 of the image's objects; after Render its raw pixel buffer
            // becomes a BitmapSource using the format and palette derived from its bits per pixel.
            IgFile.imgObjs.Add(0, myBarcode);
            myBarcode.Render();

            BitmapSource image = BitmapSource.Create((int)myBarcode.img.width, (int)myBarcode.img.height,
                                                        myBarcode.img.dpi_x, myBarcode.img.dpi_y,
                                                        Helpers.BppToPixelFormat(myBarcode.img.bpp), Helpers.bppToBitmapPalette(myBarcode.img.bpp),
                                                        myBarcode.img.data, myBarcode.img.rowStride);

            //Prepare the bitmap encoder
            BitmapEncoder encoder = new BmpBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(image));
            // Creates the output folder under the program's base directory; an existing folder is
            // left as it is.
            Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "ConfigureByBarcode");
            // An empty FileName gets the same timestamp format as NewName, written back so the
            // user sees the name used.
            if (FileName.Text == "")
            {
                FileName.Text = DateTime.Now.ToString("dd_MM_yyyy - hh-mm-ss");
            }
            var fileName = AppDomain.CurrentDomain.BaseDirectory + "ConfigureByBarcode/" + FileName.Text + ".bmp";
            // The text copy's name carries a prefix telling whether the values were encrypted.
            var textFileName = AppDomain.CurrentDomain.BaseDirectory + "ConfigureByBarcode/" + (_enableEnc ? "Encrypted " : "Un-Encrypted") + FileName.Text + ".txt";
            // Failure writing the text copy is ignored so the bitmap is still saved.
            try
            {
                File.WriteAllText(textFileName, myBarcode.barcode_Value);
            }
            catch
            {
            }
            // FileMode.Create overwrites a bitmap of the same name.
            using (var stream = new FileStream(fileName, FileMode.Create))
            {
                encoder.Save(stream);
            }
            
            // Reaching this point means validation passed, so result is still 1 and the success
            // text is shown.
            if (result == 1)
            {
                _parent.WaitWindow.RedText.Text = "Success";
                _parent.WaitWindow.RedText.Foreground = new SolidColorBrush(Colors.Green);
                _parent.WaitWindow.Description.Text = "QR Code is generated!";
                _parent.WaitWindow.OK.IsEnabled = true;
            }
            _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Debug, " Barcode Config: {0}", "QR Code is generated");
        }

        /// <summary>
        /// Encodes each character by XOR with a password character chosen at index (i + 1) mod
        /// password length, so with a five-character password position 0 uses password character 1
        /// and position 4 wraps to character 0. Empty input or an empty password returns "".
        /// </summary>
        private static string SymmetricalEncrypt(string buffer, string password = "spa07")
        {
            string resultBuffer = "";
            int nLength = buffer.Length;
            int nPLength = password.Length;

            string sEncryptChar = "";
            string sResultChar = "";
            int nEncryptValue = 0;
            if ((nLength == 0) || (nPLength == 0))
            {
                return "";
            }
            for (int i = 0; i < nLength; i++)
            {
                string pwdchar = password.Substring((i + 1) % nPLength, 1);
                sEncryptChar = buffer.Substring(i, 1);

                nEncryptValue = Char.ConvertToUtf32(pwdchar, 0) ^ Char.ConvertToUtf32(sEncryptChar, 0);

                // A result under 32, or equal to 58 (":") or 59 (";"), keeps the plain character:
                // "A" (65) XOR "B" (66) is 3, so "A" is written unchanged.
                if ((nEncryptValue < 32) || (nEncryptValue == 58) || (nEncryptValue == 59))//避免解密数据出错
                {
                    sResultChar = sEncryptChar;
                }
                else
                {
                    sResultChar = Char.ConvertFromUtf32(nEncryptValue);
                }


                // Characters are appended one by one; each step builds a new string.
                resultBuffer += sResultChar;
            }
            return resultBuffer;
        }

        /// <summary>
        /// Leaving the visible password box with fewer than 8 characters, or with exactly 64 that
        /// are not all hex, disables PrintConfig with a message; these focus handlers never
        /// re-enable it, the key-up handlers do.
        /// </summary>
        private void PasswordShow_LostFocus(object sender, RoutedEventArgs e)
        {
            if(WifiGrid.IsEnabled)
            {
                if (((TextBox)sender).Text.Length < 8)
                {
                    MessageBox.Show("Password needs to be 8-64 characters");
                    PrintConfig.IsEnabled = false;

                }
                if (((TextBox)sender).Text.Length == 64 && OnlyHexInString(((TextBox)sender).Text) == false)
                {
                    MessageBox.Show("64 Character input needs to be Hex values only");
                    PrintConfig.IsEnabled = false;
                }
            }
            
        }
        /// <summary>
        /// True when the whole string is one or more hex digits; an empty string fails.
        /// </summary>
        public bool OnlyHexInString(string test)
        {
            return Regex.IsMatch(test, @"\A\b[0-9a-fA-F]+\b\Z");
        }

        private void Passwordtxt_LostFocus(object sender, RoutedEventArgs e)
        {
            if (WifiGrid.IsEnabled)
            {
                if (((PasswordBox)sender).Password.Length < 8)
                {
                    MessageBox.Show("Password needs to be 8-64 characters");
                    PrintConfig.IsEnabled = false;
                }
                if (((PasswordBox)sender).Password.Length == 64 && OnlyHexInString(((PasswordBox)sender).Password) == false)
                {
                    MessageBox.Show("64 Character input needs to be Hex values only");
                    PrintConfig.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// An SSID shorter than 2 characters disables PrintConfig when the box loses focus.
        /// </summary>
        private void SSIDTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (WifiGrid.IsEnabled)
            {
                if (((TextBox)sender).Text.Length < 2)
                {
                    MessageBox.Show("Name needs to be 2-36 characters");
                    PrintConfig.IsEnabled = false;

                }
            }
        }

        /// <summary>
        /// Disables PrintConfig for a short SSID, then enables it when either password box holds at
        /// least 8 characters and the SSID at least 2; only the Wi-Fi fields are consulted here.
        /// </summary>
        private void SSIDTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            //Needed to change Print Button enabled/disabled based on acceptable input length 
            if (WifiGrid.IsEnabled)
            {
                if (((TextBox)sender).Text.Length < 2)
                {
                    PrintConfig.IsEnabled = false;
                }
            }
            if (WifiGrid.IsEnabled)
            {
                if (Passwordtxt.Password.Length >= 8 || PasswordShow.Text.Length >= 8)
                {
                    if (SSIDTextBox.Text.Length >= 2)
                    {
                        PrintConfig.IsEnabled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Same rule as SSIDTextBox_KeyUp, triggered by typing in the visible password box.
        /// </summary>
        private void PasswordShow_KeyUp(object sender, KeyEventArgs e)
        {
            if (WifiGrid.IsEnabled)
            {
                if (((TextBox)sender).Text.Length < 8)
                {
                    PrintConfig.IsEnabled = false;
                }
            }
            if (WifiGrid.IsEnabled)
            {
                if (Passwordtxt.Password.Length >= 8 || PasswordShow.Text.Length >= 8)
                {
                    if (SSIDTextBox.Text.Length >= 2)
                    {
                        PrintConfig.IsEnabled = true;
                    }
                }
            }

        }

        /// <summary>
        /// Same rule again, triggered by typing in the hidden PasswordBox.
        /// </summary>
        private void Passwordtxt_KeyUp(object sender, KeyEventArgs e)
        {
            //Needed to change Print Button enabled/disabled based on acceptable input length 
            if (WifiGrid.IsEnabled)
            {
                if (((PasswordBox)sender).Password.Length < 8)
                {
                    PrintConfig.IsEnabled = false;
                }
            }
            if (WifiGrid.IsEnabled)
            {
                if (Passwordtxt.Password.Length >= 8 || PasswordShow.Text.Length >= 8)
                {
                    if (SSIDTextBox.Text.Length >= 2)
                    {
                        PrintConfig.IsEnabled = true;
                    }
                }
            }
        }
        /// <summary>
        /// The whole key reported as Key.Oem2 is suppressed, whatever character it would type, and
        /// a message explains why.
        /// </summary>
        private void Passwordtxt_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Oem2)
            {

                MessageBox.Show("Use of ? in Password is not allowed");
                e.Handled = true;
            }
        }
        private void PasswordShow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Oem2)
            {
                MessageBox.Show("Use of ? in Password is not allowed");
                e.Handled = true;
            }
        }

        /// <summary>
        /// Enables the server grid and recomputes the button: any empty server box disables it;
        /// otherwise it is enabled unless the Wi-Fi grid is on with too short a password or SSID.
        /// </summary>
        private void EnableServer_Checked(object sender, RoutedEventArgs e)
        {
            ServerGrid.IsEnabled = true;
            //Needed to change Print Button enabled/disabled based on acceptable input length 
            if (
                FileServer1.Text == ""
                || FileServer2.Text == ""
                || FileServer3.Text == ""
                || FileServer4.Text == ""

                || PrimServer1.Text == ""
                || PrimServer2.Text == ""
                || PrimServer3.Text == ""
                || PrimServer4.Text == ""

                || AltServer1.Text == ""
                || AltServer2.Text == ""
                || AltServer3.Text == ""
                || AltServer4.Text == ""

                || ListenPortNum.Text == ""
                || FilePortNum.Text == ""
                || PrimPortNum.Text == ""
                || AltPortNum.Text == "")
            {
                PrintConfig.IsEnabled = false;

            }
            else//Check if any of grids are enabled to enable print button
            {
                PrintConfig.IsEnabled = true;
                if (WifiGrid.IsEnabled)
                {
                    if ((Passwordtxt.Password.Length >= 8 || PasswordShow.Text.Length >= 8)
                        && SSIDTextBox.Text.Length >= 2)
                    {
                        PrintConfig.IsEnabled = true;
                    }
                    else
                    {
                        PrintConfig.IsEnabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// Disables the server grid; with Wi-Fi on the button follows the Wi-Fi rule, and with both
        /// grids off its state is left as it was.
        /// </summary>
        private void EnableServer_Unchecked(object sender, RoutedEventArgs e)
        {
            ServerGrid.IsEnabled = false;
            //Check if any of grids are enabled to enable print button
            if (WifiGrid.IsEnabled)
            {
                if ((Passwordtxt.Password.Length >= 8 || PasswordShow.Text.Length >= 8)
                    && SSIDTextBox.Text.Length >= 2)
                {
                    PrintConfig.IsEnabled = true;
                }
                else
                {
                    PrintConfig.IsEnabled = false;
                }


            }
        }

        /// <summary>
        /// Wi-Fi input is checked first; too short disables the button and returns without looking
        /// at the server fields, otherwise an enabled server grid with an empty box turns it off
        /// again.
        /// </summary>
        private void EnableWifi_Checked(object sender, RoutedEventArgs e)
        {

            WifiGrid.IsEnabled = true;
            //Needed to change Print Button enabled/disabled based on acceptable input length 
            if ((Passwordtxt.Password.Length >= 8 || PasswordShow.Text.Length >= 8)
                && SSIDTextBox.Text.Length >= 2)
            {
                PrintConfig.IsEnabled = true;
            }
            else
            {
                PrintConfig.IsEnabled = false;
                return;
            }
            //Check if any of grids are enabled to enable print button
            if (ServerGrid.IsEnabled)
            {
                if (
                FileServer1.Text == ""
                || FileServer2.Text == ""
                || FileServer3.Text == ""
                || FileServer4.Text == ""

                || PrimServer1.Text == ""
                || PrimServer2.Text == ""
                || PrimServer3.Text == ""
                || PrimServer4.Text == ""

                || AltServer1.Text == ""
                || AltServer2.Text == ""
                || AltServer3.Text == ""
                || AltServer4.Text == ""

                || ListenPortNum.Text == ""
                || FilePortNum.Text == ""
                || PrimPortNum.Text == ""
                || AltPortNum.Text == "")
                {
                    PrintConfig.IsEnabled = false;
                }
                else
                {
                    PrintConfig.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// With the server grid on the button follows its emptiness check; with both grids off the
        /// button is left as it was.
        /// </summary>
        private void EnableWifi_Unchecked(object sender, RoutedEventArgs e)
        {

            WifiGrid.IsEnabled = false;
            //Check if any of grids are enabled to enable print button
            if (ServerGrid.IsEnabled)
            {
                if (
                FileServer1.Text == ""
                || FileServer2.Text == ""
                || FileServer3.Text == ""
                || FileServer4.Text == ""

                || PrimServer1.Text == ""
                || PrimServer2.Text == ""
                || PrimServer3.Text == ""
                || PrimServer4.Text == ""

                || AltServer1.Text == ""
                || AltServer2.Text == ""
                || AltServer3.Text == ""
                || AltServer4.Text == ""

                || ListenPortNum.Text == ""
                || FilePortNum.Text == ""
                || PrimPortNum.Text == ""
                || AltPortNum.Text == "")
                {
                    PrintConfig.IsEnabled = false;
                }
                else
                {
                    PrintConfig.IsEnabled = true;
                }
            }

        }
        /// <summary>
        /// Runs on key-up anywhere in the grid and combines both rules: a Wi-Fi failure disables
        /// and returns, then server emptiness decides; value ranges are checked only at generation.
        /// </summary>
        private void Grid_KeyUp(object sender, KeyEventArgs e)
        {
            if (WifiGrid.IsEnabled)
            {
                if ((Passwordtxt.Password.Length >= 8 || PasswordShow.Text.Length >= 8)
                    && SSIDTextBox.Text.Length >= 2)
                {
                    PrintConfig.IsEnabled = true;
                }
                else
                {
                    PrintConfig.IsEnabled = false;
                    return;
                }
            }
            //Check if any of grids are enabled to enable print button
            if (ServerGrid.IsEnabled)
            {
                if (
                FileServer1.Text == ""
                || FileServer2.Text == ""
                || FileServer3.Text == ""
                || FileServer4.Text == ""

                || PrimServer1.Text == ""
                || PrimServer2.Text == ""
                || PrimServer3.Text == ""
                || PrimServer4.Text == ""

                || AltServer1.Text == ""
                || AltServer2.Text == ""
                || AltServer3.Text == ""
                || AltServer4.Text == ""

                || ListenPortNum.Text == ""
                || FilePortNum.Text == ""
                || PrimPortNum.Text == ""
                || AltPortNum.Text == "")
                {
                    PrintConfig.IsEnabled = false;
                }
                else
                {
                    PrintConfig.IsEnabled = true;
                }
            }
        }
        /// <summary>
        /// Builds one QR code from a chosen CSV file: column 0 of the first data row names the
        /// output files and column 1 is written as the payload exactly as read.
        /// </summary>
        public void GenerateFromCSVButton_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog { Filter = "CSV files (*.csv)|*.csv" };
            // Cancelling the dialog leaves everything untouched and shows no wait window.
            if (dialog.ShowDialog() != true) return;
            OpenPathCsv = dialog.FileName;
            _parent.WaitWindow.Title = "Processing...";
            _parent.WaitWindow.RedText.Text = "QR Code is being generated!";
            _parent.WaitWindow.RedText.Foreground = new SolidColorBrush(Colors.Blue);
            _parent.WaitWindow.Description.Text = "Wait until the unit is ready...";
            _parent.WaitWindow.OK.IsEnabled = false;
            _parent.WaitWindow.Topmost = true;
            _parent.CenterWindowOnScreen(_parent.WaitWindow);
            _parent.WaitWindow.Show();
            result = 1;
            DataTable csvTable = new DataTable();
            try
            {
                // The second CsvReader argument marks the first record as a header, which is why a
                // one-record file is read from the column names below.
                using (CsvReader csvReader =
             new CsvReader(new StreamReader(System.IO.File.OpenRead(OpenPathCsv)), true))
                {
                    try
                    {
                        // The whole file is loaded, but only the first data row is used.
                        csvTable.Load(csvReader);
                        IgFile = new ImageFile(NewName);
                        IgFile.WidthInches = _parent.DesignerView.maxIgWidth / _parent.DesignerView.RenderDpi;
                        IgFile.HeightInches = 0.56;
                        _parent.DesignerView.Scale = 1;
                        IgFile.Width = (int)(IgFile.WidthInches * (_parent.DesignerView._x_dpi_int) * _parent.DesignerView.Scale);
                        IgFile.Height = (int)(IgFile.HeightInches * (_parent.DesignerView._y_dpi_int) * _parent.DesignerView.Scale);
                        Barcode myBarcode = new Barcode(false, IgFile, 0, false);
                        // The first data row holds the name and then the payload. A file of one
                        // record has them in the header that the reader takes from that record.
                        myBarcode.barcode_Value = csvTable.Rows.Count > 0 ? csvTable.Rows[0][1].ToString() : csvTable.Columns[1].ToString();
                        IgFile.imgObjs.Add(0, myBarcode);
                        myBarcode.Render();
                        BitmapSource image = BitmapSource.Create((int)myBarcode.img.width, (int)myBarcode.img.height,
                                                                    myBarcode.img.dpi_x, myBarcode.img.dpi_y,
                                                                    Helpers.BppToPixelFormat(myBarcode.img.bpp), Helpers.bppToBitmapPalette(myBarcode.img.bpp),
                                                                    myBarcode.img.data, myBarcode.img.rowStride);

                        BitmapEncoder encoder = new BmpBitmapEncoder();
                        encoder.Frames.Add(BitmapFrame.Create(image));

                        Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "ConfigureByBarcode");

                        FileName.Text = csvTable.Rows.Count > 0 ? csvTable.Rows[0][0].ToString() : csvTable.Columns[0].ToString();

                        var fileName = AppDomain.CurrentDomain.BaseDirectory + "ConfigureByBarcode/" + FileName.Text + ".bmp";
                        // The text copy is always named with the "Encrypted " prefix, and the
                        // payload is written without passing through SymmetricalEncrypt.
                        var textFileName = AppDomain.CurrentDomain.BaseDirectory + "ConfigureByBarcode/" + "Encrypted " + FileName.Text + ".txt";
                        try
                        {
                            File.WriteAllText(textFileName, myBarcode.barcode_Value);
                        }
                        catch
                        {
                        }
                        using (var stream = new FileStream(fileName, FileMode.Create))
                        {
                            encoder.Save(stream);
                        }


                    }
                    catch
                    {
                        // Any failure after the file opened, such as fewer than two columns or a
                        // failed render or save, marks the run failed.
                        result = 0;
                    }


                    // Success text is shown only when nothing in the inner block threw.
                    if (result == 1)
                    {
                        _parent.WaitWindow.RedText.Text = "Success";
                        _parent.WaitWindow.RedText.Foreground = new SolidColorBrush(Colors.Green);
                        _parent.WaitWindow.Description.Text = "QR Code is generated!";
                        _parent.WaitWindow.OK.IsEnabled = true;
                    }

                }
            }
            catch
            {
                // Failure to open or read the CSV file lands here.
                result = 0;
            }
            // A file that cannot be read, or a code that cannot be made, is reported too.
            if (result == 0)
            {
                _parent.WaitWindow.RedText.Text = "Error Message";
                _parent.WaitWindow.RedText.Foreground = new SolidColorBrush(Colors.Red);
                _parent.WaitWindow.Description.Text = "Generating the QR Code from the CSV file was not possible!";
                _parent.WaitWindow.OK.IsEnabled = true;
            }
        }
    }

}
