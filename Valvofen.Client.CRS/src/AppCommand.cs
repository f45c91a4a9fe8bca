namespace Valvofen.Client.CRS
{
    /// <summary>
    /// Команды модуля (имя команды служит причиной создания версии файла)
    /// </summary>
    public enum AppCommand
    {
        /// <summary>
        /// The member name is used as the reason for a new file version, so renaming it changes
        /// that reason.
        /// </summary>
        GenerateCRS
    }
}
