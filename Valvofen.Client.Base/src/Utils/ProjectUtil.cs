/*
 * Finds a project's documents by searching the project's context for objects of the document type
 * that are alive or frozen, then loading them. The first overload resolves the project from an
 * item's context by its type name before calling the second.
 */
using Ascon.Pilot.SDK;
using Valvofen.Client.Base.Loaders;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Valvofen.Client.Base.Utils
{
    public static class ProjectUtil
    {
        public static async Task<IReadOnlyList<IDataObject>> GetProjectDocuments(DataObjectLoader objectLoader, IObjectsRepository objectsRepository, ISearchService searchService, string projectTypeName, string documentTypeName, IDataObject projectItem, CancellationToken token = default(CancellationToken))
        {
            // First throws when no object of the project type is loaded.
            var project = (await objectLoader.Load(projectItem.Context(), f => projectTypeName.Equals(f.Type.Name))).First();
            token.ThrowIfCancellationRequested();
            return await GetProjectDocuments(objectLoader, objectsRepository, searchService, documentTypeName, project.Id, token);
        }

        public static async Task<IReadOnlyList<IDataObject>> GetProjectDocuments(DataObjectLoader objectLoader, IObjectsRepository objectsRepository, ISearchService searchService, string documentTypeName, System.Guid projectId, CancellationToken token = default(CancellationToken))
        {
            var docType = objectsRepository.GetType(documentTypeName);
            var queryBuilder = searchService.GetObjectQueryBuilder()
                .InContext(projectId)
                .Must(ObjectFields.TypeId.Be(docType.Id))
                .Must(ObjectFields.ObjectState.BeAnyOf(ObjectState.Alive, ObjectState.Frozen))
                .MaxResults(int.MaxValue);
            var searchLoader = new SearchResultLoader(searchService);
            var docIds = await searchLoader.Search(queryBuilder, SearchResultKind.Remote);

            // The token is checked only between the awaited steps; the search and the loads do not
            // receive it.
            token.ThrowIfCancellationRequested();
            return await objectLoader.Load(docIds);
        }
    }
}
