/*
 * A Popup subclass whose code-behind only loads its XAML markup through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Fennodex.WPF.Controls
{
    /// <summary>
    /// Interaction logic for DismissibleDialog.xaml
    /// </summary>
    public partial class DismissibleDialog : Popup
    {
        public DismissibleDialog()
        {
            InitializeComponent();
        }
    }
}
