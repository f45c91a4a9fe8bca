/*
 * Holds the module configuration: the project and document type names and the document types for
 * the MDR table, read from JSON or built with defaults. Both paths leave MDRTableDocumentTypes
 * non-empty by falling back to a one-element list holding DocumentTypeName.
 */
using System.Collections.Generic;
using System.Text.Json;

namespace Valvofen.Client.Base.ModuleConf
{
    /// <summary>
    /// Класс, отвечающий за данные конфигурации модуля.
    /// </summary>
    public class ModuleConf : IModuleConf
    {
        public string ProjectTypeName { get; set; } = "project";
        public string DocumentTypeName { get; set; } = "document";
        public IReadOnlyList<string> MDRTableDocumentTypes { get; set; } = new List<string>();

        /// <summary>
        /// Десерилизовать json-строку в объект модуля.
        /// </summary>
        /// <param name="jsonString">json-строка объекта модуля.</param>
        public static IModuleConf Deserialize(string jsonString)
        {
            // Null JSON values are skipped, so a property given as null keeps its default, such as
            // "project".
            var opt = new JsonSerializerOptions { IgnoreNullValues = true };
            var result = JsonSerializer.Deserialize<ModuleConf>(jsonString, opt);
            // An empty or missing list becomes the document type name, e.g.
            // {"DocumentTypeName":"spec"} yields ["spec"].
            if (result.MDRTableDocumentTypes.Count == 0)
            {
                result.MDRTableDocumentTypes = new List<string>
                {
                    result.DocumentTypeName
                };
            }
            return result;
        }

        /// <summary>
        /// Получить объект модуля со стандартными значениями
        /// </summary>
        public static IModuleConf GetDefault()
        {
            // The list comes from a fresh instance's default name, so it is ["document"].
            return new ModuleConf()
            {
                MDRTableDocumentTypes = new List<string> 
                { 
                    new ModuleConf().DocumentTypeName 
                }
            };
        }

    }
}
