/*
 * Search box that shows TipText as a grey placeholder while it is empty and unfocused, and raises
 * TextChangedEvent with the typed text. The placeholder is never reported as a search. Empty text,
 * or text equal to TipText, gives a single empty-string event, and only after a non-empty search
 * was reported.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace renrovia.MyUserControl
{
    /// <summary>
    /// SerchLineEdit.xaml 的交互逻辑
    /// </summary>
    public partial class SerchLineEdit : UserControl
    {

        public delegate void TextChangedEventHandler(object sender, string value);

        public SerchLineEdit()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                Global.log.Error("init serchLine component failed,the reason is:" + ex.Message);
            }
        }
        /// <summary>
        /// Last search text passed to listeners; it is empty while the box shows nothing or the
        /// placeholder.
        /// </summary>
        string _currentText = string.Empty;
        public string CurrentText
        {
            get { return _currentText; }
            set { _currentText = value; }
        }
        public static readonly DependencyProperty TipTextProperty = DependencyProperty.Register("TipText", typeof(string), typeof(SerchLineEdit));
        public event TextChangedEventHandler TextChangedEvent;

        protected void OnTextChanged(string text)
        {
            if (this.TextChangedEvent != null)
                this.TextChangedEvent(this, text);
        }
    
        public string TipText
        {
            get { return (string)GetValue(TipTextProperty); }
            set { SetValue(TipTextProperty, value); }
        }
        private void TextBox_TextChanged_1(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (string.IsNullOrEmpty(text.Text) || text.Text == TipText)
                {
                    // Reports a clear only once. Setting the placeholder at Loaded raises nothing,
                    // because no search has been reported yet.
                    if (this.TextChangedEvent != null && !string.IsNullOrEmpty(CurrentText))
                    {
                        OnTextChanged(string.Empty);
                    }
                    CurrentText = string.Empty;
                }
                else if (text.Text != TipText)
                {
                    CurrentText = text.Text;
                    OnTextChanged(CurrentText);
                }
            }
            catch (Exception ex)
            {
                Global.log.Error("search line exception,the reason is:" + ex.Message);
            }
        }

        private void TextBox_LostFocus_1(object sender, RoutedEventArgs e)
        {
            // Blank or whitespace-only text is replaced by the placeholder, which fires
            // TextChanged and reports an empty search if one was active.
            if ((string.IsNullOrEmpty(text.Text) || string.IsNullOrWhiteSpace(text.Text)))
            {
                text.Text = TipText;
                text.Foreground = Global.GetSolidColorBrush("#9e9e9e");
            }
        }

        private void TextBox_GotFocus_1(object sender, RoutedEventArgs e)
        {
            // Removes the placeholder so typing starts from empty; the text turns black in every
            // case.
            if (text.Text == TipText)
            {
                text.Text = "";
            }
            text.Foreground = Global.GetSolidColorBrush("#000000");
        }

        private void UserControl_Loaded_1(object sender, RoutedEventArgs e)
        {
            text.Text = TipText;
        }

        private void btn_delete_Click(object sender, RoutedEventArgs e)
        {
            // Clearing real text raises an empty-search event through TextChanged, and the box is
            // refocused; the placeholder itself is left alone.
            if (text.Text != TipText)
            {
                text.Text = "";
                text.Focus();
            }
        }

    }
}
