using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ascon.Pilot.SDK;
using Valvofen.Client.Base.Exceptions;
using Valvofen.Client.Base.Loaders;
using Valvofen.Client.Base.Models.Xml;

namespace Valvofen.Client.Base.Managers
{
    public partial class ExcelImportManager
    {
        /// <summary>
        /// Load reference book items of the attribute configuration by key attribute
        /// </summary>
        /// <param name="attribute">ElementBook attribute</param>
        /// <param name="keyPartName">Key attribute of the reference book item (display, id or attribute name)</param>
        /// <param name="column">Excel column for errors</param>
        /// <param name="token"></param>
        /// <returns>Item id by key value</returns>
        private async Task<IReadOnlyDictionary<string, Guid>> GetReferenceBook(IAttribute attribute, string keyPartName, int column, CancellationToken token)
        {
            // Walks the reference book level by level from its source, keying elements of the
            // configured type by display name, id or the named attribute.
            var elementBook = ConfigurationXml.Deserialize(attribute.Configuration2()).ElementBook;
            // One loader serves every level. Each Load is awaited before the next one starts, so
            // the loads never overlap.
            var loader = new DataObjectLoader(this._objectsRepository);
            var result = new Dictionary<string, Guid>();
            var ids = new[] { elementBook.Source };

            while (ids.Length > 0)
            {
                token.ThrowIfCancellationRequested();

                var objects = await loader.Load(ids);
                foreach (var item in objects.Where(o => o.Type.Name == elementBook.ElementsTypes))
                {
                    var key = keyPartName == "display" ? item.DisplayName
                        : keyPartName == "id" ? item.Id.ToString()
                        : item.Attributes.TryGetValue(keyPartName, out var value) ? value?.ToString() : null;

                    // Items without a key value are skipped. A key found twice throws, because a
                    // cell value would match more than one item.
                    if (key == null)
                        continue;
                    if (result.ContainsKey(key))
                        throw new MultipleReferenceBookValuesForKeyException(column, key);

                    result.Add(key, item.Id);
                }

                // The next level is the children of every object loaded at this one. The loop ends
                // when a level has no children.
                ids = objects.SelectMany(o => o.Children).ToArray();
            }

            return result;
        }
    }
}
