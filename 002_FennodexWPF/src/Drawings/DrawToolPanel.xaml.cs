/*
 * Code-behind for the drawing toolbar, which owns a DrawToolContext as its DataContext and turns
 * UI events into changes on it. The tool expanders behave as an accordion: opening one closes the
 * others and sets the active shape, and the Shapes section restores the last shape picked with its
 * buttons. Colour and font buttons open pickers that write back to the context and keep the button
 * highlighted while open. Undo, redo, clear and close go directly to native LiveRoomInterface
 * calls. Every handler casts DataContext to DrawToolContext, so replacing it with another type
 * would make those casts yield null.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Fennodex.UI;
using NativeMethods = Fennodex.UI.NativeMethods;
using Fennodex.WPF.Controls;

namespace Fennodex.WPF.Drawings
{
    public partial class DrawToolPanel : UserControl
    {
        public DrawToolPanel()
        {
            InitializeComponent();
            // Set after InitializeComponent and never replaced here; every handler below relies on
            // this instance.
            DataContext = new DrawToolContext();
        }

        /// <summary>
        /// Lets the owner push undo/redo availability in, since this panel only issues the native
        /// undo/redo calls and does not track history itself.
        /// </summary>
        public void UpdateCanUndoRedo(bool canUndo, bool canRedo)
        {
            var drawToolContext = DataContext as DrawToolContext;
            drawToolContext.CanUndo = canUndo;
            drawToolContext.CanRedo = canRedo;
        }

        #region Brush

        /// <summary>
        /// Collapsing the other expanders raises their Collapsed event, not Expanded, so these
        /// assignments do not re-enter this handler.
        /// </summary>
        private void Expander_Expanded(object sender, EventArgs e)
        {
            var expander = sender as Expander;
            var drawToolContext = DataContext as DrawToolContext;
            if (expander == this.PencilExpander) // starting Brush
            {
                // The pencil maps to LinePath; passing no button to ResetShapeButtons clears every
                // shape highlight.
                drawToolContext.SelectedShape = NativeMethods.LiveRoomInterface.ShapeType.LinePath;

                this.ShapesExpander.IsExpanded = false;
                this.TextExpander.IsExpanded = false;
                this.EraserExpander.IsExpanded = false;

                ResetShapeButtons();
            }
            else if (expander == this.ShapesExpander) // starting Shape
            {
                // The Shapes section makes the remembered shape active again, and the switch
                // highlights its button.
                drawToolContext.SelectedShape = drawToolContext.ComplexSelectedShape;

                this.TextExpander.IsExpanded = false;
                this.EraserExpander.IsExpanded = false;
                this.PencilExpander.IsExpanded = false;

                switch (drawToolContext.ComplexSelectedShape)
                {
                    case NativeMethods.LiveRoomInterface.ShapeType.Line:
                        ResetShapeButtons(LineShapeButton);
                        break;
                    case NativeMethods.LiveRoomInterface.ShapeType.Arrow:
                        ResetShapeButtons(ArrowShapeButton);
                        break;
                    case NativeMethods.LiveRoomInterface.ShapeType.Dash:
                        ResetShapeButtons(DashShapeButton);
                        break;
                    case NativeMethods.LiveRoomInterface.ShapeType.Circle:
                        ResetShapeButtons(CircleShapeButton);
                        break;
                    case NativeMethods.LiveRoomInterface.ShapeType.Square:
                        ResetShapeButtons(SquareShapeButton);
                        break;
                    // Any value other than the five shapes, such as the one left before a shape
                    // button was clicked, falls back to Square for both the remembered shape and
                    // the highlight.
                    default:
                        drawToolContext.ComplexSelectedShape = NativeMethods.LiveRoomInterface.ShapeType.Square;
                        ResetShapeButtons(SquareShapeButton);
                        break;
                }
            }
            else if (expander == this.TextExpander)
            {
                drawToolContext.SelectedShape = NativeMethods.LiveRoomInterface.ShapeType.Text;

                this.ShapesExpander.IsExpanded = false;
                this.EraserExpander.IsExpanded = false;
                this.PencilExpander.IsExpanded = false;

                ResetShapeButtons();
            }
            else if (expander == this.EraserExpander)
            {
                // The eraser is treated as a shape type, ErasedLinePath, not as a separate mode.
                drawToolContext.SelectedShape = NativeMethods.LiveRoomInterface.ShapeType.ErasedLinePath;

                this.ShapesExpander.IsExpanded = false;
                this.TextExpander.IsExpanded = false;
                this.PencilExpander.IsExpanded = false;

                ResetShapeButtons();
            }
        }

        #endregion

        #region shapes tool

        /// <summary>
        /// Each button is selected only if it is the one passed in. Example: passing
        /// ArrowShapeButton leaves only Arrow selected; passing null clears all five.
        /// </summary>
        private void ResetShapeButtons(DrawToolButton clicked = null)
        {
            this.LineShapeButton.Selected = clicked == this.LineShapeButton;
            this.ArrowShapeButton.Selected = clicked == this.ArrowShapeButton;
            this.DashShapeButton.Selected = clicked == this.DashShapeButton;
            this.CircleShapeButton.Selected = clicked == this.CircleShapeButton;
            this.SquareShapeButton.Selected = clicked == this.SquareShapeButton;
        }

        /// <summary>
        /// Only the remembered shape changes here; SelectedShape is taken from it when the Shapes
        /// expander opens.
        /// </summary>
        private void DrawToolButton_ClickShape(object sender, RoutedEventArgs e)
        {
            var drawToolButton = sender as DrawToolButton;
            var drawToolContext = DataContext as DrawToolContext;
            ResetShapeButtons(drawToolButton);
            if (drawToolButton == this.LineShapeButton)
            {
                drawToolContext.ComplexSelectedShape = NativeMethods.LiveRoomInterface.ShapeType.Line;
            }
            else if (drawToolButton == this.ArrowShapeButton)
            {
                drawToolContext.ComplexSelectedShape = NativeMethods.LiveRoomInterface.ShapeType.Arrow;
            }
            else if (drawToolButton == this.DashShapeButton)
            {
                drawToolContext.ComplexSelectedShape = NativeMethods.LiveRoomInterface.ShapeType.Dash;
            }
            else if (drawToolButton == this.CircleShapeButton)
            {
                drawToolContext.ComplexSelectedShape = NativeMethods.LiveRoomInterface.ShapeType.Circle;
            }
            else if (drawToolButton == this.SquareShapeButton)
            {
                drawToolContext.ComplexSelectedShape = NativeMethods.LiveRoomInterface.ShapeType.Square;
            }
        }

        #endregion

        #region Bottom buttons

        private void UndoButton_Click(object sender, RoutedEventArgs e)
        {
            NativeMethods.LiveRoomInterface.LiveRoom_UndoCurrentCanvas();
        }

        private void RedoButton_Click(object sender, RoutedEventArgs e)
        {
            NativeMethods.LiveRoomInterface.LiveRoom_RedoCurrentCanvas();
        }

        /// <summary>
        /// The flag stops a second confirmation from being opened while one is still showing. It is
        /// set once the popup exists and is cleared in both Confirmed and Canceled, so either
        /// answer re-enables the button.
        /// </summary>
        private void ClearAllButton_Click(object sender, RoutedEventArgs e)
        {
            if (clearAllIsOpen)
            {
                return; // Already opened a popup somewhere, already handled, we don't need that race condition
            }
            
            var confirmation = Confirmation.ShowPopup("Delete all drawings? They'll be permanently deleted.");

            clearAllIsOpen = true;
            
            confirmation.Confirmed += (_s, _e) =>
            {
                // The canvas is cleared only after confirmation, and the flag is reset afterwards.
                NativeMethods.LiveRoomInterface.LiveRoom_ClearCurrentCanvas();
                clearAllIsOpen = false;
            };

            confirmation.Canceled += (_s, _e) =>
            {
                clearAllIsOpen = false;
            };
        }

        private bool clearAllIsOpen = false;

        #endregion

        #region Closing room drawtools

        /// <summary>
        /// This panel always raises the event with false.
        /// </summary>
        public delegate void CloseRequestedHandler(bool open);
        public event CloseRequestedHandler CloseRequested;

        /// <summary>
        /// Both the native untoggle and the event fire only when something is subscribed; with no
        /// subscriber a mouse-up does nothing.
        /// </summary>
        private void CloseButton_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (CloseRequested != null)
            {
                NativeMethods.LiveRoomInterface.LiveRoom_VideoRoomUntoggleDrawToolButton();
                CloseRequested(false);
            }
        }

        #endregion

        #region Color Picker

        /// <summary>
        /// The two-way binding through BytesToColorConverter lets the picker read and write
        /// PrimaryColor on the context directly. The button stays Selected until the popup's Closed
        /// event.
        /// </summary>
        private void PrimaryColorButton_Click(object sender, RoutedEventArgs e)
        {
            var drawToolContext = DataContext as DrawToolContext;
            var binding = new Binding("PrimaryColor");
            binding.Source = drawToolContext;
            binding.Mode = BindingMode.TwoWay;
            binding.Converter = new BytesToColorConverter();
            
            var button = sender as DrawToolColorButton;
            button.Selected = true;

            var popup = DrawToolColorPicker.Pick(button, binding);
            popup.Closed += (_s, _e) => button.Selected = false;
        }

        /// <summary>
        /// Same flow as the primary colour, bound to SecondaryColor instead.
        /// </summary>
        private void SecondaryColorButton_Click(object sender, RoutedEventArgs e)
        {
            var drawToolContext = DataContext as DrawToolContext;
            var binding = new Binding("SecondaryColor");
            binding.Source = drawToolContext;
            binding.Mode = BindingMode.TwoWay;
            binding.Converter = new BytesToColorConverter();

            var button = sender as DrawToolColorButton;
            button.Selected = true;

            var popup = DrawToolColorPicker.Pick(button, binding);
            popup.Closed += (_s, _e) => button.Selected = false;
        }

        #endregion

        #region Text

        /// <summary>
        /// A null or empty result is ignored, so the current font is kept. The Closed handler
        /// clears FontFamilyButton itself rather than the sender.
        /// </summary>
        private void FontFamilyButton_Click(object sender, RoutedEventArgs e)
        {
            var onFontSelected = new DrawToolFontPicker.OnFontSelected(result =>
            {
                if (!string.IsNullOrEmpty(result))
                {
                    var drawToolContext = DataContext as DrawToolContext;
                    drawToolContext.FontFamilyName = result;
                }
            });

            var button = sender as DrawToolButton;
            button.Selected = true;

            var popup = DrawToolFontPicker.Pick(onFontSelected, button);
            popup.Closed += (_s, _e) => this.FontFamilyButton.Selected = false;
        }

        /// <summary>
        /// Unlike the font family, the size result is applied without any check.
        /// </summary>
        private void FontSizeButton_Click(object sender, RoutedEventArgs e)
        {
            var onFontSizeSelected = new DrawToolFontSizePicker.OnFontSizeSelected(result =>
            {
                var drawToolContext = DataContext as DrawToolContext;
                drawToolContext.FontSize = result;
            });

            var button = sender as DrawToolButton;
            button.Selected = true;

            var popup = DrawToolFontSizePicker.Pick(onFontSizeSelected, button);
            popup.Closed += (_s, _e) => this.FontSizeButton.Selected = false;
        }

        #endregion
    }
}
