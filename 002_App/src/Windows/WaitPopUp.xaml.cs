/*
 * A wait dialog that hides itself instead of closing, so its owner can keep one instance and show
 * it again; the cancel button goes through the same hide path.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace App.Windows
{
    /// <summary>
    /// Interaction logic for WaitPopUp.xaml
    /// </summary>
    public partial class WaitPopUp : Window
    {
        private MainWindow _parent;

        public WaitPopUp(MainWindow parent)
        {
            _parent = parent;
            InitializeComponent();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
            Visibility = Visibility.Hidden;
        }

        private void Cancel_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
