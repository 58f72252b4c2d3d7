/*
 * Builds the panel by loading its XAML layout through InitializeComponent and holds no other
 * logic.
 */
using System.Windows.Controls;

namespace CoreNet.ImageGen.Screen 
{
    /// <summary>
    /// Interaction logic for OverlapAlignmentControl.xaml
    /// </summary>
    public partial class OverlapAlignmentControl : UserControl
    {
        public OverlapAlignmentControl()
        {
            InitializeComponent();
        }
    }
}
