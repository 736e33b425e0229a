namespace Fennodex.WPF.Dashboard
{
	/// <summary>
	/// Interaction logic for RoomTile.xaml
	/// </summary>
	public partial class RoomTile
	{
		/// <summary>
		/// Displays the bound room's Name; its DataContext comes from each ItemsControl item.
		/// </summary>
		public RoomTile()
		{
			InitializeComponent();
		}
	}
}
