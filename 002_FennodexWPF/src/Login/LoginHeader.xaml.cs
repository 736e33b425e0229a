using System.Windows.Controls;

namespace Fennodex.WPF.Login
{
    /// <summary>
    /// Interaction logic for LoginHeader.xaml
    /// </summary>
    public partial class LoginHeader : UserControl
    {
        /// <summary>
        /// The header has no logic beyond its markup.
        /// </summary>
        public LoginHeader()
        {
            InitializeComponent();
        }
    }
}
