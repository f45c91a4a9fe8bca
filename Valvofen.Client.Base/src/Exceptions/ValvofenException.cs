/*
 * Common base exception; every exception type in this set derives from it, so one catch of
 * ValvofenException handles them all.
 */
using System;

namespace Valvofen.Client.Base.Exceptions
{
    public class ValvofenException : Exception
    {
        public ValvofenException() : base() { }

        public ValvofenException(string message) : base(message) { }
    }
}
