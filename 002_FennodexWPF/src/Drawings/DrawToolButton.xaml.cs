using System.Windows;
using System.Windows.Controls;

namespace Fennodex.WPF.Drawings
{
    /// <summary>
    /// A tool button of the drawing panel that shows whether its tool or picker is active
    /// </summary>
    public partial class DrawToolButton : Button
    {
        public static readonly DependencyProperty SelectedProperty = DependencyProperty.Register("Selected", typeof(bool), typeof(DrawToolButton));

        public bool Selected
        {
            get { return (bool)GetValue(SelectedProperty); }
            set { SetValue(SelectedProperty, value); }
        }

        public DrawToolButton()
        {
            InitializeComponent();
        }
    }
}
