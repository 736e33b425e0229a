using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Fennodex.WPF.Controls
{
	public partial class PasswordInput : UserControl
	{
		public static readonly DependencyProperty LegendProperty = DependencyProperty.Register("Legend", typeof(string), typeof(PasswordInput)); 
		public static readonly DependencyProperty InputProperty = DependencyProperty.Register("Input", typeof(SecureString), typeof(PasswordInput));
		public static readonly DependencyProperty ErrorProperty = DependencyProperty.Register("Error", typeof(string), typeof(PasswordInput), new PropertyMetadata(null, new PropertyChangedCallback(ErrorValueChanged)));

		private static SolidColorBrush whiteBorderBrush = new SolidColorBrush(Color.FromRgb(0xFF, 0xFF, 0xFF));

		private Storyboard enterAnimation;
		private Storyboard exitAnimation;
		private bool passwordIsEmpty;
		private SolidColorBrush fadeGrayBorderBrush;
		private SolidColorBrush orangeBorderBrush;

		public PasswordInput()
		{
			this.InitializeComponent();
			// Error starts as an empty string. This also raises ErrorValueChanged once.
			this.Error = "";
		}

		/// <summary>
		/// The float-label animations run only when the value actually changes: the exit animation
		/// on becoming empty, the enter animation otherwise.
		/// </summary>
		public bool PasswordIsEmpty
		{
			get { return this.passwordIsEmpty; }
			set
			{
				if (this.passwordIsEmpty != value)
				{
					if (value)
					{
						this.exitAnimation.Begin();
					}
					else
					{
						this.enterAnimation.Begin();
					}
				}

				this.passwordIsEmpty = value;
			}
		}

		public string Legend
		{
			get { return (string)this.GetValue(LegendProperty); }
			set
			{
				this.SetValue(LegendProperty, value);
			}
		}

		public SecureString Input
		{
			get { return (SecureString)this.GetValue(InputProperty); }
			set
			{
				this.SetValue(InputProperty, value);
			}
		}

		public string Error
		{
			get { return (string)this.GetValue(ErrorProperty); }
			set { this.SetValue(ErrorProperty, value); }
		}

		private static void ErrorValueChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs eventArgs)
		{
			(dependencyObject as PasswordInput)?.OnErrorChanged();
		}

		/// <summary>
		/// Border rule: an empty error gives white when focused and gray otherwise, and any
		/// non-empty error gives orange. A null Error leaves the border unchanged.
		/// </summary>
		public void OnErrorChanged()
		{
			// Get the border and passwordbox for the control
			Border border = this.FindName("InputBorder") as Border;
			PasswordBox pbox = this.FindName("PasswordBoxInput") as PasswordBox;

			// If the border and box is not null and the control's new Error value is not null, we can update the border color
			if (border != null && pbox != null && this.Error != null)
			{
				// if the error message is empty we return to defaults (Error.Length == 0). If error is not empty and the password box has focus, we want to highlight it - else just fade gray
				border.BorderBrush = this.Error.Length == 0 ?
					pbox.IsFocused ? whiteBorderBrush : this.fadeGrayBorderBrush : this.orangeBorderBrush;
			}
		}

		private void PasswordInputControl_Loaded(object sender, RoutedEventArgs e)
		{
			this.enterAnimation = this.FindResource("EnterFloatLabelAnimation") as Storyboard;
			this.exitAnimation = this.FindResource("ExitFloatLabelAnimation") as Storyboard;
			// The field starts false, so this runs the exit animation once to put the label in its
			// empty position. It must come after the storyboards are looked up.
			this.PasswordIsEmpty = true;
			// These brushes are read here, so Error changes made before Loaded see them unset.
			this.fadeGrayBorderBrush = this.FindResource("FennodexFadeGray") as SolidColorBrush;
			this.orangeBorderBrush = this.FindResource("FennodexOrange") as SolidColorBrush;
			this.OnErrorChanged();
		}

		private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
		{
			// Input is refreshed on every keystroke, and emptiness follows the box's current
			// length.
			this.Input = (sender as PasswordBox).SecurePassword;
			this.PasswordIsEmpty = (sender as PasswordBox).SecurePassword.Length == 0;
		}

		/// <summary>
		/// Focus shows white only while there is no error, so an error highlight survives focus
		/// changes.
		/// </summary>
		private void Password_GotFocus(object sender, RoutedEventArgs e)
		{
			(this.FindName("InputBorder") as Border).BorderBrush = string.IsNullOrEmpty(this.Error) ? whiteBorderBrush : this.orangeBorderBrush;
		}

		private void Password_LostFocus(object sender, RoutedEventArgs e)
		{
			(this.FindName("InputBorder") as Border).BorderBrush = string.IsNullOrEmpty(this.Error) ? this.fadeGrayBorderBrush : this.orangeBorderBrush;
		}
	}
}
