/*
 * Turns a search subscription into a Task that yields the ids of the first result of the requested
 * kind. Search stores the kind, a new task source and the subscription. OnNext waits for a
 * matching result, then disposes the subscription and completes the task. Completion without a
 * match gives an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ascon.Pilot.SDK;

namespace Valvofen.Client.Base.Loaders
{
    public class SearchResultLoader : IObserver<ISearchResult>
    {
        private readonly ISearchService _search;
        private SearchResultKind _searchResultKind;
        private TaskCompletionSource<IReadOnlyList<Guid>> _result;
        private IDisposable _subscription;

        public SearchResultLoader(ISearchService search)
        {
            _search = search;
        }

        /// <summary>
        /// Each call replaces the pending task and subscription, so an instance runs one search at
        /// a time. Remote is used when no kind is given.
        /// </summary>
        public Task<IReadOnlyList<Guid>> Search(IQueryBuilder queryBuilder, SearchResultKind searchResultKind = SearchResultKind.Remote)
        {
            _searchResultKind = searchResultKind;
            _result = new TaskCompletionSource<IReadOnlyList<Guid>>();
            _subscription = _search.Search(queryBuilder).Subscribe(this);
            return _result.Task;
        }

        public void OnNext(ISearchResult value)
        {
            // Results of any other kind are skipped, so only the first result of the requested
            // kind is used.
            if (_searchResultKind != value.Kind)
            {
                return;
            }

            _subscription?.Dispose();
            // ToList builds a new list of the ids.
            _result.TrySetResult(value.Result.ToList());
        }

        public void OnError(Exception error)
        {
            _result.SetException(error);
        }

        public void OnCompleted()
        {
            _subscription?.Dispose();
            // Completion without a matching result gives an empty list; TrySetResult leaves an
            // earlier result unchanged.
            _result.TrySetResult(new List<Guid>());
        }
    }
}
