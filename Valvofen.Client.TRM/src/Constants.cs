/*
 * Holds one shared read-only string, the file name macro token.
 */
namespace Valvofen.Client.TRM
{
    public static class Constants
    {
        public static string MacroFileName { get; } = "$$FileName";
    }
}
