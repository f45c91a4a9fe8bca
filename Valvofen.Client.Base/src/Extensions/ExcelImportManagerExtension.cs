/*
 * Indexes documents by the primary key the import manager computes for each one, rejecting any key
 * that appears twice.
 */
using Ascon.Pilot.SDK;
using Valvofen.Client.Base.Exceptions;
using Valvofen.Client.Base.Managers;
using System.Collections.Generic;
using System.Threading;

namespace Valvofen.Client.Base.Extensions
{
    public static class ExcelImportManagerExtension
    {
        public static Dictionary<object, IDataObject> CreateDocumentDictionary(this ExcelImportManager importManager, IEnumerable<IDataObject> documents, CancellationToken token = default)
        {
            var documentDictionary = new Dictionary<object, IDataObject>();
            foreach (var document in documents)
            {
                // Checked before each document, so a cancelled token stops the loop with
                // OperationCanceledException and no dictionary is returned.
                token.ThrowIfCancellationRequested();

                var primaryKey = importManager.GetPrimaryKeyValue(document);
                // Keys are compared with the key objects' own equality. A null key makes
                // TryGetValue throw ArgumentNullException.
                if (documentDictionary.TryGetValue(primaryKey, out var otherDocument))
                {
                    // The document seen first is passed as the first argument. For example, if
                    // documents A and then B both give key 5, the exception reports A before B.
                    throw new DocumentPrimaryKeyMatchException(otherDocument, document);
                }

                documentDictionary[primaryKey] = document;
            }

            return documentDictionary;
        }
    }
}
