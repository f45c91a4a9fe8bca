/*
 * Argument-free exception whose message is the fixed Exception_EmptyListOfMacros resource text.
 */
using Valvofen.Client.Base.Properties;

namespace Valvofen.Client.Base.Exceptions
{
    public class EmptyListOfMacrosException : ValvofenException
    {
        public EmptyListOfMacrosException() : base(Resources.Exception_EmptyListOfMacros)
        { }
    }
}
