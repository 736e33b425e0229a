/*
 * A user control exposing two dependency properties, FillColor as a uint and Size as a double,
 * each wrapped by a plain CLR property so XAML can bind to them.
 */
using System.Windows;
using System.Windows.Controls;

namespace Fennodex.WPF.Drawings
{
    public partial class DrawToolSlider : UserControl
    {
        /// <summary>
        /// Both are registered without metadata, so they default to 0 and run no change callbacks.
        /// </summary>
        public static readonly DependencyProperty FillColorProperty = DependencyProperty.Register("FillColor", typeof(uint), typeof(DrawToolSlider));
        public static readonly DependencyProperty SizeProperty = DependencyProperty.Register("Size", typeof(double), typeof(DrawToolSlider));

        public uint FillColor
        {
            get
            {
                return (uint)this.GetValue(FillColorProperty);
            }
            set
            {
                this.SetValue(FillColorProperty, value);
            }
        }

        public double Size
        {
            get
            {
                return (double)this.GetValue(SizeProperty);
            }
            set
            {
                this.SetValue(SizeProperty, value);
            }
        }

        public DrawToolSlider()
        {
            InitializeComponent();
        }
    }
}
