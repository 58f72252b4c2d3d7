/*
 * Code-behind for a panel whose text boxes hold decimal numbers. It copies binding validation
 * errors onto the bound imagesBase object and rewrites the text on key presses so that a value
 * keeps a single decimal point. There are two handler pairs, KeyDown/KeyUp and KeyDown2/KeyUp2. In
 * each pair, the down handler edits the text and marks some keys handled, and the up handler then
 * normalises the result and places the caret. The second pair also keeps a placeholder such as
 * "0." in an empty box, strips surplus leading zeros, and moves a point found at index 3 or later
 * to index 2.
 */
using System.ComponentModel;
using System.Text;
using System.Windows.Controls;
using System.Windows.Input;

namespace CoreNet.ImageGen.Screen
{
    /// <summary>
    /// Interaction logic for ShapeControl.xaml
    /// </summary>
    public partial class ShapeControl : UserControl
    {
        private string _errorMessage = "";

        public ShapeControl()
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
        /// Runs when a binding reports a validation change. While the binding has an error, its
        /// message is stored on the TextBox's imagesBase DataContext, with the double-conversion
        /// message replaced by a shorter one. Once the error clears, the stored message is reset to
        /// null.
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
                // index counts the points removed so far. Each point seen removes one character at
                // the first point's original index less index, so a single point in "12.5" leaves
                // "125".
                int index = 0;
                foreach (char c in text)
                {
                    if (c == '.')
                    {
                        stringbuilder.Remove(text.IndexOf(c) - index, 1);
                        index++;
                    }
                }

                // After a removed point, the caret index still counts it, so the insert position is
                // moved back by index.
                if (textBox.CaretIndex > text.IndexOf('.'))
                {
                    // With no point in the text, IndexOf returns -1, so this branch runs with
                    // index 0. With the caret at 4 in "12.5", the point lands at 3, giving "125.".
                    stringbuilder.Insert(textBox.CaretIndex - index, '.');
                }
                else
                {
                    // Reached only when the caret is at or before the point, so no removed point
                    // lies before it: "12.5" with the caret at 1 becomes "1.25".
                    stringbuilder.Insert(textBox.CaretIndex, '.');
                }

                textBox.Text = stringbuilder.ToString();
                textBox.CaretIndex = textBox.CaretIndex + 1;
                e.Handled = true;
            }

            if (e.Key == Key.Back)
            {
                // An empty box also passes this test, since nothing is selected and both lengths
                // are 0. Either way the text becomes empty and the key is handled here.
                if (textBox.SelectedText.Length == textBox.Text.Length)
                {
                    foreach (char ch in text)
                    {
                        stringbuilder.Remove(0, 1);
                    }

                    textBox.Text = stringbuilder.ToString();
                    e.Handled = true;
                }

                // With the caret after the first character, that character is removed here, and
                // the key is not marked handled.
                if (textBox.CaretIndex == 1)
                {
                    stringbuilder.Remove(0, 1);
                    textBox.Text = stringbuilder.ToString();
                }
            }

            // Delete at the start replaces the first character with "00", so "5.2" becomes "00.2";
            // the default delete is suppressed. An empty box has nothing to replace.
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
            // "1.25". Every point found sets that same index, because IndexOf always returns the
            // first one.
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

