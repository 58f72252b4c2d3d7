/*
 * Code-behind for a panel whose text boxes hold a decimal number. Binding validation errors are
 * copied to the bound imagesBase object, and key handlers keep a single decimal point while
 * typing. The KeyDown handler removes existing points and inserts one at the caret, clears the box
 * on Backspace over a full selection, and handles Delete at the start. The KeyUp handler then puts
 * the caret after the point. Setting ErrorMessage raises PropertyChanged for bindings.
 */
using System.ComponentModel;
using System.Text;
using System.Windows.Controls;
using System.Windows.Input;

namespace CoreNet.ImageGen.Screen
{
    /// <summary>
    /// Interaction logic for TextControl.xaml
    /// </summary>
    public partial class TextControl : UserControl, INotifyPropertyChanged
    {
        private string _errorMessage = "";

        public TextControl()
        {
            InitializeComponent();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        public string ErrorMessage
        {
            get
            {
                return this._errorMessage;
            }

            set
            {
                this._errorMessage = value;
                this.NotifyPropertyChanged("ErrorMessage");
            }
        }

        /// <summary>
        /// While the binding is in error, its message is stored on the TextBox's imagesBase
        /// DataContext, with the double-conversion message shortened. When the error clears, the
        /// stored message becomes null.
        /// </summary>
        private void Grid_Error(object sender, ValidationErrorEventArgs e)
        {
            if ((e.Error.BindingInError as System.Windows.Data.BindingExpression).HasError == true)
            {
                if ((string)e.Error.ErrorContent == "Input should be type of Double")
                {
                    (((e.OriginalSource as TextBox).DataContext) as imagesBase).error = "Input should be numeric";
                }
                else
                {
                    (((e.OriginalSource as TextBox).DataContext) as imagesBase).error = (string)e.Error.ErrorContent;
                }
            }
            else
            {
                (((e.OriginalSource as TextBox).DataContext) as imagesBase).error = null;
            }

        }

        private void Textbox1_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            string text = textBox.Text;
            StringBuilder stringbuilder = new StringBuilder(text);

            if ((e.Key == Key.OemPeriod) || (e.Key == Key.Decimal))
            {
                int index = 0;
                // index counts removals. Each point seen removes at the first point's original
                // index minus index, so a single point in "3.75" leaves "375".
                foreach (char c in text)
                {
                    if (c == '.')
                    {
                        stringbuilder.Remove(text.IndexOf(c) - index, 1);
                        index++;
                    }
                }

                if (textBox.CaretIndex > text.IndexOf('.'))
                {
                    // A removed point before the caret shifts the position back by index.
                    stringbuilder.Insert(textBox.CaretIndex - index, '.');
                }
                else
                {
                    // With no point in the text, IndexOf gives -1 and the first branch runs with
                    // index 0. This branch therefore needs a point at or after the caret: "3.75"
                    // with the caret at 0 becomes ".375".
                    stringbuilder.Insert(textBox.CaretIndex, '.');
                }

                textBox.Text = stringbuilder.ToString();
                textBox.CaretIndex = textBox.CaretIndex + 1;
                e.Handled = true;
            }

            if (e.Key == Key.Back)
            {
                // An empty box also passes this test, with both lengths 0. The text ends up empty
                // and the key is handled.
                if (textBox.SelectedText.Length == textBox.Text.Length)
                {
                    foreach (char ch in text)
                    {
                        stringbuilder.Remove(0, 1);
                    }

                    textBox.Text = stringbuilder.ToString();
                    e.Handled = true;
                }

                // With the caret after the first character, that character is removed and the key
                // is left unhandled.
                if (textBox.CaretIndex == 1)
                {
                    stringbuilder.Remove(0, 1);
                    textBox.Text = stringbuilder.ToString();
                }
            }

            // Replaces the first character with "00", so "5.2" becomes "00.2". An empty box has
            // nothing to replace.
            if ((e.Key == Key.Delete) && (textBox.CaretIndex == 0) && (text.Length > 0))
            {
                stringbuilder.Remove(0, 1);
                stringbuilder.Insert(0, '0');
                stringbuilder.Insert(0, '0');
                textBox.Text = stringbuilder.ToString();
                e.Handled = true;
            }
        }

        private void Textbox1_KeyUp(object sender, KeyEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            string text = textBox.Text;

            // After the period key, the caret goes just after the first point, e.g. index 2 in
            // "3.75". Later points set the same index, because IndexOf returns the first.
            if ((e.Key == Key.OemPeriod) || (e.Key == Key.Decimal))
            {
                foreach (char c in text)
                {
                    if (c == '.')
                    {
                        textBox.CaretIndex = text.IndexOf(c) + 1;
                    }
                }
            }
        }
    }
}
