using System.Runtime.InteropServices;

namespace Fennodex.UI.NativeMethods
{
    /// <summary>
    /// Connection-level events of the backend client. No DLL is named for these in the
    /// repository; they are bound to Fennodex.RESTfulAPI.dll. The GraphQL client registers its
    /// own credentials-expired callback (GraphQLClient_SetCredentialsExpiredCallback), while the
    /// v1 RESTApi.Event has no such event, so this registration is taken to cover the REST client.
    /// </summary>
    public static class Connections
    {
        public delegate void CredentialsExpiredCallback();

        /// <summary>
        /// Native code keeps the callback, so the caller must hold a reference to it for as long
        /// as it stays registered.
        /// </summary>
        [DllImport("Fennodex.RESTfulAPI.dll")]
        public static extern void Connections_SetCredentialsExpiredCallback(CredentialsExpiredCallback callback);
    }
}
