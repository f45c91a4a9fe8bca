/*
 * Gives outside callers access to the macro handling and attribute collection of ExportManager.
 * Callers register macros, then request one data object's values keyed by macro. They can also
 * reset the macro list, the caches, or both.
 */
using Ascon.Pilot.SDK;
using Valvofen.Client.Base.Managers.Interfaces;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Valvofen.Client.Base.Managers
{
    public class ExcelExportManager: ExportManager, IExcelImportExportManager
    {
        public MacroManager MacroManager => InternalMacroManager;

        /// <summary>
        /// Uses the UserStateManager passed in. The other constructor can instead build one the
        /// first time a UserState attribute is converted, but only if its flag is true.
        /// </summary>
        public ExcelExportManager(IObjectsRepository repository, UserStateManager userStateManager)
            : base(repository, userStateManager)
        {
        }

        public ExcelExportManager(IObjectsRepository repository, bool createUserStateManagerAsNeeded = false)
            : base(repository, createUserStateManagerAsNeeded)
        {
        }

        public void AddMacro(string macro)
        {
            InternalMacroManager.Add(macro);
        }

        public int GetMacroOrderIndex(string macro)
        {
            return InternalMacroManager.GetMacroOrderIndex(macro);
        }

        public void ClearMacroList()
        {
            InternalMacroManager.Clear();
        }

        /// <summary>
        /// Empties the per-type attribute definitions and the cache of loaded element-book objects.
        /// Registered macros are kept, so the next collection reloads data but follows the same
        /// macros.
        /// </summary>
        public void ClearCache()
        {
            InternalRegisteredAttributes.Clear();
            InternalClearCache();
        }

        public bool ContainsMacro(string macro)
        {
            return InternalMacroManager.Contains(macro);
        }

        /// <summary>
        /// Macros are cleared before the caches. After this call, collection returns nothing until
        /// macros are added again.
        /// </summary>
        public void ClearAll()
        {
            ClearMacroList();
            ClearCache();
        }

        public async Task<Dictionary<string, object>> CollectAttributeValues(IDataObject dataObject, CancellationToken token = default)
        {
            return await InternalCollectAttributeValues(dataObject, token);
        }
    }
}
