/*
 * Holds the signed-in account's details for display and fills them in once, off the UI thread.
 * AccountInfo sets a new AccountInfoContext as its data context, then a worker thread waits for
 * RESTApi.GetCurrentAccount and hands the values to the dispatcher. Each setter there announces
 * its own name plus any derived property that reads its field. NameAndId and ShowEmail have no
 * fields of their own and are recomputed from the underlying values on every read.
 */
using Fennodex.UI.NativeMethods;
using Fennodex.WPF.Controls;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Fennodex.WPF.Account
{
    public class AccountInfoContext : BaseDataContext
    {
        private string displayName;
        private string email;
        private string deviceId;
        private bool isUserAuthVerified;
        private bool didUserLogInWithSSO;
        private bool isGuest;

        // DisplayName property
        public string DisplayName
        {
            get => displayName; 
            set
            {
                displayName = value;
                OnPropertyChanged("DisplayName");
                // NameAndId is built from this field, so its binding must be told to re-read it;
                // the DeviceId setter does the same.
                OnPropertyChanged("NameAndId");
            }
        }
        // DisplayName property

        // DeviceId property
        public string DeviceId
        {
            get => deviceId;
            set
            {
                deviceId = value;
                OnPropertyChanged("DeviceId");
                OnPropertyChanged("NameAndId");
            }
        }
        // DeviceId property

        public string NameAndId
        {
            get
            {
                // Both parts are required, so a half-filled label is never shown. Example:
                // displayName "Sam" with deviceId "42" gives "Sam | ID 42", while "Sam" with ""
                // gives an empty string.
                if (String.IsNullOrEmpty(displayName) || String.IsNullOrEmpty(deviceId))
                {
                    return String.Empty;
                }

                return $"{displayName} | ID {deviceId}";
            }
        }

        // Email property
        public string Email
        {
            get => email;
            set
            {
                email = value;
                OnPropertyChanged("Email");
                // ShowEmail is derived from Email, so it is re-announced here.
                OnPropertyChanged("ShowEmail");
            }
        }

        public bool ShowEmail
        {
            get => !String.IsNullOrEmpty(Email);
        }
        // Email property

        // IsUserAuthVerified property
        public bool IsUserAuthVerified
        {
            get => isUserAuthVerified;
            set
            {
                isUserAuthVerified = value;
                OnPropertyChanged("IsUserAuthVerified");
            }
        }
        // IsUserAuthVerified property

        // DidUserLogInWithSSO property
        public bool DidUserLogInWithSSO
        {
            get => didUserLogInWithSSO;
            set
            {
                didUserLogInWithSSO = value;
                OnPropertyChanged("DidUserLogInWithSSO");
            }
        }
        // DidUserLogInWithSSO property

        // IsGuest property
        public bool IsGuest
        {
            get => isGuest;
            set
            {
                isGuest = value;
                OnPropertyChanged("IsGuest");
            }
        }
        // IsGuest property
    }

    /// <summary>
    /// Interaction logic for AccountInfo.xaml
    /// </summary>
    public partial class AccountInfo : UserControl
    {
        public AccountInfo()
        {
            InitializeComponent();
            // The context must exist before the worker thread starts, because the dispatched
            // delegate reaches it through InfoContext.
            DataContext = new AccountInfoContext();

            var thread = new System.Threading.Thread(() =>
            {
                // Runs on the worker thread, so .Result blocks this thread rather than the UI
                // thread until the account arrives.
                var account = RESTApi.GetCurrentAccount().Result;

                // The setters raise change notifications that bindings consume, so the assignments
                // are marshalled onto the control's own thread; Invoke waits until they have run.
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new Action(
                        delegate ()
                        {
                            InfoContext.IsGuest = account.IsUserGuest;
                            InfoContext.DidUserLogInWithSSO = account.DidUserLogInWithSSO;
                            InfoContext.IsUserAuthVerified = account.IsUserAuthVerified;
                            InfoContext.DisplayName = account.DisplayName;
                            InfoContext.DeviceId = account.DeviceId;
                            InfoContext.Email = account.Email;
                        }));
            });
            thread.Start();
        }

        public AccountInfoContext InfoContext
        {
            // Returns null if DataContext has been replaced by an object of another type.
            get { return this.DataContext as AccountInfoContext; }
        }
    }
}
