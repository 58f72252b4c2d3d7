/*
 * Drives a unit's full upgrade from a chosen zip package: the zip is copied to a tmp folder,
 * checked against the board's FPGA version read over the serial console, unpacked onto the unit's
 * mounted drive and the application folder, and then either a DFU firmware flash or a tar-based
 * application update is started. Nearly all state lives on the parent MainWindow (ports, timers,
 * drive, UpgradePage flags), which this window reads and writes directly; its own fields only hold
 * the user's original zip path and a ZipError flag passed from worker tasks back to the click
 * handler. Serial work runs on thread-pool tasks with fixed sleeps, while anything touching
 * controls is sent back through the dispatcher. The zip steps run in a fixed order, CheckZip, then
 * HandleZip, then UpgradeDFURemote, which either flashes through UpgradeWrapper or hands off to
 * UpgradeAppTaskRemote. Closing the window only hides it, and only when no upgrade, verify or app
 * upgrade is running.
 */
using CoreNet;
using Logger = CoreNet.Logger;
using System;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace App.Windows
{
    /// <summary>
    /// Interaction logic for UpgradeAllPopup.xaml
    /// </summary>
    public partial class UpgradeAllPopup : Window
    {
        /// <summary>
        /// Set by CheckZip and HandleZip on their worker tasks and read by Button_Click_UpgradeApp
        /// after each await; that handler resets it to false before returning, so the next run
        /// starts clean.
        /// </summary>
        private bool ZipError = false;

        /// <summary>
        /// Owner window holding the shared upgrade state: ports, console page, timers, drive,
        /// native wrapper and the UpgradePage view model; every method here works through it.
        /// </summary>
        private MainWindow _parent;
        private string _openPathZipOrginal;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Stores the parent first, then sets DataContext last so every XAML binding, including
        /// DeviceMenu's items, reads the parent's UpgradePage rather than this window.
        /// </summary>
        public UpgradeAllPopup(MainWindow parent)
        {
            this._parent = parent;
            InitializeComponent();
            this.DataContext = this._parent.UpgradePage;
        }
        /// <summary>
        /// Raises PropertyChanged with the given property name only when a handler is attached, so
        /// an empty invocation list is skipped.
        /// </summary>
        protected void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// Leaves DFU through the wrapper, refreshes the page only when ExitDFU reports success,
        /// stops the polling timer, hides the window, and shows a confirmation only if an upgrade
        /// was started since the last exit (UpgradeDone is 1).
        /// </summary>
        private void ExitDFUButton_Click(object sender, RoutedEventArgs e)
        {
            this._parent.Logger.Log(Logger.LoggingLevel.Error, " Upgrade: {0}", "Exiting DFU Mode");
            if (this._parent.UpgradeWrapper.ExitDFU()) this._parent.UpgradePage.Update();
            // aTimer is shared with MainWindow and rebuilt by SetTimer; it is stopped, disposed
            // and nulled here so a later SetTimer call sees null and creates a fresh one.
            if (this._parent.aTimer != null)
            {
                this._parent.aTimer.Stop();
                this._parent.aTimer.Dispose();
                this._parent.aTimer = null;
            }
            // Close ends in Window_Closing, which cancels it and hides the window only if no
            // upgrade, verify or app upgrade is in progress.
            this.Close();
            // Rebinding to the window itself detaches the controls from UpgradePage while hidden;
            // UpgradeDFURemote rebinds them to UpgradePage when it refreshes the device list.
            this.DataContext = this;
            // UpgradeDone works as a one-shot marker: the upgrade paths set it to 1, and this
            // branch clears it to 0 so the message box appears once per upgrade.
            if (this._parent.UpgradeDone == 1)
            {
                this._parent.UpgradeDone = 0;
                System.Windows.Forms.MessageBox.Show("Successfully Exited DFU Mode", "System", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                this._parent.Logger.Log(Logger.LoggingLevel.Error, " Upgrade: {0}", "Successfully exited DFU Mode");
            }
        }


        /// <summary>
        /// On cancel nothing changes. The full path goes to OpenPathZip and the bare file name to
        /// FileNameZip, which Button_Click_UpgradeApp later uses to name the copy in tmp.
        /// </summary>
        private void ChooseZipButton_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog { Filter = "Zip files (*.zip)|*.zip" };
            if (dialog.ShowDialog() != true) return;
            this._parent.UpgradePage.OpenPathZip = dialog.FileName;
            this._parent.UpgradePage.FileNameZip = dialog.SafeFileName;
        }

        /// <summary>
        /// Hides the window through Window_Closing and stops the polling timer; unlike
        /// ExitDFUButton_Click it sends nothing to the device, which stays in whatever mode it is
        /// in.
        /// </summary>
        void Button_Click_ClosePopup(object sender, RoutedEventArgs e)
        {
            this._parent.Logger.Log(Logger.LoggingLevel.Verbose, " Upgrade: {0}", "Closing Upgrade Window");
            this.Close();
            if (this._parent.aTimer != null)
            {
                this._parent.aTimer.Stop();
                this._parent.aTimer.Dispose();
                this._parent.aTimer = null;
            }
            this.DataContext = this;
            this._parent.Logger.Log(Logger.LoggingLevel.Verbose, " Upgrade: {0}", "Closed Upgrade Window");
        }

        /// <summary>
        /// Manual DFU flash of the file already in OpenPath onto the device selected in DeviceMenu.
        /// UpgradeDone is set so exiting DFU later shows its message, and the timer is started only
        /// if none is running.
        /// </summary>
        void Button_Click_Upgrade(object sender, RoutedEventArgs e)
        {
            this._parent.Logger.Log(Logger.LoggingLevel.Info, " Upgrade: {0}", "Starting System Upgrade Procedure");
            this._parent.UpgradeDone = 1;
            this._parent.UpgradePage.UpgradeInProgress = true;
            if (this._parent.aTimer == null) this._parent.SetTimer();
            // With an empty UsbNames, CurrDFUName is left as it was before Upgrade is called.
            if (this._parent.UpgradePage.UsbNames.Count != 0)
            {
                unsafe
                {
                    // UsbNames is looked up with the menu's selected text; the result is encoded
                    // as ASCII with a trailing "\0" so the wrapper's sbyte* field reads a C-style
                    // string.
                    fixed (byte* ptr = System.Text.Encoding.ASCII.GetBytes(this._parent.UpgradePage.UsbNames[(string)DeviceMenu.SelectedItem] + "\0"))
                        this._parent.UpgradeWrapper.CurrDFUName = (sbyte*)ptr;
                }
            }
            unsafe
            {
                // Same encoding for the DFU file path; Upgrade's bool result is stored in
                // UpgradeSucceessfullyStarted for the page to show.
                fixed (byte* ptr = System.Text.Encoding.ASCII.GetBytes(this._parent.UpgradePage.OpenPath + "\0"))
                    this._parent.UpgradePage.UpgradeSucceessfullyStarted = this._parent.UpgradeWrapper.Upgrade((sbyte*)ptr);
            }

        }

        /// <summary>
        /// Step run after HandleZip. An empty OpenPath means HandleZip found a tar or no DFU file,
        /// so only the application update runs. Otherwise the unit may first be switched from its
        /// Python prompt into its bootloader over serial, the serial link is then released, and the
        /// DFU flash is started on the UI thread.
        /// </summary>
        async public void UpgradeDFURemote()
        {
           if (this._parent.UpgradePage.OpenPath == "")
            {
                this._parent.Logger.Log(Logger.LoggingLevel.Error, " Upgrade: {0}", "No DFU file found in the zip file. Continuing to App Upgrade");
                // Because this method returns void, a caller awaiting Task.Run on it stops waiting
                // at this await, while UpgradeAppTaskRemote keeps running.
                await Task.Run(() => UpgradeAppTaskRemote());

            }
            else
            {
                this._parent.Logger.Log(Logger.LoggingLevel.Info, " Upgrade: {0}", "Starting System Upgrade Procedure");
                this._parent.UpgradeDone = 1;
                // Switches the page from application-upgrade state to DFU-upgrade state.
                this._parent.UpgradePage.UpgradeAppInProgress = false;
                this._parent.UpgradePage.UpgradeInProgress = true;
                                // Captured because this method runs on a worker task, and
                                // DeviceMenu and the page's device list may only be touched on the
                                // UI thread.
                                var uiContext = Application.Current.Dispatcher;
                // The bootloader switch runs only when the page says DFU is not yet enabled and
                // the console port is open; otherwise the code goes straight to releasing the port
                // and starting the flash.
                if (this._parent.UpgradePage.DFUNotEnabled && this._parent.ConsolePage.SerialPort != null && this._parent.ConsolePage.SerialPort.IsOpen)
                {
                    // Three rounds of "quit" and a Ctrl-C byte, with 1 s and 3.5 s pauses, take
                    // about 3 × 4.5 = 13.5 s and stop the unit's running script before commands
                    // are typed.
                    for (int i = 0; i < 3; i++)
                    {
                        this._parent.ConsolePage.WriteDataSync("quit\r\n", true);
                        Thread.Sleep(1000);
                        byte[] ctrlC = new byte[] { 0x03 };
                        this._parent.ConsolePage.SerialPort.Write(ctrlC, 0, 1);
                        Thread.Sleep(3500);
                    }
                    // Each pin line sets that pin's irq handler to None before the unit leaves its
                    // script; every command gets a fixed 1 s pause instead of waiting for a reply.
                    this._parent.ConsolePage.WriteDataSync("from pyb import Pin\r\n", true);
                    Thread.Sleep(1000);
                    this._parent.ConsolePage.WriteDataSync("Pin('KEY2_HOME',Pin.IN,Pin.PULL_DOWN).irq(trigger = Pin.IRQ_RISING, handler = None)\r\n", true);
                    Thread.Sleep(1000);
                    this._parent.ConsolePage.WriteDataSync("Pin('KEY1_WAKE', Pin.PULL_NONE, Pin.PULL_UP).irq(trigger = Pin.IRQ_RISING, handler = None)\r\n", true);
                    Thread.Sleep(1000);
                    this._parent.ConsolePage.WriteDataSync("Pin('KEY3_BACK', Pin.PULL_NONE, Pin.PULL_UP).irq(trigger = Pin.IRQ_RISING, handler = None)\r\n", true);
                    Thread.Sleep(1000);
                    this._parent.ConsolePage.WriteDataSync("Pin('Door_Open', Pin.PULL_NONE, Pin.PULL_UP).irq(trigger = Pin.IRQ_RISING, handler = None)\r\n", true);
                    Thread.Sleep(1000);
                    this._parent.ConsolePage.WriteDataSync("Pin('NO_BAT', Pin.PULL_NONE, Pin.PULL_UP).irq(trigger = Pin.IRQ_RISING, handler = None)\r\n", true);
                    Thread.Sleep(1000);
                    this._parent.ConsolePage.WriteDataSync("Pin('FPGA_IRQ',Pin.IN,Pin.PULL_DOWN).irq(trigger = Pin.IRQ_RISING, handler = None)\r\n", true);
                    Thread.Sleep(1000);
                    this._parent.ConsolePage.WriteDataSync("import machine\r\n", true);
                    Thread.Sleep(1000);
                    // machine.bootloader() puts the unit into its bootloader; the 4 s wait gives
                    // it time to appear as a DFU device. With the eight one-second pauses above,
                    // this block takes about 12 s.
                    this._parent.ConsolePage.WriteDataSync("machine.bootloader()\r\n", true);
                    Thread.Sleep(4000);
                    // Invoke blocks this worker until the delegate has run on the UI thread, so
                    // the device list is refreshed before the flash step below reads it.
                    uiContext.Invoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle,
        new ThreadStart(delegate
        {
            this._parent.UpgradePage.Update();
            this.DataContext = this._parent.UpgradePage;
            // Index 0 picks the first DFU device found; DFUNotEnabled is cleared only when at
            // least one is listed, so with none a later run tries the bootloader switch again.
            if (this._parent.UpgradePage.UsbNamesCollection.Count > 0)
            {
                DeviceMenu.SelectedIndex = 0;
                this._parent.UpgradePage.DFUNotEnabled = false;
            }
        }));
                }

                // The serial link is released before flashing: the console is disposed and the
                // port closed and cleared, so parent.Port is null afterwards.
                if (this._parent.ConsolePage.SerialPort != null)
                    this._parent.ConsolePage.Dispose();
                if (this._parent.Port != null)
                {
                    if (this._parent.Port.IsOpen) this._parent.Port.Close();
                    this._parent.Port = null;
                }
                // Starts the polling timer only if no instance exists, keeping a single aTimer.
                if (this._parent.aTimer == null) this._parent.SetTimer();


                // Runs on the UI thread because it reads DeviceMenu.SelectedItem.
                uiContext.Invoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle,
                new ThreadStart(delegate
                {
                    if (this._parent.UpgradePage.UsbNames.Count != 0)
                    {
                        unsafe
                        {
                            fixed (byte* ptr = System.Text.Encoding.ASCII.GetBytes(this._parent.UpgradePage.UsbNames[(string)DeviceMenu.SelectedItem] + "\0"))
                                this._parent.UpgradeWrapper.CurrDFUName = (sbyte*)ptr;
                        }
                    }

                    else
                    {
                        // No DFU device after the switch: the upgrade state and timer are reset
                        // and nothing is flashed. The return leaves only this delegate.
                        this._parent.UpgradePage.UpgradeInProgress = false;
                        if (this._parent.aTimer != null)
                        {
                            this._parent.aTimer.Stop();
                            this._parent.aTimer.Dispose();
                            this._parent.aTimer = null;
                        }
                        return;
                    }
                    unsafe
                    {
                        // Starts the flash of the unpacked DFU file, firmware.dfu or
                        // kiwi-bootloader.dfu in the application folder, as chosen by HandleZip.
                        fixed (byte* ptr = System.Text.Encoding.ASCII.GetBytes(this._parent.UpgradePage.OpenPath + "\0"))
                            this._parent.UpgradePage.UpgradeSucceessfullyStarted = this._parent.UpgradeWrapper.Upgrade((sbyte*)ptr);
                    }
                }));

            }
        }

        /// <summary>
        /// Passed to SetTimer2 by UpgradeAppTaskRemote. With no DFU file, the app-only upgrade is
        /// finished: DFU is exited, the window hidden and success reported. Otherwise the DFU flash
        /// starts as in Button_Click_Upgrade, except that an empty device list stops the timer and
        /// returns without calling Upgrade.
        /// </summary>
        public void UpgradeDFU()
        {
            if (this._parent.UpgradePage.OpenPath == "")
            {
                this._parent.Logger.Log(Logger.LoggingLevel.Error, " Upgrade: {0}", "No DFU file found in the zip file. Exiting DFU Mode");
                if (this._parent.UpgradeWrapper.ExitDFU()) this._parent.UpgradePage.Update();
                // Close only hides the window, since Window_Closing cancels it.
                this.Close();
                System.Windows.MessageBox.Show("Application successfully upgraded!", "Application Upgrade", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            this._parent.Logger.Log(Logger.LoggingLevel.Info, " Upgrade: {0}", "Starting System Upgrade Procedure");
            this._parent.UpgradeDone = 1;
            this._parent.UpgradePage.UpgradeInProgress = true;
            if (this._parent.aTimer == null) this._parent.SetTimer();
            if (this._parent.UpgradePage.UsbNames.Count != 0)
            {
                unsafe
                {
                    fixed (byte* ptr = System.Text.Encoding.ASCII.GetBytes(this._parent.UpgradePage.UsbNames[(string)DeviceMenu.SelectedItem] + "\0"))
                        this._parent.UpgradeWrapper.CurrDFUName = (sbyte*)ptr;
                }
            }
            else
            {
                this._parent.UpgradePage.UpgradeInProgress = false;
                if (this._parent.aTimer != null)
                {
                    this._parent.aTimer.Stop();
                    this._parent.aTimer.Dispose();
                    this._parent.aTimer = null;
                }
                return;
            }
            unsafe
            {
                fixed (byte* ptr = System.Text.Encoding.ASCII.GetBytes(this._parent.UpgradePage.OpenPath + "\0"))
                    this._parent.UpgradePage.UpgradeSucceessfullyStarted = this._parent.UpgradeWrapper.Upgrade((sbyte*)ptr);
            }
        }

        /// <summary>
        /// Every close request is cancelled, so the window object survives and is only hidden.
        /// Hiding, clearing UpgradeComplete and stopping the timer happen only when no upgrade,
        /// verify or app upgrade is running; during any of those, a close request does nothing.
        /// </summary>
        void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
            if (!this._parent.UpgradePage.UpgradeInProgress && !this._parent.UpgradePage.VerifyInProgress && !this._parent.UpgradePage.UpgradeAppInProgress)
            {
                this.DataContext = this;
                this.Visibility = Visibility.Hidden;
                this._parent.UpgradePage.UpgradeComplete = false;
                if (this._parent.aTimer != null)
                {
                    this._parent.aTimer.Stop();
                    this._parent.aTimer.Dispose();
                    this._parent.aTimer = null;
                }
            }
        }

        /// <summary>
        /// Holds the user's own zip path while UpgradePage.OpenPathZip points at the copy in tmp;
        /// each exit path of the app upgrade writes it back so the page shows the original file
        /// again.
        /// </summary>
        public string OpenPathZipOrginal { get => _openPathZipOrginal; set => _openPathZipOrginal = value; }



        /// <summary>
        /// Entry point of the zip-based upgrade. Requires an open serial port, copies the chosen
        /// zip into a fresh tmp folder under the application folder, then runs CheckZip, HandleZip
        /// and UpgradeDFURemote in that order on worker tasks. A failure in either zip step
        /// restores OpenPathZip, clears UpgradeAppInProgress and hides the window.
        /// </summary>
        async private void Button_Click_UpgradeApp(object sender, RoutedEventArgs e)
        {
            this._parent.Logger.Log(Logger.LoggingLevel.Info, " Upgrade: {0}", "Starting Upgrade Procedure");
            if (this._parent.Port == null)
            {
                MessageBox.Show("No Device comport connection detected", "Information", MessageBoxButton.OK, MessageBoxImage.Warning);
                this._parent.Logger.Log(Logger.LoggingLevel.Warning, " Upgrade: {0}", "No Device comport connection detected");
                return;
            }

            if (!this._parent.Port.IsOpen)
            {
                MessageBox.Show("Device comport connection is not open", "Information", MessageBoxButton.OK, MessageBoxImage.Warning);
                this._parent.Logger.Log(Logger.LoggingLevel.Warning, " Upgrade: {0}", "Device comport connection is not open");
                return;
            }

            // root is the application folder; the tmp copy and the extracted DFU files live under
            // it.
            String root = System.AppDomain.CurrentDomain.BaseDirectory;

            OpenPathZipOrginal = this._parent.UpgradePage.OpenPathZip;

            try
            {

                // The tmp folder is deleted with its contents and created again, so no file from
                // an earlier run stays behind; a failure to write here ends the upgrade before
                // anything is sent to the unit.
                if (Directory.Exists(System.AppDomain.CurrentDomain.BaseDirectory + "/tmp"))
                {
                    Directory.Delete(System.AppDomain.CurrentDomain.BaseDirectory + "/tmp", true);
                    Directory.CreateDirectory(System.AppDomain.CurrentDomain.BaseDirectory + "/tmp");
                }
                else Directory.CreateDirectory(System.AppDomain.CurrentDomain.BaseDirectory + "/tmp");
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Creating a temp folder in application directory failed! Please verify application has write access to the location\n" + " A handled exception just occurred: " + ex.Message, "Exception Sample", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                this._parent.Logger.Log(Logger.LoggingLevel.Warning, " Upgrade: {0}", "Exception: " + ex.Message);
                return;
            }

            if (File.Exists(root + "/tmp/" + this._parent.UpgradePage.FileNameZip)) File.Delete(root + "/tmp/" + this._parent.UpgradePage.FileNameZip);

            // The user's zip must still exist; it is copied, not moved, and only the copy is
            // deleted at the end.
            if (File.Exists(this._parent.UpgradePage.OpenPathZip))
            {
                File.Copy(this._parent.UpgradePage.OpenPathZip, root + "/tmp/" + this._parent.UpgradePage.FileNameZip);
            }
            else
            {
                MessageBox.Show("Please verify selected zip file exists", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                this._parent.Logger.Log(Logger.LoggingLevel.Debug, " Upgrade: {0}", "Selected zip file doesn't exist");
                return;
            }

            // From here on every step reads the tmp copy through OpenPathZip.
            this._parent.UpgradePage.OpenPathZip = root + "/tmp/" + this._parent.UpgradePage.FileNameZip;
            this._parent.Logger.Log(Logger.LoggingLevel.Info, " Upgrade: {0} ", "Selected zip file is being handled");

            try
            {
                // CheckZip reports a board/package mismatch through ZipError and its own message
                // box rather than by throwing; exceptions, for example while opening the archive,
                // land in this catch.
                await Task.Run(() => CheckZip());
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message + "Something went wrong while the selected .zip file is being checked. Please restart the Application and try again.", "Exception Sample", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                this._parent.Logger.Log(Logger.LoggingLevel.Debug, "Upgrade: {0} {1}", "Problem occured while extracting the zip file into the unit partition.", "Exception: " + ex.Message);
                // The next run copies the user's file again.
                this._parent.UpgradePage.OpenPathZip = OpenPathZipOrginal;
                ZipError = true;
            }
            // Either source of ZipError stops the upgrade here; Close hides the window because
            // UpgradeAppInProgress was just cleared.
            if (ZipError)
            {
                ZipError = false;
                this._parent.Logger.Log(Logger.LoggingLevel.Debug, " Upgrade: {0} ", "Upgrade Process is stopped due to Zip File Checking Error");
                this._parent.UpgradePage.UpgradeAppInProgress = false;
                this.Close();
                return;
            }
            // Saved so the catch can undo HandleZip's change of current directory, which HandleZip
            // itself restores only on its normal path.
            String currentDirectory = Directory.GetCurrentDirectory();
            try
            {
                await Task.Run(() => HandleZip());
            }
            catch (Exception ex)
            {
                // A unit drive without the Upgrade folder, or a zip that cannot be opened again,
                // ends here; the working folder and the user's file are put back.
                System.Windows.MessageBox.Show(ex.Message + "Something went wrong while the selected .zip file is being handled. Please check that correct Mount Point is selected in Device Connection Window and try again.", "Exception Sample", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                this._parent.Logger.Log(Logger.LoggingLevel.Debug, "Upgrade: {0} {1}", "Problem occured while extracting the zip file into the unit partition.", "Exception: " + ex.Message);
                Directory.SetCurrentDirectory(currentDirectory);
                this._parent.UpgradePage.OpenPathZip = OpenPathZipOrginal;
                ZipError = true;
            }

            // ZipError set by HandleZip's own extraction catch also ends up here, after HandleZip
            // has already restored OpenPathZip.
            if (ZipError)
            {
                ZipError = false;
                this._parent.Logger.Log(Logger.LoggingLevel.Debug, " Upgrade: {0} ", "Upgrade Process is stopped due to Zip File Handling Error");
                this._parent.UpgradePage.UpgradeAppInProgress = false;
                this.Close();
                return;
            }

            this._parent.Logger.Log(Logger.LoggingLevel.Info, " Upgrade: {0} ", "Zip file handling is completed. Starting the Upgrade Application phase");
            // Copies of drive, volume label and port name taken before the next step, which sets
            // Port to null and, on the app-only path, CurrentDrive to null.
            this._parent.CurrentDriveSave = this._parent.CurrentDrive;
            this._parent.CurrentDriveVolLabelSave = this._parent.CurrentDriveVolLabel;
            this._parent.PortNameSave = this._parent.Port.PortName;
            // Because UpgradeDFURemote returns void, this await ends when that method first awaits
            // or returns; on the DFU path it runs to completion, on the tar or no-DFU path the
            // lines below run while UpgradeAppTaskRemote continues.
            await Task.Run(() => UpgradeDFURemote());
            // Back on the UI thread after the await, the main window is shown as disconnected:
            // black indicator, NotFullyConnected set, connection labels and disconnect button
            // hidden.
            this._parent.Indicator.ConnectedColor.Color = System.Windows.Media.Colors.Black;
            this._parent.NotFullyConnected = true;
            this._parent.DisconnectButton.Visibility = Visibility.Collapsed;
            this._parent.ConnectionLabel.Visibility = Visibility.Collapsed;
            this._parent.ConnectionLabel2.Visibility = Visibility.Collapsed;
            this._parent.ConnectionLabel3.Visibility = Visibility.Collapsed;
            this._parent.ConnectionLabel4.Visibility = Visibility.Collapsed;
            this._parent.ConnectionLabel5.Visibility = Visibility.Collapsed;
            this._parent.Logger.Log(Logger.LoggingLevel.Info, " Upgrade: {0} ", "Upgrade is succesfully initiated" );
            // The tmp copy is deleted and the page points at the user's original zip again.
            if (File.Exists(this._parent.UpgradePage.OpenPathZip)) File.Delete(this._parent.UpgradePage.OpenPathZip);
            this._parent.UpgradePage.OpenPathZip = OpenPathZipOrginal;
        }

        /// <summary>
        /// Runs on a worker task before any file is written. It stops the unit's running script
        /// over serial, reads the FPGA version into FPGA_V, then matches it against the package's
        /// Version- file. A mismatch sets ZipError, deletes the tmp copy and restores OpenPathZip
        /// instead of throwing.
        /// </summary>
        async private Task CheckZip()
        {
            // Set before any check so the UI shows an app upgrade in progress; on mismatch
            // UpgradeAppInProgress is cleared again.
            this._parent.UpgradeDone = 1;
            this._parent.UpgradePage.UpgradeAppInProgress = true;

            // Without an open console port, no query is sent and FPGA_V keeps whatever value the
            // parent already held.
            if (this._parent.ConsolePage.SerialPort != null && this._parent.ConsolePage.SerialPort.IsOpen)
            {
                // Three rounds of "quit" and a Ctrl-C byte with 1 s pauses, about 6 s, stop the
                // running script before the query.
                for (int i = 0; i < 3; i++)
                {
                    this._parent.ConsolePage.WriteDataSync("quit\r\n", true);
                    Thread.Sleep(1000);
                    byte[] ctrlC = new byte[] { 0x03 };
                    this._parent.ConsolePage.SerialPort.Write(ctrlC, 0, 1);
                    Thread.Sleep(1000);
                }
                // recieved_data is cleared before each command so WaitResponse and ExtractResponse
                // only see the unit's answer to that command.
                this._parent.recieved_data = "";

                this._parent.ConsolePage.WriteDataSync("import machine\r\n", true);
                // A missing reply to the import is only logged; the version query below still
                // runs.
                if (!this._parent.WaitResponse(100))
                {
                    this._parent.Logger.Log(Logger.LoggingLevel.Debug, "Upgrade FPGA Version Get: {0}", "Response from the unit is not received!");
                }
                this._parent.recieved_data = "";
                // Asks the unit to print the 16-bit word at that memory address in hex.
                this._parent.ConsolePage.WriteDataSync("print(hex(machine.mem16[0x60000000]))\r\n", true);
                
                // The response becomes the version string; an empty string leaves FPGA_V
                // unchanged.
                this._parent.DBWindow.FPGA_Version = this._parent.ExtractResponse(200, 6);
                // The first character after the last 'x' is taken: a reply "0x3012" splits into
                // "0" and "3012", so FPGA_V becomes '3'.
                String[] versionParts = this._parent.DBWindow.FPGA_Version.Split('x');
                if (this._parent.DBWindow.FPGA_Version != String.Empty) this._parent.FPGA_V = versionParts[versionParts.Length - 1][0];
                if (this._parent.DBWindow.FPGA_Version == String.Empty)
                {
                    this._parent.Logger.Log(Logger.LoggingLevel.Debug, "Upgrade FPGA Version Get: {0}", "Value from the unit is not received!" );
                }
                
            }
            // The archive is opened only for reading; the using block disposes it on every path.
            using (ZipArchive archive = ZipFile.OpenRead(this._parent.UpgradePage.OpenPathZip))
            {
                bool oldPackage = false;
                for (int i = 0; i < archive.Entries.Count; i++)
                {
                    // Zero-length entries, folders and any empty file, are skipped.
                    if (archive.Entries[i].Length != 0)
                    {
                        string[] result = archive.Entries[i].FullName.Split('/');
                        // Only the last path segment counts: "pkg/Version-C.txt" gives
                        // "Version-C.txt", which splits on '-' into "Version" and "C.txt", so the
                        // letter is 'C'.
                        if (result.Last().Split('-')[0] == "Version")
                        {
                            oldPackage = true;
                            // Letter C needs FPGA_V '3', B needs '2', D needs '4'; any other
                            // letter passes. Each Version- entry is checked in turn, and the first
                            // mismatch ends the method.
                            if ((result.Last().Split('-')[1][0] == 'C' && this._parent.FPGA_V != '3') ||
                                (result.Last().Split('-')[1][0] == 'B' && this._parent.FPGA_V != '2') || 
                                (result.Last().Split('-')[1][0] == 'D' && this._parent.FPGA_V != '4'))

                            {
                                archive.Dispose();
                                System.Windows.MessageBox.Show("Board Version & .zip file mismatch!!! Board FPGA Version is" + this._parent.FPGA_V.ToString() + ". Release Package version is Version-" + result.Last().Split('-')[1][0].ToString(), "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                                this._parent.Logger.Log(Logger.LoggingLevel.Debug, " Upgrade: {0} ", "Board Version & .zip file mismatch!!! Board FPGA Version is" + this._parent.FPGA_V.ToString() + ". Release Package version is Version-" + result.Last().Split('-')[1][0].ToString());
                                this._parent.UpgradePage.UpgradeAppInProgress = false;
                                File.Delete(this._parent.UpgradePage.OpenPathZip);
                                this._parent.UpgradePage.OpenPathZip = OpenPathZipOrginal;
                                ZipError = true;
                                return;
                            }

                        }
                    }
                }

                // A package with no Version- entry is accepted only for a board whose FPGA_V is
                // '2'.
                if (!oldPackage && this._parent.FPGA_V != '2') // Package Version file does not exist      
                {
                    archive.Dispose();
                    // Make sure board is FPGA V2 when no version is in file
                    System.Windows.MessageBox.Show("Board Version & .zip file mismatch!!! Board FPGA Version is Rev C or D. Release Package is for Rev B (Version file doesn't exist)", "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                    this._parent.Logger.Log(Logger.LoggingLevel.Debug, " Upgrade: {0} ", "Board Version & .zip file mismatch!!! Board FPGA Version is Rev C or D. Release Package is for Rev B (Version file doesn't exist)");
                    this._parent.UpgradePage.UpgradeAppInProgress = false;
                    File.Delete(this._parent.UpgradePage.OpenPathZip);
                    this._parent.UpgradePage.OpenPathZip = OpenPathZipOrginal;
                    ZipError = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Unpacks the tmp zip: folder entries become folders on the unit's drive, .tar files go
        /// into its Downloads folder, DFU files into the application folder, and everything else to
        /// its own path on the drive. It then sets FileName and OpenPath to pick what
        /// UpgradeDFURemote flashes. The drive's Upgrade folder must exist, or SetCurrentDirectory
        /// throws to the caller.
        /// </summary>
        async private Task HandleZip()
        {
            String currentDirectory = Directory.GetCurrentDirectory();
            System.IO.Directory.SetCurrentDirectory(this._parent.CurrentDrive + "/Upgrade");
            ZipError = false;
            // A tar left over from a package that stopped before its reboot does not carry over.
            this._parent.TarDetected = false;
            // Attaches the parent's port to the console page and opens the console if the port is
            // open.
            if (this._parent.Port != null)
            {
                this._parent.ConsolePage.Serial = this._parent.Port;
                if (this._parent.Port.IsOpen)
                {
                    this._parent.ConsolePage.Open();

                }
            }
            this._parent.Logger.Log(Logger.LoggingLevel.Info, " Upgrade: {0}", "Initiating quiting Application Mode");
            if (this._parent.ConsolePage.SerialPort != null && this._parent.ConsolePage.SerialPort.IsOpen)
            {
                this._parent.Logger.Log(Logger.LoggingLevel.Info, " Upgrade: {0}", "Application Mode quit command is sent to unit");
            }

            // "/Downloads" is rooted, so Path.Combine returns it unchanged and GetFullPath
            // resolves it on the drive of the current directory, which was moved to the unit's
            // drive at the start of this method; the result is that drive's root Downloads folder.
            string folderPath = Path.GetFullPath(Path.Combine(this._parent.CurrentDrive, "/Downloads"));

            if (!Directory.Exists(folderPath)) Directory.CreateDirectory(folderPath);

            using (ZipArchive archive = ZipFile.OpenRead(this._parent.UpgradePage.OpenPathZip))
            {
                // First pass creates folders for zero-length entries; GetPathInside returns null
                // for entries that would land outside the drive, and those are skipped.
                for (int i = 0; i < archive.Entries.Count; i++)
                {
                    if (archive.Entries[i].Length == 0)
                    {
                        folderPath = GetPathInside(this._parent.CurrentDrive, archive.Entries[i].FullName);
                        if (folderPath == null) continue;
                        if (!Directory.Exists(folderPath)) Directory.CreateDirectory(folderPath);
                    }
                }
            }

            // Old DFU files in the application folder are deleted first, so the File.Exists checks
            // after extraction only see files from this package.
            if (File.Exists(System.AppDomain.CurrentDomain.BaseDirectory + "/firmware.dfu")) File.Delete(System.AppDomain.CurrentDomain.BaseDirectory + "/firmware.dfu");
            if (File.Exists(System.AppDomain.CurrentDomain.BaseDirectory + "/kiwi-bootloader.dfu")) File.Delete(System.AppDomain.CurrentDomain.BaseDirectory + "/kiwi-bootloader.dfu");

            using (ZipArchive archive = ZipFile.OpenRead(this._parent.UpgradePage.OpenPathZip))
            {
                try
                {
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        if (entry.Length != 0)
                        {
                            string path = "";
                            // DFU files are matched by bare name wherever they sit in the zip and
                            // written to the application folder root.
                            if (entry.Name == "firmware.dfu" || entry.Name == "kiwi-bootloader.dfu")
                            {
                                path = GetPathInside(System.AppDomain.CurrentDomain.BaseDirectory, entry.Name);
                            }
                            else
                            {
                                // Tar entries are flattened: only the file name is kept under
                                // Downloads, and TarDetected is set.
                                if (entry.FullName.Split('.').Last() == "tar")
                                {
                                    String newTarPath = "Downloads/" + entry.Name;
                                    path = GetPathInside(this._parent.CurrentDrive, newTarPath);
                                    this._parent.TarDetected = true;
                                }

                                else path = GetPathInside(this._parent.CurrentDrive, entry.FullName);
                            }

                            // Any entry whose target resolves outside its folder aborts the whole
                            // extraction through the catch below.
                            if (path == null) throw new IOException("Zip entry '" + entry.FullName + "' points outside of the target folder.");
                            // Existing files at the target are overwritten.
                            entry.ExtractToFile(path, true);
                            Thread.Sleep(10);
                        }
                    }
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show(ex.Message + "Extracting the zip file contents onto the unit could not be completed successfully.\nPlease check that correct Mount Point is selected in Device Connection Window.\nUnplug the unit from the USB Port and plug it back in, then go to Device Connection Window and reconnect to the unit.\nRepeat the Upgrade Process", "Exception Sample", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                    this._parent.Logger.Log(Logger.LoggingLevel.Debug, "Upgrade: {0} {1}", "Problem occured while extracting the zip file into the unit partition.", "Exception: " + ex.Message);
                    // An extraction error is reported here and passed to the caller through
                    // ZipError instead of an exception; the steps below still run.
                    ZipError = true;
                }
                Thread.Sleep(1000);
                // Priority is tar, then firmware.dfu, then kiwi-bootloader.dfu. An empty OpenPath
                // tells UpgradeDFURemote to skip the DFU flash and run only the application
                // update.
                if (this._parent.TarDetected)
                {
                    this._parent.UpgradePage.FileName = "Tar File Detected!";
                    this._parent.UpgradePage.OpenPath = "";
                }
                else if (File.Exists(System.AppDomain.CurrentDomain.BaseDirectory + "/firmware.dfu"))
                {
                    this._parent.UpgradePage.FileName = "firmware.dfu";
                    this._parent.UpgradePage.OpenPath = System.AppDomain.CurrentDomain.BaseDirectory + "/firmware.dfu";
                }
                else if (File.Exists(System.AppDomain.CurrentDomain.BaseDirectory + "/kiwi-bootloader.dfu"))
                {
                    this._parent.UpgradePage.FileName = "kiwi-bootloader.dfu";
                    this._parent.UpgradePage.OpenPath = System.AppDomain.CurrentDomain.BaseDirectory + "/kiwi-bootloader.dfu";
                }
                else
                {
                    this._parent.UpgradePage.FileName = "Neither Tar nor Dfu file detected!";
                    this._parent.UpgradePage.OpenPath = "";
                }
                archive.Dispose();
                // On error OpenPathZip goes back to the user's file so the next attempt copies it
                // again.
                if (ZipError)
                {
                    if (File.Exists(this._parent.CurrentDrive + "/firmware.dfu")) File.Delete(this._parent.UpgradePage.OpenPathZip);
                    this._parent.UpgradePage.OpenPathZip = OpenPathZipOrginal;
                }
            }

            // The original directory is restored here only on the normal path; if an exception
            // escapes earlier, the caller's catch restores it.
            if (currentDirectory != "")
            {
                System.IO.Directory.SetCurrentDirectory(currentDirectory);
            }


        }


        /// <summary>
        /// Resolves relativePath under baseFolder and returns the full path, or null if it falls
        /// outside; paths are compared with trailing separators removed and case ignored. Example:
        /// base "E:\Upgrade" with "app\main.py" gives "E:\Upgrade\app\main.py", which starts with
        /// "E:\Upgrade\" and is returned; "..\x" gives "E:\x" and returns null; a path equal to the
        /// base itself is returned.
        /// </summary>
        private static string GetPathInside(string baseFolder, string relativePath)
        {
            string basePath = Path.GetFullPath(Path.Combine(baseFolder, "."));
            string trimmedBase = basePath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string fullPath = Path.GetFullPath(Path.Combine(baseFolder, relativePath));
            string trimmedFull = fullPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            if (string.Equals(trimmedFull, trimmedBase, StringComparison.OrdinalIgnoreCase)) return fullPath;
            // Appending the separator stops a sibling such as "E:\UpgradeOld" from matching base
            // "E:\Upgrade".
            if (!fullPath.StartsWith(trimmedBase + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase)) return null;
            return fullPath;
        }

        /// <summary>
        /// Sets progress to 20, starts the second timer with no callback, ejects the unit's drive
        /// and types the application-update commands, then sets progress to 50. The commands match
        /// the non-tar branch of UpgradeAppTaskRemote, without the quit and Ctrl-C rounds.
        /// </summary>
        async private Task UpgradeTask()
        {
            this._parent.UpgradePage.ProgressPercentageApp = 20;
            if (this._parent.bTimer == null) this._parent.SetTimer2();
                
            if (this._parent.Port != null)
            {
                this._parent.ConsolePage.Serial = this._parent.Port;
                if (this._parent.Port.IsOpen)
                {
                    this._parent.ConsolePage.Open();

                }

            }

            if (this._parent.ConsolePage.SerialPort != null && this._parent.ConsolePage.SerialPort.IsOpen)
            {
                // Eject the drive to prevent write errors while syncing/flushing drive
                if (this._parent.CurrentDrive != null)
                {
                    // LockAndDismount's result is passed to Eject; CurrentDrive is nulled so later
                    // steps no longer write to that drive.
                    this._parent.usbEject.Eject(this._parent.usbEject.LockAndDismount(this._parent.CurrentDrive));
                    this._parent.CurrentDrive = null;
                }
                this._parent.Logger.Log(Logger.LoggingLevel.Info, " Upgrade: {0}", "Transfering the python codes to the unit for Upgrade Application procedure");
                this._parent.ConsolePage.WriteDataSync("from pyb import Pin\r\n", true);
                Thread.Sleep(1000);
                this._parent.ConsolePage.WriteDataSync("import os\r\n", true);
                Thread.Sleep(1000);
                // DataBarrel.py is removed from /flash, the pin handlers cleared and
                // UpdateSw.Update_Flash() called; each of the 11 commands gets a 1 s pause, about
                // 11 s in all.
                this._parent.ConsolePage.WriteDataSync("os.remove('/flash/DataBarrel.py')\r\n", true);
                Thread.Sleep(1000);
                this._parent.ConsolePage.WriteDataSync("Pin('KEY2_HOME',Pin.IN,Pin.PULL_DOWN).irq(trigger = Pin.IRQ_RISING, handler = None)\r\n", true);
                Thread.Sleep(1000);
                this._parent.ConsolePage.WriteDataSync("Pin('KEY1_WAKE', Pin.PULL_NONE, Pin.PULL_UP).irq(trigger = Pin.IRQ_RISING, handler = None)\r\n", true);
                Thread.Sleep(1000);
                this._parent.ConsolePage.WriteDataSync("Pin('KEY3_BACK', Pin.PULL_NONE, Pin.PULL_UP).irq(trigger = Pin.IRQ_RISING, handler = None)\r\n", true);
                Thread.Sleep(1000);
                this._parent.ConsolePage.WriteDataSync("Pin('Door_Open', Pin.PULL_NONE, Pin.PULL_UP).irq(trigger = Pin.IRQ_RISING, handler = None)\r\n", true);
                Thread.Sleep(1000);
                this._parent.ConsolePage.WriteDataSync("Pin('NO_BAT', Pin.PULL_NONE, Pin.PULL_UP).irq(trigger = Pin.IRQ_RISING, handler = None)\r\n", true);
                Thread.Sleep(1000);
                this._parent.ConsolePage.WriteDataSync("Pin('FPGA_IRQ',Pin.IN,Pin.PULL_DOWN).irq(trigger = Pin.IRQ_RISING, handler = None)\r\n", true);
                Thread.Sleep(1000);
                this._parent.ConsolePage.WriteDataSync("import UpdateSw\r\n", true);
                Thread.Sleep(1000);
                this._parent.ConsolePage.WriteDataSync("UpdateSw.Update_Flash()\r\n", true);
                Thread.Sleep(1000);
                this._parent.Logger.Log(Logger.LoggingLevel.Info, " Upgrade: {0}", "Finished transfering the python codes to the unit for Upgrade Application procedure");
                this._parent.UpgradePage.ProgressPercentageApp = 50;
            }
        }
        /// <summary>
        /// Application-only update, reached from UpgradeDFURemote when OpenPath is empty. After
        /// ejecting the drive and stopping the running script, a tar package just reboots the unit
        /// and the whole session is torn down; otherwise the update commands are sent and the
        /// UpgradeDFU callback on the second timer finishes the job.
        /// </summary>
        public async Task UpgradeAppTaskRemote()
        {
            this._parent.UpgradePage.UpgradeAppInProgress = true;
            this._parent.UpgradePage.ProgressPercentageApp = 0;
            
            // The second timer is skipped for tar packages because that path completes inside this
            // method. Without a tar, this path has no DFU step, and UpgradeDFU ends it at 100.
            if (this._parent.bTimer == null && !this._parent.TarDetected) this._parent.SetTimer2(UpgradeDFU);

            if (this._parent.Port != null)
            {
                this._parent.ConsolePage.Serial = this._parent.Port;
                if (this._parent.Port.IsOpen)
                {
                    this._parent.ConsolePage.Open();

                }

            }

            if (this._parent.ConsolePage.SerialPort != null && this._parent.ConsolePage.SerialPort.IsOpen)
            {
                // Eject the drive to prevent write errors while syncing/flushing drive
                if (this._parent.CurrentDrive != null)
                {
                    this._parent.usbEject.Eject(this._parent.usbEject.LockAndDismount(this._parent.CurrentDrive));
                    this._parent.CurrentDrive = null;
                }
                this._parent.Logger.Log(Logger.LoggingLevel.Info, " Upgrade: {0}", "Transfering the python codes to the unit for Upgrade Application procedure");

                // About 6 s of quit and Ctrl-C rounds so the commands below reach an idle prompt.
                for (int i = 0; i < 3; i++)
                {
                    this._parent.ConsolePage.WriteDataSync("quit\r\n", true);
                    Thread.Sleep(1000);
                    byte[] ctrlC = new byte[] { 0x03 };
                    this._parent.ConsolePage.SerialPort.Write(ctrlC, 0, 1);
                    Thread.Sleep(1000);
                }
                if (this._parent.TarDetected)
                {
                    // Progress reads 90 before and 95 after the reboot commands, then goes back to
                    // 0 once the session is torn down.
                    this._parent.UpgradePage.ProgressPercentageApp = 90;
                    this._parent.ConsolePage.WriteDataSync("import machine\r\n", true);
                    Thread.Sleep(1000);
                    this._parent.ConsolePage.WriteDataSync("machine.reboot()\r\n", true);
                    Thread.Sleep(1000);
                    this._parent.UpgradePage.ProgressPercentageApp = 95;
                    // All three in-progress flags are cleared before the window is closed, so
                    // Window_Closing hides it instead of ignoring the request.
                    this._parent.UpgradePage.UpgradeInProgress = false;
                    this._parent.UpgradePage.VerifyInProgress = false;
                    this._parent.UpgradePage.UpgradeAppInProgress = false;
                    var uiContext = Application.Current.Dispatcher;
                    // Timestamp in yyyy-MM-dd_HH-mm-ss form, used in the console log file name.
                    string time = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");
                    // Invoke waits until the delegate finishes, including the modal message box,
                    // so the port is closed only after the user has dismissed it.
                    uiContext.Invoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle,
                        new ThreadStart(delegate
                        {
                          this._parent.UpgradeAllWindow.Close();
                         this._parent.ConnectionLabel.Visibility = Visibility.Collapsed;
                         this._parent.ConnectionLabel2.Visibility = Visibility.Collapsed;
                         this._parent.ConnectionLabel3.Visibility = Visibility.Collapsed;
                         this._parent.ConnectionLabel4.Visibility = Visibility.Collapsed;
                            this._parent.ConnectionLabel5.Visibility = Visibility.Collapsed;
                          this._parent.DisconnectButton.Visibility = Visibility.Collapsed;
                          this._parent.Indicator.ConnectedColor.Color = System.Windows.Media.Colors.Black;
                          System.Windows.MessageBox.Show("Upgrade Completed Successfully! Unplug the unit from the USB port and plug it back in order to connect to the unit again after unit completely reboots to main menu.", "Informative Message", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                            // Saves the console contents to LogFolder under a
                            // ConsoleLogDisconnect- name carrying the timestamp.
                            this._parent.SaveXamlPackage(System.AppDomain.CurrentDomain.BaseDirectory + "/LogFolder/ConsoleLogDisconnect-" + time + ".log");
                        }));

                    this._parent.UpgradePage.ProgressPercentageApp = 0;
                    // Clears TarDetected, the drive and the port so the next connection starts
                    // from nothing; NotFullyConnected marks the main window as disconnected.
                    this._parent.TarDetected = false;
                    this._parent.CurrentDrive = null;
                    if (this._parent.Port != null)
                    {
                        this._parent.Port.Close();
                        this._parent.ConsolePage.Close();
                        this._parent.ConsolePage.Dispose();
                        this._parent.Port = null;
                    }
                    this._parent.NotFullyConnected = true;
                }
                else
                {

                    // Same 11-command sequence as UpgradeTask, about 11 s; the DFU step then runs
                    // through the UpgradeDFU callback registered on the second timer.
                    this._parent.ConsolePage.WriteDataSync("from pyb import Pin\r\n", true);
                    Thread.Sleep(1000);
                    this._parent.ConsolePage.WriteDataSync("import os\r\n", true);
                    Thread.Sleep(1000);
                    this._parent.ConsolePage.WriteDataSync("os.remove('/flash/DataBarrel.py')\r\n", true);
                    Thread.Sleep(1000);
                    this._parent.ConsolePage.WriteDataSync("Pin('KEY2_HOME',Pin.IN,Pin.PULL_DOWN).irq(trigger = Pin.IRQ_RISING, handler = None)\r\n", true);
                    Thread.Sleep(1000);
                    this._parent.ConsolePage.WriteDataSync("Pin('KEY1_WAKE', Pin.PULL_NONE, Pin.PULL_UP).irq(trigger = Pin.IRQ_RISING, handler = None)\r\n", true);
                    Thread.Sleep(1000);
                    this._parent.ConsolePage.WriteDataSync("Pin('KEY3_BACK', Pin.PULL_NONE, Pin.PULL_UP).irq(trigger = Pin.IRQ_RISING, handler = None)\r\n", true);
                    Thread.Sleep(1000);
                    this._parent.ConsolePage.WriteDataSync("Pin('Door_Open', Pin.PULL_NONE, Pin.PULL_UP).irq(trigger = Pin.IRQ_RISING, handler = None)\r\n", true);
                    Thread.Sleep(1000);
                    this._parent.ConsolePage.WriteDataSync("Pin('NO_BAT', Pin.PULL_NONE, Pin.PULL_UP).irq(trigger = Pin.IRQ_RISING, handler = None)\r\n", true);
                    Thread.Sleep(1000);
                    this._parent.ConsolePage.WriteDataSync("Pin('FPGA_IRQ',Pin.IN,Pin.PULL_DOWN).irq(trigger = Pin.IRQ_RISING, handler = None)\r\n", true);
                    Thread.Sleep(1000);
                    this._parent.ConsolePage.WriteDataSync("import UpdateSw\r\n", true);
                    Thread.Sleep(1000);
                    this._parent.ConsolePage.WriteDataSync("UpdateSw.Update_Flash()\r\n", true);
                    Thread.Sleep(1000);
                    this._parent.Logger.Log(Logger.LoggingLevel.Info, " Upgrade: {0}", "Finished transfering the python codes to the unit for Upgrade Application procedure");
                    this._parent.UpgradePage.ProgressPercentageApp = 50;
                }
            }
        }


        /// <summary>
        /// Restores the unit from the DFU files kept in the application's Resources/DFUs folder for
        /// this unit type: the polling timer is stopped, the device list refreshed and, if a DFU
        /// device is present, the folder is cleaned, the flash erased and firmware.dfu flashed.
        /// </summary>
        private void RestoreButton_Click(object sender, RoutedEventArgs e)
        {
            this._parent.UpgradePage.UpgradeInProgress = true;
            this._parent.UpgradePage.SystemRestore = true;
            if (this._parent.aTimer != null)
            {
                this._parent.aTimer.Stop();
                this._parent.aTimer.Dispose();
                this._parent.aTimer = null;
            }
            this._parent.UpgradePage.Update();
            String path = System.AppDomain.CurrentDomain.BaseDirectory;
            // UsbNamesCollection after Update decides whether any DFU device is present; with
            // none, the flags are cleared and nothing is erased.
            if (this._parent.UpgradePage.UsbNamesCollection.Count != 0)
            {
                System.Windows.MessageBox.Show("Device System Restore is being performed! Click ok to begin", "System Restore", MessageBoxButton.OK, MessageBoxImage.Information);
                this._parent.Logger.Log(Logger.LoggingLevel.Debug, " Restore: {0}", "Device System Restore is being performed!");
                this._parent.CurrentUnit = "Honeywell";
                try
                {

                    // Every file in that folder other than firmware.dfu and kiwi-bootloader.dfu,
                    // compared in lower case, is deleted.
                    foreach (String file in Directory.GetFiles(path + "Resources/DFUs/Honeywell"))
                    {
                        String fileName = new System.IO.FileInfo(file).Name;
                        fileName = fileName.ToLower();
                        if (fileName != "firmware.dfu" && fileName != "kiwi-bootloader.dfu")
                            File.Delete(file);
                    }
                }
                catch (Exception ex)
                {
                    this._parent.UpgradePage.UpgradeInProgress = false;
                    this._parent.UpgradePage.SystemRestore = false;
                    System.Windows.MessageBox.Show("A handled exception just occurred: " + ex.Message, "Exception Sample", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                    this._parent.Logger.Log(Logger.LoggingLevel.Warning, " Restore: {0}", "Exception: " + ex.Message);
                    return;
                }
                try
                {
                    // firmware.dfu must exist; otherwise the flags are cleared before returning so
                    // the window can be hidden again.
                    if (File.Exists(path + "Resources/DFUs/Honeywell/firmware.dfu"))
                    {
                        this._parent.UpgradePage.FileName = "firmware.dfu";
                        this._parent.UpgradePage.OpenPath = path + "Resources/DFUs/Honeywell/firmware.dfu";
                    }
                    else
                    {
                        this._parent.UpgradePage.UpgradeInProgress = false;
                        this._parent.UpgradePage.SystemRestore = false;

                        System.Windows.MessageBox.Show("Application Directory Honeywell DFUs folder does not contain firmware.dfu file", "Error",  MessageBoxButton.OK, MessageBoxImage.Error);
                        this._parent.Logger.Log(Logger.LoggingLevel.Debug, " Restore: {0}", "Application Directory Honeywell DFUs folder does not contain firmware.dfu file");
                        return;
                    }
                }
                catch (Exception ex)
                {
                    this._parent.UpgradePage.UpgradeInProgress = false;
                    this._parent.UpgradePage.SystemRestore = false;
                    System.Windows.MessageBox.Show("A handled exception just occurred: " + ex.Message, "Exception Sample", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                    this._parent.Logger.Log(Logger.LoggingLevel.Warning, " Restore: {0}", "Exception: " + ex.Message);
                    return;
                }
                var uiContext = Application.Current.Dispatcher;
                // EraseAll's result is only logged; the flash is started whether or not the erase
                // succeeded.
                if (this._parent.UpgradeWrapper.EraseAll()) this._parent.Logger.Log(Logger.LoggingLevel.Error, " Upgrade: {0}", "Successfully Erased All");
                else this._parent.Logger.Log(Logger.LoggingLevel.Error, " Upgrade: {0}", "Problem occured with Erased All"); 

                // UpgradeDone marks an upgrade for ExitDFUButton_Click's message, and the timer
                // stopped at the start is started again for the flash.
                this._parent.UpgradeDone = 1;
                this._parent.UpgradePage.UpgradeInProgress = true;
                this._parent.UpgradePage.SystemRestore = true;
                if (this._parent.aTimer == null) this._parent.SetTimer();
                if (this._parent.UpgradePage.UsbNames.Count != 0)
                {
                    unsafe
                    {
                        // Same null-terminated ASCII handoff of the selected device name and DFU
                        // path as the other DFU paths.
                        fixed (byte* ptr = System.Text.Encoding.ASCII.GetBytes(this._parent.UpgradePage.UsbNames[(string)DeviceMenu.SelectedItem] + "\0"))
                            this._parent.UpgradeWrapper.CurrDFUName = (sbyte*)ptr;
                    }
                }
                unsafe
                {
                    fixed (byte* ptr = System.Text.Encoding.ASCII.GetBytes(this._parent.UpgradePage.OpenPath + "\0"))
                        this._parent.UpgradePage.UpgradeSucceessfullyStarted = this._parent.UpgradeWrapper.Upgrade((sbyte*)ptr);
                }
                this._parent.Logger.Log(Logger.LoggingLevel.Info, " Restore: {0} ", "System restore is succesfully initiated");
            }
            else
            {
                this._parent.UpgradePage.UpgradeInProgress = false;
                this._parent.UpgradePage.SystemRestore = false;
                MessageBox.Show("No Available DFU Device found", "Information", MessageBoxButton.OK, MessageBoxImage.Warning);
                this._parent.Logger.Log(Logger.LoggingLevel.Warning, " Device Restore: {0}", "No Available DFU Device found");
                return;
            }

        }
    }
}
