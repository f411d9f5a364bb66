/*
 * A WPF text box whose Value dependency property mirrors its Text in both directions. The Up and
 * Down arrow keys step a whole number in it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace NumericUpDownControl
{
    /// <summary>
    /// A box for a whole number of minutes (or "Real Time"); the Up and Down keys step it.
    /// Value follows what is typed.
    /// </summary>
    public class NumericBox : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(string), typeof(NumericBox),
            new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        public string Value
        {
            get { return (string)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NumericBox box = (NumericBox)d;
            string text = (string)e.NewValue ?? "";
            // The equality checks here and in OnTextChanged stop the Value-to-Text-to-Value update
            // from looping.
            if (box.Text != text) box.Text = text;
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (Value != Text) Value = Text;
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            int number;
            // Text that is not a whole number, such as "Real Time" or an empty box, lets the keys
            // do their normal work.
            if ((e.Key == Key.Up || e.Key == Key.Down) && int.TryParse(Text, out number))
            {
                // The result is never below 1: "5" with Down gives "4", "1" with Down stays "1",
                // and "-3" with Up gives "1".
                Text = Math.Max(1, number + (e.Key == Key.Up ? 1 : -1)).ToString();
                e.Handled = true;
                return;
            }
            base.OnPreviewKeyDown(e);
        }
    }
}
