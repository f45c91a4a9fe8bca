/*
 * Argument-free exception built with the parameterless base constructor, so it has no custom
 * message.
 */
namespace Valvofen.Client.Base.Exceptions.ExcelImport
{
    public class MacroAddressNotSetException : ValvofenException
    {
        public MacroAddressNotSetException() { }
    }
}
