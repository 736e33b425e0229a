/*
 * Parses command-line arguments into read-only flags and values: a force-new-instance switch and
 * fennodex links that open a room, report an SSO login callback, or name a box or frameio
 * integration. The constructor does all the work, walking every argument in order, so later
 * arguments overwrite values set by earlier ones; the properties only expose the results.
 */
using System;

namespace Fennodex.WPF
{
    public class ArgumentOptions
    {
        private bool forceNewInstance = false;
        private bool ssoLogin = false;
        private bool boxLogin = false;
        private bool frameIOLogin = false;

        private bool openRoom = false;
        private string openRoomFullLink = String.Empty;
        private string openHostSubDomain = String.Empty;
        private string openRoomHash = String.Empty;

        /// <summary>
        /// args must not be null, since foreach would throw; null or empty entries are skipped.
        /// Most flags are only ever set to true here, but the two integration flags are reassigned
        /// by each integrations link.
        /// </summary>
        public ArgumentOptions(string[] args)
        {
            foreach (var arg in args)
            {
                if (string.IsNullOrEmpty(arg)) { continue; }
                if (arg == "--force-new-instance")
                {
                    forceNewInstance = true;
                    continue;
                }

                // The prefix check is case-sensitive, so only lowercase "fennodex" links are
                // parsed.
                if (arg.StartsWith("fennodex") && Uri.TryCreate(arg, UriKind.Absolute, out var uri))
                {
                    // We should expect only this pattern: fennodex://{host domain}/rooms/{hash} for the room links
                    if (uri.Segments.Length == 3 && uri.Segments[1] == "rooms/")
                    {
                        openRoomFullLink = "https://" + uri.Host + ".product.example/" + uri.Segments[1] + uri.Segments[2];
                        openHostSubDomain = uri.Host;
                        openRoomHash = uri.Segments[2];
                        openRoom = true;
                        continue;
                    }

                    // Fennodex SSO login callback is of the form: fennodex://sso?code=<code>
                    if ((uri.Host == "sso" && uri.Segments.Length <= 1) || (uri.Segments.Length == 2 && uri.Segments[1] == "sso"))
                    {
                        // Either the host is sso with no path, or there is a single path segment
                        // that is exactly sso with no trailing slash.
                        ssoLogin = true;
                        continue;
                    }

                    // Only an exact lowercase box or frameio segment sets a flag, and any other
                    // name clears both. No continue follows, but this is the last check, so the
                    // loop moves on anyway.
                    if (uri.Segments.Length == 3 && uri.Segments[1] == "integrations/")
                    {
                        boxLogin = uri.Segments[2] == "box" ? true : false;
                        frameIOLogin = uri.Segments[2] == "frameio" ? true : false;
                    }
                }
            }
        }

        public bool ForceNewInstance
        {
            get => forceNewInstance;
        }

        public bool SSOLogin
        {
            get => ssoLogin;
        }

        public bool BOXLogin
        {
            get => boxLogin;
        }

        public bool FrameIOLogin
        {
            get => frameIOLogin;
        }

        public bool OpenRoom
        {
            get => openRoom;
        }

        public string OpenRoomHash
        {
            get => openRoomHash;
        }

        public string OpenHostSubDomain
        {
            get => openHostSubDomain;
        }

        public string OpenRoomFullLink
        {
            get => openRoomFullLink;
        }
    }
}
