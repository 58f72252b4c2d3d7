using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using CoreNet.ImageGen;

namespace App.Windows
{
    /// <summary>
    /// Interaction logic for ServerPopup.xaml
    /// </summary>

   ///////<summary>
   ///Class <c>ServerPopup</c> defines the popup window that shows up when the user clicks on the Server button
   ///</summary>
    public partial class ServerPopup : Window
    {
        MainWindow _parent;
        /// <summary>
        /// 1 means every command got a reply; 0 covers a missing, closed or unresponsive port.
        /// </summary>
        private int result; //Holds the result of the task that is run throughout the process
        private string _newName = "";

        /////////<summary>
        ///Constructor: takes the main window as an input and keeps a reference to it in order to use its variables to control GUI and the Unit.
        ///CAUTION: The editing of the GUI should only be done within the main program however, we needed this reference while switching between two windows
        ///</summary>
        public ServerPopup(MainWindow parent)
        {
            _parent = parent;
            InitializeComponent();
        }

        private ImageFile _igFile;

        public string NewName
        {
            get
            {
                // When no name is set, each read builds a fresh timestamp as day_month_year -
                // hour-minute-second, so two reads can return different names.
                return (_newName == "") ? DateTime.Now.ToString("dd_MM_yyyy - hh-mm-ss") : _newName;
            }
            set
            {
                // Assigning an equal value leaves the field untouched.
                if (_newName != value)
                {
                    _newName = value;
                }
            }
        }

        private BitmapSource _bmp;

        public ImageFile IgFile { get => _igFile; set => _igFile = value; }
        public BitmapSource Bmp { get => _bmp; set => _bmp = value; }

        /////////<summary>
        ///Method <c>SaveServer</c> is the execution of the Save Button in the ServerPopup, it makes sure values entered into the textboxes are created, shows a waitWindow to the user until task is done 
        ///and calls SaveTask to handle the transmission of settings results between the respective devices.
        ///</summary>
        private async void SaveServer(object sender, RoutedEventArgs e)
        {
            //Logging
            _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Infon3, " Server Settings: {0}", "Saving Server Settings");

            _parent.FileServerIP = FileServer1.Text + "." + FileServer2.Text + "." + FileServer3.Text + "." + FileServer4.Text;
            _parent.FileServerPort = FilePortNum.Text;
            _parent.PrimServerIP = PrimServer1.Text + "." + PrimServer2.Text + "." + PrimServer3.Text + "." + PrimServer4.Text;
            _parent.PrimServerPort = PrimPortNum.Text;
            _parent.AltServerIP = AltServer1.Text + "." + AltServer2.Text + "." + AltServer3.Text + "." + AltServer4.Text;
            _parent.AltServerPort = AltPortNum.Text;
            _parent.ListenPort = ListenPortNum.Text;

