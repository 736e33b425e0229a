/*
 * An Exception subclass with the three standard constructors, each passing its arguments straight
 * to the base class.
 */
using System;

namespace Fennodex.WPF.Login
{
    public class TwoFactorCodeException : Exception
    {
        public TwoFactorCodeException()
           : base()
        {
        }

        public TwoFactorCodeException(string message)
            : base(message)
        {
        }

        public TwoFactorCodeException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
