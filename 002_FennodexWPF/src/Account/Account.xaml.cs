using Fennodex.WPF.Controls;
using System.Windows.Controls;

namespace Fennodex.WPF.Account
{
    /// <summary>
    /// Interaction logic for Account.xaml
    /// </summary>
    public partial class Account : UserControl
    {
        /// <summary>
        /// Sets no data context. Its XAML uses whatever it inherits.
        /// </summary>
        public Account()
        {
            InitializeComponent();
        }
    }
}
