/*
 * Holds the bindable state of an upgrade view and finds DFU-mode USB devices. Its setters raise
 * PropertyChanged so that bound controls refresh. Update queries Win32_USBHub through WMI. For
 * each matching hub it adds a display name to UsbNamesCollection and a name-to-PNP-id entry to
 * UsbNames. It then parses vendor and product ids from the PNP id and sets the availability flags
 * from whether anything was found. GetNthIndex is a standalone string helper that uses no state of
 * the class.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Management;
using System.Net.NetworkInformation;
using System.Windows;
using System.Security.Cryptography.X509Certificates;

namespace App
{
    /// <summary>
    /// Most fields are plain backing stores. Each public setter stores the value and then announces
    /// its own property name.
    /// </summary>
    public class Upgrade : INotifyPropertyChanged
    {
        private bool _systemRestore;
        private bool _zipFileChosen;
        private bool _upgradeInProgress;
        private bool _verifyInProgress;
        private bool _deviceSelected;
        private bool _eraseComplete;
        private bool _upgradeComplete;
        private bool _verifyComplete;
        private bool _verifyCompleteUnSuccessful = false;

        private String _pVid;
        private String _fileName;
        private String _pPid;
        private String _vendorID;
        private String _productID;
        private int _progressPercentage;
        private String _progressPercentageString;

        /// <summary>
        /// Holds the display names of detected devices in the order they were found. Update clears
        /// and fills this collection together with _usbNames, so the two stay in step.
        /// </summary>
        private ObservableCollection<string> _usbNamesCollection = new ObservableCollection<string>();
        private int _theSelectedIndex;
        private String _selectedItem;
        private String _openPath = "";
        private String _fileNameZip;
        /// <summary>
        /// Maps each display name to its PNP device id. Its keys stop the same name from being
        /// listed twice.
        /// </summary>
        private Dictionary<string, string> _usbNames = new Dictionary<string, string>();
        private int _progressPercentageApp;

        /// <summary>
        /// These two flags start true, unlike the other status flags, and nothing in this class
        /// clears them.
        /// </summary>
        private bool _upgradeSucceessfullyStarted = true;
        private bool _verifySucceessfullyStarted = true;

        private bool _upgradeAppInProgress;
        /// <summary>
        /// Both flags start true. Update sets DFUNotEnabled to false and PortNotEnabled to true
        /// when it finds a device, and sets DFUNotEnabled back to true when it finds none.
        /// </summary>
        private bool _portNotEnabled = true;
        private bool _dFUNotEnabled = true;

        /// <summary>
        /// The setter raises no notification, so replacing the collection leaves existing bindings
        /// on the old instance. Add and Clear on the collection notify by themselves, because it is
        /// an ObservableCollection.
        /// </summary>
        public ObservableCollection<string> UsbNamesCollection
        {
            get
            {
                return _usbNamesCollection;
            }
            set
            {
                _usbNamesCollection = value;
            }
        }
        public String OpenPath
        {
            get
            {
                return _openPath;
            }
            set
            {
                _openPath = value;
                NotifyPropertyChanged("OpenPath");
            }
        }
        /// <summary>
        /// This is a plain Dictionary, so neither its setter nor changes to its contents send any
        /// notification.
        /// </summary>
        public Dictionary<string, string> UsbNames
        {
            get { return _usbNames; }
            set
            {
                _usbNames = value;
            }
        }
        /// <summary>
        /// The name passed to NotifyPropertyChanged must match the property name exactly, or
        /// bindings on that property are not told of the change.
        /// </summary>
        public bool SystemRestore
        {
            get
            {
                return _systemRestore;
            }
            set
            {
                _systemRestore = value;
                NotifyPropertyChanged("SystemRestore");
            }
        }

        public bool ZipFileChosen
        {
            get
            {
                return _zipFileChosen;
            }
            set
            {
                _zipFileChosen = value;
                NotifyPropertyChanged("ZipFileChosen");
            }
        }
        public bool UpgradeInProgress
        {
            get
            {
                return _upgradeInProgress;     // return the flag
            }
            set
            {
                _upgradeInProgress = value;
                NotifyPropertyChanged("UpgradeInProgress");
            }
        }
        public bool VerifyInProgress
        {
            get
            {
                return _verifyInProgress;     // return the flag
            }
            set
            {
                _verifyInProgress = value;
                NotifyPropertyChanged("VerifyInProgress");
            }
        }
        public bool DeviceSelected
        {
            get
            {
                return _deviceSelected;     // return the flag
            }
            set
            {
                _deviceSelected = value;
                NotifyPropertyChanged("DeviceSelected");
            }
        }
        public bool UpgradeSucceessfullyStarted
        {
            get
            {
                return _upgradeSucceessfullyStarted;     // return the flag
            }
            set
            {
                _upgradeSucceessfullyStarted = value;
                NotifyPropertyChanged("UpgradeSucceessfullyStarted");
            }
        }
        public bool VerifySucceessfullyStarted
        {
            get
            {
                return _verifySucceessfullyStarted;     // return the flag
            }
            set
            {
                _verifySucceessfullyStarted = value;
                NotifyPropertyChanged("VerifySucceessfullyStarted");
            }
        }
        public bool EraseComplete
        {
            get
            {
                return _eraseComplete;     // return the flag
            }
            set
            {
                _eraseComplete = value;
                NotifyPropertyChanged("EraseComplete");
            }
        }
        public bool UpgradeComplete
        {
            get
            {
                return _upgradeComplete;     // return the flag
            }
            set
            {
                _upgradeComplete = value;
                NotifyPropertyChanged("UpgradeComplete");
            }
        }
        public bool VerifyComplete
        {
            get
            {
                return _verifyComplete;     // return the flag
            }
            set
            {
                _verifyComplete = value;
                NotifyPropertyChanged("VerifyComplete");
            }
        }

        public bool PortNotEnabled
        {
            get { return _portNotEnabled; }
            set
            {
                _portNotEnabled = value;
                NotifyPropertyChanged("PortNotEnabled");
            }
        }

        public bool DFUNotEnabled
        {
            get { return _dFUNotEnabled; }
            set
            {
                _dFUNotEnabled = value;
                NotifyPropertyChanged("DFUNotEnabled");
            }
        }
        public bool VerifyCompleteUnSuccessful
        {
            get
            {
                return _verifyCompleteUnSuccessful;     // return the flag
            }
            set
            {
                _verifyCompleteUnSuccessful = value;
                NotifyPropertyChanged("VerifyCompleteUnSuccessful");
            }
        }
        public String pVid
        {
            get
            {
                return _pVid;
            }
            set
            {
                _pVid = value;
                NotifyPropertyChanged("pVid");
            }
        }
        public String FileName
        {
            get
            {
                return _fileName;
            }
            set
            {
                _fileName = value;
                NotifyPropertyChanged("FileName");
            }
        }
        public String pPid
        {
            get
            {
                return _pPid;
            }
            set
            {
                _pPid = value;
                NotifyPropertyChanged("pPid");
            }
        }
        public String VendorID
        {
            get
            {
                return _vendorID;
            }
            set
            {
                _vendorID = value;
                NotifyPropertyChanged("VendorID");
            }
        }
        public String ProductID
        {
            get
            {
                return _productID;
            }
            set
            {
                _productID = value;
                NotifyPropertyChanged("ProductID");
            }
        }

        /// <summary>
        /// Announces only "ProgressPercentage", so ProgressText is not announced when this value
        /// changes.
        /// </summary>
        public int ProgressPercentage
        {
            get { return _progressPercentage; }
            set
            {
                _progressPercentage = value;
                NotifyPropertyChanged("ProgressPercentage");
            }
        }

        public String ProgressPercentageString
        {
            get { return _progressPercentageString; }
            set
            {
                _progressPercentageString = value;
                NotifyPropertyChanged("ProgressPercentageString");
            }
        }

        /// <summary>
        /// Computed from ProgressPercentage on each read and never announced on its own. For
        /// example, with ProgressPercentage 40 it reads "Please Wait... 40 % Complete".
        /// </summary>
        public String ProgressText // combine int + "%" in one text
        {
            get { return "Please Wait... " + ProgressPercentage + " % Complete"; }
        }

        /// <summary>
        /// Update sets this to 0 for every device it adds, so the first entry of the list stays
        /// selected.
        /// </summary>
        public int TheSelectedIndex
        {
            get { return _theSelectedIndex; }
            set
            {
                _theSelectedIndex = value;
                NotifyPropertyChanged("TheSelectedIndex");
            }
        }
        public String SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                _selectedItem = value;
                NotifyPropertyChanged("SelectedItem");
            }
        }
        public String OpenPathZip
        {
            get
            {
                return _openPathZip;
            }
            set
            {
                _openPathZip = value;
                NotifyPropertyChanged("OpenPathZip");
            }
        }
        public String FileNameZip
        {
            get
            {
                return _fileNameZip;
            }
            set
            {
                _fileNameZip = value;
                NotifyPropertyChanged("FileNameZip");
            }
        }
        public int ProgressPercentageApp
        {
            get { return _progressPercentageApp; }
            set
            {
                _progressPercentageApp = value;
                NotifyPropertyChanged("ProgressPercentageApp");
            }
        }

        public bool UpgradeAppInProgress
        {
            get { return _upgradeAppInProgress; }
            set
            {
                _upgradeAppInProgress = value;
                NotifyPropertyChanged("UpgradeAppInProgress");
            }
        }

        /// <summary>
        /// Backing field for OpenPathZip. It starts empty, like _openPath.
        /// </summary>
        private String _openPathZip = "";

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the given name only when a handler is attached. With no
        /// subscribers the call does nothing.
        /// </summary>
        protected void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        public void LoadDFUFile()
        {

        }

        /// <summary>
        /// Rebuilds the device list from scratch on each call. Both lists are cleared first, so a
        /// device that has been unplugged drops out the next time Update runs.
        /// </summary>
        public void Update()
        {
            UsbNames.Clear();
            UsbNamesCollection.Clear();

            var searcher = new ManagementObjectSearcher("Select * From Win32_USBHub");

            foreach (ManagementObject usbhub in searcher.Get())
            {
                // Handle named STM Device in DFU Mode
                if (usbhub["Name"].ToString() == "STM Device in DFU Mode")
                {
                    // The name is the key, so several hubs sharing this name are listed once, with
                    // the PNP id of the first one found.
                    if (!UsbNames.ContainsKey(usbhub["Name"].ToString()))
                    {
                        UsbNamesCollection.Add(usbhub["Name"].ToString());
                        UsbNames.Add(usbhub["Name"].ToString(), usbhub["PNPDeviceID"].ToString());
                        // Each added device selects index 0 and marks a device as chosen. The
                        // block after the loop sets DeviceSelected again from the list count.
                        TheSelectedIndex = 0;
                        DeviceSelected = true;
                        String pnpDeviceId = usbhub["PNPDeviceID"].ToString();

                        Console.WriteLine("USBHub device Friendly name:{0}", usbhub["Name"].ToString());
                        Console.WriteLine("Pnp Device ID:{0}", usbhub["PNPDeviceID"].ToString());
                        Console.WriteLine("Device ID:{0}", usbhub["DeviceID"].ToString());
                        Console.WriteLine("Description:{0}", usbhub["Description"].ToString());

                        String vid_string = "VID_";
                        // IndexOf returns -1 when a marker is absent. In that case the previous
                        // VendorID or ProductID stays in place.
                        Int32 vid_Token = pnpDeviceId.IndexOf(vid_string);
                        String pid_string = "PID_";
                        Int32 pid_Token = pnpDeviceId.IndexOf(pid_string);

                        // Vid:PID string parsing

                        if (vid_Token != -1)
                        {
                            // Takes the four characters after the marker. For
                            // "USB\VID_0483&PID_DF11\…", VendorID becomes "0483" and ProductID
                            // becomes "DF11". Substring throws if fewer than four characters
                            // follow.
                            VendorID = pnpDeviceId.Substring(vid_Token + vid_string.Length, 4);
                        }

                        if (pid_Token != -1)
                        {
                            ProductID = pnpDeviceId.Substring(pid_Token + pid_string.Length, 4);
                        }
                    }
                }
                // Handle unnamed STM Device in DFU Mode
                else if (usbhub["PNPDeviceID"].ToString() == "USB\\VID_0483&PID_DF11\\367437573335")
                {
                    // A hub matched by its exact PNP id rather than by name is listed under a
                    // fixed label. Because the label is the key, at most one such entry is added
                    // per call.
                    if (!UsbNames.ContainsKey("Unk STM Device DFU Mode"))
                    {
                        UsbNamesCollection.Add("Unk STM Device DFU Mode");
                        UsbNames.Add("Unk STM Device DFU Mode", usbhub["PNPDeviceID"].ToString());
                        TheSelectedIndex = 0;
                        DeviceSelected = true;
                        String pnpDeviceId = usbhub["PNPDeviceID"].ToString();

                        Console.WriteLine("USBHub device Friendly name:{0}", "Unk STM Device DFU Mode");
                        Console.WriteLine("Pnp Device ID:{0}", usbhub["PNPDeviceID"].ToString());
                        Console.WriteLine("Device ID:{0}", usbhub["DeviceID"].ToString());
                        Console.WriteLine("Description:{0}", usbhub["Description"].ToString());

                        String vid_string = "VID_";
                        Int32 vid_Token = pnpDeviceId.IndexOf(vid_string);
                        String pid_string = "PID_";
                        Int32 pid_Token = pnpDeviceId.IndexOf(pid_string);

                        // Vid:PID string parsing

                        if (vid_Token != -1)
                        {
                            VendorID = pnpDeviceId.Substring(vid_Token + vid_string.Length, 4);
                        }

                        if (pid_Token != -1)
                        {
                            ProductID = pnpDeviceId.Substring(pid_Token + pid_string.Length, 4);
                        }
                    }
                }
              }
            // With no device found, the ids are blanked. Otherwise they keep the values of the
            // last device parsed above, because each match overwrites them.
            if(UsbNamesCollection.Count == 0)
            {
                DeviceSelected = false;
                DFUNotEnabled = true;
                VendorID = "";
                ProductID = "";
            }
            else {
                // When any device is present, DFU is marked available and the port and
                // application-upgrade flags go back to their idle values.
                DeviceSelected = true;
                DFUNotEnabled = false;
                PortNotEnabled = true;
                UpgradeAppInProgress = false;
            }

        }

        /// <summary>
        /// Returns the zero-based position of the n-th occurrence of t in s, counting occurrences
        /// from 1, or -1 if there are fewer than n. For s = "a_b_c", t = '_' and n = 2 it returns
        /// 3. An n of 0 or less never matches and gives -1.
        /// </summary>
        public int GetNthIndex(string s, char t, int n)
        {
            int count = 0;
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == t)
                {
                    count++;
                    if (count == n)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }
    }
}
