/*
 * Exception whose message fills the Exception_ConvertExcelValueToPilot resource with the column
 * number as {0} and the attribute as {1}.
 */
using Valvofen.Client.Base.Properties;

namespace Valvofen.Client.Base.Exceptions
{
    public class ConvertExcelValueToPilotException : ValvofenException
    {
        public ConvertExcelValueToPilotException(int column, string attribute) : base(string.Format(Resources.Exception_ConvertExcelValueToPilot, column, attribute))
        { }
    }
}
