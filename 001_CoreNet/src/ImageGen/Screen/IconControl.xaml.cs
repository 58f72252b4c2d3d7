using System.Windows.Controls;

namespace CoreNet.ImageGen.Screen
{
    /// <summary>
    /// Interaction logic for IconControl.xaml
    /// </summary>
    public partial class IconControl : UserControl
    {
        public IconControl()
        {
            InitializeComponent();
        }
    }
}
