/*
 * Main window of the tool: it builds one instance of each device, settings and upgrade window when
 * its handle is created, shows them again on each click, and holds the serial port and the values
 * those windows share. Bytes from the unit arrive on the port's thread through Recieve, which
 * appends them to recieved_data; WaitResponse and ExtractResponse poll that string on the caller's
 * thread until the prompt appears. Two timers drive the upgrade progress shown through
 * UpgradePage. The window's placement is restored from a file at start and saved on closing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using App.Windows;
using CoreNet.ImageGen;
using WindowPlacementExample;

namespace App
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml. Hosts the designer and the barcode configuration,
    /// opens the device, settings and upgrade windows, and owns the serial connection to the unit.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Values the unit reports on connect.
        /// </summary>
        public class DeviceInfo
        {
            public string FPGA_Version { get; set; } = "";
            public string FW_Version { get; set; } = "";
            public string App_Version { get; set; } = "";
            public string MAC_Address { get; set; } = "";
            public string Serial_Number { get; set; } = "";
        }

        /// <summary>
        /// The connection lamp's colour.
        /// </summary>
        public class ConnectionIndicator
        {
            /// <summary>
            /// The lamp's Fill is given this one brush, so changing its Color, as disconnect does,
            /// recolours the lamp without touching the lamp itself.
            /// </summary>
            public SolidColorBrush ConnectedColor { get; } = new SolidColorBrush(Colors.Gray);
        }

        private static readonly string PlacementPath = AppDomain.CurrentDomain.BaseDirectory + "WindowPlacement.xml";

        private bool _engUpgEnable;
        private bool _consoleEnable;
        private bool _logsEnable;
        private bool _settingsEnable;
        private SerialPort _port;
        private SerialDataReceivedEventHandler _dataReceived;

        private DevicePopup _deviceWindow;
        private LCDPopup _lcdWindow;
        private MotorPopup _motorWindow;
        private ScannerPopup _scannerWindow;
        private ServerPopup _serverWindow;
        private WifiPopup _wifiWindow;
        private UpgradePopup _upgradeWindow;

        public WaitPopUp WaitWindow;
        public UpgradeAllPopup UpgradeAllWindow;

        public FileLogger Logger = new FileLogger();

        // Last values the settings windows sent to the unit.
        public string Frontlight_Text = "";
        public string Rotation_Text = "3";
        public string DAC_Text = "";
        public string TIMEOUT_Text = "";
        public string BV_Text = "";
        public string BD_Text = "";
        public string DE_Text = "";
        public string ME_Text = "";
        public string CE_Text = "";
        public string FileServerIP = "";
        public string FileServerPort = "";
        public string PrimServerIP = "";
        public string PrimServerPort = "";
        public string AltServerIP = "";
        public string AltServerPort = "";
        public string ListenPort = "";

        // Serial console of the unit.
        public SerialDriver ConsolePage = new SerialDriver();
        /// <summary>
        /// Appended from the serial port's thread by Recieve and polled from the caller's thread by
        /// the wait methods.
        /// </summary>
        public string recieved_data = "";
        public DeviceInfo DBWindow = new DeviceInfo();
        public char FPGA_V;
        public ConnectionIndicator Indicator = new ConnectionIndicator();
        public bool NotFullyConnected = true;
        public bool PortBusy;
        public bool ConsoleEnabled = true;

        // The unit's USB drive; the Wi-Fi paths are relative to it until connect prefixes them.
        public HashSet<DriveType> _supportedTypes = new HashSet<DriveType> { DriveType.Removable };
        public string CurrentDrive;
        public string CurrentDriveVolLabel;
        public string SettingsINIPath;
        public string LoadWifiPath = "Settings/Wifi.xml";
        public string SaveWifiPath = "Settings/Wifi.xml";
        public WifiConfiguration wifiModel = new WifiConfiguration();

        // Upgrade state shared by the upgrade windows.
        public Upgrade UpgradePage = new Upgrade();
        public DfuWrapper UpgradeWrapper = new DfuWrapper();
        public UsbEject usbEject = new UsbEject();
        public System.Timers.Timer aTimer;
        public System.Timers.Timer bTimer;
        public int UpgradeDone;
        public string CurrentDriveSave;
        public string CurrentDriveVolLabelSave;
        public string PortNameSave;
        public string CurrentUnit;
        public bool TarDetected;

        public MainWindow()
        {
            // Named elements such as IndicatorLamp exist only after InitializeComponent.
            InitializeComponent();
            IndicatorLamp.Fill = Indicator.ConnectedColor;
            ImageGenModule.GetInstance().Init();
            // The designer's render dpi is used for both axes.
            ImageGenModule.GetInstance().SetRenderResolution(DesignerView.RenderDpi, DesignerView.RenderDpi);
            Logger.Log(CoreNet.Logger.LoggingLevel.Info, " Main Window: {0}", "Started");
        }

        /// <summary>
        /// Each of these four flags also shows or collapses its button, and Collapsed frees the
        /// button's space in the layout.
        /// </summary>
        public bool EngUpgEnable
        {
            get { return _engUpgEnable; }
            set
            {
                _engUpgEnable = value;
                EngUpgradeButton.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public bool ConsoleEnable
        {
            get { return _consoleEnable; }
            set
            {
                _consoleEnable = value;
                ConsoleButton.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public bool LogsEnable
        {
            get { return _logsEnable; }
            set
            {
                _logsEnable = value;
                LogsButton.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public bool SettingsEnable
        {
            get { return _settingsEnable; }
            set
            {
                _settingsEnable = value;
                SettingsButtons.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public SerialPort Port
        {
            // Assigning Port does not move the DataReceived handler, so set Port first and
            // DataReceived after it.
            get { return _port; }
            set { _port = value; }
        }

        /// <summary>
        /// Assigning it attaches the handler to the current Port.
        /// </summary>
        public SerialDataReceivedEventHandler DataReceived
        {
            get { return _dataReceived; }
            set
            {
                // The old handler is detached before the new one is attached, so assigning the
                // same handler twice leaves it attached once.
                if (_port != null && _dataReceived != null) _port.DataReceived -= _dataReceived;
                _dataReceived = value;
                if (_port != null && _dataReceived != null) _port.DataReceived += _dataReceived;
            }
        }

        /// <summary>
        /// Reads what arrived into recieved_data and, while ConsoleEnabled, into the console view.
        /// </summary>
        public void Recieve(object sender, SerialDataReceivedEventArgs e)
        {
            // DataReceived is raised on a thread other than the window's; ReadExisting takes
            // whatever is buffered, which may be only part of a line.
            string data = ((SerialPort)sender).ReadExisting();
            recieved_data += data;
            if (ConsoleEnabled)
            {
                // The console view belongs to the window's thread, so the text is handed over with
                // BeginInvoke, which does not hold up the port's thread.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    ConsoleView.AppendText(data);
                    ConsoleView.ScrollToEnd();
                }));
            }
        }

        /// <summary>
        /// True once the unit's prompt ">>>" has arrived within ms.
        /// </summary>
        public bool WaitResponse(int ms)
        {
            // The prompt may be anywhere in the text gathered so far.
            return WaitFor(() => recieved_data.Contains(">>>"), ms);
        }

        /// <summary>
        /// True once anything at all has arrived within ms.
        /// </summary>
        public bool WaitResponseNotExecuted(int ms)
        {
            return WaitFor(() => recieved_data != "", ms);
        }

        /// <summary>
        /// Polls every 10 ms on the calling thread, which is blocked meanwhile; with ms 100 it
        /// checks about ten times, and with ms 0 it checks once and returns false unless the
        /// condition already holds.
        /// </summary>
        private static bool WaitFor(Func<bool> arrived, int ms)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (!arrived())
            {
                if (sw.ElapsedMilliseconds >= ms) return false;
                Thread.Sleep(10);
            }
            return true;
        }

        /// <summary>
        /// Waits up to ms, at most tries times, for the prompt, then returns the line the unit
        /// printed after echoing the command, trimmed; "" when none came.
        /// </summary>
        public string ExtractResponse(int ms, int tries)
        {
            // Each try waits up to ms, so ms 500 with tries 3 waits at most about 1.5 s, and it
            // stops at the first try that sees the prompt.
            for (int i = 0; i < tries; i++)
            {
                if (WaitResponse(ms)) break;
            }
            string data = recieved_data;
            int prompt = data.IndexOf(">>>");
            if (prompt < 0) return "";
            // Only text before the first prompt counts, and the split drops empty lines, so for
            // echo, reply and prompt such as "cmd\r\nOK\r\n>>>", lines is [cmd, OK] and OK is
            // returned.
            string[] lines = data.Substring(0, prompt).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            return lines.Length > 1 ? lines[1].Trim() : "";
        }

        /// <summary>
        /// Saves the console's content.
        /// </summary>
        public void SaveXamlPackage(string path)
        {
            TextRange range = new TextRange(ConsoleView.Document.ContentStart, ConsoleView.Document.ContentEnd);
            using (FileStream stream = new FileStream(path, FileMode.Create))
            {
                // XamlPackage keeps the text's formatting, and FileMode.Create overwrites an
                // existing file.
                range.Save(stream, DataFormats.XamlPackage);
            }
        }

        public void CenterWindowOnScreen(Window window)
        {
            window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Rect area = SystemParameters.WorkArea;
            // ActualWidth and ActualHeight come from the last layout, so the window must have been
            // laid out first; for a 1920 by 1040 work area at 0,0 and an 800 by 600 window, Left
            // is 560 and Top is 220.
            window.Left = area.Left + (area.Width - window.ActualWidth) / 2;
            window.Top = area.Top + (area.Height - window.ActualHeight) / 2;
        }

        /// <summary>
        /// Flashing progress: reads the DFU wrapper's progress; at 100 the upgrade is complete. A
        /// flash that the wrapper refused to start ends at once, with its progress cleared.
        /// </summary>
        public void SetTimer()
        {
            // A refusal from an earlier flash does not end this one before its Upgrade answers.
            UpgradePage.UpgradeSucceessfullyStarted = true;
            // Elapsed runs on a thread-pool thread every 500 ms, so UpgradePage is updated off the
            // window's thread.
            aTimer = new System.Timers.Timer(500);
            aTimer.Elapsed += (sender, e) =>
            {
                bool started = UpgradePage.UpgradeSucceessfullyStarted;
                // For example, with the flash running and the wrapper at 40, the tick shows 40 and
                // returns; at 100 it marks the upgrade complete and stops; if the flash was
                // refused, the progress drops to 0 and the upgrade ends as not complete.
                UpgradePage.ProgressPercentage = started ? UpgradeWrapper.Progress : 0;
                UpgradePage.ProgressPercentageString = UpgradePage.ProgressText;
                if (started && UpgradeWrapper.Progress < 100) return;
                UpgradePage.UpgradeComplete = started;
                UpgradePage.UpgradeInProgress = false;
                ((System.Timers.Timer)sender).Stop();
                // aTimer is null again once this flash has ended.
                aTimer = null;
            };
            aTimer.Start();
        }

        /// <summary>
        /// Application update: moves the progress on each second, between the steps the upgrade
        /// windows set themselves; at 100 the update is over, and done, when given, ends it on the
        /// window's thread.
        /// </summary>
        public void SetTimer2(Action done = null)
        {
            bTimer = new System.Timers.Timer(1000);
            bTimer.Elapsed += (sender, e) =>
            {
                // Capped at 100: from 97 three ticks reach 100, and a value the windows have
                // already set to 100 ends the update on the next tick.
                UpgradePage.ProgressPercentageApp = Math.Min(100, UpgradePage.ProgressPercentageApp + 1);
                if (UpgradePage.ProgressPercentageApp < 100) return;
                UpgradePage.UpgradeAppInProgress = false;
                ((System.Timers.Timer)sender).Stop();
                bTimer = null;
                // Invoke blocks the timer's thread until done has run on the window's thread.
                if (done != null) Dispatcher.Invoke(done);
            };
            bTimer.Start();
        }

        private void Window_SourceInitialized(object sender, EventArgs e)
        {
            // SourceInitialized comes before the window is shown, so the saved placement is
            // applied without a visible move.
            if (File.Exists(PlacementPath))
            {
                this.SetPlacement(File.ReadAllText(PlacementPath));
            }
            // Each window is built once and reused by Show in the click handlers; as owned windows
            // they stay above this one and close with it.
            _deviceWindow = new DevicePopup(this) { Owner = this };
            _lcdWindow = new LCDPopup(this) { Owner = this };
            _motorWindow = new MotorPopup(this) { Owner = this };
            _scannerWindow = new ScannerPopup(this) { Owner = this };
            _serverWindow = new ServerPopup(this) { Owner = this };
            _wifiWindow = new WifiPopup(this) { Owner = this };
            _upgradeWindow = new UpgradePopup(this) { Owner = this };
            UpgradeAllWindow = new UpgradeAllPopup(this) { Owner = this };
            WaitWindow = new WaitPopUp(this) { Owner = this };
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The placement is saved on every close, replacing the previous file.
            File.WriteAllText(PlacementPath, this.GetPlacement());
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            ConsolePage.Close();
            // Shutdown ends the application even if other windows are still open.
            Application.Current.Shutdown();
        }

        private void ConnectButton_Click(object sender, RoutedEventArgs e)
        {
            // Both lists are rebuilt on each click, so drives and ports plugged in since the last
            // click appear.
            _deviceWindow.MountPoints = new ObservableCollection<string>(DriveInfo.GetDrives().Where(d => _supportedTypes.Contains(d.DriveType)).Select(d => d.Name));
            _deviceWindow.PortNames = new ObservableCollection<string>(SerialPort.GetPortNames());
            _deviceWindow.Show();
        }

        private void DisconnectButton_Click(object sender, RoutedEventArgs e)
        {
            ConsolePage.Close();
            if (Port != null)
            {
                // The port is closed only if it is open, and Port is then left null.
                if (Port.IsOpen) Port.Close();
                Port = null;
            }
            DisconnectButton.Visibility = Visibility.Collapsed;
            ConnectionLabel.Visibility = Visibility.Collapsed;
            ConnectionLabel2.Visibility = Visibility.Collapsed;
            ConnectionLabel3.Visibility = Visibility.Collapsed;
            ConnectionLabel4.Visibility = Visibility.Collapsed;
            ConnectionLabel5.Visibility = Visibility.Collapsed;
            ConsoleButton.IsEnabled = false;
            ConsolePanel.Visibility = Visibility.Collapsed;
            // Recolours the shared brush, which turns the lamp grey.
            Indicator.ConnectedColor.Color = Colors.Gray;
            NotFullyConnected = true;
            Logger.Log(CoreNet.Logger.LoggingLevel.Info, " Device Connect: {0}", "Disconnected");
        }

        private void ConsoleButton_Click(object sender, RoutedEventArgs e)
        {
            // With ConsoleEnable off, the click hides the panel instead.
            ConsolePanel.Visibility = ConsoleEnable ? Visibility.Visible : Visibility.Collapsed;
            ConsoleInput.Focus();
        }

        private void ConsoleHide_Click(object sender, RoutedEventArgs e)
        {
            ConsolePanel.Visibility = Visibility.Collapsed;
        }

        private void ConsoleSend_Click(object sender, RoutedEventArgs e)
        {
            // Each line is sent with a CR LF ending.
            ConsolePage.WriteDataSync(ConsoleInput.Text + "\r\n", true);
            ConsoleInput.Clear();
        }

        private void ConsoleInput_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter sends the line as the Send button would.
            if (e.Key == Key.Return) ConsoleSend_Click(sender, e);
        }

        private void LCDButton_Click(object sender, RoutedEventArgs e)
        {
            _lcdWindow.Show();
        }

        private void MotorButton_Click(object sender, RoutedEventArgs e)
        {
            _motorWindow.Show();
        }

        private void ScannerButton_Click(object sender, RoutedEventArgs e)
        {
            _scannerWindow.Show();
        }

        private void ServerButton_Click(object sender, RoutedEventArgs e)
        {
            _serverWindow.Show();
        }

        private void WifiButton_Click(object sender, RoutedEventArgs e)
        {
            if (File.Exists(LoadWifiPath))
            {
                wifiModel.LoadXml(LoadWifiPath);
            }
            // Clearing DataContext first makes the bindings read the model again even when the
            // same object is set back.
            _wifiWindow.DataContext = null;
            _wifiWindow.DataContext = wifiModel;
            _wifiWindow.Show();
        }

        private void EngUpgradeButton_Click(object sender, RoutedEventArgs e)
        {
            // Both upgrade windows bind the same UpgradePage that the timers update.
            _upgradeWindow.DataContext = UpgradePage;
            _upgradeWindow.Show();
        }

        private void UpgradeAllButton_Click(object sender, RoutedEventArgs e)
        {
            UpgradeAllWindow.DataContext = UpgradePage;
            UpgradeAllWindow.Show();
        }

        private void LogsButton_Click(object sender, RoutedEventArgs e)
        {
            Logger.Log(CoreNet.Logger.LoggingLevel.Info, " Main Window: {0}", "Logs opened");
            // The log call just above appends to the file LogPath names, creating it if needed, so
            // the shell has a file to open with the default program for .log files.
            Process.Start(new ProcessStartInfo(Logger.LogPath) { UseShellExecute = true });
        }
    }
}
