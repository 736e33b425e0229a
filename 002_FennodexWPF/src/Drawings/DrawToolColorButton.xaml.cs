/*
 * Defines a colour-picker button with a bindable Selected flag, and ColorAdapter, a mutable holder
 * of four byte channels that raises PropertyChanged whenever a channel is set, so bindings can
 * follow single components.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Fennodex.WPF.Drawings {
    /// <summary>
    /// The button that opens the colour picker for the primary or secondary colour. Selected
    /// stays on while its picker is open.
    /// </summary>
    public partial class DrawToolColorButton : Button {
        /// <summary>
        /// Registered without metadata, so the default is false and no change callback runs.
        /// </summary>
        public static readonly DependencyProperty SelectedProperty = DependencyProperty.Register("Selected", typeof(bool), typeof(DrawToolColorButton));

        public bool Selected {
            get => (bool)this.GetValue(SelectedProperty);
            set => this.SetValue(SelectedProperty, value);
        }

        public DrawToolColorButton() {
            this.InitializeComponent();
        }
    }

    /// <summary>
    /// Each setter stores the byte and raises a notification even when the value is unchanged.
    /// </summary>
    public class ColorAdapter : INotifyPropertyChanged {
        private byte r;
        private byte g;
        private byte b;
        /// <summary>
        /// All four channels start at 0; a is set explicitly but matches the default of the other
        /// three.
        /// </summary>
        private byte a = 0;

        public byte R { 
            get => this.r; 
            set {
                this.r = value;
                this.OnPropertyChanged("R");
            }
        }

        public byte G { 
            get => this.g; 
            set {
                this.g = value;
                this.OnPropertyChanged("G");
            }
        }

        public byte B { 
            get => this.b; 
            set {
                this.b = value;
                this.OnPropertyChanged("B");
            }
        }

        public byte A {
            get => this.a;
            set {
                this.a = value;
                this.OnPropertyChanged("A");
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string name) {
            var handler = this.PropertyChanged;
            if (handler != null) {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion
    }
}
