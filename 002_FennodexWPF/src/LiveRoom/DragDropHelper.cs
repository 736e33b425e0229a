/*
 * Defines an attached bool property IsDragOver, false by default, that any DependencyObject can
 * carry. The static getter and setter use GetValue and SetValue, so XAML can use it as
 * DragDropHelper.IsDragOver.
 */
using System.Windows;

namespace Fennodex.WPF.LiveRoom
{
    /// <summary>
    /// Helper class to encapsulate attached properties.
    /// </summary>
    public class DragDropHelper
    {
        public static readonly DependencyProperty IsDragOverProperty =
            DependencyProperty.RegisterAttached("IsDragOver",
            typeof(bool),
            typeof(DragDropHelper),
            new PropertyMetadata(false));

        public static void SetIsDragOver(DependencyObject element, bool value)
        {
            element.SetValue(IsDragOverProperty, value);
        }

        public static bool GetIsDragOver(DependencyObject element)
        {
            return (bool)element.GetValue(IsDragOverProperty);
        }
    }
}
