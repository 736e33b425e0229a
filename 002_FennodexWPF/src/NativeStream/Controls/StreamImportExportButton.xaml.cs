/*
 * A Button subclass whose constructor only calls InitializeComponent, so everything specific to it
 * is declared in its markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Fennodex.WPF.NativeStream.Controls
{
    /// <summary>
    /// Interaction logic, for StreamImportExportButton.xaml
    /// </summary>
    public partial class StreamImportExportButton : Button
    {
        public StreamImportExportButton()
        {
            InitializeComponent();
        }
    }
}
