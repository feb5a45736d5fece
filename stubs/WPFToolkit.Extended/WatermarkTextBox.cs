/*
 * Stand-in for the Extended WPF Toolkit's WatermarkTextBox, written from RennoNia's callers only:
 * a TextBox that shows its Watermark text, greyed, while it is empty.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Xceed.Wpf.Toolkit
{
    public class WatermarkTextBox : TextBox
    {
        public static readonly DependencyProperty WatermarkProperty =
            DependencyProperty.Register("Watermark", typeof(object), typeof(WatermarkTextBox),
                new PropertyMetadata(null, (d, e) => ((WatermarkTextBox)d).ShowWatermark()));

        public object Watermark
        {
            get { return GetValue(WatermarkProperty); }
            set { SetValue(WatermarkProperty, value); }
        }

        public WatermarkTextBox()
        {
            TextChanged += (s, e) => ShowWatermark();
        }

        private void ShowWatermark()
        {
            if (string.IsNullOrEmpty(Text) && Watermark != null)
            {
                SetCurrentValue(BackgroundProperty, new VisualBrush(new Label { Content = Watermark, Foreground = Brushes.Gray })
                {
                    Stretch = Stretch.None,
                    AlignmentX = AlignmentX.Left,
                });
            }
            else
            {
                // This stub paints the watermark into Background and forces it white once text
                // exists. The toolkit control shows its watermark through its template and leaves
                // Background alone.
                SetCurrentValue(BackgroundProperty, Brushes.White);
            }
        }
    }
}
