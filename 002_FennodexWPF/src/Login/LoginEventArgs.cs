/*
 * Carries a token string, possibly null, to login event handlers.
 */
using System;

namespace Fennodex.WPF.Login;

public class LoginEventArgs : EventArgs
{
    public LoginEventArgs(string? token)
    {
        Token = token;
    }

    public string? Token { get; set; }
}
