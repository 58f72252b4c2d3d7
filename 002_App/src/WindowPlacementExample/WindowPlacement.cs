/*
 * Saves and restores a window's placement as XML text, using the Win32 GetWindowPlacement and
 * SetWindowPlacement calls on a WINDOWPLACEMENT value serialized by one shared XmlSerializer. The
 * Window extension methods take the handle from WindowInteropHelper and pass it on, so the XML
 * returned by one can be fed back to the other.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Interop;
using System.Xml;
using System.Xml.Serialization;

namespace WindowPlacementExample
{
    public static class WindowPlacement
    {
        private static Encoding encoding = new UTF8Encoding();
        private static XmlSerializer serializer = new XmlSerializer(typeof(WINDOWPLACEMENT));

        /// <summary>
        /// Win32 show-state values; a saved minimized state is restored as normal.
        /// </summary>
        private const int SW_SHOWNORMAL = 1;
        private const int SW_SHOWMINIMIZED = 2;

        [DllImport("user32.dll")]
        private static extern bool SetWindowPlacement(
            IntPtr hWnd,
            [In] ref WINDOWPLACEMENT lpwndpl);

        [DllImport("user32.dll")]
        private static extern bool GetWindowPlacement(IntPtr hWnd, ref WINDOWPLACEMENT lpwndpl);

        /// <summary>
        /// WindowInteropHelper gives IntPtr.Zero until the window's handle exists, so this is meant
        /// to be called after the window is initialised.
        /// </summary>
        public static void SetPlacement(this Window window, string placementXml)
        {
            Set_Placement(new WindowInteropHelper(window).Handle, placementXml);
        }

        public static string GetPlacement(this Window window)
        {
            return Get_Placement(new WindowInteropHelper(window).Handle);
        }

        public static void Set_Placement(IntPtr windowHandle, string placementXml)
        {
            if (string.IsNullOrEmpty(placementXml))
            {
                return;
            }
            byte[] xmlBytes = encoding.GetBytes(placementXml);
            // Load from UTF8
            try
            {
                WINDOWPLACEMENT placement;
                using (MemoryStream memoryStream = new MemoryStream(xmlBytes))
                {
                    placement = (WINDOWPLACEMENT)serializer.Deserialize(memoryStream);
                }

                // Length is reset to the struct size the API expects and flags are cleared rather
                // than taken from the XML. A saved minimized state (2) becomes normal (1), so the
                // window does not come back minimized.
                placement.length = Marshal.SizeOf(typeof(WINDOWPLACEMENT));
                placement.flags = 0;
                placement.showCmd = (placement.showCmd == SW_SHOWMINIMIZED) ? SW_SHOWNORMAL : placement.showCmd;
                // The result of SetWindowPlacement is not checked.
                SetWindowPlacement(windowHandle, ref placement);
            }
            catch (InvalidOperationException)
            {
                // Parsing placement XML failed. Fail silently.
            }
        }

        /// <summary>
        /// Returns the XML that SetPlacement accepts, or an empty string, which SetPlacement skips,
        /// when the placement cannot be read.
        /// </summary>
        public static string Get_Placement(IntPtr windowHandle)
        {
            WINDOWPLACEMENT placement = new WINDOWPLACEMENT();
            // GetWindowPlacement needs length set to the struct size on the way in.
            placement.length = Marshal.SizeOf(typeof(WINDOWPLACEMENT));
            if (!GetWindowPlacement(windowHandle, ref placement))
            {
                return "";
            }

            // Serializes through an XmlTextWriter into a memory buffer, then decodes those bytes
            // as UTF-8 text.
            using (MemoryStream memoryStream = new MemoryStream())
            {
                using (XmlTextWriter xmlTextWriter = new XmlTextWriter(memoryStream, Encoding.UTF8))
                {
                    serializer.Serialize(xmlTextWriter, placement);
                    byte[] xmlBytes = memoryStream.ToArray();
                    return encoding.GetString(xmlBytes);
                }
            }
        }
    }
}
