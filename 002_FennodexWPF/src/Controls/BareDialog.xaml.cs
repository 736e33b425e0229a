/*
 * Hosts one element inside a popup's grid. PopupContent reads or replaces the grid's first child,
 * and adds the element when the grid is empty.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Fennodex.WPF.Controls
{
    /// <summary>
    /// Interaction logic for BareDialog.xaml
    /// </summary>
    public partial class BareDialog : Popup
    {
        public BareDialog()
        {
            InitializeComponent();
        }

        public UIElement PopupContent
        {
            // Returns null while the grid has no children.
            get { return MainGrid.Children.Count > 0 ? MainGrid.Children[0] : null; }
            set
            {
                if (MainGrid.Children.Count > 0)
                    MainGrid.Children[0] = value;
                else
                    MainGrid.Children.Add(value);
            }
        }
    }
}
