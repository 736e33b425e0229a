/*
 * Distinct exception type whose three constructors only forward an optional message and inner
 * exception to Exception.
 */
using System;

namespace Fennodex.WPF.Login;

public class TwoFactorCodeException : Exception
{
    public TwoFactorCodeException()
    {
    }

    public TwoFactorCodeException(string message) : base(message)
    {
    }

    public TwoFactorCodeException(string message, Exception inner) : base(message, inner)
    {
    }
}
