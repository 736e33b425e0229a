/*
 * A tag that shows a label and a value. Both are string dependency properties, so they can be
 * bound as well as set from code.
 */
using System.Windows;
using System.Windows.Controls;

namespace Fennodex.WPF.LiveRoom
{
	/// <summary>
	/// Interaction logic for NativeStreamMetadataTag.xaml
	/// </summary>
	public partial class NativeStreamMetadataTag : UserControl
	{
        /// <summary>
        /// Both properties are registered without metadata, so they default to null until a binding
        /// or caller sets them.
        /// </summary>
        public static readonly DependencyProperty LabelProperty =
            DependencyProperty.Register("Label", typeof(string), typeof(NativeStreamMetadataTag));

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(string), typeof(NativeStreamMetadataTag));

        public NativeStreamMetadataTag()
        {
            InitializeComponent();
        }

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
