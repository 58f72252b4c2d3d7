using System.Windows.Controls;

namespace CoreNet.ImageGen.Screen 
{
    /// <summary>
    /// Interaction logic for NozzleControl.xaml
    /// </summary>
    public partial class NozzleControl : UserControl
    {
        public NozzleControl()
        {
            // Loads the XAML layout; it must run before any element is used.
            InitializeComponent();
        }
    }
}
