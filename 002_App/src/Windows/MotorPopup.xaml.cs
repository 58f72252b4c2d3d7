/*
 * Shows a dialog for two motor values, a DAC limit (200 to 500) and a timeout (0 to 500), and
 * stores them in the unit's config over the serial console. While typing, both boxes are held to 0
 * to 500 and to integers. The DAC lower bound of 200 is checked only when saving. Save_Click
 * checks both values, copies them to the owning MainWindow, hides the dialog and awaits SaveTask
 * on a pool thread. SaveTask sends the config commands one at a time and sets result, which
 * Save_Click shows on the owner's wait window.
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
    public partial class MotorPopup : Window
    {
        /// <summary>
        /// Owner window, used for logging, the wait window, the serial console and the shared
        /// fields DAC_Text, TIMEOUT_Text, recieved_data and PortBusy.
        /// </summary>
        MainWindow _parent;
        
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given name when any handler is attached.
        /// </summary>
        protected void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        public MotorPopup(MainWindow parent)
        {
            _parent = parent;
            // The owner is stored first, because the input handlers log through it.
            InitializeComponent();
        }

        /// <summary>
        /// Runs before the typed text enters the box and predicts the resulting string from the
        /// caret, the selection and e.Text. Setting e.Handled to true drops the keystroke. Both
        /// boxes are checked with IsValid (0 to 500), so a DAC entry such as 150 is accepted here
        /// and rejected only by Save_Click.
        /// </summary>
        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if ((sender as TextBox).CaretIndex == 0)
            {
                // With a selection starting at the first character, the typed character is taken to
                // replace the selected ones. So "30" with "3" selected and "4" typed is checked as
                // "40", and "500" with "5" selected and "9" typed as "900".
                if((sender as TextBox).SelectionLength != 0 && (sender as TextBox).Text.Length == 2)//the last character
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
                // "45" with the caret after "4" and "9" typed is checked as "495" and passes; the
                // same with "5" selected is checked as "49".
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
                    // For text of another length, only the first character and the typed one are
                    // checked, e.g. "5" with "0" typed is checked as "50".
                    e.Handled = !IsValid((sender as TextBox).Text[0] + e.Text);
                }
            }
            else if((sender as TextBox).CaretIndex == 2)
            {
                // At caret 2, "50" followed by "1" is checked as "501" and rejected.
                e.Handled = !IsValid((sender as TextBox).Text + e.Text);
            }
            else
            {
                e.Handled = !IsValid((sender as TextBox).Text + e.Text);
            }
            // The check failed while all the text was selected, e.g. "12" selected and "a" typed,
            // checked as "a2". The box then takes the typed character, and the integer check below
            // clears it.
            if (e.Handled && (sender as TextBox).SelectionLength == (sender as TextBox).Text.Length)//the last character
            {
                (sender as TextBox).Text = e.Text;
                (sender as TextBox).CaretIndex = 1;
            }
            else if (e.Handled == true)
            {
                // The control name only chooses which range the message states; both boxes were
                // rejected by the same 0 to 500 check.
                if ((sender as TextBox).Name == "DAC_Num")
                {
                    _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Warning, " Motor Settings: {0}", "The value you are trying to enter into the textbox is higher than 500! Please Enter a value between 200-500");
                    MessageBox.Show("The value you are trying to enter into the textbox is higher than 500!\n Please Enter a value between 200-500", "Error Message", MessageBoxButton.OK, MessageBoxImage.Error);

                }
                else
                {
                    _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Warning, " Motor Settings: {0}", "The value you are trying to enter into the textbox is higher than 500! Please Enter a value between 0-500");
                    MessageBox.Show("The value you are trying to enter into the textbox is higher than 500!\n Please Enter a value between 0-500", "Error Message", MessageBoxButton.OK, MessageBoxImage.Error);

                }
                
            }
            if (IsValidNum((sender as TextBox).Text) == false && (sender as TextBox).Text != "")
            {

                if ((sender as TextBox).Name == "DAC_Num")
                {
                    _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Warning, " Motor Settings: {0}", "The input has to be an integer type! Please Enter a value between 200-500");
                    MessageBox.Show("The input has to be an integer type!\n Please Enter a value between 200-500", "Error Message", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                else
                {
                    _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Warning, " Motor Settings: {0}", "The input has to be an integer type! Please Enter a value between 0-500");
                    MessageBox.Show("The input has to be an integer type!\n Please Enter a value between 0-500", "Error Message", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                    
                (sender as TextBox).Text = "";
            }
        }
        public static bool IsValid(string str)
        {
            int val;
            // Range used for every keystroke and for the timeout on save; int.TryParse also
            // accepts a leading sign and surrounding white space.
            return int.TryParse(str, out val) && val >= 0 && val <= 500;
        }
        public static bool IsValidNum(string str)
        {
            int val;
            // Integer check with no range limits.
            return int.TryParse(str, out val);
           
        }
        public static bool IsValidDac(string str)
        {
            int val;
            // Used only in Save_Click; 150 passes IsValid while typing but fails here.
            return int.TryParse(str, out val) && val >= 200 && val <=500;
        }
        /// <summary>
        /// Set by SaveTask on a pool thread and read after the await in Save_Click: 1 for success,
        /// 0 for any failure.
        /// </summary>
        int result = 0;
        /// <summary>
        /// Order: mark the port busy and show the wait window, check DAC then timeout, copy both to
        /// the owner, hide the dialog, await SaveTask, show the outcome, then free the port.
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
            _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Info, " Motor Settings: {0}", "Saving Motor Settings");

            // Both checks run before anything is copied to the owner. A failed check leaves
            // DAC_Text and TIMEOUT_Text unchanged, closes the wait window that was already shown
            // and frees the port again.
            if (IsValidDac(DAC_Num.Text) == false)
            {
                _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Warning, " Motor Settings: {0}", "The value you are trying to save for DAC_LIMIT is not between 200-500! Please Enter a value between 200-500");
                _parent.WaitWindow.Close();
                MessageBox.Show("The value you are trying to save for DAC_LIMIT is not between 200-500!\n Please Enter a value between 200-500", "Error Message", MessageBoxButton.OK, MessageBoxImage.Error);
                _parent.PortBusy = false;
                return;
            }
            if (IsValid(TO_Num.Text) == false)
            {
                _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Warning, " Motor Settings: {0}", "The value you are trying to save for TIMEOUT is not between 0-500! Please Enter a value between 0-500");
                _parent.WaitWindow.Close();
                MessageBox.Show("The value you are trying to save for TIMEOUT is not between 0-500!\n Please Enter a value between 0-500", "Error Message", MessageBoxButton.OK, MessageBoxImage.Error);
                _parent.PortBusy = false;
                return;
            }
            _parent.DAC_Text = DAC_Num.Text;
            _parent.TIMEOUT_Text = TO_Num.Text;
            // Window_Closing turns this into a hide, leaving only the wait window visible during
            // the exchange.
            Close();            
            // The async lambda's task is unwrapped by Task.Run, so the await covers the whole of
            // SaveTask. The code after it resumes on the UI thread, where the wait-window controls
            // can be changed.
            await Task.Run(() => SaveTask());
            if (result == 1)
            {
                _parent.WaitWindow.RedText.Text = "Success";
                _parent.WaitWindow.RedText.Foreground = new SolidColorBrush(Colors.Green);
                _parent.WaitWindow.Description.Text = "Motor Settings are Applied!";
                _parent.WaitWindow.OK.IsEnabled = true;
            }
            else
            {
                _parent.WaitWindow.RedText.Text = "Error Message";
                _parent.WaitWindow.RedText.Foreground = new SolidColorBrush(Colors.Red);
                _parent.WaitWindow.Description.Text = "Motor Settings could not be applied!";
                _parent.WaitWindow.OK.IsEnabled = true;
            }
            // Logged whether or not the commands succeeded.
            _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Info, " Motor Settings: {0}", "Motor Settings Saved");
            _parent.PortBusy = false;
        }
        /// <summary>
        /// Has no await, so it runs synchronously on the pool thread. The five commands are import
        /// DB, set DAC_LIMIT, set TIMEOUT, write the settings file and UpdateParams. Each one
        /// empties recieved_data, writes the line and calls WaitResponse(100), and the first false
        /// ends the sequence with result 0.
        /// </summary>
        private async Task SaveTask()
        {
            // A missing or closed console port sets result to 0 without logging or sending
            // anything.
            if (_parent.ConsolePage.SerialPort != null)
            {
                if (_parent.ConsolePage.SerialPort.IsOpen == true)
                {
                    _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Info, " Motor Settings: {0}", "Sending commands to the unit for loading motor configuration");
                  
                    _parent.recieved_data = "";
                    _parent.ConsolePage.WriteDataSync("from DataBarrel import DB" + "\r\n", true);
                    if (_parent.WaitResponse(100) == false)
                    {
                        _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Error, " Motor Settings: {0}", "Response from the unit is not received!");
                        result = 0;
                        return;
                    }

                    // The value is placed inside single quotes, so it is stored as the text that
                    // passed IsValidDac, e.g. 'DAC_LIMIT','350'.
                    string command = "DB.config.set('Motor','DAC_LIMIT','" + _parent.DAC_Text + "')" + "\r\n";
                    _parent.recieved_data = "";
                    _parent.ConsolePage.WriteDataSync(command, true);
                    if (_parent.WaitResponse(100) == false)
                    {
                        _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Error, " Motor Settings: {0}", "Response from the unit is not received!");
                        result = 0;
                        return;
                    }

                    command = "DB.config.set('Motor','TIMEOUT','" +_parent.TIMEOUT_Text + "')" + "\r\n";
                    _parent.recieved_data = "";
                    _parent.ConsolePage.WriteDataSync(command, true);
                    if (_parent.WaitResponse(100) == false)
                    {
                        _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Error, " Motor Settings: {0}", "Response from the unit is not received!");
                        result = 0;
                        return;
                    }

                    _parent.recieved_data = "";
                    // Sent only after both set calls have succeeded, so the file is written with
                    // both new values; UpdateParams follows it.
                    _parent.ConsolePage.WriteDataSync("DB.config.write(filename='/mmc/Settings/Settings.ini')" + "\r\n", true);
                    if (_parent.WaitResponse(100) == false)
                    {
                        _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Error, " Motor Settings: {0}", "Response from the unit is not received!");
                        result = 0;
                        return;
                    }
                    _parent.recieved_data = "";
                    _parent.ConsolePage.WriteDataSync("DB.UpdateParams()" + "\r\n", true);
                    if (_parent.WaitResponse(100) == false)
                    {
                        _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Error, " Motor Settings: {0}", "Response from the unit is not received!");
                        result = 0;
                        return;
                    }
                    _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Info, " Motor Settings: {0}", "Commands are sent");
                    // Set only after all five commands returned true from WaitResponse.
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
        private void Cancel_Click(object sender, EventArgs e)
        {
            // Hides the dialog through Window_Closing without copying any value or touching
            // PortBusy.
            Close();
        }
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Cancelling the close keeps the window object alive; it is hidden instead, so the
            // owner can show it again with its boxes unchanged.
            e.Cancel = true;
            this.Visibility = Visibility.Hidden;
        }
    }
}
