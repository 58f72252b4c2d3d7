using System.Windows.Controls;

namespace CoreNet.ImageGen.Screen
{
    /// <summary>
    /// Panel of the ImageGen module; its DataContext is the module.
    /// </summary>
    public class ImageGenUserControl : UserControl
    {
    }
}
