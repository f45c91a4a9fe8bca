/*
 * Internal contract (it has no access modifier) exposing a MacroManager, macro order lookup, a
 * membership test and three clearing operations.
 */
namespace Valvofen.Client.Base.Managers.Interfaces
{
    interface IExcelImportExportManager
    {
        MacroManager MacroManager { get; }
        int GetMacroOrderIndex(string macro);
        bool ContainsMacro(string macro);
        void ClearMacroList();
        void ClearCache();
        void ClearAll();
    }
}
