/*
 * Hosts a native SDL recording player inside a WPF control for one room, showing it only after the
 * room's MFA state has been checked. If the room is not yet MFA-verified, the constructor requests
 * room authorization, and the reply may send the user to MFA code entry or MFA setup instead. The
 * native view is created lazily, the first time the shared data context reports a selected
 * recording. From then until unload, every WPF render frame drives native input handling and
 * drawing. Mouse and keyboard input is forwarded to the native side, and native callbacks set the
 * sidebar and fullscreen state back on the UI thread.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Fennodex.UI;
using NativeMethods = Fennodex.UI.NativeMethods;

namespace Fennodex.WPF.Recordings
{
    /// <summary>
    /// Interaction logic for Recordings.xaml
    /// </summary>
    public partial class Recordings : UserControl
    {
        private readonly Dashboard.Room room;
        /// <summary>
        /// Margin of the host element, saved when entering fullscreen and put back on leaving it;
        /// if leaving runs first, it restores the default all-zero margin.
        /// </summary>
        Thickness thickness;

        /// <summary>
        /// The callback delegates are held in fields so the garbage collector cannot reclaim them
        /// while native code, which receives them in Initialize, may still call them.
        /// </summary>
        private NativeMethods.LiveRoomInterface.SdlToggleCallback sidebarCallback;
        private NativeMethods.LiveRoomInterface.SdlToggleCallback fullscreenCallback;
        
        private Controls.ControlHost host;
        /// <summary>
        /// Guards Initialize so the native view and its host window are created at most once per
        /// control.
        /// </summary>
        private bool initialized = false;
        /// <summary>
        /// Ensures RenderRecording is attached to CompositionTarget.Rendering only once, however
        /// often SelectedRecording changes.
        /// </summary>
        private Boolean subscribedToRenderingEvent = false;

        /// <summary>
        /// The starting session id and time are stored on the data context, where RecordingsPanel
        /// reads them to auto-select that session and seek into it; an empty id matches no session.
        /// </summary>
        public Recordings(Dashboard.Room room, string startingSessionId = "", int startingSessionTime = 0)
        {
            InitializeComponent();

            this.room = room;

            var context = new RecordingsDataContext(room.Id);
            context.PropertyChanged += Context_PropertyChanged;
            DataContext = context;

            context.StartingSessionId = startingSessionId;
            context.StartingSessionTime = startingSessionTime;

            sidebarCallback = new NativeMethods.LiveRoomInterface.SdlToggleCallback(this.ToggleSidebarCallback);
            fullscreenCallback = new NativeMethods.LiveRoomInterface.SdlToggleCallback(this.ToggleFullscreenCallback);

            // When MFA is unverified, the spinner stays up until the authorization task finishes;
            // the continuation may run off the UI thread, so OnAuthRequestDone marshals its work
            // through the Dispatcher.
            if (!room.UserVerifiedRoomMFA)
            {
                var t = NativeMethods.RESTApi.GetRoomAuthorization(room.Id);
                t.ContinueWith(OnAuthRequestDone);
            } else
            {
                SpinnerAnimation.Visibility= Visibility.Hidden ;
                RecordingsContainer.Visibility= Visibility.Visible;
            }
        }

        /// <summary>
        /// Measures the host element in device pixels, creates a ControlHost of that size and hands
        /// its window handle and the toggle callbacks to the native recording view. The DPI scale
        /// is passed afterwards. It is called on the first selected recording, after layout has
        /// given the element a size.
        /// </summary>
        private void Initialize()
        {
            if (!initialized)
            {
                var size = Fennodex.UI.App.GetElementPixelSize(ControlHostElement);

                host = new Controls.ControlHost(size.Width, size.Height);
                ControlHostElement.Child = host;

                var callbacks = new NativeMethods.LiveRoomInterface.RecordingsCallbacks()
                {
                    sidebar = sidebarCallback,
                    fullscreen = fullscreenCallback
                };
                NativeMethods.SDL.SDLinterface_RecordingViewInit(host.Handle, (int)size.Width, (int)size.Height, callbacks);

                var window = Application.Current.MainWindow as MainWindow;
                if (window != null)
                {
                    // Passes the horizontal DPI scale so native drawing matches WPF scaling, for
                    // example 1.5 on a 144 DPI display.
                    NativeMethods.SDL.SDLinterface_UpdateWindowScale(NativeMethods.SDL.EventTarget.LiveRoomView, (float)window.DpiScale.DpiScaleX);
                }

                initialized = true;
            }

        }

        /// <summary>
        /// Hides the spinner whatever the outcome. On success, the user is redirected only if the
        /// room is MFA-protected, the sign-in was not through organisation SSO and the room is not
        /// already verified. The target is code entry when the account's auth is verified and MFA
        /// setup otherwise, carrying the room and the starting session and time. Any non-success
        /// status shows an error toast.
        /// </summary>
        private void OnAuthRequestDone(Task<NativeMethods.RESTApi.RoomAuthorizationResponse> roomAuthTask)
        {
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
                SpinnerAnimation.Visibility = Visibility.Hidden;
                RecordingsContainer.Visibility = Visibility.Visible;
                
                var response = roomAuthTask.Result;
                
                if(response.Status == NativeMethods.RESTApi.StatusCode.Success)
                {
                    RecordingsDataContext context = DataContext as RecordingsDataContext;

                    if (response.IsMFAProtected && !response.DidUserSignInWithOrgSSO && !room.UserVerifiedRoomMFA)
                    {
                        CustomCommands.GoToRecordingsArgs args = new CustomCommands.GoToRecordingsArgs(room, context.StartingSessionId, context.StartingSessionTime);
                        var mainWindow = Application.Current.MainWindow;

                        if (response.IsAccountAuthVerified)
                        {
                            CustomCommands.TryExecute(CustomCommands.GoToRoomMFACode, args, mainWindow);
                        } else
                        {
                            CustomCommands.TryExecute(CustomCommands.GoToSetupMFA, args, mainWindow);
                        }
                    }
                } else
                {
                    Controls.ToastPopup.Error("Something went wrong!", true, 3d);
                }
                
            }));
        }

        /// <summary>
        /// Matches the property name case-insensitively. A true SelectedRecording triggers native
        /// setup and starts per-frame rendering once; later changes, including back to false, leave
        /// rendering attached.
        /// </summary>
        private void Context_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName?.ToLower() == "selectedrecording")
            {
                var context = sender as RecordingsDataContext;
                if (context.SelectedRecording && !subscribedToRenderingEvent)
                {
                    Initialize();

                    subscribedToRenderingEvent = true;
                    CompositionTarget.Rendering += RenderRecording;
                }
            }
        }

        private void Recordings_Unloaded(object sender, RoutedEventArgs e)
        {
            try {
                // Rendering is detached before the native room quits, so no frame callback reaches
                // the view after shutdown; failures during teardown are logged instead of escaping
                // the Unloaded event.
                CompositionTarget.Rendering -= RenderRecording;
                NativeMethods.SDL.SDLinterface_VideoRoomQuit();

                var context = DataContext as RecordingsDataContext;
                context.PropertyChanged -= Context_PropertyChanged;
            } catch(Exception ex)
            {
                NativeMethods.Logger.Error("Error while closing SDL recording: " + ex.ToString());
            }
        }

        /// <summary>
        /// Runs once per WPF composition frame, letting the native side poll its queued input and
        /// draw. Exceptions are logged per frame rather than thrown out of the rendering event.
        /// </summary>
        protected void RenderRecording(object sender, EventArgs e)
        {
            try {
                NativeMethods.SDL.SDL_WPFVideoRoomCheckInputAndRender();
            } catch(Exception ex)
            {
                NativeMethods.Logger.Error("Error while rendering Recordings View: " + ex.ToString());
            }

        }

        private void Recordings_MouseMove(object sender, MouseEventArgs e)
        {
            Point p = Mouse.GetPosition(ControlHostElement);
            double width = ControlHostElement.ActualWidth;
            double height = ControlHostElement.ActualHeight;

            // Sends the pointer as fractions of the host size: a point at (300, 150) in a 600×300
            // element is sent as (0.5, 0.5).
            NativeMethods.SDL.SDLinterface_PushMouseMoveEvent(NativeMethods.SDL.EventTarget.LiveRoomView, (float)(p.X / width), (float)(p.Y / height));
        }

        private void Recordings_MouseDown(object sender, MouseButtonEventArgs e)
        {
            //This is needed for keyboard events, since they're begin sent to SDL, they can't reach down
            //to WPF UI.  By taking focus, this prevents keyboard (and possibly other) events from dropping
            //somewhere in the UI
            ControlHostElement.Focus();
            Keyboard.Focus(ControlHostElement);

            // Only the down and up transitions are forwarded; the button identity is not passed.
            NativeMethods.SDL.SDLinterface_PushMouseButtonDownEvent(NativeMethods.SDL.EventTarget.LiveRoomView);
        }

        private void Recordings_MouseUp(object sender, MouseButtonEventArgs e)
        {
            NativeMethods.SDL.SDLinterface_PushMouseButtonUpEvent(NativeMethods.SDL.EventTarget.LiveRoomView);
        }

        private void Recordings_KeyDown(object sender, KeyEventArgs e)
        {
            // Sends the WPF Key enum name, such as "A" or "Space", copied into unmanaged ANSI
            // memory for the native call.
            string key = e.Key.ToString();

            NativeMethods.SDL.SDLinterface_PushKeyDownEvent(NativeMethods.SDL.EventTarget.LiveRoomView, Marshal.StringToHGlobalAnsi(key));
        }

        private void Recordings_KeyUp(object sender, KeyEventArgs e)
        {
            string key = e.Key.ToString();

            NativeMethods.SDL.SDLinterface_PushKeyUpEvent(NativeMethods.SDL.EventTarget.LiveRoomView, Marshal.StringToHGlobalAnsi(key));
        }

        /// <summary>
        /// Invoked by native code. Dispatcher.Invoke blocks the calling thread until the sidebar
        /// flag has been set on the UI thread.
        /// </summary>
        private void ToggleSidebarCallback(bool on)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                RecordingsDataContext context = DataContext as RecordingsDataContext;

                if (context != null)
                {
                    context.SidebarOpen = on;
                }
            }));
        }

        /// <summary>
        /// Both branches queue their work with BeginInvoke, so the native caller is not blocked.
        /// Entering saves the current margin before zeroing it, and leaving restores that saved
        /// margin after switching fullscreen off.
        /// </summary>
        private void ToggleFullscreenCallback(bool fs)
        {
            if (fs)
            {
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                {
                    thickness = ControlHostElement.Margin;

                    NativeMethods.Logger.Debug("Go fullscreen");

                    Fennodex.WPF.CustomCommands.ToggleFullscreen.Execute("on", null);
                    ControlHostElement.Margin = new Thickness(0, 0, 0, 0);
                }));
            }
            else
            {
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                {
                    NativeMethods.Logger.Debug("Go away from fullscreen");

                    CustomCommands.ToggleFullscreen.Execute("off", null);

                    ControlHostElement.Margin = thickness;
                }));
            }

        }
    }
}
