/*
 * Opens web pages outside the application. LaunchUrl hands an http(s) address to the shell's
 * default handler. LaunchHelp opens a support chat in a small Chrome app window, prefilled with
 * the signed-in user's name and email, the current room and the client version. Both take the
 * server host from Configuration.GetConnectionInfo when they build addresses.
 */
using Fennodex.UI.NativeMethods;
using static Fennodex.UI.NativeMethods.Configuration;
using Fennodex.WPF.LiveRoom;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Web;

namespace Fennodex.WPF
{
    public static class BrowserLauncher
    {
        private static readonly string CHAT_SUPPORT_URL_KEY = "ChatSupportURL";

        public static void LaunchUrl(string target)
        {
            string actualTarget;
            Process newProcess;

            if (Uri.IsWellFormedUriString(target, UriKind.Absolute))
            {
                Uri absoluteUri = new Uri(target, UriKind.Absolute);
                if (absoluteUri.Scheme != Uri.UriSchemeHttp && absoluteUri.Scheme != Uri.UriSchemeHttps)
                {
                    Logger.Error("Unsupported URL scheme.");
                    return;
                }

                actualTarget = target;
            }
            else if (Uri.IsWellFormedUriString(target, UriKind.Relative))
            {
                ConnectionInfo info = Configuration.GetConnectionInfo();
                actualTarget = $"https://{info.HostName}/{target.TrimStart('/')}";
            }
            else
            {
                Logger.Error("Malformatted URL.");
                return;
            }

            newProcess = new Process();
            // UseShellExecute makes the OS open the URL with its registered handler instead of
            // treating it as the path of an executable.
            newProcess.StartInfo.UseShellExecute = true;
            newProcess.StartInfo.FileName = actualTarget;
            newProcess.Start();
        }

        public static void LaunchHelp(LiveroomContext context)
        {
            Microsoft.Win32.RegistryKey key;
            string appPath;
            string displayName = string.Empty;
            string email = string.Empty;

            // Chrome's install folder comes from its App Paths registry entry. A missing key or
            // Path value leaves appPath null, and a message is shown instead.
            key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\chrome.exe");
            appPath = key?.GetValue("Path") as string;

            if (appPath == null)
            {
                System.Windows.MessageBox.Show($"Help launches in a Chrome browser window; Chrome appears not to be installed on your system.  For assistance, please navigate to http://www.livechat-host.example/live-chat.");
                return;
            }

            // If either native lookup throws, the error is logged and no window opens. An empty
            // email is sent as None.
            try
            {
                displayName = GraphQL.CStringToStringUni(GraphQL.GraphQLClient_GetDisplayName(), true);
                email = GraphQL.CStringToStringUni(GraphQL.GraphQLClient_GetEmail(), true);
                if (email.Equals(string.Empty)) email = "None";
            }
            catch (Exception e)
            {
                Logger.Error(e.ToString());
                return;
            }

            // The path is relative, so the version file is read from the process's current
            // directory.
            var currentClientVersion = File.ReadAllText(@"desktop-current-version.txt");

            var connectionInfo = Configuration.GetConnectionInfo();

            var chatUrl = Configuration.GetPropertyString(CHAT_SUPPORT_URL_KEY, "");
            if (string.IsNullOrEmpty(chatUrl))
            {
                // provide a default value
                chatUrl = "https://www.livechat-host.example/live-chat";
            }

            UriBuilder builder = new UriBuilder(chatUrl);
            // context.Room must be non-null, because its name and hash go into the query.
            builder.Query = $"display_name={displayName}&email={email}&room_name={context.Room.Name}&room_url=https://{connectionInfo.HostName}/rooms/{context.Room.Hash}&client=Desktop client {currentClientVersion} | {Environment.OSVersion}";

            // Chrome's --app mode opens a bare window at a data: page. Its script moves the window
            // to 400,200, sizes it to 400x610 and then navigates to the chat address.
            // JavaScriptStringEncode lets the address sit inside the single-quoted script string.
            Process.Start(
                $@"{appPath}\chrome.exe",
                $"--app=\"data:text/html,<html><body><script>window.moveTo(400,200);window.resizeTo(400,610);window.location='" + HttpUtility.JavaScriptStringEncode(builder.ToString()) + "';</script></body></html>\"");
        }
    }
}
