/*
 * Popup subclass whose constructor only loads its XAML-defined content; no behavior is added here
 * in code.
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
