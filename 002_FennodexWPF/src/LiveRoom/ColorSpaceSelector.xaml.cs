using Fennodex.UI.NativeMethods;
using System.Windows;
using System.Windows.Controls;

namespace Fennodex.WPF.LiveRoom
{
	/// <summary>
	/// Interaction logic for ColorSpaceSelector.xaml
	/// </summary>
	public partial class ColorSpaceSelector : UserControl
	{
		/// <summary>
		/// The layout and bindings of this control are set in XAML.
		/// </summary>
		public ColorSpaceSelector()
		{
			InitializeComponent();
		}
	}
}
