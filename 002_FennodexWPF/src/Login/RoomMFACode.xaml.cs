/*
 * Verifies a room MFA code: the click starts a BackgroundWorker that calls the REST verification
 * with the connection's tracking id and, when no Room was supplied, loads the authenticated room
 * view after success. The completion handler then opens the recordings view, enters the lobby, or
 * shows a toast, and always clears Processing. The context holds the room, optional recordings
 * arguments and hash shared by both steps; a separate button asks the native client to email MFA
 * activation instructions.
 */
using Fennodex.UI.NativeMethods;
using Fennodex.WPF.Dashboard;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;


namespace Fennodex.WPF.Login
{
    /// <summary>
    /// Interaction logic for RoomMFACode.xaml
    /// </summary>
    public partial class RoomMFACode : UserControl
    {
        private const string InvalidMFACodeErrorCode = "07141";
        private readonly BackgroundWorker mfaBackgroundWorker;

        /// <summary>
        /// All public constructors funnel into the private one; those taking a Room or recordings
        /// args read its Hash, so that room must not be null.
        /// </summary>
        public RoomMFACode()
            : this(null, null, null)
        {
        }

        public RoomMFACode(Room room)
            : this(room, null, room.Hash)
        {
        }

        public RoomMFACode(string roomHash)
            : this(null, null, roomHash)
        {
        }

        /// <summary>
        /// Recordings args make a successful verify go back to recordings instead of the lobby.
        /// </summary>
        public RoomMFACode(CustomCommands.GoToRecordingsArgs recordingsArgs)
            : this(recordingsArgs.Room, recordingsArgs, recordingsArgs.Room.Hash)
        {
        }

        private RoomMFACode(Room room, CustomCommands.GoToRecordingsArgs recordingsArgs, string roomHash)
        {
            InitializeComponent();
            DataContext = new RoomMFACodeContext(room, recordingsArgs, roomHash);
            // One worker per control, wired once here; the IsBusy check in Verify_Click keeps a
            // second verification from starting while one runs.
            mfaBackgroundWorker = new BackgroundWorker();
            mfaBackgroundWorker.DoWork += VerifyMFA_Run;
            mfaBackgroundWorker.RunWorkerCompleted += VerifyMFA_Completed;
        }

        public RoomMFACodeContext MFAContext => DataContext as RoomMFACodeContext;

        private void Verify_Click(object sender, RoutedEventArgs e)
        {
            // The code is validated before the busy check, and Processing is set on the UI thread
            // before work begins.
            if (MFAContext.ValidateCodeMFA() && !mfaBackgroundWorker.IsBusy)
            {
                MFAContext.Processing = true;
                mfaBackgroundWorker.RunWorkerAsync(MFAContext);
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            CustomCommands.GoToDashboard.Execute(null, Application.Current.MainWindow);
        }

        private void SetupMFA_Click(object sender, RoutedEventArgs e)
        {
            MFAContext.Processing = true;
            // The activation email is sent from a pool thread; the continuation posts back to this
            // control's Dispatcher because the toast and Processing must change on the UI thread.
            System.Threading.Tasks.Task<bool>.Factory.StartNew(() =>
            {
                bool success = GraphQL.GraphQLClient_SendTwoFactorActivationEmail();
                return success;
            }).ContinueWith(task =>
            {
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                {
                    if (task.Result)
                    {
                        MFAContext.Processing = false;
                        Controls.ToastPopup.Success("Please check your email for instructions on how to activate 2-step verification", true, 3);
                    }
                    else
                    {
                        Controls.ToastPopup.Error("Something went wrong", true, 3);
                        MFAContext.Processing = false;
                    }
                }));
            });
        }

        private void VerifyMFA_Run(object _sender, DoWorkEventArgs eventArgs)
        {
            // Runs on the worker thread, so blocking on .Result here does not freeze the UI.
            var connectionInfo = Configuration.GetConnectionInfo();

            var mfaContext = eventArgs.Argument as RoomMFACodeContext;
            var verifyResponse = RESTApi.VerifyRoomMFA(mfaContext.RoomHash, mfaContext.CodeMFA,
                connectionInfo.TrackingID).Result;

            Room queriedRoom = null;
            // A room is looked up only when the caller gave none and the code verified; a zero
            // pointer leaves QueriedRoom null.
            if (mfaContext.Room == null && verifyResponse.Status == RESTApi.StatusCode.Success && verifyResponse.IsVerified)
            {
                IntPtr roomViewPtr = GraphQL.GraphQLClient_AuthenticatedRoomView(mfaContext.RoomHash);
                if (roomViewPtr != IntPtr.Zero)
                {
                    queriedRoom = Room.RoomFromPtr(roomViewPtr);
                }
            }

            // Both values travel to VerifyMFA_Completed through one result object, since Result
            // holds a single value.
            eventArgs.Result = new mfaBackgroundWorkerResult { VerifyResponse = verifyResponse, QueriedRoom = queriedRoom };
        }

        private void VerifyMFA_Completed(object _sender, RunWorkerCompletedEventArgs eventArgs)
        {
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
            {
                var result = eventArgs.Result as mfaBackgroundWorkerResult;
                var verifyResponse = result.VerifyResponse;

                // A room supplied at construction is never overwritten by the queried one.
                if (MFAContext.Room == null && result.QueriedRoom != null)
                {
                    MFAContext.Room = result.QueriedRoom;
                }

                if (verifyResponse != null)
                {
                    if (verifyResponse.Status == RESTApi.StatusCode.Success)
                    {
                        if (verifyResponse.IsVerified)
                        {
                            // Recordings take precedence over the lobby; either path sets
                            // UserVerifiedRoomMFA on the room before navigating.
                            if (MFAContext.RecordingsArgs != null)
                            {
                                MFAContext.RecordingsArgs.Room.UserVerifiedRoomMFA = true;
                                CustomCommands.GoToRecordings.Execute(MFAContext.RecordingsArgs, Application.Current.MainWindow);
                            }
                            else if (MFAContext.Room != null)
                            {
                                var room = MFAContext.Room;
                                room.UserVerifiedRoomMFA = true;
                                CustomCommands.TryExecute(CustomCommands.EnterLobby, room, null);
                            }
                            else
                            {
                                // Verified but with no room to enter, for example when the view
                                // lookup returned zero, is reported as a network error.
                                Controls.ToastPopup.Error(LoginResources.NetworkError, true, 3);
                            }
                        }
                        else
                        {
                            Controls.ToastPopup.Error(LoginResources.TwoFactorCodeInvalid, true, 3);
                        }
                    }
                    else if (verifyResponse.Error.Contains(InvalidMFACodeErrorCode))
                    {
                        // Reached when the status failed and the Error text contains
                        // InvalidMFACodeErrorCode: shown as a wrong code, while any other failure
                        // shows the network error.
                        Controls.ToastPopup.Error(LoginResources.TwoFactorCodeInvalid, true, 3);
                    }
                    else
                    {
                        Controls.ToastPopup.Error(LoginResources.NetworkError, true, 3);
                    }
                }

                // Processing is cleared on every path, including a null verifyResponse that shows
                // no toast.
                MFAContext.Processing = false;
            }));
        }

        /// <summary>
        /// Carries the worker's two results to the completion handler.
        /// </summary>
        private class mfaBackgroundWorkerResult
        {
            public RESTApi.VerifyRoomMFAResponse VerifyResponse { get; set; }
            public Room QueriedRoom { get; set; }
        }
    }
}
