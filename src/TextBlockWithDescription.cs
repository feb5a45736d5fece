/*
 * Adds a Description text to a TextBlock through an attached dependency property, so XAML can set
 * or bind it. When the property changes on a TextBlockWithDescription, the callback copies the new
 * value into the plain Description property, which code can read directly.
 */
using System.Windows;
using System.Windows.Controls;

namespace RennoNia
{
    class TextBlockWithDescription : TextBlock
    {
        public string Description { get; set; }

        public static readonly DependencyProperty DescriptionProperty =
            DependencyProperty.RegisterAttached(
                "Description", typeof(string), typeof(TextBlockWithDescription),
                new PropertyMetadata("",
                    (d, e) =>
                    {
                        var element = d as TextBlockWithDescription;
                        if (element != null)
                        {
                            element.Description = (string)e.NewValue;
                        }
                    }
                    )
                );

        public static string GetDescription(DependencyObject obj)
        {
            return (string)obj.GetValue(DescriptionProperty);
        }

        public static void SetDescription(DependencyObject obj, string value)
        {
            obj.SetValue(DescriptionProperty, value);
        }
    }
}
