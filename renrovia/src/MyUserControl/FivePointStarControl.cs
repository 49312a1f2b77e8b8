/*
 * Shows a rating as a row of five clickable stars. Any change to Value, from code, a binding or a
 * click, recolours the stars through the property callback. The constructor calls ShowValue itself
 * because the callback does not run for the default of 0.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace renrovia.MyUserControl
{
    /// <summary>
    /// Five stars showing Value (0 to 5); while enabled, clicking the n-th star sets Value to n.
    /// </summary>
    public class FivePointStarControl : UserControl
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(FivePointStarControl),
            new PropertyMetadata(0.0, (d, e) => ((FivePointStarControl)d).ShowValue()));
        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        private StackPanel stars = new StackPanel() { Orientation = Orientation.Horizontal };

        public FivePointStarControl()
        {
            for (int i = 1; i <= 5; i++)
            {
                // Copies the loop counter so each click handler keeps its own grade from 1 to 5,
                // not the shared loop variable.
                int grade = i;
                TextBlock star = new TextBlock() { Text = "★", FontSize = 16, Margin = new Thickness(0, 0, 2, 0), Cursor = Cursors.Hand };
                star.MouseLeftButtonDown += (sender, e) => { Value = grade; };
                stars.Children.Add(star);
            }
            Content = stars;
            ShowValue();
        }

        private void ShowValue()
        {
            // Star i (counting from 0) turns orange once Value reaches i + 0.5, so a Value of 3.5
            // lights four stars and 3.4 lights three.
            for (int i = 0; i < stars.Children.Count; i++)
            {
                ((TextBlock)stars.Children[i]).Foreground = i + 0.5 <= Value ? Brushes.Orange : Brushes.LightGray;
            }
        }
    }
}
