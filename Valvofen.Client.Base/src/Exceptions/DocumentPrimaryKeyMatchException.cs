/*
 * Raised when two documents share a primary key; the resource gets the first object's DisplayName
 * and Id, then the second's, as {0} to {3}.
 */
using Ascon.Pilot.SDK;
using Valvofen.Client.Base.Properties;

namespace Valvofen.Client.Base.Exceptions
{
    public class DocumentPrimaryKeyMatchException : ValvofenException
    {
        public DocumentPrimaryKeyMatchException(IDataObject first, IDataObject second) : base(
            string.Format(Resources.Exception_DocumentPrimaryKeyMatch,
            first.DisplayName, first.Id, second.DisplayName,
            second.Id))
        { }
    }
}
