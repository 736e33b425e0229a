using Fennodex.UI.NativeMethods;
using Fennodex.WPF;
using System;
using System.Windows;
using System.Windows.Media;

namespace Fennodex.UI
{
    /// <summary>
    /// The client's Application. The first instance initialises the native core and listens for the
    /// arguments of later launches; a later instance hands its arguments to the first and shuts down.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Kept for the app's life: it holds the single-instance mutex.
        /// </summary>
        private RunningInstanceHandler instanceHandler;
        private string tempHostServer;

        /// <summary>
        /// Raised on the UI thread with the arguments of a later launch.
        /// </summary>
        public event EventHandler<ArgumentsReceivedEventArgs> ArgumentsReceived;

        /// <summary>
        /// A host used instead of the stored HostServer until deleted; not persisted. Setting or
        /// deleting it connects the native clients to the host now in force.
        /// </summary>
        public string TempHostServer
        {
            get { return tempHostServer; }
            set
            {
                tempHostServer = value;
                GraphQL.GraphQLClient_End();
                RESTApi.Quit();
                InitNativeClients(Configuration.GetConnectionInfo());
            }
        }

        public void DeleteTempHostServer()
        {
            TempHostServer = null;
        }

        /// <summary>
        /// The element's size in device pixels; 0 x 0 while it is not shown.
        /// </summary>
        public static Size GetElementPixelSize(FrameworkElement element)
        {
            PresentationSource source = PresentationSource.FromVisual(element);
            if (source == null)
            {
                return new Size(0, 0);
            }
            Matrix toDevice = source.CompositionTarget.TransformToDevice;
            return (Size)toDevice.Transform(new Vector(element.ActualWidth, element.ActualHeight));
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            // The version file, the test sound and the updater are read by relative paths; a link can
            // start the client from another folder, so the working folder is the exe's own.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            instanceHandler = new RunningInstanceHandler(new ArgumentOptions(e.Args).ForceNewInstance);
            if (!instanceHandler.IsFirstInstance)
            {
                instanceHandler.PassArgumentsToFirstInstance(e.Args);
                StartupUri = null;
                Shutdown();
                return;
            }

            instanceHandler.ArgumentsReceived += (sender, args) =>
                Dispatcher.BeginInvoke(new Action(() => ArgumentsReceived?.Invoke(this, args)));
            instanceHandler.ListenForArgumentsFromSuccessiveInstances();

            Configuration.ConnectionInfo connectionInfo = Configuration.GetConnectionInfo();
            InitNativeClients(connectionInfo);
            CSD.Diagnostics_Init(connectionInfo.HostName);
            CSD.Diagnostics_AppLaunched();

            base.OnStartup(e);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            if (instanceHandler.IsFirstInstance)
            {
                CSD.Diagnostics_AppClosed();
                CSD.Diagnostics_Quit();
                RESTApi.Quit();
                GraphQL.GraphQLClient_End();
            }
            base.OnExit(e);
        }

        private void InitNativeClients(Configuration.ConnectionInfo connectionInfo)
        {
            GraphQL.GraphQLClient_Init(connectionInfo.HostName, connectionInfo.HostPort);
            RESTApi.Init(connectionInfo.HostName, connectionInfo.HostPort);
        }
    }
}
