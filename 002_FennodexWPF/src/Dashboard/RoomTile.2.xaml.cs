using System.Windows;
using System.Windows.Controls;

namespace Fennodex.WPF.Dashboard
{
    /// <summary>
    /// Interaction logic for RoomTile.xaml
    /// </summary>
    public partial class RoomTile : UserControl
    {

        public RoomTile()
        {
            // Loads the XAML markup; this class holds no other logic.
            InitializeComponent();
        }
    }
}
