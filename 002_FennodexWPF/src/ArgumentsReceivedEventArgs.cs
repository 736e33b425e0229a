/*
 * Parses command-line arguments into read-only flags and room details, and carries them as event
 * data. The first constructor parses a raw string array; the second wraps options that were
 * already parsed. Each argument is tested in turn: first the new-instance switch, then a
 * custom-scheme link that names a room or requests sign-on. Anything else is ignored.
 */
using System;


namespace Fennodex.WPF
{
    public class ArgumentsReceivedEventArgs : EventArgs
    {
        public ArgumentsReceivedEventArgs(string[] args)
        {
            Options =  new ArgumentOptions(args);
        }

        public ArgumentsReceivedEventArgs(ArgumentOptions options)
        {
            Options = options;
        }

        public ArgumentOptions Options { get; }
    }

    public class ArgumentOptions
    {
        private bool forceNewInstance = false;
        private bool ssoLogin = false;
        private bool openRoom = false;
        private string openRoomFullLink = string.Empty;
        private string openHostSubDomain = string.Empty;
        private string openRoomHash = string.Empty;

        /// <summary>
        /// A later match overwrites an earlier one, so with two room links the last one wins. A
        /// room link and a sign-on link can both set their flags. Null or empty entries are
        /// skipped.
        /// </summary>
        public ArgumentOptions(string[] args)
        {
            foreach (var arg in args)
            {
                if (string.IsNullOrEmpty(arg)) continue;

                if (arg == "--force-new-instance")
                {
                    forceNewInstance = true;
                    continue;
                }

                if (arg.StartsWith("fennodex") && Uri.TryCreate(arg, UriKind.Absolute, out var result))
                {
                    // Example: for a link with host team1 and path /rooms/abc, Segments is "/",
                    // "rooms/", "abc" (three entries). The subdomain becomes team1, the hash
                    // becomes abc, and the full link is an https address on that subdomain ending
                    // in rooms/abc.
                    if (result.Segments.Length == 3 && result.Segments[1] == "rooms/")
                    {
                        openRoomFullLink = $"https://{result.Host}.meetings-host.example/{result.Segments[1]}{result.Segments[2]}";
                        openHostSubDomain = result.Host;
                        openRoomHash = result.Segments[2];
                        openRoom = true;
                        continue;
                    }

                    // Sign-on is recognised in two forms: host sso with an empty or root path (at
                    // most one segment), or any host whose only path segment is sso.
                    if ((result.Host == "sso" && result.Segments.Length <= 1) || (result.Segments.Length == 2 && result.Segments[1] == "sso"))
                    {
                        ssoLogin = true;
                        continue;
                    }
                }
            }
        }

        public bool ForceNewInstance
        {
            get { return forceNewInstance; }
        }

        public bool SSOLogin
        {
            get { return ssoLogin; }
        }

        public bool OpenRoom
        {
            get { return openRoom; }
        }

        public string OpenRoomHash
        {
            get { return openRoomHash; }
        }

        public string OpenHostSubDomain
        {
            get { return openHostSubDomain; }
        }

        public string OpenRoomFullLink
        {
            get { return openRoomFullLink; }
        }
    }
}
