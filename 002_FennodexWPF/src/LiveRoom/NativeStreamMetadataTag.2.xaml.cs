/*
 * Small user control that carries two strings, Label and Value, as dependency properties, so
 * callers can set them directly or bind them, and the markup loaded in the constructor can read
 * them.
 */
using System.Windows;
using System.Windows.Controls;

namespace Fennodex.WPF.LiveRoom
{
    /// <summary>
    /// NativeStreamMetadataTag UserControl
    /// </summary>
    public partial class NativeStreamMetadataTag : UserControl
    {
        public NativeStreamMetadataTag()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Registered without metadata, so the default is null and a change runs no callback.
        /// </summary>
        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register(
            nameof(Label), typeof(string), typeof(NativeStreamMetadataTag)
        );

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(string), typeof(NativeStreamMetadataTag)
        );

        /// <summary>
        /// WPF bindings and XAML setters go straight to LabelProperty, so any logic added to this
        /// wrapper would be skipped by them.
        /// </summary>
        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }
        
        public string Value
        {
            get { return (string)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
    }
}
