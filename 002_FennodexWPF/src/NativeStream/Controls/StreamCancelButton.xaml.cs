/*
 * A Button subclass whose constructor only calls InitializeComponent, so its look comes from its
 * XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Fennodex.WPF.NativeStream.Controls
{
    /// <summary>
    /// Interaction logic, for StreamCancelButton.xaml
    /// </summary>
    public partial class StreamCancelButton : Button
    {
        public StreamCancelButton()
        {
            InitializeComponent();
        }
    }
}
