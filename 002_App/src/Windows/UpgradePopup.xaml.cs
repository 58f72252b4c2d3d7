/*
 * Drives a firmware popup bound to the main window's UpgradePage. Its handlers put the unit into
 * DFU mode over the serial console, pick .dfu and .zip files, flash through UpgradeWrapper, and
 * exit DFU or erase it. All shared state lives on the parent MainWindow: the popup reads and
 * writes UpgradePage flags and paths, starts and stops the parent's timers, and closes the
 * parent's serial Port when done. The zip path extracts files onto CurrentDrive and moves any
 * firmware.dfu into the program folder as the next OpenPath. It then ejects the drive and sends
 * update commands over serial.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;

namespace App.Windows
{
    /// <summary>
    /// Interaction logic for UpgradePopup.xaml
    /// </summary>
    public partial class UpgradePopup : Window
    {
        #region Members
        /// <summary>
        /// Owner of every value the popup works on; the popup keeps no upgrade data of its own.
        /// </summary>
        private MainWindow _parent;

        #endregion

        #region Constructor

        public UpgradePopup(MainWindow parent)
        {
            _parent = parent;
            InitializeComponent();
            // Binding to UpgradePage lets the XAML show its device list, paths and progress;
            // handlers below set DataContext back to this when hiding and rebind after each
            // rescan.
            this.DataContext = _parent.UpgradePage;
        }

        #endregion

        #region UI Methods

        /// <summary>
        /// Rescans devices through Update and rebinds so the popup shows the refreshed collection.
        /// </summary>
        private void Button_Click_UpdateDevices(object sender, RoutedEventArgs e)
        {
            _parent.UpgradePage.Update();
            //Set the DataContext for the Popup to that of the _parent.UpgradePage
            this.DataContext = _parent.UpgradePage;
            // With at least one device found, the first is preselected and DFUNotEnabled is
            // cleared, so EnterDFUButton_Click will not send its serial sequence again.
            if (_parent.UpgradePage.UsbNamesCollection.Count > 0)
            {
                DeviceMenu.SelectedIndex = 0;
                _parent.UpgradePage.DFUNotEnabled = false;
            }
        }

        private void EnterDFUButton_Click(object sender, RoutedEventArgs e)
        {
            // The serial sequence runs only while DFUNotEnabled is true and the console port is
            // open; the cleanup after it runs in every case.
            if((_parent.UpgradePage.DFUNotEnabled==true)&&(_parent.ConsolePage.SerialPort != null) && _parent.ConsolePage.SerialPort.IsOpen)
            {
                // Three rounds of quit plus the CTRLC byte, each step followed by a 1 s pause,
                // take 6 s; with the later pauses this handler blocks for about 18 s in total.
                for (int i = 0; i < 3; i++)
                {
                    _parent.ConsolePage.WriteDataSync("quit\r\n", true);
                    System.Threading.Thread.Sleep(1000);
                    byte[] CTRLC = new byte[1] { 0x03 };
                    _parent.ConsolePage.SerialPort.Write(CTRLC, 0, 1);
                    System.Threading.Thread.Sleep(1000);
                }
                // Each statement is sent as a Python line ending in CR LF; setting handler = None
                // on the listed pins removes their rising-edge interrupt handlers before
                // machine.bootloader() is called.
                _parent.ConsolePage.WriteDataSync("from pyb import Pin\r\n", true);
                System.Threading.Thread.Sleep(1000);
                _parent.ConsolePage.WriteDataSync("Pin('KEY2_HOME',Pin.IN,Pin.PULL_DOWN).irq(trigger = Pin.IRQ_RISING, handler = None)\r\n", true);
                System.Threading.Thread.Sleep(1000);
                _parent.ConsolePage.WriteDataSync("Pin('KEY1_WAKE', Pin.PULL_NONE, Pin.PULL_UP).irq(trigger = Pin.IRQ_RISING, handler = None)\r\n", true);
                System.Threading.Thread.Sleep(1000);
                _parent.ConsolePage.WriteDataSync("Pin('KEY3_BACK', Pin.PULL_NONE, Pin.PULL_UP).irq(trigger = Pin.IRQ_RISING, handler = None)\r\n", true);
                System.Threading.Thread.Sleep(1000);
                _parent.ConsolePage.WriteDataSync("Pin('Door_Open', Pin.PULL_NONE, Pin.PULL_UP).irq(trigger = Pin.IRQ_RISING, handler = None)\r\n", true);
                System.Threading.Thread.Sleep(1000);
                _parent.ConsolePage.WriteDataSync("Pin('NO_BAT', Pin.PULL_NONE, Pin.PULL_UP).irq(trigger = Pin.IRQ_RISING, handler = None)\r\n", true);
                System.Threading.Thread.Sleep(1000);
                _parent.ConsolePage.WriteDataSync("Pin('FPGA_IRQ',Pin.IN,Pin.PULL_DOWN).irq(trigger = Pin.IRQ_RISING, handler = None)\r\n", true);
                System.Threading.Thread.Sleep(1000);
                _parent.ConsolePage.WriteDataSync("import machine\r\n", true);
                System.Threading.Thread.Sleep(1000);
                _parent.ConsolePage.WriteDataSync("machine.bootloader()\r\n", true);
                System.Threading.Thread.Sleep(4000);

                // The rescan follows the 4 s pause, so the device list reflects the unit after the
                // bootloader call; a non-empty list clears DFUNotEnabled.
                _parent.UpgradePage.Update();
                //Set the DataContext for the Popup to that of the _parent.UpgradePage
                this.DataContext = _parent.UpgradePage;
                if (_parent.UpgradePage.UsbNamesCollection.Count > 0)
                {
                    DeviceMenu.SelectedIndex = 0;
                    _parent.UpgradePage.DFUNotEnabled = false;
                }
            }
            // Console and the parent's Port are released even when no sequence was sent, and Port
            // is nulled so later code sees no connection.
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
        }

        private void ChooseButton_Click(object sender, RoutedEventArgs e)
        {
            // Cancelling leaves OpenPath and FileName unchanged; otherwise OpenPath gets the full
            // path and FileName only the file name.
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog { Filter = "DFU files (*.dfu)|*.dfu" };
            if (dialog.ShowDialog() != true) return;
            _parent.UpgradePage.OpenPath = dialog.FileName;
            _parent.UpgradePage.FileName = dialog.SafeFileName;
        }

        private void ChooseZipButton_Click(object sender, RoutedEventArgs e)
        {
            // Same pattern as ChooseButton_Click, filling the zip path and zip name instead.
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog { Filter = "Zip files (*.zip)|*.zip" };
            if (dialog.ShowDialog() != true) return;
            _parent.UpgradePage.OpenPathZip = dialog.FileName;
            _parent.UpgradePage.FileNameZip = dialog.SafeFileName;
        }

        private void ExitDFUButton_Click(object sender, RoutedEventArgs e)
        {
            // The device list is rescanned only when ExitDFU reports success.
            if (_parent.UpgradeWrapper.ExitDFU() == true)
            {
                _parent.UpgradePage.Update();
            }
            // Stopping, disposing and nulling aTimer lets Button_Click_Upgrade create a fresh one
            // through SetTimer next time.
            if (_parent.aTimer != null)
            {
                _parent.aTimer.Stop();
                _parent.aTimer.Dispose();
                _parent.aTimer = null;
            }
            // Close raises Window_Closing, which cancels the close and hides the popup only when
            // no operation is running.
            Close();
            this.DataContext = this;
            // UpgradeDone is set to 1 by Button_Click_Upgrade, so the success message appears once
            // after an upgrade and the flag is then reset.
            if (_parent.UpgradeDone == 1)
            {
                _parent.UpgradeDone = 0;
                System.Windows.Forms.MessageBox.Show("Successfully Exited DFU Mode", "System", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        private void Button_Click_ClosePopup(object sender, RoutedEventArgs e)
        {
            Close();
            if (_parent.aTimer != null)
            {
                _parent.aTimer.Stop();
                _parent.aTimer.Dispose();
                _parent.aTimer = null;
            }
            this.DataContext = this;
        }

        private void Button_Click_Upgrade(object sender, RoutedEventArgs e)
        {
            _parent.UpgradeDone = 1;
            _parent.UpgradePage.UpgradeInProgress = true;
            // A timer is created only when none exists, so repeated clicks do not stack timers.
            if(_parent.aTimer == null)
            {
                _parent.SetTimer();
            }
            if(_parent.UpgradePage.UsbNames.Count!=0)
            {
                // UsbNames maps the name selected in DeviceMenu to a device name; ASCII bytes plus
                // an appended NUL form a C-style string for the wrapper. With an empty UsbNames,
                // CurrDFUName keeps its earlier value.
                byte[] nameBytes = System.Text.Encoding.ASCII.GetBytes(_parent.UpgradePage.UsbNames[(string)DeviceMenu.SelectedItem] + "\0");
                unsafe
                {
                    fixed (byte* p = nameBytes)
                    {
                        _parent.UpgradeWrapper.CurrDFUName = (sbyte*)p;
                    }
                }
            }

            // OpenPath is passed as a NUL-terminated ASCII string the same way, and the Upgrade
            // result is stored in UpgradeSucceessfullyStarted.
            byte[] pathBytes = System.Text.Encoding.ASCII.GetBytes(_parent.UpgradePage.OpenPath + "\0");
            unsafe
            {
                fixed (byte* p = pathBytes)
                {
                    _parent.UpgradePage.UpgradeSucceessfullyStarted = _parent.UpgradeWrapper.Upgrade((sbyte*)p);
                }
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing is always cancelled, so the window object survives and can be shown again.
            // It is hidden and unbound only when UpgradeInProgress, VerifyInProgress and
            // UpgradeAppInProgress are all false; otherwise it stays visible.
            e.Cancel = true;
            if ((_parent.UpgradePage.UpgradeInProgress == false)&&(_parent.UpgradePage.VerifyInProgress == false) && (_parent.UpgradePage.UpgradeAppInProgress == false))
            {
                this.DataContext = this;
                this.Visibility = Visibility.Hidden;
                if (_parent.aTimer != null)
                {
                    _parent.aTimer.Stop();
                    _parent.aTimer.Dispose();
                    _parent.aTimer = null;
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged only when a handler is attached.
        /// </summary>
        protected void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion

        /// <summary>
        /// Installs an application zip. A copy is placed in the program folder and its entries are
        /// extracted onto CurrentDrive, and any firmware.dfu becomes the next OpenPath. UpgradeTask
        /// then runs off the UI thread, and the main window is shown as disconnected.
        /// </summary>
        private async void Button_Click_UpgradeApp(object sender, RoutedEventArgs e)
        {
            _parent.UpgradePage.UpgradeAppInProgress = true;
            _parent.UpgradePage.ProgressPercentageApp = 0;

            //Do this so that if the user can still select a file if they change their mind when the upgrade is in progress
            String ExePath = AppDomain.CurrentDomain.BaseDirectory;
            // Kept so OpenPathZip can be restored both after a failed extraction and after the
            // temporary copy is deleted.
            String OpenPathZipOrginal = _parent.UpgradePage.OpenPathZip;
            // File.Copy without overwrite throws when the target exists, so any earlier copy is
            // removed first.
            if (File.Exists(ExePath + "/" + _parent.UpgradePage.FileNameZip))
            {
                File.Delete(ExePath + "/" + _parent.UpgradePage.FileNameZip);
            }
            File.Copy(_parent.UpgradePage.OpenPathZip, ExePath + "/" + _parent.UpgradePage.FileNameZip);
            _parent.UpgradePage.OpenPathZip = ExePath + "/" + _parent.UpgradePage.FileNameZip;

            //This unzips the file to the proper location
            using (ZipArchive archive = ZipFile.Open(_parent.UpgradePage.OpenPathZip, ZipArchiveMode.Update))
            {
                for (int i = 0; i < archive.Entries.Count; i++)
                {
                    // ExtractToDirectory throws when a target file already exists, so matching
                    // files on the drive are deleted first; zero-length entries, such as folder
                    // entries, are skipped.
                    if ((archive.Entries[i].Length != 0) && (File.Exists(_parent.CurrentDrive + "/" + archive.Entries[i].FullName)))
                    {
                        File.Delete(_parent.CurrentDrive + "/" + archive.Entries[i].FullName);
                    }
                }
                try
                {
                    archive.ExtractToDirectory(_parent.CurrentDrive);
                }
                catch (Exception exep)
                {
                    System.Windows.MessageBox.Show("Please check that correct Mount Point is selected in Device Connection Window.\n " + "Extracting the zip file contents onto the unit could not be completed successfully.\n " + "All the files needed for the update may not have made it through, Please Repeat.\n " + "A handled exception just occurred: " + exep.Message, "Exception Sample", MessageBoxButton.OK, MessageBoxImage.Warning);
                    // The unit keeps its drive and is not flashed from an incomplete set of files.
                    _parent.UpgradePage.UpgradeAppInProgress = false;
                    // Clearing UpgradeAppInProgress lets Window_Closing hide the popup again, and
                    // OpenPathZip points back at the user's chosen file.
                    _parent.UpgradePage.OpenPathZip = OpenPathZipOrginal;
                    return;
                }

                //Get the firmware name
                if (File.Exists(_parent.CurrentDrive + "/" + "firmware.dfu"))
                {
                    // A firmware.dfu from the zip is copied into the program folder and set as
                    // OpenPath and FileName, so Button_Click_Upgrade flashes it next; it is then
                    // deleted from the drive.
                    if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + "/" + "firmware.dfu"))
                    {
                        File.Delete(AppDomain.CurrentDomain.BaseDirectory + "/" + "firmware.dfu");
                    }
                    File.Copy(_parent.CurrentDrive + "/" + "firmware.dfu", AppDomain.CurrentDomain.BaseDirectory + "/" + "firmware.dfu");
                    _parent.UpgradePage.FileName = "firmware.dfu";
                    _parent.UpgradePage.OpenPath = AppDomain.CurrentDomain.BaseDirectory + "/" + "firmware.dfu";

                    File.Delete(_parent.CurrentDrive + "/" + "firmware.dfu");
                }
                archive.Dispose();
            }

            //perpare for upgrade
            await Task.Run(() => UpgradeTask());

            //unmount
            _parent.Indicator.ConnectedColor.Color = System.Windows.Media.Colors.Black;
            // This runs back on the UI thread after UpgradeTask finishes; the drive was ejected
            // there, so the main window switches to its not-connected look.
            _parent.NotFullyConnected = true;

            _parent.DisconnectButton.Visibility = Visibility.Collapsed;

            _parent.ConnectionLabel.Visibility = Visibility.Collapsed;
            _parent.ConnectionLabel2.Visibility = Visibility.Collapsed;
            _parent.ConnectionLabel3.Visibility = Visibility.Collapsed;
            _parent.ConnectionLabel4.Visibility = Visibility.Collapsed;
            _parent.ConnectionLabel5.Visibility = Visibility.Collapsed;
            // The temporary zip copy is removed and OpenPathZip restored to the user's original
            // choice.
            if (File.Exists(_parent.UpgradePage.OpenPathZip))
            {
                File.Delete(_parent.UpgradePage.OpenPathZip);
            }
            _parent.UpgradePage.OpenPathZip = OpenPathZipOrginal;
        }

        /// <summary>
        /// Runs on a thread pool thread through Task.Run, so its 1 s pauses do not block the
        /// window. Progress climbs 20, 25, 40, 45, 50 as steps complete, and stays at 20 when no
        /// console port is open.
        /// </summary>
        private async Task UpgradeTask()
        {
            _parent.UpgradePage.ProgressPercentageApp = 20;
            if (_parent.bTimer == null)
            {
                _parent.SetTimer2();
            }
            // The parent's Port is handed to ConsolePage and opened there, so the commands below
            // can go through WriteDataSync.
            if (_parent.Port != null)
            {
                _parent.ConsolePage.Serial = _parent.Port;
                if (_parent.Port.IsOpen)
                {
                    _parent.ConsolePage.Open();
                }
            }
            if ((_parent.ConsolePage.SerialPort != null) && (_parent.ConsolePage.SerialPort.IsOpen))
            {
                // The drive is dismounted and ejected before the device is told to update, and
                // CurrentDrive is cleared so later code does not write to it.
                if (_parent.CurrentDrive != null)
                {
                    _parent.usbEject.Eject(_parent.usbEject.LockAndDismount(_parent.CurrentDrive));
                    _parent.CurrentDrive = null;
                }
                _parent.ConsolePage.WriteDataSync("quit", true);
                System.Threading.Thread.Sleep(1000);
                byte[] CTRLC = new byte[1] { 0x03 };
                _parent.ConsolePage.SerialPort.Write(CTRLC, 0, 1);
                System.Threading.Thread.Sleep(1000);
                _parent.UpgradePage.ProgressPercentageApp = 25;
                _parent.ConsolePage.WriteDataSync("from pyb import Pin\r\n", true);
                System.Threading.Thread.Sleep(1000);
                _parent.ConsolePage.WriteDataSync("Pin('KEY2_HOME',Pin.IN,Pin.PULL_DOWN).irq(trigger = Pin.IRQ_RISING, handler = None)\r\n", true);
                System.Threading.Thread.Sleep(1000);
                _parent.ConsolePage.WriteDataSync("Pin('KEY1_WAKE', Pin.PULL_NONE, Pin.PULL_UP).irq(trigger = Pin.IRQ_RISING, handler = None)\r\n", true);
                System.Threading.Thread.Sleep(1000);
                _parent.ConsolePage.WriteDataSync("Pin('KEY3_BACK', Pin.PULL_NONE, Pin.PULL_UP).irq(trigger = Pin.IRQ_RISING, handler = None)\r\n", true);
                System.Threading.Thread.Sleep(1000);
                _parent.ConsolePage.WriteDataSync("Pin('Door_Open', Pin.PULL_NONE, Pin.PULL_UP).irq(trigger = Pin.IRQ_RISING, handler = None)\r\n", true);
                System.Threading.Thread.Sleep(1000);
                _parent.ConsolePage.WriteDataSync("Pin('NO_BAT', Pin.PULL_NONE, Pin.PULL_UP).irq(trigger = Pin.IRQ_RISING, handler = None)\r\n", true);
                System.Threading.Thread.Sleep(1000);
                _parent.ConsolePage.WriteDataSync("Pin('FPGA_IRQ',Pin.IN,Pin.PULL_DOWN).irq(trigger = Pin.IRQ_RISING, handler = None)\r\n", true);
                System.Threading.Thread.Sleep(1000);
                _parent.UpgradePage.ProgressPercentageApp = 40;
                // After the same pin interrupt clearing as EnterDFUButton_Click, the UpdateSw
                // module is imported and Update_Flash is called on the device.
                _parent.ConsolePage.WriteDataSync("import UpdateSw\r\n", true);
                System.Threading.Thread.Sleep(1000);
                _parent.UpgradePage.ProgressPercentageApp = 45;
                _parent.ConsolePage.WriteDataSync("UpdateSw.Update_Flash()\r\n", true);
                System.Threading.Thread.Sleep(1000);
                _parent.UpgradePage.ProgressPercentageApp = 50;
            }
            // Console and Port are released whether or not commands were sent.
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
        }

        private void EraseAllButton_Click(object sender, RoutedEventArgs e)
        {
            // The message appears only when EraseAll returns true; a false result shows nothing.
            if (_parent.UpgradeWrapper.EraseAll() == true)
            {
                System.Windows.Forms.MessageBox.Show("Successfully Erased All", "System", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }
    }
}
