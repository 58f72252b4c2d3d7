/*
 * Lets the user pick a mount point and a serial port, then connects the main window to the device
 * in steps. It points the parent's drive-based paths at the chosen drive, rebuilds the parent's
 * SerialPort at 115200 baud, and drives the board's Python prompt over that port to read identity
 * values and set its clock. The popup reports to its parent by writing the parent's controls and
 * fields directly: gold while working, red on failure, and green with filled labels on success.
 * The selected index and the mount list are copied into fields before the background steps run,
 * and SetTimeTask reports failure back to ConnectCloseDevice only through the closeConnectFault
 * flag. Closing the window only hides it, so one instance and its fields are reused across
 * connects.
 */
using App.Windows;
using CoreNet;
using System;
using System.Collections.ObjectModel;
using System.IO.Ports;
using System.Management;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Media;
using System.IO;
using System.Threading;
using CoreNet.Logger;

namespace App.Windows
{
    /// <summary>
    /// Interaction logic for DevicePopup.xaml
    /// </summary>
    public partial class DevicePopup : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Main window whose controls, port, logger and drive paths this popup reads and
        /// overwrites; every step of a connect goes through it.
        /// </summary>
        private MainWindow _parent;

        /// <summary>
        /// Drive entries shown in the mount point list; it starts empty and is filled from outside,
        /// through the MountPoints setter or the collection itself. SetMountPoint uses the first
        /// three characters of an entry, such as "E:\", as the drive name.
        /// </summary>
        private ObservableCollection<string> _mountPoints = new ObservableCollection<string>();
        /// <summary>
        /// Serial port names are read once, when the popup is built, and the list is not rescanned
        /// here. A port plugged in later appears only if PortNames is replaced.
        /// </summary>
        private ObservableCollection<string> _portNames = new ObservableCollection<string>(SerialPort.GetPortNames());

        /// <summary>
        /// Set by SetMountPoint when any drive check throws; ConnectCloseDevice retries while it
        /// stays true.
        /// </summary>
        private bool SetMountPointProblem = false;
        /// <summary>
        /// Mount point index copied from the list on the UI thread. A value of -1 makes
        /// SetMountPoint stop at the first supported drive without matching anything.
        /// </summary>
        private int SelectedI = -1;
        /// <summary>
        /// Result channel from SetTimeTask: true means the serial handshake failed and the port
        /// must be torn down. It is reset at the start of each connect.
        /// </summary>
        private bool closeConnectFault = false;
        /// <summary>
        /// Reference to the mount point list, taken at connect time and indexed with SelectedI from
        /// the background thread.
        /// </summary>
        private ObservableCollection<string> MountPs = new ObservableCollection<string>();
        public DevicePopup(MainWindow parent)
        {
            _parent = parent;
            InitializeComponent();
        }


        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given property name so bindings to MountPoints or
        /// PortNames reload the list. It does nothing when nobody has subscribed.
        /// </summary>
        protected void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// Replacing the collection notifies bindings; adding to or removing from the current
        /// collection is reported by ObservableCollection itself.
        /// </summary>
        public ObservableCollection<string> MountPoints
        {
            get { return _mountPoints; }
            set
            {
                _mountPoints = value;
                NotifyPropertyChanged("MountPoints");
            }
        }

        public ObservableCollection<string> PortNames
        {
            get { return _portNames; }
            set
            {
                _portNames = value;
                NotifyPropertyChanged("PortNames");

            }
        }

