/*
 * Draws a horizontal ruler in device-independent pixels across its whole width, on a light
 * background, with ticks rising from its bottom edge.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace App.Resources.Helpers
{
    /// <summary>
    /// Ruler along its width: a tick every 10 pixels, a longer one with its pixel count every 50.
    /// </summary>
    public class PixelRuler : FrameworkElement
    {
        private static readonly Pen TickPen = new Pen(Brushes.Black, 1);

        protected override Size MeasureOverride(Size availableSize)
        {
            // Takes all the width offered, or none when it is unbounded, and a fixed height of 25.
            return new Size(double.IsInfinity(availableSize.Width) ? 0 : availableSize.Width, 25);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawRectangle(Brushes.WhiteSmoke, null, new Rect(0, 0, ActualWidth, ActualHeight));
            for (int x = 0; x <= ActualWidth; x += 10)
            {
                // Every fifth tick is major: x 50 gets a 12-unit tick with the label 50 two units
                // to its right, while x 40 gets a 5-unit tick.
                bool major = x % 50 == 0;
                drawingContext.DrawLine(TickPen, new Point(x, ActualHeight), new Point(x, ActualHeight - (major ? 12 : 5)));
                if (major)
                {
                    FormattedText label = new FormattedText(x.ToString(), CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                        new Typeface("Segoe UI"), 9, Brushes.Black, VisualTreeHelper.GetDpi(this).PixelsPerDip);
                    drawingContext.DrawText(label, new Point(x + 2, 0));
                }
            }
        }
    }
}
