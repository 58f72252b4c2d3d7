/*
 * A dialog for Wi-Fi settings that sends the unit's band, SSID and password as Py_SDK commands
 * over the parent's serial console. Key and focus handlers enable ApplyButton only when the SSID
 * has at least 2 characters and a password box holds at least 8. Focus handlers also reject a
 * 64-character password that is not all hex. Applying hides this dialog, shows the parent's
 * WaitWindow, runs SaveTask on a worker thread and then shows success or failure from
 * resultResponse. PortBusy stays set from the start of the apply until the result is shown.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace App.Windows
{
    /// <summary>
    /// Interaction logic for WifiPopup.xaml
    /// </summary>
    public partial class WifiPopup : Window
    {
        /// <summary>
        /// The main window whose serial console, wifiModel, logger and WaitWindow this dialog
        /// drives.
        /// </summary>
        private MainWindow _parent;
        /// <summary>
        /// The result of the last SaveTask, 1 for success and 0 otherwise. SaveTask writes it on
        /// the worker thread, and SaveCloseWifi reads it after the await.
        /// </summary>
        private int resultResponse = 0;

        public WifiPopup(MainWindow parent)
        {
            _parent = parent;
            InitializeComponent();
        }

        /// <summary>
        /// Sends band, SSID and security as separate console commands, in that order.
        /// resultResponse is 1 only when the port exists, is open and every command got a reply; a
        /// missing reply to a later command is logged and sets it to 0, but does not stop the
        /// sequence.
        /// </summary>
        private async Task SaveTask(string password)
        {
            // A missing or closed port sets the result to 0 without logging or sending anything.
            if (_parent.ConsolePage.SerialPort != null)
            {
                if (_parent.ConsolePage.SerialPort.IsOpen)
                {
                    _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Info, " WIFI Settings: {0}", "Sending commands to the unit for loading scanner configuration");
                    // recieved_data is cleared before every write, so no text from an earlier
                    // reply is left in it when WaitResponse is checked.
                    _parent.recieved_data = "";
                    _parent.ConsolePage.WriteDataSync("import Py_SDK\r\n", true);
                    // Only a missing reply to the import ends the sequence early. ConsoleEnabled
                    // has not been changed yet, so there is nothing to restore.
                    if (!_parent.WaitResponse(100))
                    {
                        _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Warning, " WIFI Settings: {0}", "Response from the unit is not received!");
                        resultResponse = 0;
                        return;
                    }

                    resultResponse = 1;
                    // The console stays disabled while the commands are sent. Every path below
                    // that does not throw reaches the line that sets it back to true.
                    _parent.ConsoleEnabled = false;

                    string txCmd = "Py_SDK.Net.SetNetworkBand('" + _parent.wifiModel.BString + "')\r\n";
                    _parent.recieved_data = "";
                    _parent.ConsolePage.WriteDataSync(txCmd, true);
                    if (!_parent.WaitResponse(100))
                    {
                        _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Warning, " WIFI Settings: {0}", "Response from the unit is not received!");
                        resultResponse = 0;
                    }

                    // The SSID is escaped so that a quote or backslash cannot end the
                    // single-quoted argument early; for example, Bob's is sent as Bob\'s.
                    txCmd = "Py_SDK.Net.SetSSID('" + EscapeForCommand(_parent.wifiModel.BasicInfo.SSID) + "')\r\n";
                    _parent.recieved_data = "";
                    _parent.ConsolePage.WriteDataSync(txCmd, true);
                    if (!_parent.WaitResponse(100))
                    {
                        _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Warning, " WIFI Settings: {0}", "Response from the unit is not received!");
                        resultResponse = 0;
                    }

                    // A 64-character all-hex password is sent as a raw hex key inside
                    // SetSecuritySuite. Any other password is sent as a passphrase through a
                    // separate SetPassPhrase call after the suite.
                    if (password.Length == 64 && OnlyHexInString(password))
                    {
                        txCmd = "Py_SDK.Net.SetSecuritySuite('" + _parent.wifiModel.SecInfo.Suite + "',authentication ='PSK',option='Key Type:Hex;Key:" + password + "')\r\n";
                        _parent.recieved_data = "";
                        _parent.ConsolePage.WriteDataSync(txCmd, true);
                        if (!_parent.WaitResponse(100))
                        {
                            _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Warning, " WIFI Settings: {0}", "Response from the unit is not received!");
                            resultResponse = 0;
                        }
                    }
                    else
                    {
                        txCmd = "Py_SDK.Net.SetSecuritySuite('" + _parent.wifiModel.SecInfo.Suite + "')\r\n";
                        _parent.recieved_data = "";
                        _parent.ConsolePage.WriteDataSync(txCmd, true);
                        if (!_parent.WaitResponse(100))
                        {
                            _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Warning, " WIFI Settings: {0}", "Response from the unit is not received!");
                            resultResponse = 0;
                        }

                        txCmd = "Py_SDK.Net.SetPassPhrase('" + EscapeForCommand(password) + "')\r\n";
                        _parent.recieved_data = "";
                        _parent.ConsolePage.WriteDataSync(txCmd, true);
                        if (!_parent.WaitResponse(100))
                        {
                            _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Warning, " WIFI Settings: {0}", "Response from the unit is not received!");
                            resultResponse = 0;
                        }
                    }

                    // Turned back on whatever replies came in, so a partial failure does not leave
                    // the console disabled.
                    _parent.ConsoleEnabled = true;
                    _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Info, " WIFI Settings: {0}", "Commands are sent");
                }
                else
                {
                    resultResponse = 0;
                }
            }
            else
            {
                resultResponse = 0;
            }
        }

        /// <summary>
        /// Backslashes are doubled before quotes are escaped, so the backslashes added for quotes
        /// are not doubled again. For example, a\'b becomes a\\\'b. Null is returned unchanged.
        /// </summary>
        private static string EscapeForCommand(string value)
        {
            if (value == null)
            {
                return value;
            }
            return value.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        /// <summary>
        /// The Apply handler. The sending Button's CommandParameter must be the PasswordBox that
        /// holds the password.
        /// </summary>
        private async void SaveCloseWifi(object sender, EventArgs e)
        {
            _parent.PortBusy = true;
            PasswordBox passwordBox = (sender as Button).CommandParameter as PasswordBox;
            // While the plain-text box is shown it holds the current password, so its text is
            // copied into the PasswordBox that is read below.
            if (ShowPasswordBox.IsChecked == true)
            {
                passwordBox.Password = PasswordShow.Text;
            }
            // Invoke from the UI thread waits until this block has run, so this dialog is hidden
            // and the wait window is showing before the worker starts. Close only hides this
            // dialog, because Window_Closing cancels the close.
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new Action(() =>
            {
                Close();
                _parent.WaitWindow.Title = "Communicating with the unit...";
                _parent.WaitWindow.RedText.Text = "The new settings are being configured";
                _parent.WaitWindow.RedText.Foreground = new SolidColorBrush(Colors.Blue);
                _parent.WaitWindow.Description.Text = "Wait until the unit is ready...";
                // OK stays disabled until a result is known, so the wait window cannot be
                // dismissed while commands are in flight.
                _parent.WaitWindow.OK.IsEnabled = false;
                _parent.WaitWindow.Topmost = true;
                _parent.CenterWindowOnScreen(_parent.WaitWindow);
                _parent.WaitWindow.Show();
            }));
            // The password is read here on the UI thread, because WPF controls cannot be read from
            // the worker thread.
            var pass = passwordBox.Password;
            // The continuation after the await runs on the UI thread, so the WaitWindow can be
            // updated directly below.
            await Task.Run( () => SaveTask(pass) );
            // Any failure, including a missing port, an unanswered import or an unanswered later
            // command, shows the error text.
            if (resultResponse == 1)
            {
                _parent.WaitWindow.RedText.Text = "Success";
                _parent.WaitWindow.RedText.Foreground = new SolidColorBrush(Colors.Green);
                _parent.WaitWindow.Description.Text = "Wifi Settings are Applied!";
                _parent.WaitWindow.OK.IsEnabled = true;
            }
            else
            {
                _parent.WaitWindow.RedText.Text = "Error Message";
                _parent.WaitWindow.RedText.Foreground = new SolidColorBrush(Colors.Red);
                _parent.WaitWindow.Description.Text = "Wifi Settings could not be applied!";
                _parent.WaitWindow.OK.IsEnabled = true;
            }
            _parent.PortBusy = false;
        }


        /// <summary>
        /// Switches to the plain-text view, filling PasswordShow from the PasswordBox passed as
        /// CommandParameter.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            string password = ((sender as CheckBox).CommandParameter as PasswordBox).Password;
            Passwordtxt.Visibility = Visibility.Collapsed;
            PasswordShow.Visibility = Visibility.Visible;
            PasswordShow.Text = password;
        }

        /// <summary>
        /// Copies any edits made in plain text back into the PasswordBox before it is shown again.
        /// </summary>
        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            ((sender as CheckBox).CommandParameter as PasswordBox).Password = PasswordShow.Text;
            Passwordtxt.Visibility = Visibility.Visible;
            PasswordShow.Visibility = Visibility.Collapsed;
        }

        private void CloseWifi(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Cancels every close and hides the window instead, so the parent can show this same
        /// instance again. CloseWifi and the Close call in SaveCloseWifi both end here.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
            Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// The focus checks only disable ApplyButton and never enable it again; the KeyUp handlers
        /// do that.
        /// </summary>
        private void Passwordtxt_LostFocus(object sender, RoutedEventArgs e)
        {
            if (Passwordtxt.Password.Length < 8)
            {
                MessageBox.Show("Password needs to be 8-64 characters");
                ApplyButton.IsEnabled = false;
            }
            // Only exactly 64 characters need to be hex. For example, a 40-character password with
            // symbols passes this check.
            if (Passwordtxt.Password.Length == 64 && OnlyHexInString(Passwordtxt.Password) == false)
            {
                MessageBox.Show("64 Character input needs to be Hex values only");
                ApplyButton.IsEnabled = false;
            }
        }

        /// <summary>
        /// \A and \Z anchor the whole string, and + rejects an empty one. For example, 64
        /// characters from 0-9a-f pass, and one g makes the match fail.
        /// </summary>
        public bool OnlyHexInString(string test)
        {
            return System.Text.RegularExpressions.Regex.IsMatch(test, @"\A\b[0-9a-fA-F]+\b\Z");
        }

        /// <summary>
        /// Checks the 2-character minimum for the SSID when the box loses focus.
        /// </summary>
        private void SSIDTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (SSIDTextBox.Text.Length < 2)
            {
                MessageBox.Show("Name needs to be 2-36 characters");
                ApplyButton.IsEnabled = false;
            }
        }

        private void PasswordShow_LostFocus(object sender, RoutedEventArgs e)
        {
            if (PasswordShow.Text.Length < 8)
            {
                MessageBox.Show("Password needs to be 8-64 characters");
                ApplyButton.IsEnabled = false;
            }
            if (PasswordShow.Text.Length == 64 && OnlyHexInString(PasswordShow.Text) == false)
            {
                MessageBox.Show("64 Character input needs to be Hex values only");
                ApplyButton.IsEnabled = false;
            }
        }

        /// <summary>
        /// Recomputes ApplyButton on each key release. It first disables the button if the SSID is
        /// too short, then enables it only if the SSID has 2 or more characters and either password
        /// box has 8 or more. With a 1-character SSID the button stays disabled.
        /// </summary>
        private void SSIDTextBox_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (SSIDTextBox.Text.Length < 2)
            {
                ApplyButton.IsEnabled = false;
            }
            // Either box can satisfy the length check, because both keep their text after the view
            // is toggled.
            if (Passwordtxt.Password.Length >= 8 || PasswordShow.Text.Length >= 8)
            {
                if (SSIDTextBox.Text.Length >= 2)
                {
                    ApplyButton.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// For example, after 7 characters are typed here, the first check disables ApplyButton.
        /// The second check enables it again if Passwordtxt still holds 8 or more characters and
        /// the SSID is long enough.
        /// </summary>
        private void PasswordShow_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (PasswordShow.Text.Length < 8)
            {
                ApplyButton.IsEnabled = false;
            }
            if (Passwordtxt.Password.Length >= 8 || PasswordShow.Text.Length >= 8)
            {
                if (SSIDTextBox.Text.Length >= 2)
                {
                    ApplyButton.IsEnabled = true;
                }
            }
        }

        private void Passwordtxt_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (Passwordtxt.Password.Length < 8)
            {
                ApplyButton.IsEnabled = false;
            }
            if (Passwordtxt.Password.Length >= 8 || PasswordShow.Text.Length >= 8)
            {
                if (SSIDTextBox.Text.Length >= 2)
                {
                    ApplyButton.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Refuses the OemQuestion key with a message and marks the KeyDown event handled.
        /// </summary>
        private void Passwordtxt_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.OemQuestion)
            {
                MessageBox.Show("Use of ? in Password is not allowed");
                e.Handled = true;
            }
        }

        private void PasswordShow_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.OemQuestion)
            {
                MessageBox.Show("Use of ? in Password is not allowed");
                e.Handled = true;
            }
        }
    }
}
