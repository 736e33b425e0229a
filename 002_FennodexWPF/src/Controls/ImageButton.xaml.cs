/*
 * A user control that shows Source normally and swaps to SourceClicked while it is selected or
 * while the pointer hovers over it unselected. The IsSelected callback picks the image when
 * selection changes, and the mouse handlers swap it only when not selected, so hover never
 * overrides a selected button. ToolTipText is copied into ToolTipTextContainer by its own change
 * callback.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Fennodex.WPF.Controls
{
	public partial class ImageButton : UserControl
	{
		public static readonly DependencyProperty SourceProperty =
			DependencyProperty.RegisterAttached("Source", typeof(ImageSource), typeof(ImageButton));

		public static readonly DependencyProperty SourceClickedProperty =
			DependencyProperty.RegisterAttached("SourceClicked", typeof(ImageSource), typeof(ImageButton));

		/// <summary>
		/// Defaults to an empty string, and each new value is pushed into ToolTipTextContainer by
		/// the callback.
		/// </summary>
		public static readonly DependencyProperty ToolTipTextProperty =
			DependencyProperty.RegisterAttached("ToolTipText", typeof(string), typeof(ImageButton), new PropertyMetadata("", ToolTipTextChangedCallback));

		public static readonly DependencyProperty IsSelectedProperty =
			DependencyProperty.RegisterAttached("IsSelected", typeof(bool), typeof(ImageButton), new PropertyMetadata(false, IsSelectedChangedCallback));

		public ImageButton()
		{
			this.InitializeComponent();
		}

		private static void ToolTipTextChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is ImageButton imagebutton)
			{
				imagebutton.ToolTipTextContainer.Text = imagebutton.ToolTipText;
			}
		}

		private static void IsSelectedChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is ImageButton imageButton)
			{
				// Selecting shows SourceClicked and deselecting returns to Source, so a button
				// deselected while hovered shows Source until the pointer re-enters.
				imageButton.BaseImage.Source = imageButton.IsSelected ?
					imageButton.SourceClicked : imageButton.Source;
			}
		}

		public ImageSource Source
		{
			get => (ImageSource)GetValue(SourceProperty);
			set => SetValue(SourceProperty, value);
		}

		public ImageSource SourceClicked
		{
			get => (ImageSource)GetValue(SourceClickedProperty);
			set => SetValue(SourceClickedProperty, value);
		}

		public string ToolTipText
		{
			get => (string)GetValue(ToolTipTextProperty);
			set => SetValue(ToolTipTextProperty, value);
		}

		public bool IsSelected
		{
			get => (bool)GetValue(IsSelectedProperty);
			set => SetValue(IsSelectedProperty, value);
		}

		private void Button_OnMouseEnter(object sender, MouseEventArgs e)
		{
			// A selected button already shows SourceClicked, so hover only previews it on
			// unselected buttons.
			if (!this.IsSelected)
			{
				this.BaseImage.Source = this.SourceClicked;
			}
		}

		private void Button_OnMouseLeave(object sender, MouseEventArgs e)
		{
			// Restores Source on leave unless selected, so a selected button keeps SourceClicked.
			if (!this.IsSelected)
			{
				this.BaseImage.Source = this.Source;
			}
		}
	}
}
