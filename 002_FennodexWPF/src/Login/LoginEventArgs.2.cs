/*
 * Event arguments carrying a single settable Token string.
 */
using System;

namespace Fennodex.WPF.Login
{
    public class LoginEventArgs : EventArgs
    {
        public LoginEventArgs(string token)
        {
            this.Token = token;
        }

        public string Token { get; set; }
    }
}
