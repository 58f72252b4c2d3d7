/*
 * WPF user control code-behind whose constructor only loads the layout declared in its XAML.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace CoreNet.ImageGen.Screen
{
  /// <summary>
  /// Interaction logic for AlignControl.xaml
  /// </summary>
  public partial class AlignControl : UserControl
  {
    public AlignControl()
    {
      // Builds the markup-declared elements; named elements stay null until this call.
      InitializeComponent();
    }
  }
}
