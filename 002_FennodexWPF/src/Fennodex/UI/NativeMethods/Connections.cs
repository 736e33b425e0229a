using System.Runtime.InteropServices;

namespace Fennodex.UI.NativeMethods
{
    /// <summary>
    /// Connection-level events of the REST client in Fennodex.RESTfulAPI.dll. The GraphQL client
    /// registers its own credentials-expired callback (GraphQLClient_SetCredentialsExpiredCallback).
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
