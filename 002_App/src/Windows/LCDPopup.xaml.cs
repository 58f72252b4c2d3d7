/*
 * Shows a dialog for the LCD front-light level (0 to 100) and the hand orientation, and sends both
 * to the unit over the serial console. The TextBox_PreviewTextInput handler rejects keystrokes
 * that would leave the box out of range or non-numeric. Save_Click then checks the text again and
 * copies the values into fields on the owning MainWindow. It hides this dialog and awaits SaveTask
 * on a pool thread. SaveTask sends a fixed sequence of command lines and records the outcome in
 * result, which Save_Click turns into a success or error state on the owner's wait window.
 */
using System;
using System.ComponentModel;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading.Tasks;
using System.Windows.Media;

namespace App.Windows
{
    /// <summary>
    /// Interaction logic for LCDPopup.xaml
    /// </summary>
    public partial class LCDPopup : Window
    {
        /// <summary>
        /// Owner window; every logger call, the wait window, the serial console and the shared
        /// fields Frontlight_Text, Rotation_Text, recieved_data and PortBusy are reached through
        /// it.
        /// </summary>
        MainWindow _parent;
        
        /// <summary>
        /// Starts as one of the two combo texts that Save_Click maps to a rotation code.
        /// </summary>
        string _rotString = "Right hand";

        /// <summary>
        /// Raised only from the RotString setter, with the property name as the argument.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        /// <summary>
        /// Assigned in Save_Click from the selected combo item; the setter raises PropertyChanged
        /// only when the text actually changes.
        /// </summary>
        public string RotString
        {
            get
            {
                return _rotString;
            }
            set
            {
                if (_rotString != value)
                {
                    _rotString = value;
                    NotifyPropertyChanged("RotString");
                }
            }
        }

        public LCDPopup(MainWindow parent)
        {
            // Stored before InitializeComponent, because the handlers wired up there log through
            // the owner.
            _parent = parent;
            InitializeComponent();
        }
        /// <summary>
        /// PreviewTextInput fires before the typed text reaches the box, so Text still holds the
        /// old contents. The handler builds the string the box would hold from the caret, the
        /// selection and e.Text, and sets e.Handled to true to drop the keystroke when IsValid
        /// rejects it. Only the first few caret positions are modelled, which is enough for values
        /// of at most three digits.
        /// </summary>
        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if ((sender as TextBox).CaretIndex == 0)
            {
                // With a selection starting at the first character, the typed character is taken to
                // replace the selected ones. So "50" with "5" selected and "9" typed is checked as
                // "90", and "100" with "1" selected and "9" typed as "900".
                if ((sender as TextBox).SelectionLength != 0 && (sender as TextBox).Text.Length == 2)//the last character
                {
                    e.Handled = !IsValid(e.Text + (sender as TextBox).Text[1]);
                }
                else if ((sender as TextBox).SelectionLength != 0 && (sender as TextBox).Text.Length == 3)//the last character
                {
                    e.Handled = !IsValid(e.Text + (sender as TextBox).Text.Substring((sender as TextBox).SelectionLength));
                }
                else
                {
                    e.Handled = !IsValid(e.Text + (sender as TextBox).Text);
                }
            }
            else if ((sender as TextBox).CaretIndex == 1)
            {
                // With the caret after the first of two characters: if the second one is selected,
                // "15" with "5" selected and "0" typed is checked as "10"; if nothing is selected,
                // the character is inserted in the middle, so "15" with "0" typed is checked as
                // "105" and rejected.
                if ((sender as TextBox).Text.Length == 2 && (sender as TextBox).SelectionLength != 0)//the last character
                {
                    e.Handled = !IsValid((sender as TextBox).Text[0] + e.Text);
                }
                else if ((sender as TextBox).Text.Length == 2)
                {
                    e.Handled = !IsValid((sender as TextBox).Text[0] + e.Text + (sender as TextBox).Text[1]);
                }
                else
                {
                    // Any other length at caret 1 checks only the first character plus the typed
                    // one, e.g. "5" with "0" typed is checked as "50".
                    e.Handled = !IsValid((sender as TextBox).Text[0] + e.Text);
                }
            }
            else if ((sender as TextBox).CaretIndex == 2)
            {
                e.Handled = !IsValid((sender as TextBox).Text + e.Text);
            }
            else
            {
                e.Handled = !IsValid((sender as TextBox).Text + e.Text);
            }
            // The check failed while the whole text was selected, for example "55" selected and
            // "x" typed, checked as "x5". The box is then set to the typed character, with the
            // caret after it, so the integer check below sees that text.
            if (e.Handled && (sender as TextBox).SelectionLength == (sender as TextBox).Text.Length)//the last character
            {
                (sender as TextBox).Text = e.Text;
                (sender as TextBox).CaretIndex = 1;
            }
            else if (e.Handled == true)
            {
                // Every other rejected keystroke is logged and reported, and the box keeps its old
                // text.
                _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Warning, " LCD Settings: {0}", "The value you are trying to enter into the textbox is higher than 100! Please Enter a value between 0-100");
                MessageBox.Show("The value you are trying to enter into the textbox is higher than 100!\n Please Enter a value between 0-100", "Error Message", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            // Checks the box's current text, which is the pre-keystroke text unless the branch
            // above replaced it. A non-integer is reported and the box is cleared, while an empty
            // box passes without a message.
            if (IsValidNum((sender as TextBox).Text) == false && (sender as TextBox).Text != "")
            {
                _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Warning, " LCD Settings: {0}", "The input has to be an integer type! Please Enter a value between 0-100");
                MessageBox.Show("The input has to be an integer type!\n Please Enter a value between 0-100", "Error Message", MessageBoxButton.OK, MessageBoxImage.Error);
                (sender as TextBox).Text = "";
            }
        }
        /// <summary>
        /// Range used by the keystroke check and on save.
        /// </summary>
        public static bool IsValid(string str)
        {
            // int.TryParse with its default style accepts a leading sign and surrounding white
            // space, so "+5" passes as 5 and "-1" parses but fails the lower bound.
            int val;
            return int.TryParse(str, out val) && val >= 0 && val <= 100;
        }
        /// <summary>
        /// Integer check with no range, used only to decide whether the box has to be cleared.
        /// </summary>
        public static bool IsValidNum(string str)
        {
            int val;
            return int.TryParse(str, out val);

        }
        /// <summary>
        /// Written by SaveTask on a pool thread and read by Save_Click after the await; 1 means
        /// every command got a response, 0 means anything else.
        /// </summary>
        int result = 0;
        /// <summary>
        /// Click flow: mark the port busy, show the wait window, check the front-light text, copy
        /// the values to the owner, hide this dialog, run SaveTask, then show the outcome. PortBusy
        /// is set back to false on both the failed-check path and the end path.
        /// </summary>
        private async void Save_Click(object sender, RoutedEventArgs e)
        {
            _parent.PortBusy = true;
            _parent.WaitWindow.Title = "Communicating with the unit...";
            _parent.WaitWindow.RedText.Text = "The new settings are being configured";
            _parent.WaitWindow.RedText.Foreground = new SolidColorBrush(Colors.Blue);
            _parent.WaitWindow.Description.Text = "Wait until the unit is ready...";
            _parent.WaitWindow.OK.IsEnabled = false;
            _parent.WaitWindow.Topmost = true;
            _parent.CenterWindowOnScreen(_parent.WaitWindow);
            _parent.WaitWindow.Show();
            _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Info, " LCD Settings: {0}", "Saving LCD Settings");

