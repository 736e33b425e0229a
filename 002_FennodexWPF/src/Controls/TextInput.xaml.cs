/*
 * Wraps the text box named ActualInput in the border named InputBorder, with a floating legend and
 * a character counter. Each text change copies the text into Input, updates the counter, and plays
 * the label's enter or exit storyboard when the box changes between empty and non-empty. The
 * border colour depends on Error and focus: orange while Error is non-empty, otherwise white when
 * focused and faded gray when not. The constructor loads the storyboards and brushes from
 * resources before setting Error, because the border logic uses those brushes.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Input;

namespace Fennodex.WPF.Controls
{
    [ContentProperty("MainContent")]
    public partial class TextInput : UserControl
    {
        private Storyboard enterAnimation;
        private Storyboard exitAnimation;
        private bool inputIsEmpty;
        private SolidColorBrush fadeGrayBorderBrush;
        private SolidColorBrush orangeBorderBrush;

        /// <summary>
        /// One brush shared by every TextInput instance.
        /// </summary>
        private static SolidColorBrush whiteBorderBrush = new SolidColorBrush(Color.FromRgb(255, 255, 255));

        public static readonly DependencyProperty MainContentProperty =
            DependencyProperty.Register(nameof(MainContent), typeof(object), typeof(TextInput));

        public static readonly DependencyProperty LegendProperty =
            DependencyProperty.Register(nameof(Legend), typeof(string), typeof(TextInput));

        public static readonly DependencyProperty InputProperty =
            DependencyProperty.Register(nameof(Input), typeof(string), typeof(TextInput));

        public static readonly DependencyProperty MaxLengthProperty =
            DependencyProperty.Register(nameof(MaxLength), typeof(string), typeof(TextInput),
                new PropertyMetadata(null, MaxLengthChanged));

        public TextInput()
        {
            InitializeComponent();
            enterAnimation = this.FindResource("EnterFloatLabelAnimation") as Storyboard;
            exitAnimation = this.FindResource("ExitFloatLabelAnimation") as Storyboard;

            fadeGrayBorderBrush = this.FindResource("FennodexFadeGray") as SolidColorBrush;
            orangeBorderBrush = this.FindResource("FennodexOrange") as SolidColorBrush;

            // Error starts empty. Setting it also applies the initial unfocused border.
            this.Error = "";
            this.inputIsEmpty = true;
        }

        /// <summary>
        /// Storyboards run only when the value actually changes. Becoming empty plays the exit
        /// animation, and becoming non-empty plays the enter animation.
        /// </summary>
        public bool InputIsEmpty
        {
            get
            {
                return inputIsEmpty;
            }
            set
            {
                if (inputIsEmpty != value)
                {
                    if (value == true && exitAnimation != null)
                    {
                        exitAnimation.Begin();
                    }
                    else if (enterAnimation != null)
                    {
                        enterAnimation.Begin();
                    }
                }
                inputIsEmpty = value;
            }
        }

        public object MainContent
        {
            get
            {
                return GetValue(MainContentProperty);
            }
            set
            {
                SetValue(MainContentProperty, value);
            }
        }

        public string Legend
        {
            get
            {
                return (string)GetValue(LegendProperty);
            }
            set
            {
                SetValue(LegendProperty, value);
            }
        }

        public string Input
        {
            get
            {
                return (string)GetValue(InputProperty);
            }
            set
            {
                SetValue(InputProperty, value);
            }
        }

        /// <summary>
        /// Held as a string and used only for the counter text, so any value is accepted and
        /// nothing here limits typing.
        /// </summary>
        public string MaxLength
        {
            get
            {
                return (string)GetValue(MaxLengthProperty);
            }
            set
            {
                SetValue(MaxLengthProperty, value);
            }
        }

        private static void MaxLengthChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs eventArgs)
        {
            if (dependencyObject is TextInput input)
            {
                input.OnMaxLengthChanged();
            }
        }

        /// <summary>
        /// Updates the counter only when the named text box exists. For example, 12 characters with
        /// MaxLength "50" display "12/50", and a null MaxLength displays "12/".
        /// </summary>
        public void OnMaxLengthChanged()
        {
            if (FindName("ActualInput") is TextBox actualInput)
            {
                WordCount.Text = $"{actualInput.Text.Length}/{MaxLength}";
            }
        }

        private static void ErrorValueChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs eventArgs)
        {
            if (dependencyObject is TextInput input)
            {
                input.OnErrorChanged();
            }
        }

        public string Error
        {
            get
            {
                return (string)GetValue(ErrorProperty);
            }
            set
            {
                SetValue(ErrorProperty, value);
            }
        }

        public void OnErrorChanged()
        {
            // A null Error leaves the border unchanged; the empty string counts as "no error" and
            // chooses between white and gray according to focus.
            if (FindName("InputBorder") is Border containerBorder && FindName("ActualInput") is TextBox box && Error != null)
            {
                containerBorder.BorderBrush = Error.Length == 0 ? (box.IsFocused ? whiteBorderBrush : fadeGrayBorderBrush) : orangeBorderBrush;
            }
        }

        /// <summary>
        /// Defaults to null, so the constructor's assignment of "" is a real change and triggers
        /// ErrorValueChanged.
        /// </summary>
        public static readonly DependencyProperty ErrorProperty =
            DependencyProperty.Register(nameof(Error), typeof(string), typeof(TextInput),
                new PropertyMetadata(null, ErrorValueChanged));

        private void ActualInput_TextChanged(object sender, TextChangedEventArgs e)
        {
            Input = ((TextBox)sender).Text;
            // Drives the floating-label animation through the InputIsEmpty setter.
            InputIsEmpty = ((TextBox)sender).Text.Length == 0;
            WordCount.Text = $"{((TextBox)sender).Text.Length}/{MaxLength}";
        }

        /// <summary>
        /// Uses the same brush rule as OnErrorChanged, with focus now known to be gained.
        /// </summary>
        private void ActualInput_GotFocus(object sender, RoutedEventArgs e)
        {
            (this.FindName("InputBorder") as Border).BorderBrush = string.IsNullOrEmpty(Error) ? whiteBorderBrush : orangeBorderBrush;
        }

        private void ActualInput_LostFocus(object sender, RoutedEventArgs e)
        {
            (this.FindName("InputBorder") as Border).BorderBrush = string.IsNullOrEmpty(Error) ? fadeGrayBorderBrush : orangeBorderBrush;
        }
        
        private void ActualInput_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // A triple click selects the whole text.
            if (e.ClickCount == 3)
            {
                ActualInput.SelectAll();
            }
        }
    }
}
