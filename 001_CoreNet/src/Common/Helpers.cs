/*
 * Static helpers for WPF imaging: building BitmapSource objects from raw image buffers, turning
 * CMYK values and channel indicators into colours, writing XML to text, and correcting for monitor
 * DPI. GetSystemDpi is the shared step: LoadImage and AdjustDpiScale call it on every use and
 * scale their result against the 96 DPI baseline. It prefers the Shcore monitor query, guarded by
 * a LoadLibrary probe, and falls back to the main WPF window's device transform. Inside LoadImage,
 * BppToPixelFormat and bppToBitmapPalette are matched by bit depth. No state is kept between
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml;

namespace CoreNet.Common
{
    public static class Helpers
    {
        /// <summary>
        /// WPF measures in units of 1/96 inch, so 96 DPI is the factor-1.0 baseline for every DPI
        /// ratio here.
        /// </summary>
        private const uint StandadDpi = 96;

        private const string shcore = "Shcore.dll";

        /// <summary>
        /// Values for the dpiType argument of GetDpiForMonitor; the code here passes only
        /// MDT_RAW_DPI.
        /// </summary>
        private enum MONITOR_DPI_TYPE
        {
            MDT_EFFECTIVE_DPI = 0,
            MDT_ANGULAR_DPI = 1,
            MDT_RAW_DPI = 2
        }

        // DPI-awareness and adjustment to DPI and adjust screen coordinates to screen balancing
        [DllImport("User32.dll")]
        static extern IntPtr MonitorFromWindow(IntPtr hwnd, uint dwFlags);

        [DllImport("user32.dll")]
        static extern int GetDpiForWindow(IntPtr hWnd);

        [DllImport(shcore)]
        private static extern IntPtr GetDpiForMonitor([In] IntPtr hmonitor, [In] int dpiType, out uint dpiX, out uint dpiY);

        /// <summary>
        /// Used only to probe whether Shcore.dll can be loaded, not to call into the returned
        /// handle.
        /// </summary>
        [DllImport("kernel32", SetLastError = true)]
        static extern IntPtr LoadLibrary(string lpFileName);

        /// <summary>
        /// Matches one K/C/M/Y letter, then an optional bracketed number and an optional single
        /// digit, e.g. "c[12]3" gives group 1 "c", group 3 "12", group 4 "3". The match is not
        /// anchored, so "xk" also matches on "k".
        /// </summary>
        public static string ColorIndicatorRegEx = @"([kKcCmMyY]{1})(\[([0-9]+)\]){0,1}([0-9]){0,1}";

        /// <summary>
        /// Depths without a case, such as 4 or 16, fall through to PixelFormats.Default.
        /// </summary>
        public static PixelFormat BppToPixelFormat(int bpp)
        {
            switch (bpp)
            {
                case 1: return PixelFormats.Indexed1;
                case 2: return PixelFormats.Indexed2;
                case 8: return PixelFormats.Gray8;
                case 24: return PixelFormats.Rgb24;
                case 32: return PixelFormats.Bgra32;
            }
            return PixelFormats.Default;
        }

        /// <summary>
        /// Depths 1, 2 and 8 get the palette that fits the format BppToPixelFormat picks for them
        /// (2 colours, 4 grays, 256 grays). Every other depth gets a new three-entry red/green/blue
        /// palette.
        /// </summary>
        public static BitmapPalette bppToBitmapPalette(int bpp)
        {
            List<System.Windows.Media.Color> colors = new List<System.Windows.Media.Color>();
            switch (bpp)
            {
                case 1: return BitmapPalettes.BlackAndWhite;
                case 2: return BitmapPalettes.Gray4;
                case 8: return BitmapPalettes.Gray256;
                default:
                    colors.Add(System.Windows.Media.Colors.Red);
                    colors.Add(System.Windows.Media.Colors.Green);
                    colors.Add(System.Windows.Media.Colors.Blue);
                    return new BitmapPalette(colors);
            }
        }

        /// <summary>
        /// Returns null when the image has no pixel data. The image's own DPI is scaled by 96
        /// divided by the horizontal system DPI, and the same factor is applied to both axes.
        /// </summary>
        public static BitmapSource LoadImage(JasmineWrapper.Image myImage)
        {
            if (myImage.data == null) return null;

            uint dpiX, dpiY;
            GetSystemDpi(out dpiX, out dpiY);
            // Example: a 144 DPI monitor gives 96/144 ≈ 0.667, so a 300 DPI image is created as
            // 200 DPI.
            double factor = (double)StandadDpi / dpiX;

            BitmapSource psource = BitmapSource.Create(
                   (int)myImage.width, (int)myImage.height, myImage.dpi_x * factor, myImage.dpi_y * factor,
                   BppToPixelFormat(myImage.bpp), bppToBitmapPalette(myImage.bpp),
                   myImage.data, myImage.rowStride);
            return psource;
        }

        /// <summary>
        /// If path already ends with either separator it is returned unchanged. Otherwise the
        /// primary separator is appended when path already contains it, else the alternate one. On
        /// Windows "C:\data" becomes "C:\data\", "dir" becomes "dir/" and "" becomes "/".
        /// </summary>
        public static string AddTrailingSeperator(string path)
        {
            string ps = Path.DirectorySeparatorChar.ToString();
            string as_ = Path.AltDirectorySeparatorChar.ToString();
            if (!(path.EndsWith(ps) || path.EndsWith(as_)))
            {
                path += (path.Contains(ps) ? ps : as_);
            }
            return path;
        }

        /// <summary>
        /// Each channel is 255 × (1 − ink/255) × (1 − Key/255), truncated to a byte. With Cyan 0
        /// and Key 0 red is 255, and Key 255 gives 0 whatever the cyan.
        /// </summary>
        public static byte KcmyToRed(CmykColor color)
        {
            return (byte)(255.0 * (1 - (color.Cyan / 255.0)) * (1 - (color.Key / 255.0)));
        }

        public static byte KcmyToGreen(CmykColor color)
        {
            return (byte)(255.0 * (1 - (color.Magenta / 255.0)) * (1 - (color.Key / 255.0)));
        }

        public static byte KcmyToBlue(CmykColor color)
        {
            return (byte)(255.0 * (1 - (color.Yellow / 255.0)) * (1 - (color.Key / 255.0)));
        }

        /// <summary>
        /// Only the letter from the first regex match is used, compared without case. Input with no
        /// K/C/M/Y letter gives White, and yellow is shown as Gold.
        /// </summary>
        public static System.Windows.Media.Color ConvertColorIndToColor(string Color_ind)
        {
            System.Text.RegularExpressions.Match mt = System.Text.RegularExpressions.Regex.Match(Color_ind, ColorIndicatorRegEx);
            if (!mt.Success)
            {
                return System.Windows.Media.Colors.White;
            }
            switch (mt.Groups[1].Value.ToLower())
            {
                case "k":
                    return System.Windows.Media.Colors.Black;

                case "c":
                    return System.Windows.Media.Colors.Cyan;

                case "m":
                    return System.Windows.Media.Colors.Magenta;

                case "y":
                    return System.Windows.Media.Colors.Gold;
                default:
                    return System.Windows.Media.Colors.White;
            }
        }

        public static string XmlToString(XmlDocument doc)
        {
            var stringBuilder = new StringBuilder();
            var xmlWriterSettings = new System.Xml.XmlWriterSettings
            {
                Indent = true,
                IndentChars = "  ",
                NewLineChars = "\n",
                NewLineHandling = System.Xml.NewLineHandling.Replace
            };
            // The writer must be disposed before the builder is read, so buffered output is
            // flushed; the using block guarantees this.
            using (System.Xml.XmlWriter xmlWriter = System.Xml.XmlWriter.Create(stringBuilder, xmlWriterSettings))
            {
                doc.Save(xmlWriter);
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Both values start at 96 and are replaced only when a query succeeds. The Shcore path
        /// reports the raw physical pixel density of the monitor found for the main window handle.
        /// The WPF path reports the effective scaling of the main window.
        /// </summary>
        public static void GetSystemDpi(out uint DpiX, out uint DpiY)
        {
            // Default setting
            DpiX = StandadDpi;
            DpiY = StandadDpi;

            // Shcore library is available onlin for Win 8.1/ Win 10
            Boolean isWin81orbetter = LoadLibrary(shcore) != IntPtr.Zero;
            if (isWin81orbetter)
            {
                GetDpiForMonitor(
                    MonitorFromWindow(Process.GetCurrentProcess().MainWindowHandle, 0),
                    (int)MONITOR_DPI_TYPE.MDT_RAW_DPI,
                    out DpiX,
                    out DpiY);

                // A zero from the query is treated as a failure for that axis, and the 96 default
                // is restored.
                if (DpiX == 0) // If something is wrong, set default.
                {
                    DpiX = StandadDpi;
                }
                if (DpiY == 0)
                {
                    DpiY = StandadDpi;
                }
            }
            else if (Application.Current != null && Application.Current.MainWindow != null)
            {
                PresentationSource presentationSource = PresentationSource.FromVisual(Application.Current.MainWindow);
                if (presentationSource != null)
                {
                    Matrix matrix = presentationSource.CompositionTarget.TransformToDevice;
                    // Example: a transform with M11 = 1.5 (150% scaling) yields DpiX = 144.
                    DpiX = (uint)(matrix.M11 * StandadDpi);
                    DpiY = (uint)(matrix.M22 * StandadDpi);
                }
            }
        }

        /// <summary>
        /// Multiplies scale by the system DPI factor divided by WPF's device factor for one axis.
        /// Any axis other than "x" (in any case) uses Y. Example: raw 144 DPI gives 1.5, a WPF
        /// transform of 1.25 gives 2 × 1.5 / 1.25 = 2.4.
        /// </summary>
        public static double AdjustDpiScale(double scale, string axis)
        {
            uint dpiX, dpiY;

            GetSystemDpi(out dpiX, out dpiY);

            double systemDpiFactorX = dpiX / (double)StandadDpi;
            double systemDpiFactorY = dpiY / (double)StandadDpi;

            double wpfDpiFactorX, wpfDpiFactorY;
            // Without an application, main window or presentation source, WPF's factor is taken as
            // 1, so only the system factor applies.
            if (Application.Current != null && Application.Current.MainWindow != null)
            {
                PresentationSource presentationSource = PresentationSource.FromVisual(Application.Current.MainWindow);
                if (presentationSource != null)
                {
                    Matrix m = presentationSource.CompositionTarget.TransformToDevice;
                    wpfDpiFactorX = m.M11;
                    wpfDpiFactorY = m.M22;
                }
                else
                {
                    wpfDpiFactorX = wpfDpiFactorY = 1.0;
                }
            }
            else
            {
                wpfDpiFactorX = wpfDpiFactorY = 1.0;
            }

            return scale * ((axis.ToLower() == "x") ? systemDpiFactorX / wpfDpiFactorX : systemDpiFactorY / wpfDpiFactorY);
        }
    }
}
