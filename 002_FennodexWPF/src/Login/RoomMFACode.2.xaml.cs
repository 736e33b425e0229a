/*
 * Asks for a two-step verification code before entering a room, verifies it on a BackgroundWorker
 * and joins the room when the server confirms it. A RoomMFACodeContext is the DataContext and
 * holds the room hash, room mode, code and Processing flag. Processing is set when a request
 * starts and cleared on the UI thread once it ends. Without a room hash the context exposes a
 * setup option instead, which asks the server to send activation instructions by email.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Fennodex.UI.NativeMethods;
using Fennodex.WPF.Controls;
using Fennodex.WPF.Dashboard;
using Jitsi.WPFCalls;
using System.ComponentModel;
using System.Windows.Threading;
using static Fennodex.UI.NativeMethods.RESTApi;
using StatusCode = Fennodex.UI.NativeMethods.RESTApi.StatusCode;

namespace Fennodex.WPF.Login
{
    /// <summary>
    /// Interaction logic for RoomMFACode.xaml
    /// </summary>
    public partial class RoomMFACode : UserControl
    {
        /// <summary>
        /// A failed verification whose error text contains this code is reported as an invalid code
        /// rather than a network error.
        /// </summary>
        const string InvalidMFACodeErrorCode = "07141";
        private readonly BackgroundWorker mfaBackgroundWorker;

        public RoomMFACode()
            : this((Room)null, null, RoomModes.Conference)
        {
        }

        public RoomMFACode(string roomHash, RoomModes roomMode)
            : this(null, roomHash, roomMode)
        {
        }

        /// <summary>
        /// Both public constructors funnel here. The parameterless one passes a null hash, which
        /// turns ShowMFASetup on.
        /// </summary>
        private RoomMFACode(Room room, string roomHash, RoomModes roomMode)
        {
            InitializeComponent();
            this.DataContext = new RoomMFACodeContext(roomHash, roomMode);

            mfaBackgroundWorker = new BackgroundWorker();
            mfaBackgroundWorker.DoWork += new DoWorkEventHandler(VerifyMFA_Run);
            mfaBackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(VerifyMFA_Completed);
        }

        public RoomMFACodeContext MFAContext => this.DataContext as RoomMFACodeContext;

        private void Verify_Click(object sender, RoutedEventArgs e)
        {
            if (MFAContext.ValidateCodeMFA())
            {
                // BackgroundWorker throws when started while busy, so a click during a running
                // verification is ignored.
                if (!mfaBackgroundWorker.IsBusy)
                {
                    MFAContext.Processing = true;
                    // The context goes in as the worker argument, so the worker never has to read
                    // DataContext off the UI thread.
                    mfaBackgroundWorker.RunWorkerAsync(MFAContext);
                }
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            CustomCommands.GoToDashboard.Execute(null, Application.Current.MainWindow);
        }

        private void SetupMFA_Click(object sender, RoutedEventArgs e)
        {
            MFAContext.Processing = true;

            // The continuation runs off the UI thread, so the toast and flag updates are
            // marshalled back through the Dispatcher.
            RESTApi.RequestMFAActivation().ContinueWith(task =>
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                {
                    if (task.Result.Status == StatusCode.Success)
                    {
                        MFAContext.Processing = false;
                        ToastPopup.Success("Please check your email for instructions on how to activate 2-step verification", true);
                    }
                    else
                    {
                        ToastPopup.Error("Something went wrong", true);
                        MFAContext.Processing = false;
                    }
                }));
            });
        }

        void VerifyMFA_Run(object _sender, DoWorkEventArgs eventArgs)
        {
            Configuration.ConnectionInfo connection = Configuration.GetConnectionInfo();

            var mfaContext = (eventArgs.Argument as RoomMFACodeContext);

            // Runs on the worker thread and blocks until the request returns; the tracking id
            // comes from the saved connection info.
            RESTApi.VerifyRoomMFAResponse mfaResponse = RESTApi.VerifyRoomMFA(mfaContext.RoomHash, mfaContext.CodeMFA, connection.TrackingID).Result;

            // The room is joined only when the call succeeded and the code was verified. The
            // join's flag is true exactly when the mode is StreamOnly.
            if (mfaResponse.Status == StatusCode.Success && mfaResponse.IsVerified)
            {
                JoinRoom.JoinWithHash(mfaContext.RoomHash, mfaContext.RoomMode == RoomModes.StreamOnly);
            }

            eventArgs.Result = new mfaBackgroundWorkerResult()
            {
                VerifyResponse = mfaResponse
            };
        }

        void VerifyMFA_Completed(object _sender, RunWorkerCompletedEventArgs eventArgs)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
            {
                var verifyResponse = (eventArgs.Result as mfaBackgroundWorkerResult).VerifyResponse;

                // Two results show the invalid-code message: a success that is unverified, and a
                // failure whose error contains the invalid-code constant. Any other failure shows
                // a network error. A verified success shows nothing, because the join already
                // started in the worker.
                if (verifyResponse != null)
                {
                    if (verifyResponse.Status == StatusCode.Success)
                    {
                        if (!verifyResponse.IsVerified)
                        {
                            ToastPopup.Error(LoginResources.TwoFactorCodeInvalid, true);
                        }
                    }
                    else if (verifyResponse.Error.Contains(InvalidMFACodeErrorCode))
                    {
                        ToastPopup.Error(LoginResources.TwoFactorCodeInvalid, true);
                    }
                    else
                    {
                        ToastPopup.Error(LoginResources.NetworkError, true);
                    }
                }

                // Cleared in every case, so Verify can be used again.
                MFAContext.Processing = false;
            }));
        }

        private class mfaBackgroundWorkerResult
        {
            public RESTApi.VerifyRoomMFAResponse VerifyResponse { get; set; }
        }
    }

    public class RoomMFACodeContext : BaseDataContext
    {
        public RoomMFACodeContext(string roomHash, RoomModes roomMode)
        {
            CodeMFAError = String.Empty;
            RoomMode = roomMode;
            RoomHash = roomHash;

            Processing = false;
        }

        private string codeMFA;
        public bool Processing
        {
            get => processing;
            set
            {
                processing = value;
                OnPropertyChanged("Processing");
            }
        }

        private bool processing;
        public string RoomHash { get; set; }

        public RoomModes RoomMode;

        public string CodeMFAError { get; set; }
        public string CodeMFA
        {
            get => codeMFA;
            set
            {
                codeMFA = value;
                OnPropertyChanged("CodeMFA");
            }
        }

        /// <summary>
        /// True only without a room hash, for example after the parameterless constructor.
        /// </summary>
        public bool ShowMFASetup => RoomHash == null;

        /// <summary>
        /// Sets or clears the error text and raises its change notification here, because
        /// CodeMFAError has a plain setter. It then reports whether a code was entered.
        /// </summary>
        public bool ValidateCodeMFA()
        {
            if (!String.IsNullOrEmpty(CodeMFA))
            {
                CodeMFAError = String.Empty;
            }
            else
            {
                CodeMFAError = LoginResources.TwoFactorEmpty;
            }

            OnPropertyChanged("CodeMFAError");

            return !String.IsNullOrEmpty(CodeMFA);
        }
    }
}