        /// <summary>
        /// Connect button handler. The order is: hide the parent's connection display and mark it
        /// gold, resolve the drive with one try plus up to three retries, rebuild and configure the
        /// port, and run the serial handshake on a pool thread. It then either tears the port down
        /// and goes red, or fills the labels and goes green. Each await resumes on the UI thread,
        /// which is why the parent's controls can be touched between steps.
        /// </summary>
        private async void ConnectCloseDevice(object sender, RoutedEventArgs e)
        {

            // Both values are captured here on the UI thread because SetMountPoint runs on a pool
            // thread, and WPF controls may only be read from the thread that owns them.
            SelectedI = MountPoint.SelectedIndex;
            MountPs = MountPoints;
            _parent.DisconnectButton.Visibility = System.Windows.Visibility.Collapsed;
            _parent.ConnectionLabel.Visibility = System.Windows.Visibility.Collapsed;
            _parent.ConnectionLabel2.Visibility = System.Windows.Visibility.Collapsed;
            _parent.ConnectionLabel3.Visibility = System.Windows.Visibility.Collapsed;
            _parent.ConnectionLabel4.Visibility = System.Windows.Visibility.Collapsed;
            _parent.ConnectionLabel5.Visibility = System.Windows.Visibility.Collapsed;
            // Cleared before any step can set it, so a fault from an earlier connect does not
            // carry into this one.
            closeConnectFault = false;
            // Window_Closing cancels this close, so the popup is only hidden and this handler
            // keeps running.
            this.Close();
            _parent.Indicator.ConnectedColor.Color = Colors.Gold;
            _parent.NotFullyConnected = true;

            // Setting mount point
            await Task.Run(() => SetMountPoint());
            // Up to three more attempts follow the first, each one rescanning every drive; the
            // loop ends as soon as a pass completes without an exception. Example: fail, fail,
            // pass leaves count at 2 and the connect carries on.
            int count = 0;
            while (SetMountPointProblem && count < 3)
            {
                await Task.Run(() => SetMountPoint());
                count++;
            }

            // Reached only when all four passes threw, so the connection stays marked as not fully
            // connected.
            if (SetMountPointProblem && count >= 3)
            {
                _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Error, " Device Connect: {0}", "Failed 3 times!!!");
                System.Windows.MessageBox.Show("Mount Point!\n" +
                                               "Mount Point is not fully initiated yet\n" +
                                               "Please retry connecting", "Exception Sample", System.Windows.MessageBoxButton.OK,
                                               System.Windows.MessageBoxImage.Warning);
                _parent.Indicator.ConnectedColor.Color = Colors.Red;
                _parent.NotFullyConnected = true;
                return;
            }