        private void Textbox1_KeyDown2(object sender, KeyEventArgs e)
        {
            // A resetCaret of 0 means the caret is left where it is, so a computed target of 0 has
            // no effect.
            int resetCaret = 0;
            TextBox textBox = sender as TextBox;
            string text = textBox.Text;
            // Edits are collected in stringBuilder and written back to the box once, at the end of
            // the method.
            StringBuilder stringBuilder = new StringBuilder(text);

            // period == OemPeriod or Decimal key
            if ((e.Key == Key.OemPeriod) || (e.Key == Key.Decimal))
            {
                int index = 0;
                foreach (char c in text)
                {
                    // The second test keeps the removal index from going negative, which would
                    // throw: for "..", the first point is removed and the second is skipped.
                    if (c == '.' && (text.IndexOf(c) - index) >= 0)
                    {
                        stringBuilder.Remove(text.IndexOf(c) - index, 1);
                        index++;
                    }
                }

                // After a removed point, the caret index still counts it.
                if (textBox.CaretIndex > text.IndexOf('.'))
                {
                    stringBuilder.Insert(textBox.CaretIndex - index, '.');
                }
                else
                {
                    stringBuilder.Insert(textBox.CaretIndex, '.');
                }

                // Unlike KeyDown, the text is not written here; the caret moves before the single
                // write at the end.
                textBox.CaretIndex = textBox.CaretIndex + 1;
                e.Handled = true;
            }

            if (e.Key == Key.Back)
            {
                // A full selection, or an empty box, becomes the placeholder "0."; inserting '.'
                // and then '0' at index 0 builds it in that order.
                if (textBox.SelectedText.Length == textBox.Text.Length)
                {
                    // remove all of the characters
                    foreach (char c in text)
                    {
                        stringBuilder.Remove(0, 1);
                    }

                    stringBuilder.Insert(0, '.');
                    stringBuilder.Insert(0, '0');
                }

                // With the caret after the first character, that character becomes '0' instead of
                // being deleted, so "5.2" with the caret at 1 gives "0.2".
                if (textBox.CaretIndex == 1)
                {
                    stringBuilder.Remove(0, 1);
                    stringBuilder.Insert(0, '0');
                }

                // check if decimal point is being removed and if it is being removed then add '.0' to end
                if ((textBox.CaretIndex == text.IndexOf('.') + 1) && text.IndexOf('.') != -1)
                {
                    // Example: "123.4" with the caret at 4 loses its point, giving "1234". The
                    // else branch then puts the point back at index 2, giving "12.34" with
                    // resetCaret 3.
                    stringBuilder.Remove(text.IndexOf('.'), 1); // remove back
                    e.Handled = true;
                    // Short whole parts get ".0" appended: "5.2" with the caret at 2 becomes
                    // "52.0" with the caret at 1. "1.25" leaves three digits, so it takes the else
                    // branch and becomes "12.5".
                    if (text.IndexOf('.') < 2 && stringBuilder.Length <= 2)
                    {
                        // add '.0'
                        stringBuilder.Insert(stringBuilder.Length, '.');
                        stringBuilder.Insert(stringBuilder.Length, '0');
                        resetCaret = textBox.CaretIndex - 1;
                    }
                    else
                    {
                        // instead put the decimal in at the third position
                        if (text.IndexOf('.') != -1)
                        {
                            stringBuilder.Insert(2, '.');
                            resetCaret = textBox.CaretIndex - 1;
                            e.Handled = true;
                        }
                    }
                }
            }

            if (e.Key == Key.Delete)
            {
                // Delete at caret 0 replaces the first character with '0', when there is one.
                if (textBox.CaretIndex == 0 && text.Length > 0)
                {
                    stringBuilder.Remove(0, 1);
                    stringBuilder.Insert(0, '0');
                }

                // Delete just before the point removes it, then puts it back at index 2 when it
                // sat at 2 or later. So "123.5" with the caret at 3 gives "12.35", and "12.5"
                // comes out unchanged. Otherwise ".0" is appended, so "1.5" gives "15.0".
                if ((textBox.CaretIndex == text.IndexOf('.')) && text.IndexOf('.') != -1)
                {
                    stringBuilder.Remove(text.IndexOf('.'), 1);
                    if (text.IndexOf('.') >= 2)
                    {
                        // add decimal back in at the third position
                        stringBuilder.Insert(2, '.');
                    }
                    else
                    {
                        stringBuilder.Insert(stringBuilder.Length, '.');
                        stringBuilder.Insert(stringBuilder.Length, '0');
                    }
                }

                // Every Delete is marked handled, whichever of the branches above ran.
                e.Handled = true;
            }

            // For other keys with the caret before index 2, a "0." prefix loses its zero, so "0.5"
            // becomes ".5". The first character is then the point, so the loop ends after one
            // removal.
            while (stringBuilder.Length >= 2)
            {
                // check for a leading zero before '.'
                if (stringBuilder[0] == '0' && stringBuilder[1] == '.' && (textBox.CaretIndex < 2 && e.Key != Key.Left && e.Key != Key.Right && e.Key != Key.Back && e.Key != Key.Delete))
                {
                    // remove the zero before '.'
                    stringBuilder.Remove(0, 1);
                }
                else
                {
                    break;
                }
            }

            textBox.Text = stringBuilder.ToString();
            if (resetCaret != 0)
            {
                textBox.CaretIndex = resetCaret;
            }
        }

