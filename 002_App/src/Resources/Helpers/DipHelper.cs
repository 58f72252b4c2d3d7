using System.Windows;

namespace App.Resources.Helpers
{
    /// <summary>
    /// Screen dpi as a point, X and Y.
    /// </summary>
    public static class DipHelper
    {
        public static Point GetSystemDpi()
        {
            uint dpiX, dpiY;
            CoreNet.Common.Helpers.GetSystemDpi(out dpiX, out dpiY);
            return new Point(dpiX, dpiY);
        }
    }
}
