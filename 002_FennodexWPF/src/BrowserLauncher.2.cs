/*
 * Opens web pages for the user. LaunchUrl hands a URL to the shell, resolving relative paths
 * against the configured host. LaunchHelp opens the live-chat support page in a small Chrome app
 * window, prefilled with the user's name, email, room and client version.
 */
using Fennodex.UI.NativeMethods;
using Fennodex.WPF.LiveRoom;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Web;

namespace Fennodex.WPF
{
    public static class BrowserLauncher
    {
        private static readonly string CHAT_SUPPORT_URL_KEY = "ChatSupportURL";
        public static void LaunchUrl(string target)
        {
            string url;

            if (Uri.IsWellFormedUriString(target, UriKind.Absolute))
                url = target;
            else if (Uri.IsWellFormedUriString(target, UriKind.Relative))
            {
                var info = Configuration.GetConnectionInfo();
                url = "https://" + info.HostName + "/" + target.TrimStart('/');
            }
            else
            {
                Logger.Error("Malformatted URL.");
                return;
            }

            var process = new Process();
            // Shell execute lets Windows open the URL with the default handler for its scheme.
            process.StartInfo.UseShellExecute = true;
            process.StartInfo.FileName = url;

            process.Start();
        }

        public static void LaunchHelp(LiveroomContext context)
        {
            // The help launch window will always launch in a chrome browser window
            RegistryKey chromePathKey = Registry.LocalMachine.OpenSubKey(
                @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\chrome.exe");
            // The App Paths registry entry for chrome.exe gives Chrome's folder. A missing key or
            // value leaves chromePath null, and the user sees a message instead.
            string chromePath = chromePathKey?.GetValue("Path") as string;
            if (chromePath == null)
            {
                MessageBox.Show("Help launches in a Chrome browser window; Chrome appears not to be installed on your system.  For assistance, please navigate to http://www.product.example/live-chat.");
                return;
            }

            var displayName = string.Empty;
            var email = string.Empty;
            var version = string.Empty;
            // If the native user lookups throw, the error is logged and no window opens.
            try
            {
                displayName = GraphQL.CStringToStringUni(GraphQL.GraphQLClient_GetDisplayName(), true);
                email = GraphQL.CStringToStringUni(GraphQL.GraphQLClient_GetEmail(), true);
                if (email.Equals(string.Empty))
                {
                    email = "None";
                }
            }
            catch (Exception e)
            {
                Logger.Error(e.ToString());
                return;
            }
            // The path is relative, so the file is read from the current working directory, and a
            // missing file throws out of this method.
            version = File.ReadAllText("current-version.txt");

            var hostInfo = Configuration.GetConnectionInfo();
            string chatSupportUrl = Configuration.GetPropertyString(CHAT_SUPPORT_URL_KEY, "");

            if (string.IsNullOrEmpty(chatSupportUrl)) { chatSupportUrl = "https://www.product.example/live-chat"; }

            UriBuilder builder = new UriBuilder(chatSupportUrl);
            builder.Query = $"display_name={displayName}&email={email}&room_name={context.Room.Name}&room_url=https://{hostInfo.HostName}/rooms/{context.Room.Hash}&client=Desktop client {version} | {Environment.OSVersion}";

            // Chrome starts in app mode on a data: page. Its script moves the window to 400,200,
            // resizes it to 400 by 610, then navigates to the support URL, escaped by
            // JavaScriptStringEncode to fit inside the single-quoted string.
            Process.Start(
                $"{chromePath}\\chrome.exe",
                "--app=\"data:text/html,<html><body><script>window.moveTo(400,200);window.resizeTo(400,610);window.location='" + HttpUtility.JavaScriptStringEncode(builder.ToString()) + "';" + "</script></body></html>\""
            );
        }
    }
}
