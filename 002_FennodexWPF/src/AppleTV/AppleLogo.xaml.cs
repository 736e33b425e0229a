using System.Windows.Controls;

namespace Fennodex.WPF.AppleTV
{
    /// <summary>
    /// Interaction logic for AppleLogo.xaml
    /// </summary>
    public partial class AppleLogo : UserControl
    {
        /// <summary>
        /// Adds no members of its own; InitializeComponent applies the markup.
        /// </summary>
        public AppleLogo()
        {
            InitializeComponent();
        }
    }
}
