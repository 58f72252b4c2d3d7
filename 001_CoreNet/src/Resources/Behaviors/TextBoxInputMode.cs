/*
 * Three text-box input modes; None is first and so the default.
 */
using System.Windows;
using System.Windows.Controls;

namespace CoreNet.Resources.Behaviors
{
    public enum TextBoxInputMode
    {
        None,
        DecimalInput,
        DigitInput
    }
}
