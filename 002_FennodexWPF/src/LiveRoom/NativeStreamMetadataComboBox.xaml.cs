/*
 * A combo box whose items and look come from its XAML. The code only loads that markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Fennodex.WPF.LiveRoom
{
	/// <summary>
	/// Interaction logic for NativeStreamMetadataComboBox.xaml
	/// </summary>
	public partial class NativeStreamMetadataComboBox : ComboBox
	{
        public NativeStreamMetadataComboBox()
        {
            InitializeComponent();
        }
    }
}