            // A joined address always contains its three dots and is never empty, so a blank octet
            // can only be caught by testing each box.
            if (_parent.FileServerIP == "" || _parent.FileServerPort == "" || _parent.PrimServerIP == "" || _parent.PrimServerPort == "" ||  _parent.AltServerIP == "" || _parent.AltServerPort == ""  || _parent.ListenPort == "" || FileServer1.Text == "" || FileServer2.Text == "" || FileServer3.Text == "" ||
                FileServer4.Text == "" || PrimServer1.Text == "" || PrimServer2.Text == "" || PrimServer3.Text == "" || PrimServer4.Text == "" || AltServer1.Text == "" || AltServer2.Text == "" || AltServer3.Text == "" ||
                AltServer4.Text == "")
            {
                MessageBox.Show("One of the fields is empty, save will not go through. Fill out all required fields before clicking save button.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            //Only digits may be sent to the unit, pasted text is not filtered while typing
            TextBox[] fields = { FileServer1, FileServer2, FileServer3, FileServer4, FilePortNum, PrimServer1, PrimServer2, PrimServer3, PrimServer4, PrimPortNum,
                AltServer1, AltServer2, AltServer3, AltServer4, AltPortNum, ListenPortNum };
            // All() is true for an empty string, so a blank field passes here; the empty check
            // above has to run first.
            if (fields.Any(f => !f.Text.All(c => c >= '0' && c <= '9')))
            {
                MessageBox.Show("One of the fields contains characters other than digits, save will not go through. Correct the values before clicking save button.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // Pasted text skips the range checks too, so each address part must be 0-255 and each
            // port a valid port number.
            TextBox[] ports = { FilePortNum, PrimPortNum, AltPortNum, ListenPortNum };
            if (fields.Any(f => ports.Contains(f) ? !IsValidPort(f.Text) : !IsValid(f.Text)))
            {
                MessageBox.Show("One of the fields is out of range, save will not go through. Address fields take 0-255 and port fields 0-65535.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // PortBusy stays set for the whole exchange and is cleared only after the outcome is
            // shown, whether it succeeded or not.
            _parent.PortBusy = true;
            _parent.WaitWindow.Title = "Communicating with the unit...";
            _parent.WaitWindow.RedText.Text = "The new settings are being configured";
            _parent.WaitWindow.RedText.Foreground = new SolidColorBrush(Colors.Blue);
            _parent.WaitWindow.Description.Text = "Wait until the unit is ready...";
            // OK stays disabled until an outcome is known, so the wait window cannot be dismissed
            // mid-exchange.
            _parent.WaitWindow.OK.IsEnabled = false;
            _parent.WaitWindow.Topmost = true;
            _parent.CenterWindowOnScreen(_parent.WaitWindow);
            _parent.WaitWindow.Show();
            // Reset so a success from an earlier save cannot be reported for this one.
            result = 0;
            // Window_Closing cancels the close and only hides the popup, so this call leaves the
            // instance and its typed values in place for the next opening. After this only the
            // wait window stays visible while the unit is configured.
            Close();

            // SaveTask has no await inside, so it runs entirely on a worker thread; result is
            // written there and read here on the UI thread once the task is done.
            await Task.Run(() => SaveTask());
            
            if (result == 1)
            {
                _parent.WaitWindow.RedText.Text = "Success";
                _parent.WaitWindow.RedText.Foreground = new SolidColorBrush(Colors.Green);
                _parent.WaitWindow.Description.Text = "Server Settings are Applied!";
                _parent.WaitWindow.OK.IsEnabled = true;
            }
            else
            {
                _parent.WaitWindow.RedText.Text = "Error Message";
                _parent.WaitWindow.RedText.Foreground = new SolidColorBrush(Colors.Red);
                _parent.WaitWindow.Description.Text = "Server Settings could not be applied!";
                _parent.WaitWindow.OK.IsEnabled = true;
            }
            _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Infon3, " Server Settings: {0}", "Server Settings Saved");
            _parent.PortBusy = false;
        }

        /////////<summary>
        ///Method <c>SaveTask</c> sends the server configuration to the unit via the serial terminal
        ///</summary>
        async Task SaveTask()
        {
            if (_parent.ConsolePage.SerialPort != null) //Having a valid serial port
            {
                if (_parent.ConsolePage.SerialPort.IsOpen) //Having a open serial port
                {
                    _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Infon3, " Server Settings: {0}", "Sending commands to the unit for loading server configuration");
                    // Each command clears the receive buffer before writing, so WaitResponse only
                    // sees the reply to that command.
                    _parent.recieved_data = "";
                    // The import must come first, because every later command refers to DB. On any
                    // missing reply the method returns at once with result 0, the remaining
                    // commands are not sent, and the ones already sent are not undone.
                    _parent.ConsolePage.WriteDataSync("from DataBarrel import DB" + "\r\n", true);  //Importing DataBarrel library

                    if (!_parent.WaitResponse(100))
                    {
                        _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Infon1, " Server Settings: {0}", "Response from the unit is not received!");
                        result = 0;
                        return;
                    }

                    // The value goes inside single quotes in the command line, so the digits-only
                    // check in SaveServer keeps quotes and line breaks out of it.
                    string serverFile = "DB.config.set('Server','FILE_SERVER_IP','" + _parent.FileServerIP + "')\r\n"; //Setting the file server IP in the unit configuration
                    _parent.recieved_data = "";
                    _parent.ConsolePage.WriteDataSync(serverFile, true);
                    if (!_parent.WaitResponse(100))
                    {
                        _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Infon1, " Server Settings: {0}", "Response from the unit is not received!");
                        result = 0;
                        return;
                    }

                    serverFile = "DB.config.set('Server','FILE_SERVER_PORT','" + _parent.FileServerPort + "')\r\n"; //Setting the file server port in the unit configuration
                    _parent.recieved_data = "";
                    _parent.ConsolePage.WriteDataSync(serverFile, true);
                    if (!_parent.WaitResponse(100))
                    {
                        _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Infon1, " Server Settings: {0}", "Response from the unit is not received!");
                        result = 0;
                        return;
                    }

                    serverFile = "DB.config.set('Server','PRIM_SERVER_IP','" + _parent.PrimServerIP + "')\r\n"; //Setting the primary server IP in the unit configuration
                    _parent.recieved_data = "";
                    _parent.ConsolePage.WriteDataSync(serverFile, true);
                    if (!_parent.WaitResponse(100))
                    {
                        _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Infon1, " Server Settings: {0}", "Response from the unit is not received!");
                        result = 0;
                        return;
                    }

                    serverFile = "DB.config.set('Server','PRIM_SERVER_PORT','" + _parent.PrimServerPort + "')\r\n";
                    _parent.recieved_data = "";
                    _parent.ConsolePage.WriteDataSync(serverFile, true);
                    if (!_parent.WaitResponse(100))
                    {
                        _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Infon1, " Server Settings: {0}", "Response from the unit is not received!");
                        result = 0;
                        return;
                    }

                    serverFile = "DB.config.set('Server','ALT_SERVER_IP','" + _parent.AltServerIP + "')\r\n";
                    _parent.recieved_data = "";
                    _parent.ConsolePage.WriteDataSync(serverFile, true);
                    if (!_parent.WaitResponse(100))
                    {
                        _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Infon1, " Server Settings: {0}", "Response from the unit is not received!");
                        result = 0;
                        return;
                    }

