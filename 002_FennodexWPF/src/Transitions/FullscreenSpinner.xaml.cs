using System.Windows.Controls;

namespace Fennodex.WPF.Transitions
{
    /// <summary>
    /// Spinner over the whole area it is placed in, shown while a screen loads.
    /// </summary>
    public partial class FullscreenSpinner : UserControl
    {
        public FullscreenSpinner()
        {
            InitializeComponent();
        }
    }
}