        /// <summary>
        /// Normalises the text after a key is released. Each step writes stringBuilder back to the
        /// box, so textBox.Text and stringBuilder agree between steps.
        /// </summary>
        private void Textbox1_KeyUp2(object sender, KeyEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            var dataContext = textBox.DataContext;
            StringBuilder stringBuilder = new StringBuilder(textBox.Text);

            // show placeholder if nothing is in textbox
            if (stringBuilder.Length == 0)
            {
                // The box becomes "0." with the caret at 1, before the point. This also gives the
                // builder at least one character, so the index reads below never meet an empty
                // builder.
                stringBuilder.Insert(0, '.');
                stringBuilder.Insert(0, '0');
                textBox.Text = stringBuilder.ToString();
                textBox.CaretIndex = 1;
            }

            // if only one digit is entered then append '.'
            if (stringBuilder.Length == 1 && stringBuilder[0] != '.')
            {
                // A lone digit gets a point: "7" becomes "7." with the caret at 1, between the
                // two.
                stringBuilder.Insert(1, '.');
                textBox.Text = stringBuilder.ToString();
                textBox.CaretIndex = stringBuilder.Length - 1;
            }

            if (stringBuilder.Length == 1 && stringBuilder[0] == '.')
            {
                // A lone point becomes ".0" with the caret at the end, and the next step prefixes
                // a zero to give "0.0".
                stringBuilder.Insert(1, '0');
                textBox.Text = stringBuilder.ToString();
                textBox.CaretIndex = stringBuilder.Length;
            }

            // check for decimal
            if (stringBuilder[0] == '.')
            {
                // turn from .00 to 0.00
                stringBuilder.Insert(0, '0');
                textBox.Text = stringBuilder.ToString();
            }

            // remove leading zeros if '.' is not there
            while (stringBuilder.Length > 1 && stringBuilder[0] == '0' && stringBuilder[1] != '.')
            {
                // Zeros not followed by the point are stripped, so "007.5" becomes "7.5", and a
                // text of zeros only keeps its last zero.
                stringBuilder.Remove(0, 1);
                textBox.Text = stringBuilder.ToString();
            }

            // handle caret position on these keys
            if (e.Key == Key.OemPeriod || e.Key == Key.Decimal)
            {
                // The caret goes just after the first point; each match sets the same index, since
                // IndexOf returns the first.
                foreach (char c in textBox.Text)
                {
                    if (c == '.')
                    {
                        textBox.CaretIndex = textBox.Text.IndexOf(c) + 1;
                    }
                }
            }

            // if '.' is found at the fourth position or later then move it to the third position
            if ((textBox.Text.IndexOf('.') >= 3) && (e.Key != Key.Left && e.Key != Key.Right && e.Key != Key.Back && e.Key != Key.Delete))
            {
                int resetCaret = 0;
                // textBox.Text matches stringBuilder here, so the point's index is valid in both:
                // "123.4" becomes "1234" and then "12.34".
                stringBuilder.Remove(textBox.Text.IndexOf('.'), 1);
                stringBuilder.Insert(2, '.');
                // The caret is remapped around the moved point: 1 stays 1, 2 becomes 3 and 3
                // becomes 4. Any other position leaves resetCaret at 0, which puts the caret at
                // the start.
                if (textBox.CaretIndex == 1)
                {
                    resetCaret = 1;
                }
                else if (textBox.CaretIndex == 2)
                {
                    resetCaret = 3;
                }
                else if (textBox.CaretIndex == 3)
                {
                    resetCaret = 4;
                }

                textBox.Text = stringBuilder.ToString();
                textBox.CaretIndex = resetCaret;
                textBox.Text = stringBuilder.ToString();
            }

            // remove leading zeros created after '.' is moved
            while (stringBuilder.Length > 1 && stringBuilder[0] == '0' && stringBuilder[1] != '.' && (e.Key != Key.Left && e.Key != Key.Right && e.Key != Key.Back && e.Key != Key.Delete))
            {
                // Like the point move above, this stripping is skipped for the arrow keys,
                // Backspace and Delete.
                stringBuilder.Remove(0, 1);
                textBox.Text = stringBuilder.ToString();
            }
        }
    }
}