            // The wait window is already visible, so this early return has to close it before
            // showing the message, and to free the port again.
            if (IsValid(Frontlight_Num.Text) == false)
            {
                _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Warning, " LCD Settings: {0}", "The value you are trying to save for Frontlight is not between 0-100! Please Enter a value between 0-100");
                _parent.WaitWindow.Close();
                MessageBox.Show("The value you are trying to save for Frontlight is not between 0-100!\n Please Enter a value between 0-100", "Error Message", MessageBoxButton.OK, MessageBoxImage.Error);
                _parent.PortBusy = false;
                return;
            }
            // Copied only after the range check, so the owner never holds a rejected front-light
            // value.
            _parent.Frontlight_Text = Frontlight_Num.Text;
            // Only "Right hand" (code 3) and "Left hand" (code 1) are mapped; any other item text
            // leaves the owner's previous Rotation_Text in place.
            RotString = (RotMenu.SelectedValue as ComboBoxItem).Content.ToString();
            if (RotString == "Right hand")
            {
                _parent.Rotation_Text = "3";
            }
            else if (RotString == "Left hand")
            {
                _parent.Rotation_Text = "1";
            }
            // Close is cancelled by Window_Closing, which hides the dialog instead, so the wait
            // window is the only one left showing while the commands run.
            Close();
            // Task.Run with an async lambda returns the inner task, so the await lasts until
            // SaveTask has returned. The continuation comes back to the UI thread, which is what
            // allows the wait-window controls to be changed below.
            await Task.Run(() => SaveTask());
            if (result == 1)
            {
                _parent.WaitWindow.RedText.Text = "Success";
                _parent.WaitWindow.RedText.Foreground = new SolidColorBrush(Colors.Green);
                _parent.WaitWindow.Description.Text = "LCD Settings are Applied!";
                _parent.WaitWindow.OK.IsEnabled = true;
            }
            else
            {
                _parent.WaitWindow.RedText.Text = "Error Message";
                _parent.WaitWindow.RedText.Foreground = new SolidColorBrush(Colors.Red);
                _parent.WaitWindow.Description.Text = "LCD Settings could not be applied!";
                _parent.WaitWindow.OK.IsEnabled = true;
            }
            // Written after both outcomes; the outcome itself shows only on the wait window.
            _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Info, " LCD Settings: {0}", "LCD Settings Saved");
            _parent.PortBusy = false;
        }
        /// <summary>
        /// Contains no await, so it runs straight through on the pool thread. Each command clears
        /// recieved_data, writes one CR LF terminated line and calls WaitResponse(100). The first
        /// false stops the sequence with result 0, and the remaining commands are not sent.
        /// </summary>
        private async Task SaveTask()
        {
            // No console port, or a closed one, gives result 0 without logging or sending
            // anything.
            if (_parent.ConsolePage.SerialPort != null)
            {
                if (_parent.ConsolePage.SerialPort.IsOpen == true)
                {
                    _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Info, " LCD Settings: {0}", "Sending commands to the unit for loading LCD configuration");

                    // Cleared before every write, so nothing from an earlier exchange is still in
                    // it when WaitResponse is called.
                    _parent.recieved_data = "";
                    _parent.ConsolePage.WriteDataSync("import Py_SDK" + "\r\n", true);
                    if (_parent.WaitResponse(100) == false)
                    {
                        _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Error, " LCD Settings: {0}", "Response from the unit is not received!");
                        result = 0;
                        return;
                    }
                    _parent.recieved_data = "";
                    // Applies the level directly, with the digits unquoted; the config entry below
                    // stores the same text as a quoted string.
                    _parent.ConsolePage.WriteDataSync("Py_SDK.MemLCD.frontLightOn(" + _parent.Frontlight_Text + ")" + "\r\n", true);
                    if (_parent.WaitResponse(100) == false)
                    {
                        _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Error, " LCD Settings: {0}", "Response from the unit is not received!");
                        result = 0;
                        return;
                    }
                    _parent.recieved_data = "";
                    // The rotation code 3 or 1 chosen in Save_Click is applied here and stored
                    // again below as ORIENTATION.
                    _parent.ConsolePage.WriteDataSync("Py_SDK.MemLCD.set_rotation(" + _parent.Rotation_Text + ")" + "\r\n", true);
                    if (_parent.WaitResponse(100) == false)
                    {
                        _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Error, " LCD Settings: {0}", "Response from the unit is not received!");
                        result = 0;
                        return;
                    }

                    _parent.recieved_data = "";
                    // The front-light and rotation calls above apply the values directly; the DB
                    // commands from here on store them as config entries.
                    _parent.ConsolePage.WriteDataSync("from DataBarrel import DB" + "\r\n", true);
                    if (_parent.WaitResponse(100) == false)
                    {
                        _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Error, " LCD Settings: {0}", "Response from the unit is not received!");
                        result = 0;
                        return;
                    }

                    string command = "DB.config.set('Lcd','FRONTLIGHT_INTENSITY','" + _parent.Frontlight_Text +"')"+ "\r\n";
                    _parent.recieved_data = "";
                    _parent.ConsolePage.WriteDataSync(command, true);
                    if (_parent.WaitResponse(100) == false)
                    {
                        _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Error, " LCD Settings: {0}", "Response from the unit is not received!");
                        result = 0;
                        return;
                    }

                    command = "DB.config.set('Lcd','ORIENTATION','" + _parent.Rotation_Text + "')" + "\r\n";
                    _parent.recieved_data = "";
                    _parent.ConsolePage.WriteDataSync(command, true);
                    if (_parent.WaitResponse(100) == false)
                    {
                        _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Error, " LCD Settings: {0}", "Response from the unit is not received!");
                        result = 0;
                        return;
                    }

                    _parent.recieved_data = "";
                    // Runs after both config set calls, so the written file holds both new values;
                    // UpdateParams is sent last.
                    _parent.ConsolePage.WriteDataSync("DB.config.write(filename='/mmc/Settings/Settings.ini')" + "\r\n", true);
                    if (_parent.WaitResponse(100) == false)
                    {
                        _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Error, " LCD Settings: {0}", "Response from the unit is not received!");
                        result = 0;
                        return;
                    }
                    _parent.recieved_data = "";
                    _parent.ConsolePage.WriteDataSync("DB.UpdateParams()" + "\r\n", true);
                    if (_parent.WaitResponse(100) == false)
                    {
                        _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Error, " LCD Settings: {0}", "Response from the unit is not received!");
                        result = 0;
                        return;
                    }
                    _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Info, " LCD Settings: {0}", "Commands are sent");
                    // Reached only when all eight commands returned true from WaitResponse.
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
        /// <summary>
        /// Only hides the dialog through Window_Closing; nothing is copied to the owner and no port
        /// state changes.
        /// </summary>
        private void Cancel_Click(object sender, EventArgs e)
        {
            Close();
        }
        /// <summary>
        /// Cancelling the close and hiding the window keeps this instance and its control values,
        /// so the same popup can be shown again.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
            this.Visibility = Visibility.Hidden;
        }
    }
}
