using System.Windows.Controls;

namespace Fennodex.WPF.NativeStream.Controls
{
    /// <summary>
    /// Interaction logic for StreamSlider.xaml
    /// </summary>
    public partial class StreamSlider : Slider
    {
        public StreamSlider()
        {
            // Adds no members of its own; InitializeComponent applies the markup.
            InitializeComponent();
        }
    }
}
