using System.Windows;
using System.Windows.Controls;

namespace Fennodex.WPF.NativeStream.Controls
{
    /// <summary>
    /// Interaction logic, for StreamButton.xaml
    /// </summary>
    public partial class StreamButton : Button
    {
        /// <summary>
        /// Looks come from its XAML; it adds no behaviour to Button.
        /// </summary>
        public StreamButton()
        {
            InitializeComponent();
        }
    }
}
