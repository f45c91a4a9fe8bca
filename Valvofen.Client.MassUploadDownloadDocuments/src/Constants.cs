namespace Valvofen.Client.MassUploadDownloadDocuments
{
    /// <summary>
    /// Macro tokens, each prefixed with "$$"; every getter returns one fixed string.
    /// </summary>
    public static class Constants
    {
        public static string MacroSourceFile { get; } = "$$SourceFile";
        public static string MacroFiles { get; } = "$$Files";
        public static string MacroViewFile { get; } = "$$ViewFile";
    }
}
