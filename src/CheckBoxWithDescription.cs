/*
 * Adds a Description text to a CheckBox the way TextBlockWithDescription does for a TextBlock:
 * XAML sets or binds the attached property, and the callback copies it into the plain Description
 * property that code reads.
 */
using System.Windows;
using System.Windows.Controls;

namespace RennoNia
{
    class CheckBoxWithDescription : CheckBox
    {
        public string Description { get; set; }

        public static readonly DependencyProperty DescriptionProperty =
            DependencyProperty.RegisterAttached(
                "Description", typeof(string), typeof(CheckBoxWithDescription),
                new PropertyMetadata("",
                    (d, e) =>
                    {
                        var element = d as CheckBoxWithDescription;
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
