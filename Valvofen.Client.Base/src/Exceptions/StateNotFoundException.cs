/*
 * Exception whose message fills the Exception_StateNotFound resource with the state name as {0}.
 */
using Valvofen.Client.Base.Properties;

namespace Valvofen.Client.Base.Exceptions
{
    public class StateNotFoundException : ValvofenException
    {
        public StateNotFoundException(string stateName) : base(string.Format(Resources.Exception_StateNotFound, stateName))
        { }
    }
}
