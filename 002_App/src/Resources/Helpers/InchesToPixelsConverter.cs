using System;
using System.Globalization;
using System.Windows.Data;

namespace App.Resources.Helpers
{
    /// <summary>
    /// An element's position in inches (a string) and the zoom give its place on the canvas in
    /// screen pixels: inches x screen dpi x zoom. The parameter "Y" takes the vertical dpi.
    /// </summary>
    public class InchesToPixelsConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            double inches;
            double.TryParse(values[0] as string, out inches);
            double scale = values[1] is double ? (double)values[1] : 1;
            System.Windows.Point dpi = DipHelper.GetSystemDpi();
            return inches * ((parameter as string) == "Y" ? dpi.Y : dpi.X) * scale;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
