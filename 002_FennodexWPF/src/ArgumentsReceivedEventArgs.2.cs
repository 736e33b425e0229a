/*
 * Event data that carries parsed ArgumentOptions, built either from raw argument strings or from
 * an instance that is already parsed.
 */
using System;

namespace Fennodex.WPF
{
    public class ArgumentsReceivedEventArgs : EventArgs
    {
        public ArgumentsReceivedEventArgs(string[] args)
        {
            Options = new ArgumentOptions(args);
        }

        public ArgumentsReceivedEventArgs(ArgumentOptions options)
        {
            Options = options;
        }

        public ArgumentOptions Options { get; }
    }
}
