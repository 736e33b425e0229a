/*
 * Border that behaves as a checkbox drawn with images: Refresh picks one of three image and
 * tooltip pairs from IsDisabled and IsChecked and writes them into Source and ToolTip. A
 * left-button release toggles IsChecked. Changes to IsChecked, IsDisabled or DisabledImage made
 * through the property system rerun Refresh, as do the CLR setters of the images and tooltips.
 * Disabled takes priority over checked, and while disabled the box reads as unchecked and ignores
 * toggles.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Fennodex.WPF.Controls
{
    /// <summary>
    /// Interaction logic for ImageCheckbox.xaml
    /// </summary>
    public partial class ImageCheckbox : Border
    {
        public static readonly DependencyProperty CheckedImageProperty =
            DependencyProperty.RegisterAttached("CheckedImage", typeof(ImageSource), typeof(ImageCheckbox));

        public static readonly DependencyProperty UncheckedImageProperty =
            DependencyProperty.RegisterAttached("UncheckedImage", typeof(ImageSource), typeof(ImageCheckbox));

        /// <summary>
        /// Reuses OnIsDisabledChanged, so a DisabledImage set by binding or SetValue also
        /// refreshes; the checked and unchecked images and all tooltips have no callback and
        /// refresh only through their CLR setters.
        /// </summary>
        public static readonly DependencyProperty DisabledImageProperty =
            DependencyProperty.RegisterAttached("DisabledImage", typeof(ImageSource), typeof(ImageCheckbox), new PropertyMetadata(OnIsDisabledChanged));

        /// <summary>
        /// Refresh overwrites Source on every call, so a value set here directly lasts only until
        /// the next refresh.
        /// </summary>
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.RegisterAttached("Source", typeof(ImageSource), typeof(ImageCheckbox));

        public static readonly DependencyProperty CheckedToolTipProperty =
            DependencyProperty.RegisterAttached("CheckedToolTip", typeof(string), typeof(ImageCheckbox));

        public static readonly DependencyProperty UncheckedToolTipProperty =
            DependencyProperty.RegisterAttached("UncheckedToolTip", typeof(string), typeof(ImageCheckbox));

        public static readonly DependencyProperty DisabledToolTipProperty =
            DependencyProperty.RegisterAttached("DisabledToolTip", typeof(string), typeof(ImageCheckbox));

        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.RegisterAttached("IsChecked", typeof(bool), typeof(ImageCheckbox), new PropertyMetadata(OnIsCheckedChanged));

        public static readonly DependencyProperty IsDisabledProperty =
            DependencyProperty.RegisterAttached("IsDisabled", typeof(bool), typeof(ImageCheckbox), new PropertyMetadata(OnIsDisabledChanged));

        public ImageCheckbox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs on every IsChecked change, including ones from bindings or XAML that bypass the CLR
        /// setter.
        /// </summary>
        private static void OnIsCheckedChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ImageCheckbox imgCheckbox = sender as ImageCheckbox;
            imgCheckbox.Refresh();
        }

        private static void OnIsDisabledChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ImageCheckbox imgCheckbox = sender as ImageCheckbox;
            imgCheckbox.Refresh();
        }

        //Image Sources
        public ImageSource CheckedImage
        {
            get { return (ImageSource)GetValue(CheckedImageProperty); }
            set
            {
                SetValue(CheckedImageProperty, value);
                Refresh();
            }
        }

        public ImageSource UncheckedImage
        {
            get { return (ImageSource)GetValue(UncheckedImageProperty); }
            set
            {
                SetValue(UncheckedImageProperty, value);
                Refresh();
            }
        }

        public ImageSource DisabledImage
        {
            get { return (ImageSource)GetValue(DisabledImageProperty); }
            set
            {
                SetValue(DisabledImageProperty, value);
                Refresh();
            }
        }

        public ImageSource Source
        {
            get { return (ImageSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        //Tooltips
        public string CheckedToolTip
        {
            get { return (string)GetValue(CheckedToolTipProperty); }
            set
            {
                SetValue(CheckedToolTipProperty, value);
                Refresh();
            }
        }

        public string DisabledToolTip
        {
            get { return (string)GetValue(DisabledToolTipProperty); }
            set
            {
                SetValue(DisabledToolTipProperty, value);
                Refresh();
            }
        }

        public string UncheckedToolTip
        {
            get { return (string)GetValue(UncheckedToolTipProperty); }
            set
            {
                SetValue(UncheckedToolTipProperty, value);
                Refresh();
            }
        }

        //Checkbox Toggle
        public bool IsChecked
        {
            // The stored value survives while disabled: a checked box that is disabled reads false
            // and shows the disabled image, and once enabled again it reads true and shows the
            // checked image.
            get { return !IsDisabled && (bool)GetValue(IsCheckedProperty); }
            set
            {
                // While disabled the write is skipped, so the stored value is left exactly as it
                // was.
                if (!IsDisabled)
                    SetValue(IsCheckedProperty, value);
            }
        }

        public bool IsDisabled
        {
            get { return (bool)GetValue(IsDisabledProperty); }
            set { SetValue(IsDisabledProperty, value); }
        }

        private void Grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // When disabled the setter does nothing, and this Refresh keeps the disabled image and
            // tooltip in place.
            IsChecked = !IsChecked;
            Refresh();
        }

        private void CheckBox_Loaded(object sender, RoutedEventArgs e)
        {
            // Needed because IsChecked and IsDisabled default to false, so if XAML never changes
            // them no callback fires and Source would stay empty.
            Refresh();
        }

        private void Refresh()
        {
            // The disabled branch comes first, so the disabled image wins even when the stored
            // checked value is true.
            if (IsDisabled)
            {
                Source = DisabledImage;
                ToolTip = DisabledToolTip;
            }
            else if (IsChecked)
            {
                Source = CheckedImage;
                ToolTip = CheckedToolTip;
            }
            else
            {
                Source = UncheckedImage;
                ToolTip = UncheckedToolTip;
            }
        }
    }
}
