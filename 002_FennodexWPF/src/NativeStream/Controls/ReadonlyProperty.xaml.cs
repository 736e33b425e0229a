/*
 * Holds a label and a value as two string dependency properties, PropertyName and PropertyValue,
 * so both can be set from bindings; neither registers a default, so each reads null until set.
 */
using System.Windows;
using System.Windows.Controls;

namespace Fennodex.WPF.NativeStream.Controls
{
    public partial class ReadonlyProperty
    {
        public static readonly DependencyProperty PropertyValueProperty =
            DependencyProperty.Register("PropertyValue", typeof(string), typeof(ReadonlyProperty));

        public static readonly DependencyProperty PropertyNameProperty =
            DependencyProperty.Register("PropertyName", typeof(string), typeof(ReadonlyProperty));

        public ReadonlyProperty()
        {
            InitializeComponent();
        }

        public string PropertyValue
        {
            get => (string)GetValue(PropertyValueProperty);
            set => SetValue(PropertyValueProperty, value);
        }

        public string PropertyName
        {
            get => (string)GetValue(PropertyNameProperty);
            set => SetValue(PropertyNameProperty, value);
        }
    }
}
