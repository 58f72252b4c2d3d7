using System.Windows.Controls;

namespace CoreNet.ImageGen.Screen
{
    /// <summary>
    /// Interaction logic for BarcodeControl.xaml
    /// </summary>
    public partial class BarcodeControl : UserControl
    {
        public BarcodeControl()
        {
            InitializeComponent();
        }
    }
}