                    serverFile = "DB.config.set('Server','ALT_SERVER_PORT','" + _parent.AltServerPort + "')\r\n";
                    _parent.recieved_data = "";
                    _parent.ConsolePage.WriteDataSync(serverFile, true);
                    if (!_parent.WaitResponse(100))
                    {
                        _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Infon1, " Server Settings: {0}", "Response from the unit is not received!");
                        result = 0;
                        return;
                    }

                    serverFile = "DB.config.set('Server','LISTEN_PORT','" + _parent.ListenPort + "')\r\n";
                    _parent.recieved_data = "";
                    _parent.ConsolePage.WriteDataSync(serverFile, true);
                    if (!_parent.WaitResponse(100))
                    {
                        _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Infon1, " Server Settings: {0}", "Response from the unit is not received!");
                        result = 0;
                        return;
                    }

                    _parent.recieved_data = "";
                    // All keys are set before the file is written, and the file is written before
                    // UpdateParams, so the unit applies the values that were just saved.
                    _parent.ConsolePage.WriteDataSync("DB.config.write('/mmc/Settings/Settings.ini')\r\n", true);
                    if (!_parent.WaitResponse(100))
                    {
                        _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Infon1, " Server Settings: {0}", "Response from the unit is not received!");
                        result = 0;
                        return;
                    }

                    _parent.recieved_data = "";
                    _parent.ConsolePage.WriteDataSync("DB.UpdateParams()\r\n", true); //Calling the DB that updates the paramaters loaded of the settings.ini 
                    if (!_parent.WaitResponse(100))
                    {
                        _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Infon1, " Server Settings: {0}", "Response from the unit is not received!");
                        result = 0;
                        return;
                    }
                    _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Infon3, " Server Settings: {0}", "Commands are sent");
                    result = 1;
                }
                else
                {
                    result = 0;
                }
            }
            else
            {
                result = 0;
            }
        }

        /////////<summary>
        ///Method <c>TextBox_PreviewTextInput</c> validates the input is a valid IP format
        ///</summary>
        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Rebuilds the text the box would hold after this keystroke from the caret and
            // selection, then checks it is 0 to 255. For "25" with the caret at 1 and no
            // selection, typing "0" gives "205" and is accepted; with the caret at 0, typing "3"
            // gives "325" and is rejected.
            if (((TextBox)sender).CaretIndex == 0)
            {
                if (((TextBox)sender).SelectionLength != 0 && ((TextBox)sender).Text.Length == 2)
                {
                    e.Handled = !IsValid(e.Text + ((TextBox)sender).Text[1].ToString());
                }
                else if (((TextBox)sender).SelectionLength != 0 && ((TextBox)sender).Text.Length == 3)
                {
                    // The typed character replaces the selected ones, so "255" with "2" selected
                    // and "9" typed is checked as "955".
                    e.Handled = !IsValid(e.Text + ((TextBox)sender).Text.Substring(((TextBox)sender).SelectionLength));
                }
                else
                {
                    e.Handled = !IsValid(e.Text + ((TextBox)sender).Text);
                }
            }
            else if (((TextBox)sender).CaretIndex == 1)
            {
                if (((TextBox)sender).Text.Length == 2 && ((TextBox)sender).SelectionLength != 0)
                {
                    e.Handled = !IsValid(((TextBox)sender).Text[0].ToString() + e.Text);
                }
                else if(((TextBox)sender).Text.Length == 2)
                {
                    e.Handled = !IsValid(((TextBox)sender).Text[0].ToString() + e.Text + ((TextBox)sender).Text[1].ToString());
                }
                else
                {
                    e.Handled = !IsValid(((TextBox)sender).Text[0].ToString() + e.Text);
                }
            }
            else if (((TextBox)sender).CaretIndex == 2)
            {
                e.Handled = !IsValid(((TextBox)sender).Text + e.Text);
            }
            else
            {
                e.Handled = !IsValid(((TextBox)sender).Text + e.Text);
            }
            // Setting Handled blocks the keystroke. If the whole text is selected, the typed
            // character replaces the text directly. In an empty box this also holds, because both
            // lengths are 0, so a letter typed into it lands here.
            if (e.Handled && ((TextBox)sender).SelectionLength == ((TextBox)sender).Text.Length)
            {
                ((TextBox)sender).Text = e.Text;
                ((TextBox)sender).CaretIndex = 1; // Set caret index to end of new text
            }
            else if (e.Handled)
            {
                _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Warn, " Server Settings: {0}", "The value you are trying to enter into the textbox is higher than 255! Please Enter a value between 0-255");
                MessageBox.Show("The value you are trying to enter into the textbox is higher than 255!\n Please Enter a value between 0-255", "Error Message", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            // Runs on the text as it stands after the replacement above, which is how a letter put
            // into an empty box gets cleared with the integer message.
            if (!IsValidNum(((TextBox)sender).Text) && ((TextBox)sender).Text!="")
            {
                _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Warn, " Server Settings: {0}", "The input has to be an integer type! Please Enter a value between 0-255");
                MessageBox.Show("The input has to be an integer type!\n Please Enter a value between 0-255", "Error Message", MessageBoxButton.OK, MessageBoxImage.Error);
                ((TextBox)sender).Text = "";
            }
        }
        public static bool IsValid(string str)
        {
            int val;
            // int.TryParse also accepts a leading sign or surrounding spaces, so "-0" counts as 0.
            return int.TryParse(str, out val) && val >= 0 && val <= 255;
        }
        public static bool IsValidNum (string str)
        {
            int val;
            return int.TryParse(str, out val);
        }
        /////////<summary>
        ///Method <c>CloseServer</c> closes the popup if user clicks the close button in the popup
        ///</summary>
        private void CloseServer(object sender, EventArgs e)
        {
            Close();
        }

        /////////<summary>
        ///Method <c>TextBox_PreviewTextInput_FileServerPort</c> checks whether server port value is valid for FileServer
        ///</summary>
        private void TextBox_PreviewTextInput_FileServerPort(object sender, TextCompositionEventArgs e)
        {
            // Always checks the typed character as appended to the end, whatever the caret
            // position. The range is that of a port number, 0 to 65535.
            e.Handled = !IsValidPort(((TextBox)sender).Text + e.Text);
            // Replaces the text only when the selection is exactly MaxLength long. With "12345"
            // fully selected, typing "7" gives "123457", which is rejected, and the box becomes
            // "7". A shorter full selection does not take this path.
            if (e.Handled && ((TextBox)sender).SelectionLength == ((TextBox)sender).MaxLength)
            {
                ((TextBox)sender).Text = e.Text; // Replace entire text with new text
                ((TextBox)sender).CaretIndex = 1; // Set caret index to end of new text
            }
        }

        /////////<summary>
        ///Method <c>IsValidPort</c> checks whether server port value is valid by accepting a port number, 0 to 65535, as a string
        ///</summary>
        public static bool IsValidPort(string str)
        {
            int val;
            return int.TryParse(str, out val) && val >= 0 && val <= 65535;
        }

        /////////<summary>
        ///Method <c>Window_Closing</c> hides the popup instead of closing it when the window is closed
        ///</summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Every close, including CloseServer and the one in SaveServer, ends here as a hide,
            // so the same window object is shown again later.
            e.Cancel = true;
            this.Visibility = Visibility.Hidden;
        }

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
    }
}
