using System.Windows;
using System.Windows.Controls;

namespace Fennodex.WPF.NativeStream.Controls
{
    /// <summary>
    /// Interaction logic, for StreamSlider.xaml
    /// </summary>
    public partial class StreamSlider : Slider
    {
        /// <summary>
        /// Looks come from its XAML; it adds no behaviour to Slider.
        /// </summary>
        public StreamSlider()
        {
            InitializeComponent();
        }
    }
}
