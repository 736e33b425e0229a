/*
 * TextBox subclass whose code-behind does nothing beyond loading its XAML through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Fennodex.WPF.NativeStream.Controls
{
    /// <summary>
    /// Interaction logic for StreamTextInput.xaml
    /// </summary>
    public partial class StreamTextInput : TextBox
    {
        public StreamTextInput()
        {
            InitializeComponent();
        }
    }
}
