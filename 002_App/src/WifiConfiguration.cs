/*
 * Keeps Wi-Fi settings in memory and copies them to and from an XML file. The settings are radio
 * band, WLAN profile instance, network name, state, security suite and passphrase. LoadXml walks
 * the configgroup elements under the root and fills the properties and the nested Basic and
 * Security objects. SaveXml walks the same structure in a template file and writes the current
 * values back into it. It then writes the result to a new path and removes the template when the
 * two paths differ. Only SecString and BString raise change notifications.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.ComponentModel;
using System.Windows;

namespace App
{
    /// <summary>
    /// Band and security strings notify on change. The grouped settings in the nested classes do
    /// not notify.
    /// </summary>
    public class WifiConfiguration : INotifyPropertyChanged
    {


        /// <summary>
        /// Holds the network name and state with placeholder defaults. LoadXml overwrites both from
        /// the file, and neither property raises change notifications.
        /// </summary>
        public class Basic
        {
            private string _ssid = "NetworkName";
            public string SSID
            {
                get
                {
                    return _ssid;
                }
                set
                {
                    _ssid = value;
                }
            }
            private string _state = "state";
            public string State
            {
                get
                {
                    return _state;
                }
                set
                {
                    _state = value;
                }
            }
        }
        /// <summary>
        /// Holds the suite and passphrase defaults. SaveXml writes the password argument to the
        /// file instead of this Password.
        /// </summary>
        public class Security
        {
            private string _suite = "WPA2";
            private string _password = "12345";
            public string Suite
            {
                get
                {
                    return _suite;
                }
                set
                {
                    _suite = value;
                }
            }
            public string Password
            {
                get
                {
                    return _password;
                }
                set
                {
                    if (_password != value)
                    {
                        _password = value;
                    }
                }
            }
        }


        /// <summary>
        /// Neither LoadXml nor SaveXml reads or writes TxMaxPower.
        /// </summary>
        public class Advanced
        {
            private string _txMaxPower = "5 dBm";
            public string TxMaxPower
            {
                get
                {
                    return _txMaxPower;
                }
                set
                {
                    _txMaxPower = value;
                }
            }
        }

        /// <summary>
        /// Both LoadXml and SaveXml take this from the instance attribute of the WLAN Profile
        /// group. It raises no change notification.
        /// </summary>
        private string _instance = "instance";
        public string Instance
        {
            get
            {
                return _instance;
            }
            set
            {
                _instance = value;
            }
        }

        /// <summary>
        /// The three groups are created once and exposed read-only. Callers change their members
        /// rather than replacing the objects.
        /// </summary>
        private Basic _basicInfo = new Basic();
        public Basic BasicInfo
        {
            get
            {
                return _basicInfo;
            }
        }
        private Security _secInfo = new Security();
        public Security SecInfo
        {
            get
            {
                return _secInfo;
            }
        }
        private Advanced _advInfo = new Advanced();
        public Advanced AdvInfo
        {
            get
            {
                return _advInfo;
            }
        }
        private String _secString = "WPA2";
        public String SecString
        {
            get
            {
                return _secString;
            }
            set
            {
                // Notifies only when the value actually changes, so assigning the same string
                // raises nothing.
                if (_secString != value)
                {
                    _secString = value;
                    NotifyPropertyChanged("SecString");
                }
            }
        }
        private String _bString = "2.4 GHz Only";
        public String BString
        {
            get
            {
                return _bString;
            }
            set
            {
                if (_bString != value)
                {
                    _bString = value;
                    NotifyPropertyChanged("BString");
                }
            }
        }
        private void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Reads the band, instance, network name, state, suite and passphrase from the XML at
        /// path. Only direct children of the root are examined. The &amp;&amp; tests the element
        /// name first, so root children that are not configgroup need no name attribute. Every
        /// child inside a matched group must have one. A missing attribute or an unreadable file
        /// throws, and the catch shows a warning. Values read before the failure stay set.
        /// </summary>
        public void LoadXml(string path)
        {

            try
            {
                foreach (XElement el1 in XDocument.Load(path).Root.Elements())
                {
                    if ((el1.Name.ToString() == "configgroup") && (el1.Attribute("name").Value == "Radio"))
                    {
                        foreach (XElement el2 in el1.Elements())
                        {
                            if (el2.Attribute("name").Value == "Band")
                            {
                                // el2.Value joins the text of the element and all its descendants,
                                // while SaveXml writes into each child of the Band element.
                                BString = el2.Value;
                            }
                        }
                    }
                    if ((el1.Name.ToString() == "configgroup") && (el1.Attribute("name").Value == "WLAN Profile"))
                    {
                        Instance = el1.Attribute("instance").Value;
                        foreach (XElement el2 in el1.Elements())
                        {
                            if (el2.Attribute("name").Value == "Basic")
                            {
                                foreach (XElement el3 in el2.Elements())
                                {
                                    if (el3.Attribute("name").Value == "Network Name")
                                    {
                                        // The explicit string cast gives the element's text
                                        // content.
                                        BasicInfo.SSID = (string)el3;
                                    }
                                    else if (el3.Attribute("name").Value == "State")
                                    {
                                        BasicInfo.State = (string)el3;
                                    }

                                }
                            }
                            if (el2.Attribute("name").Value == "Security")
                            {
                                foreach (XElement el3 in el2.Elements())
                                {
                                    if (el3.Attribute("name").Value == "Suite")
                                    {
                                        SecInfo.Suite = (string)el3;
                                    }
                                    else if (el3.Attribute("name").Value == "WPAx Passphrase")
                                    {
                                        SecInfo.Password = (string)el3;
                                    }

                                }
                            }

                        }

                    }
                }


            }

            catch (Exception ex)
            {
                MessageBox.Show("1) A handled exception just occurred: " + ex.Message, "Exception Sample", MessageBoxButton.OK, MessageBoxImage.Warning);

            }
        }

        /// <summary>
        /// Loads the file at loadPath as a template and writes the current settings into the same
        /// elements that LoadXml reads. It then saves the result to savePath. The passphrase comes
        /// from the password argument, not from SecInfo.Password. Any exception is shown in a
        /// warning box rather than passed to the caller.
        /// </summary>
        public void SaveXml(string loadPath, string savePath, string password)
        {

            try
            {
                XDocument doc = XDocument.Load(loadPath);

                foreach (XElement el1 in doc.Root.Elements())
                {
                    if ((el1.Name.ToString() == "configgroup") && (el1.Attribute("name").Value == "Radio"))
                    {
                        foreach (XElement el2 in el1.Elements())
                        {
                            if (el2.Attribute("name").Value == "Band")
                            {
                                foreach (XElement el3 in el2.Elements())
                                {
                                    // Setting Value replaces each child's content with the band
                                    // text. A Band element with no children is left unchanged.
                                    el3.Value = BString;
                                }
                            }
                        }
                    }
                    if ((el1.Name.ToString() == "configgroup") && (el1.Attribute("name").Value == "WLAN Profile"))
                    {
                        // Instance is refreshed from the template, so after a save it holds the
                        // attribute value from loadPath.
                        Instance = el1.Attribute("instance").Value;
                        foreach (XElement el2 in el1.Elements())
                        {
                            if (el2.Attribute("name").Value == "Basic")
                            {
                                foreach (XElement el3 in el2.Elements())
                                {
                                    if (el3.Attribute("name").Value == "Network Name")
                                    {
                                        // Writing Value replaces any child elements of el3 with
                                        // plain text.
                                        el3.Value = BasicInfo.SSID;
                                    }
                                    else if (el3.Attribute("name").Value == "State")
                                    {
                                        el3.Value = BasicInfo.State;
                                    }

                                }
                            }
                            if (el2.Attribute("name").Value == "Security")
                            {
                                foreach (XElement el3 in el2.Elements())
                                {
                                    if (el3.Attribute("name").Value == "Suite")
                                    {
                                        el3.Value = SecInfo.Suite;
                                    }
                                    else if (el3.Attribute("name").Value == "WPAx Passphrase")
                                    {
                                        el3.Value = password;
                                    }

                                }
                            }

                        }

                    }
                }
                // The file is opened only once every value is in doc, so a failure above leaves
                // both files as they were. FileMode.Create overwrites any existing file at
                // savePath.
                FileStream file1 = new FileStream(savePath, FileMode.Create);
                // A null encoding makes XmlTextWriter write UTF-8 and leave the encoding out of
                // the XML declaration.
                using (XmlTextWriter writer = new XmlTextWriter(file1, null))
                {
                    // Indented formatting puts each element on its own line in the saved file.
                    writer.Formatting = System.Xml.Formatting.Indented;
                    doc.Save(writer);
                    writer.Flush();
                    writer.Close();
                }
                file1.Close();
                // The loaded file is removed only once the settings are saved elsewhere.
                if (Path.GetFullPath(loadPath) != Path.GetFullPath(savePath))
                    File.Delete(loadPath);
            }
            catch (Exception ex)
            {
                MessageBox.Show("A handled exception just occurred: " + ex.Message, "Exception Sample", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }




    }
}
