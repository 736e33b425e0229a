/*
 * ComboBox subclass whose items and look come entirely from its XAML; the constructor only loads
 * that markup.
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
