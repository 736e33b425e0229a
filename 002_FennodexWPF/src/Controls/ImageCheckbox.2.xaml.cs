/*
 * Turns a clickable border into a checkbox that swaps its image and tooltip between disabled,
 * checked and unchecked variants. Refresh picks the variant and writes it to Source and ToolTip.
 * It runs on load, on click, from the image and tooltip setters and from the IsChecked and
 * IsDisabled change callbacks. While the box is disabled, IsChecked reads false and ignores
 * writes, so clicks do nothing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace Fennodex.WPF.Controls
{
    /// <summary>
    /// Interaction logic for ImageCheckbox.xaml
    /// </summary>
    public partial class ImageCheckbox : Border
    {
        /// <summary>
        /// These are registered as attached properties but are read and written on this control.
        /// Source holds the image that Refresh last chose.
        /// </summary>
        public static readonly DependencyProperty CheckedImageProperty = DependencyProperty.RegisterAttached("CheckedImage", typeof(ImageSource), typeof(ImageCheckbox));
        public static readonly DependencyProperty UncheckedImageProperty = DependencyProperty.RegisterAttached("UncheckedImage", typeof(ImageSource), typeof(ImageCheckbox));
        /// <summary>
        /// DisabledImage shares the disabled-state callback, so a value set by binding or style
        /// also refreshes the control. The other image and tooltip properties refresh only through
        /// their wrapper setters, which bindings bypass.
        /// </summary>
        public static readonly DependencyProperty DisabledImageProperty = DependencyProperty.RegisterAttached("DisabledImage", typeof(ImageSource), typeof(ImageCheckbox), new PropertyMetadata(new PropertyChangedCallback(OnIsDisabledChanged)));
        public static readonly DependencyProperty SourceProperty = DependencyProperty.RegisterAttached("Source", typeof(ImageSource), typeof(ImageCheckbox));

        public static readonly DependencyProperty CheckedToolTipProperty = DependencyProperty.RegisterAttached("CheckedToolTip", typeof(string), typeof(ImageCheckbox));
        public static readonly DependencyProperty UncheckedToolTipProperty = DependencyProperty.RegisterAttached("UncheckedToolTip", typeof(string), typeof(ImageCheckbox));
        public static readonly DependencyProperty DisabledToolTipProperty = DependencyProperty.RegisterAttached("DisabledToolTip", typeof(string), typeof(ImageCheckbox));

        /// <summary>
        /// A change callback fires only when the stored value actually changes, so setting the same
        /// value again skips Refresh.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.RegisterAttached("IsChecked", typeof(bool), typeof(ImageCheckbox), new PropertyMetadata(new PropertyChangedCallback(OnIsCheckedChanged)));
        public static readonly DependencyProperty IsDisabledProperty = DependencyProperty.RegisterAttached("IsDisabled", typeof(bool), typeof(ImageCheckbox), new PropertyMetadata(new PropertyChangedCallback(OnIsDisabledChanged)));

        public ImageCheckbox()
        {
            InitializeComponent();
        }

        static private void OnIsCheckedChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var ic = sender as ImageCheckbox;
            ic.Refresh();
        }

        static private void OnIsDisabledChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var ic = sender as ImageCheckbox;
            ic.Refresh();
        }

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
            set
            {
                SetValue(SourceProperty, value);
            }
        }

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

        public bool IsChecked
        {
            // Disabled overrides the stored value. If true is stored and IsDisabled becomes true,
            // the getter returns false and the setter drops writes. Setting IsDisabled back to
            // false shows true again.
            get => !IsDisabled && (bool)GetValue(IsCheckedProperty);
            set { if (!IsDisabled) SetValue(IsCheckedProperty, value); }
        }

        public bool IsDisabled
        {
            get { return (bool)GetValue(IsDisabledProperty); }
            set
            {
                SetValue(IsDisabledProperty, value);
            }
        }


        private void Grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // When the value flips, the setter already triggers Refresh through the change
            // callback. The explicit call also covers the disabled case, where nothing changes.
            IsChecked = !IsChecked;
            Refresh();
        }

        /// <summary>
        /// Refreshes on load so that Source and ToolTip reflect values set before the control was
        /// shown, including defaults that never raised a change callback.
        /// </summary>
        private void CheckBox_Loaded(object sender, RoutedEventArgs e)
        {
            Refresh();
        }

        /// <summary>
        /// Disabled is checked first, so a disabled box shows DisabledImage and DisabledToolTip
        /// whatever checked value is stored.
        /// </summary>
        private void Refresh()
        {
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
