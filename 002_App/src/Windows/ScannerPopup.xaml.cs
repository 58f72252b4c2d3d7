/*
 * A WPF dialog that lets the user edit five scanner values, checks each keystroke, and then sends
 * the values to a connected unit over the parent window's serial console. Save_Click copies the
 * text boxes into fields on the parent, hides this dialog, shows the parent's wait window and runs
 * SaveTask on a worker thread. SaveTask sends a fixed sequence of lines in Python syntax, waiting
 * for a reply after each one, and stops at the first reply that does not arrive. The outcome comes
 * back through the result field, which Save_Click reads after the await to show success or error
 * text. Closing only hides the window, so the same instance and its fields are reused.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Threading.Tasks;

namespace App.Windows
{
    /// <summary>
    /// Scanner Settings Window
    /// </summary>
    public partial class ScannerPopup : Window
    {
        /// <summary>
        /// Every step goes through the main window, which holds the logger, the wait window, the
        /// serial console, the shared receive buffer and the stored setting texts.
        /// </summary>
        private MainWindow _parent;
        /// <summary>
        /// Set to 1 when every command was answered and to 0 on any failure. SaveTask writes it on
        /// a worker thread and Save_Click reads it on the UI thread after the await; every path
        /// through SaveTask assigns it.
        /// </summary>
        private int result;

        public ScannerPopup(MainWindow parent)
        {
            _parent = parent;
            InitializeComponent();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given name; if no handler is attached, the call does
        /// nothing.
        /// </summary>
        protected void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #region Validation
        /// <summary>
        /// Normal insertion is suppressed in both branches, so the box's whole text is replaced
        /// instead. A valid key gives a single character: typing "1" into "0" yields "1", not "01".
        /// An invalid key such as "5" resets the box to "0", logs a warning and shows a message
        /// box.
        /// </summary>
        private void TextBox_PreviewTextInput_UB_Num(object sender, TextCompositionEventArgs e)
        {
            // Handled doubles as the validity flag here before it is forced to true in the else
            // branch.
            e.Handled = IsValid_UB_Num(e.Text);

            if (e.Handled)
            {
                ((TextBox)sender).Text = e.Text;
                ((TextBox)sender).CaretIndex = 1;
            }
            else
            {
                // The rejected character is kept out too, so the box holds only the reset "0".
                e.Handled = true;
                ((TextBox)sender).Text = "0";
                ((TextBox)sender).CaretIndex = 1;
                _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Warning, " {0}: {1}", "Scanner Settings", "Please Enter 0 or 1 Value is reset to 0");
                MessageBox.Show("Please Enter 0 or 1\n Value is reset to 0", "Error Message", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Checks for valid text between 0 and 1 for scanner settings
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static bool IsValid_UB_Num(string str)
        {
            Int32 result;
            // Int32.TryParse with default styles rejects letters and a lone sign, so "a" and "-"
            // return false. "0" and "1" return true, while "2" parses but fails the range check.
            if (Int32.TryParse(str, out result))
            {
                if (result >= 0 && result <= 1)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {

                return false;
            }
        }

        /// <summary>
        /// Same scheme as the 0 to 1 handler, but any value from 0 to 2 is accepted. The caret is
        /// set to 1 because the box then holds exactly one character.
        /// </summary>
        private void TextBox_PreviewTextInput_TCI_Num(object sender, TextCompositionEventArgs e)
        {
            e.Handled = IsValid_TCI_Num(e.Text);

            if (e.Handled)
            {
                ((TextBox)sender).Text = e.Text;
                ((TextBox)sender).CaretIndex = 1;
            }
            else
            {
                // The rejected character is kept out too, so the box holds only the reset "0".
                e.Handled = true;
                ((TextBox)sender).Text = "0";
                ((TextBox)sender).CaretIndex = 1;
                _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Warning, " {0}: {1}", "Scanner Settings", "Please Enter a value between of 0 and 2 Value is reset to 0");
                MessageBox.Show("Please Enter a value between of 0 and 2\n Value is reset to 0", "Error Message", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Checks for valid text between 0 and 2 for scanner settings
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static bool IsValid_TCI_Num(string str)
        {
            Int32 result;
            // Example: "2" passes, "3" parses but is out of range, and "x" fails to parse.
            if (Int32.TryParse(str, out result))
            {
                if (result >= 0 && result <= 2)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {

                return false;
            }
        }

        /// <summary>
        /// Escapes a value so it stays a single quoted literal in the unit's command line
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string EscapeConfigValue(string value)
        {
            // A null value passes through unchanged. String concatenation then turns it into an
            // empty literal, as in 'BUZZER_VOLUME','').
            if (value == null)
                return value;
            // Backslashes are doubled before quotes are escaped, so the backslash added before a
            // quote is not doubled again: a'b\ becomes a\'b\\. CR and LF are dropped so the value
            // cannot end the command line early.
            return value.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "").Replace("\n", "");
        }
        #endregion

        #region Buttons
        private async void Save_Click(object sender, RoutedEventArgs e)
        {
            // This flag on the parent stays true from here until the end of this handler.
            _parent.PortBusy = true;

            _parent.WaitWindow.Title = "Communicating with the unit...";
            _parent.WaitWindow.RedText.Text = "The new settings are being configured";
            _parent.WaitWindow.RedText.Foreground = new SolidColorBrush(Colors.Blue);
            _parent.WaitWindow.Description.Text = "Wait until the unit is ready...";
            // OK stays disabled until the outcome is known, so the user cannot dismiss the wait
            // window mid-save.
            _parent.WaitWindow.OK.IsEnabled = false;
            _parent.WaitWindow.Topmost = true;
            _parent.CenterWindowOnScreen(_parent.WaitWindow);
            _parent.WaitWindow.Show();

            // These controls are disabled until the save finishes. If this hidden instance is
            // shown again meanwhile, a second save cannot be started.
            Save.IsEnabled = false;
            Cancel.IsEnabled = false;

            BV_Num.IsEnabled = false;
            BD_Num.IsEnabled = false;
            DE_Num.IsEnabled = false;
            ME_Num.IsEnabled = false;
            CE_Num.IsEnabled = false;

            _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Verbose, " {0}: {1}", "Scanner Settings", "Saving Scanner Settings");

            #region Load
            // SaveTask reads these copies rather than the boxes, because WPF controls can only be
            // read on the UI thread and SaveTask runs on a pool thread.
            _parent.BV_Text = BV_Num.Text;
            _parent.BD_Text = BD_Num.Text;
            _parent.DE_Text = DE_Num.Text;
            _parent.ME_Text = ME_Num.Text;
            _parent.CE_Text = CE_Num.Text;
            #endregion

            // Window_Closing cancels the close and hides the window, so this handler keeps running
            // through the await below.
            this.Close();

            //Running this on async thread to avoid serial port related UI hang
            await Task.Run(() =>
            {
                // Task.Run unwraps the returned Task, so the await waits until SaveTask has
                // finished and set result. SaveTask contains no awaits, so it runs start to end on
                // the pool thread.
                return SaveTask();
            });

            // Any value other than 1 is shown as a failure.
            if(result == 1)
            {
                _parent.WaitWindow.RedText.Text = "Success";
                _parent.WaitWindow.RedText.Foreground = new SolidColorBrush(Colors.Green);
                _parent.WaitWindow.Description.Text = "Scanner Settings are Applied!";
                _parent.WaitWindow.OK.IsEnabled = true;
            }
            else
            {
                _parent.WaitWindow.RedText.Text = "Error Message";
                _parent.WaitWindow.RedText.Foreground = new SolidColorBrush(Colors.Red);
                _parent.WaitWindow.Description.Text = "Scanner Settings could not be applied!";
                _parent.WaitWindow.OK.IsEnabled = true;
            }

            // This message is logged after both success and failure.
            _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Verbose, " {0}: {1}", "Scanner Settings", "Scanner Settings Saved");

            Save.IsEnabled = true;
            Cancel.IsEnabled = true;

            BV_Num.IsEnabled = true;
            BD_Num.IsEnabled = true;
            DE_Num.IsEnabled = true;
            ME_Num.IsEnabled = true;
            CE_Num.IsEnabled = true;

            _parent.PortBusy = false;
        }

        /// <summary>
        /// Each step empties the shared receive buffer, writes one line and then waits. The order
        /// is: two imports, five config sets, setZebra, write to the ini file, UpdateParams.
        /// </summary>
        private async Task SaveTask()
        {
            // If there is no port, or the port is closed, result becomes 0 without a log entry and
            // nothing is sent.
            if (_parent.ConsolePage.SerialPort != null)
            {
                if (_parent.ConsolePage.SerialPort.IsOpen)
                {
                    _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Verbose, " {0}: {1}", "Scanner Settings", "Sending commands to the unit for loading scanner configuration");

                    // Import the needed files
                    _parent.recieved_data = "";
                    // The imports must come first, because every later line refers to the DB and
                    // Zebra names they bring in.
                    _parent.ConsolePage.WriteDataSync("from DataBarrel import DB\r\n", true);

                    // The first failed wait logs an error, sets result to 0 and returns, so no
                    // later command is sent.
                    if (!_parent.WaitResponse(100))
                    {
                        _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Error, " {0}: {1}", "Scanner Settings", "Response from the unit is not received!");
                        result = 0;
                        return;
                    }

                    _parent.recieved_data = "";
                    _parent.ConsolePage.WriteDataSync("from Zebra import Zebra\r\n", true);

                    if (!_parent.WaitResponse(100))
                    {
                        _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Error, " {0}: {1}", "Scanner Settings", "Response from the unit is not received!");
                        result = 0;
                        return;
                    }
                    #region Set Load_Setttings
                    string command;

                    // Each value is always sent as a quoted string. For example, BV_Text "1" sends
                    // DB.config.set('Zebra','BUZZER_VOLUME','1') followed by CRLF.
                    command = "DB.config.set('Zebra','BUZZER_VOLUME','" + EscapeConfigValue(_parent.BV_Text) + "')\r\n";
                    _parent.recieved_data = "";
                    _parent.ConsolePage.WriteDataSync(command, true);

                    if (!_parent.WaitResponse(100))
                    {
                        _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Error, " {0}: {1}", "Scanner Settings", "Response from the unit is not received!");
                        result = 0;
                        return;
                    }

                    command = "DB.config.set('Zebra','BUZZER_DURATION','" + EscapeConfigValue(_parent.BD_Text) + "')\r\n";
                    _parent.recieved_data = "";
                    _parent.ConsolePage.WriteDataSync(command, true);

                    if (!_parent.WaitResponse(100))
                    {
                        _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Error, " {0}: {1}", "Scanner Settings", "Response from the unit is not received!");
                        result = 0;
                        return;
                    }

                    command = "DB.config.set('Zebra','DECODEBEEP_ENABLE','" + EscapeConfigValue(_parent.DE_Text) + "')\r\n";
                    _parent.recieved_data = "";
                    _parent.ConsolePage.WriteDataSync(command, true);

                    if (!_parent.WaitResponse(100))
                    {
                        _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Error, " {0}: {1}", "Scanner Settings", "Response from the unit is not received!");
                        result = 0;
                        return;
                    }

                    command = "DB.config.set('Zebra','MAXICODE_ENABLE','" + EscapeConfigValue(_parent.ME_Text) + "')\r\n";
                    _parent.recieved_data = "";
                    _parent.ConsolePage.WriteDataSync(command, true);

                    if (!_parent.WaitResponse(100))
                    {
                        _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Error, " {0}: {1}", "Scanner Settings", "Response from the unit is not received!");
                        result = 0;
                        return;
                    }

                    command = "DB.config.set('Zebra','CODE128_ENABLE','" + EscapeConfigValue(_parent.CE_Text) + "')\r\n";
                    _parent.recieved_data = "";
                    _parent.ConsolePage.WriteDataSync(command, true);

                    if (!_parent.WaitResponse(100))
                    {
                        _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Error, " {0}: {1}", "Scanner Settings", "Response from the unit is not received!");
                        result = 0;
                        return;
                    }
                    #endregion
                    #region Save Settings.ini File
                    _parent.recieved_data = "";
                    _parent.ConsolePage.WriteDataSync("Zebra.setZebra()\r\n", true);

                    // This wait gets a larger argument than the others, 400 instead of 100.
                    if (!_parent.WaitResponse(400))
                    {
                        _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Error, " {0}: {1}", "Scanner Settings", "Response from the unit is not received!");
                        result = 0;
                        return;
                    }
                    _parent.recieved_data = "";
                    // The config is written to the ini file only after all five sets and setZebra
                    // have been answered.
                    _parent.ConsolePage.WriteDataSync("DB.config.write(filename='/mmc/Settings/Settings.ini')\r\n", true);

                    if (!_parent.WaitResponse(100))
                    {
                        _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Error, " {0}: {1}", "Scanner Settings", "Response from the unit is not received!");
                        result = 0;
                        return;
                    }
                    _parent.recieved_data = "";
                    _parent.ConsolePage.WriteDataSync("DB.UpdateParams()\r\n", true);
                    #endregion

                    if (!_parent.WaitResponse(100))
                    {
                        _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Error, " {0}: {1}", "Scanner Settings", "Response from the unit is not received!");
                        result = 0;
                        return;
                    }
                    _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Verbose, " {0}: {1}", "Scanner Settings", "Commands are sent");
                    // Reached only after all ten waits have succeeded.
                    result = 1;
                }
                else
                    result = 0;
            }
            else
                result = 0;
        }

        /// <summary>
        /// Cancel only hides the window. Edits left in the boxes stay there, and the parent's
        /// stored values are unchanged.
        /// </summary>
        private void Cancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }
        #endregion

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Every close request is cancelled and turned into hiding, so this instance can be
            // shown again with its fields and box contents intact.
            e.Cancel = true;
            this.Visibility = Visibility.Hidden;
        }
    }
}