            // Skipped when no port is selected; the Connect button is only enabled when both lists
            // have a selection.
            if (Comport.SelectedIndex != -1)
            {
                
                // A new SerialPort is built for the selected name on every connect; it is opened
                // later in SetTimeTask.
                if (_parent.Port == null)
                {
                    _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Info, " Device Connect: {0}", "Port wasn't initiated. Initiating the Port");
                    _parent.Port = new SerialPort(PortNames[Comport.SelectedIndex], 115200);
                    _parent.DataReceived = new SerialDataReceivedEventHandler(_parent.Recieve);
                }
                else
                {
                    {
                        try
                        {
                            // The old port is closed before it is replaced, which releases the
                            // named port before the new object opens it later in SetTimeTask.
                            if (_parent.Port.IsOpen)
                            {
                                _parent.Port.Close();
                            }
                            _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Info, " Device Connect: {0}", "Initiating the Port");
                            _parent.Port = null;
                            _parent.Port = new SerialPort(PortNames[Comport.SelectedIndex], 115200);
                            _parent.DataReceived = new SerialDataReceivedEventHandler(_parent.Recieve);
                        }
                        catch (Exception exception)
                        {
                            // A failure here is only logged and shown, and the connect goes on
                            // with the following steps.
                            _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Warning, " Device Connect: {0}", "Exception: " + exception.Message);
                            System.Windows.MessageBox.Show("2A handled exception just occurred: " + exception.Message, "Exception Sample", System.Windows.MessageBoxButton.OK,
                            System.Windows.MessageBoxImage.Warning);
                        }
                    }
                }
                

                // DTR and RTS are set before SetTimeTask opens the port.
                _parent.Port.DtrEnable = true;
                _parent.Port.RtsEnable = true;
                _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Info, " Device Connect: {0}", "Checking if the Port exists and is Open");


                // Runs the whole prompt exchange off the UI thread; its outcome comes back only
                // through closeConnectFault.
                await Task.Run(() => SetTimeTask());


                // An upgrade in progress overrides any handshake fault, so the port is kept, and
                // the label update further down is skipped as well.
                if (_parent.UpgradePage.UpgradeAppInProgress)
                {
                    // We don't want to set nor com port errors should be generated by setting the RTC
                    closeConnectFault = false;
                }

                // Fault path: release the console page's hold on the port, then close and drop the
                // parent's port so that the next connect starts from a new SerialPort.
                if (closeConnectFault)
                {
                    if (_parent.ConsolePage.SerialPort != null)
                    {
                        _parent.ConsolePage.Dispose();
                    }

                    if (_parent.Port != null)
                    {
                        if (_parent.Port.IsOpen)
                        {
                            _parent.Port.Close();
                        }
                        _parent.Port = null;
                    }
                    
                    _parent.Indicator.ConnectedColor.Color = Colors.Red;
                    _parent.NotFullyConnected = true;
                    return;
                }
                else
                {
                    _parent.UpgradePage.PortNotEnabled = false;
                } 
            }

            // This branch also runs when no port was selected. In that case the labels show the
            // DBWindow values as they stand, and the console button is left as it was.
            if(!_parent.UpgradePage.UpgradeAppInProgress)
            {
                // dont set buttons if upgradeApp command in background after connection

                if (_parent.Port != null)
                {
                    _parent.ConsoleButton.IsEnabled = true;
                }

                // These values were read from the board by SetTimeTask. Serial may be empty,
                // because SetTimeTask only logs a missing serial number.
                _parent.ConnectionLabel.Content = "   Board Rev: " + _parent.DBWindow.FPGA_Version;
                _parent.ConnectionLabel2.Content = "   Fw: " + _parent.DBWindow.FW_Version;
                _parent.ConnectionLabel3.Content = "   App: " + _parent.DBWindow.App_Version;
                _parent.ConnectionLabel4.Content = "   MAC: " + _parent.DBWindow.MAC_Address;
                _parent.ConnectionLabel5.Content = "   Serial: " + _parent.DBWindow.Serial_Number ;
                _parent.Indicator.ConnectedColor.Color = Colors.Green;
                _parent.NotFullyConnected = false;
                _parent.DisconnectButton.Visibility = System.Windows.Visibility.Visible;
                _parent.ConnectionLabel.Visibility = System.Windows.Visibility.Visible;
                _parent.ConnectionLabel2.Visibility = System.Windows.Visibility.Visible;
                _parent.ConnectionLabel3.Visibility = System.Windows.Visibility.Visible;
                _parent.ConnectionLabel4.Visibility = System.Windows.Visibility.Visible;
                _parent.ConnectionLabel5.Visibility = System.Windows.Visibility.Visible; 
            }

        }



        /// <summary>
        /// Finds the drive whose name equals the first three characters of the selected entry and
        /// re-roots the parent's drive paths onto it. The method contains no await, so under
        /// Task.Run its whole body runs on the pool thread. Each drive is checked inside its own
        /// try, so one failing drive sets SetMountPointProblem without stopping the scan.
        /// </summary>
        private async Task SetMountPoint()
        {
            // Cleared at the start of each pass so the retry loop sees only this pass's result.
            SetMountPointProblem = false;
            foreach (System.IO.DriveInfo drive in System.IO.DriveInfo.GetDrives())
            {
                try
                {
                    // Drive types outside the parent's supported set are skipped before any other
                    // check.
                    if (!_parent._supportedTypes.Contains(drive.DriveType))
                        continue;

                    if (SelectedI == -1)
                    {
                        break;
                    }
                    // Example: an entry starting with "E:\" gives "E:\", which matches
                    // DriveInfo.Name for that drive. An entry shorter than three characters throws
                    // here and counts as a drive problem.
                    if (drive.Name == MountPs[SelectedI].Substring(0, 3))
                    {
                        _parent.CurrentDrive = drive.Name;
                        _parent.SettingsINIPath = _parent.CurrentDrive + "Settings/Settings.ini";
                        // The paths are taken relative to the drive again, so a reconnect does not
                        // prefix a drive twice.
                        _parent.LoadWifiPath = _parent.CurrentDrive + _parent.LoadWifiPath.Substring(Path.GetPathRoot(_parent.LoadWifiPath).Length);
                        // Same re-rooting as the line above. Example: "D:\Wifi\load.txt" with
                        // drive "E:\" has the root "D:\" of length 3, so the remainder
                        // "Wifi\load.txt" becomes "E:\Wifi\load.txt". A path with no root is
                        // prefixed whole.
                        _parent.SaveWifiPath = _parent.CurrentDrive + _parent.SaveWifiPath.Substring(Path.GetPathRoot(_parent.SaveWifiPath).Length);
                        // VolumeLabel throws on a drive that is not ready, so the label is only
                        // read when the drive is ready; otherwise the previous label stays.
                        if (drive.IsReady == true)
                        {
                            _parent.CurrentDriveVolLabel = drive.VolumeLabel;
                        }

                    }
                }


                catch (Exception exception)
                {
                    _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Error, " Device Connect: {0}", "Exception: " + exception.Message + " DriveName: " + drive.Name + " Will retry 3 times");
                    SetMountPointProblem = true;
                }
            }
        }


        /// <summary>
        /// Opens the parent's port if needed, hands it to the console page, and sends byte 0x04
        /// (Ctrl-D) up to three times, two seconds apart, stopping early once the port is found
        /// closed. Thread.Sleep blocks whatever thread runs it for up to six seconds, since the
        /// method has no await. Any exception is logged and the user is asked to power cycle the
        /// unit.
        /// </summary>
        public async Task RestartApp()
        {
            try
            {
                if (_parent.Port != null)
                {
                    _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Info, " Device Connect: {0}", "Opening the Port");
                    if (!_parent.Port.IsOpen)
                    {
                        _parent.Port.Open();
                    }
                    _parent.ConsolePage.Serial = _parent.Port;
                    if (_parent.Port.IsOpen)
                    {
                        _parent.ConsolePage.Open();
                    }
                    _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Info, " Device Connect: {0}", "Restarting App");

                    for (int i = 0; i < 3; i++)
                    {
                        byte[] controlD = { 0x04 };
                        _parent.ConsolePage.SerialPort.Write(controlD, 0, 1);
                        Thread.Sleep(2000);

                        if (!_parent.Port.IsOpen)
                        {
                            break;
                        }
                    }

                }
            }
            catch (Exception exception)
            {
                _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Error, " Device Connect: {0}", "Exception: " + exception.Message);
                System.Windows.MessageBox.Show("A handled exception just occurred while restarting the application on unit: " + exception.Message + "\n" +
                                               "Please power cycle the unit", "Exception Sample", System.Windows.MessageBoxButton.OK,
                System.Windows.MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Runs the board handshake over the parent's port. It opens the port, shares it with the
        /// console page, nudges the prompt, imports the modules, reads five identity values into
        /// DBWindow, and sets the board clock from the PC clock. Each step clears recieved_data
        /// before writing, so the wait that follows looks only at the new reply. Unanswered wake-up
        /// steps are only logged, while import, version, clock and WriteHiddenParams steps set
        /// closeConnectFault and stop at the first miss, as does any exception. With no port,
        /// nothing is sent and the flag stays clear.
        /// </summary>
        public async Task SetTimeTask()
        {
            try
            {
                if (_parent.Port != null)
                {
                    _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Info, " Device Connect: {0}", "Opening the Port");
                    if (!_parent.Port.IsOpen)
                    {
                        _parent.Port.Open();
                    }
                    _parent.ConsolePage.Serial = _parent.Port;
                    if (_parent.Port.IsOpen)
                    {
                        _parent.ConsolePage.Open();
                    }
                    _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Info, " Device Connect: {0}", "Setting the Real Time Clock");

                    //Send CRLF and wait; Done in case the board is boot up and busy. This would get the await response to move forward instead of waiting forever
                    _parent.recieved_data = "";
                    _parent.ConsolePage.WriteDataSync("\r\n\r\n\r\n", true);
                    if (!_parent.WaitResponse(1500))
                    {
                        // If no response is received we added the hopes that the device was busy booting up and that the connect will kick it in line

                        _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Error, " Device Connect: {0}", "Response from the unit is not received! Device is still busy to accept commands");
                    }

                    _parent.recieved_data = "";
                    _parent.ConsolePage.WriteDataSync("connect", true);
                    // Checked with WaitResponseNotExecuted rather than WaitResponse and with a 600
                    // ms limit; a miss is only logged and the handshake carries on.
                    if (!_parent.WaitResponseNotExecuted(600))
                    {
                        // If no response is received we added the hopes that the device was busy booting up and that the appRestart will kick it in line

                        _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Error, " Device Connect: {0}", "Getting around App Restart. Response from the unit is not received! Device is busy to accept commands");
                    }
                    //Send CRLF and wait
                    _parent.recieved_data = "";
                    _parent.ConsolePage.WriteDataSync("\r\n\r\n\r\n", true);
                    if (!_parent.WaitResponse(1500))
                    {
                        // If no response is received we added the hopes that the device was busy booting up and that the connect will kick it in line

                        _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Error, " Device Connect: {0}", "Response from the unit is not received! Device is still busy to accept commands");
                    }


                    _parent.recieved_data = "";
                    _parent.ConsolePage.WriteDataSync("from DataBarrel import DB\r\n", true);
                    // From here on the limit is 100 ms per command, and a miss ends the handshake
                    // with a fault.
                    if (!_parent.WaitResponse(100))
                    {
                        _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Error, " Device Connect: {0}", "Response from the unit is not received! Device is busy to accept commands");
                        closeConnectFault = true;
                        return;
                    }


                    _parent.recieved_data = "";
                    _parent.ConsolePage.WriteDataSync("import Py_SDK\r\n", true);
                    if (!_parent.WaitResponse(100))
                    {
                        _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Error, " Device Connect: {0}", "Response from the unit is not received! Device is busy to accept commands");
                        closeConnectFault = true;
                        return;
                    }

                    _parent.recieved_data = "";
                    _parent.ConsolePage.WriteDataSync("import machine\r\n", true);
                    if (!_parent.WaitResponse(100))
                    {
                        _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Error, "Device Connect FPGA Version Get: {0}", "Response from the unit is not received!");
                        closeConnectFault = true;
                        return;
                    }

                    // get rev FPGA
                    _parent.recieved_data = "";
                    // Reads a 16-bit value at a fixed board address and prints it in hex; the
                    // reply text becomes FPGA_Version.
                    _parent.ConsolePage.WriteDataSync("print(hex(machine.mem16[0x60000000]))\r\n", true);
                    _parent.DBWindow.FPGA_Version = _parent.ExtractResponse(200, 6);
                    // FPGA_V is the first character after the last 'x' in the reply. Example:
                    // "0x1a2" splits into "0" and "1a2", which gives '1'. It is only set when a
                    // reply came back, and an empty reply is treated as a fault just below.
                    string[] versionParts = _parent.DBWindow.FPGA_Version.Split('x');
                    if(_parent.DBWindow.FPGA_Version != string.Empty)
                        _parent.FPGA_V = versionParts[versionParts.Length - 1][0];

                    if (_parent.DBWindow.FPGA_Version == string.Empty)
                    {
                        _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Error, "Device Connect FPGA Version Get: {0}", "Value from the unit is not received!");
                        closeConnectFault = true;
                        return;
                    }

                    _parent.recieved_data = "";
                    _parent.ConsolePage.WriteDataSync("print(DB.FW_VERSION)\r\n", true);
                    _parent.DBWindow.FW_Version = _parent.ExtractResponse(200, 6);
                    if (_parent.DBWindow.FW_Version == string.Empty)
                    {
                        _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Error, " DB Settings: {0}", "Value from the unit is not received!");
                        closeConnectFault = true;
                        return;
                    }

                    _parent.recieved_data = "";
                    _parent.ConsolePage.WriteDataSync("print(DB.APP_VERSION)\r\n", true);
                    _parent.DBWindow.App_Version = _parent.ExtractResponse(200, 6);
                    if (_parent.DBWindow.App_Version == string.Empty)
                    {
                        _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Error, " DB Settings: {0}", "Value from the unit is not received!");
                        closeConnectFault = true;
                        return;
                    }

                    _parent.recieved_data = "";
                    _parent.ConsolePage.WriteDataSync("print(Py_SDK.Net.MAC)\r\n", true);
                    _parent.DBWindow.MAC_Address = _parent.ExtractResponse(200, 6);
                    if (_parent.DBWindow.MAC_Address == string.Empty)
                    {
                        _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Error, " DB Settings: {0}", "Value from the unit is not received!");
                        closeConnectFault = true;
                        return;
                    }

                    _parent.recieved_data = "";
                    _parent.ConsolePage.WriteDataSync("print(DB.SERIAL_NUMBER)\r\n", true);
                    _parent.DBWindow.Serial_Number = _parent.ExtractResponse(200, 6);
                    // Unlike the other four values, a missing serial number is only logged, and
                    // the clock is still set.
                    if (_parent.DBWindow.Serial_Number == string.Empty)
                    {
                        _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Error, " DB Settings: {0}", "Value from the unit is not received!");
                    }


                    // Writing RTC

                    _parent.recieved_data = "";
                    _parent.ConsolePage.WriteDataSync("from pyb import RTC\r\n", true);
                    if (!_parent.WaitResponse(100))
                    {
                        _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Error, " Device Connect: {0}", "Response from the unit is not received! Device is busy to accept commands");
                        closeConnectFault = true;
                        return;
                    }


                    _parent.recieved_data = "";
                    _parent.ConsolePage.WriteDataSync("rtc = RTC()\r\n", true);
                    if (!_parent.WaitResponse(100))
                    {
                        _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Error, " Device Connect: {0}", "Response from the unit is not received! Device is busy to accept commands");
                        closeConnectFault = true;
                        return;
                    }

                    _parent.recieved_data = "";
                    // The time is taken once so that every field comes from the same instant.
                    DateTime now = DateTime.Now;
                    // Day of week is the board's order, Monday = 1 to Sunday = 7, turned from .NET's
                    // Sunday = 0 to Saturday = 6. The last field maps milliseconds 0..999 to
                    // 255..6, e.g. 500 ms gives 255 - 125 = 130.
                    string RTCCommand = "rtc.datetime((" + now.Year.ToString() + "," + now.Month.ToString() + "," + now.Day.ToString() + "," + (((int)now.DayOfWeek + 6) % 7 + 1).ToString() + "," + now.Hour.ToString() + "," + now.Minute.ToString() + "," + now.Second.ToString() + "," + (255 - now.Millisecond / 4).ToString() + "))\r\n";
                    _parent.ConsolePage.WriteDataSync(RTCCommand, true);
                    if (!_parent.WaitResponse(100))
                    {
                        _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Error, " Device Connect: {0}", "Response from the unit is not received! Device is busy to accept commands");
                        closeConnectFault = true;
                        return;
                    }

                    _parent.recieved_data = "";
                    _parent.ConsolePage.WriteDataSync("DB.WriteHiddenParams()\r\n", true);
                    if (!_parent.WaitResponse(100))
                    {
                        _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Error, " Device Connect: {0}", "Response from the unit is not received! Device is busy to accept commands");
                        closeConnectFault = true;
                        return;
                    }
                    _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Info, " Device Connect: {0}", "RTC set commands are sent to the unit");

                }
            }
            catch (Exception exception)
            {
                _parent.Logger.Log(CoreNet.Logger.LoggingLevel.Error, " Device Connect: {0}", "Exception: " + exception.Message);
                System.Windows.MessageBox.Show("3A handled exception just occurred: " + exception.Message + "\n" +
                                               "Please try Reconnecting", "Exception Sample", System.Windows.MessageBoxButton.OK,
                System.Windows.MessageBoxImage.Warning);
                // Any exception, including one from opening the port, ends the handshake as a
                // fault, so ConnectCloseDevice closes the port and shows red.
                closeConnectFault = true;
            }
        }


        private void CloseDevice(object sender, EventArgs e)
        {
            // Window_Closing turns this close into a hide.
            this.Close();
        }


        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Don't destroy the window rather make it invisible 
            // and keep the window content intact for later use.

            e.Cancel = true;
            // Because the popup is hidden rather than destroyed, it keeps its list selections and
            // fields between uses, and the next connect reuses them.
            this.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// Connect is enabled only while both a mount point and a port are chosen; clearing either
        /// selection disables it again.
        /// </summary>
        private void MountPoint_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (MountPoint.SelectedIndex != -1 && Comport.SelectedIndex != -1)
            {
                ConnectButton.IsEnabled = true;
            }
            else
            {
                ConnectButton.IsEnabled = false;
            }
        }
        /// <summary>
        /// Same rule as MountPoint_SelectionChanged, applied when the port choice changes.
        /// </summary>
        private void Comport_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (MountPoint.SelectedIndex != -1 && Comport.SelectedIndex != -1)
            {
                ConnectButton.IsEnabled = true;
            }
            else
            {
                ConnectButton.IsEnabled = false;
            }
        }
    }
}
