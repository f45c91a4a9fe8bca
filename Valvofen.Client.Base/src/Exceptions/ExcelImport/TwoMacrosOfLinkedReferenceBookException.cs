/*
 * Argument-free exception whose message is the fixed
 * Exception_ExcelImport_TwoMacrosOfLinkedReferenceBook resource text.
 */
using Valvofen.Client.Base.Properties;

namespace Valvofen.Client.Base.Exceptions.ExcelImport
{
    public class TwoMacrosOfLinkedReferenceBookException :ValvofenException
    {
        public TwoMacrosOfLinkedReferenceBookException() : base(Resources.Exception_ExcelImport_TwoMacrosOfLinkedReferenceBook) { }
    }
}
