// Заглушка (stand-in) поиска Pilot-ICE: вычисляет условия, которые строит код, и отвечает результатом вида Remote.
using System;
using System.Collections.Generic;
using System.Linq;
using Ascon.Pilot.SDK;

namespace PilotHost
{
    public class QueryBuilder : IQueryBuilder
    {
        public List<SearchTerm> Terms { get; } = new List<SearchTerm>();
        public Guid? Context { get; private set; }
        public int? Max { get; private set; }

        public IQueryBuilder Must(SearchTerm term)
        {
            Terms.Add(term);
            return this;
        }

        public IQueryBuilder InContext(Guid id)
        {
            Context = id;
            return this;
        }

        public IQueryBuilder MaxResults(int count)
        {
            Max = count;
            return this;
        }
    }

    public class SearchResult : ISearchResult
    {
        public SearchResultKind Kind { get; set; }
        public IEnumerable<Guid> Result { get; set; }
    }

    /// <summary>
    /// Поиск по объектам хранилища в памяти
    /// </summary>
    public class InMemorySearchService : ISearchService
    {
        private readonly InMemoryRepository _repository;

        public InMemorySearchService(InMemoryRepository repository)
        {
            _repository = repository;
        }

        public IQueryBuilder GetObjectQueryBuilder() => new QueryBuilder();

        public IQueryBuilder GetEmptyQueryBuilder() => new QueryBuilder();

        public IObservable<ISearchResult> Search(IQueryBuilder builder)
        {
            var query = (QueryBuilder)builder;
            return new DeferredObservable<ISearchResult>(() => new[]
            {
                new SearchResult { Kind = SearchResultKind.Remote, Result = Evaluate(query).ToList() }
            });
        }

        private IEnumerable<Guid> Evaluate(QueryBuilder query)
        {
            var found = _repository.Objects
                .Where(o => o.Id != _repository.Root.Id && o.StateInfo.State != ObjectState.DeletedPermanently)
                .Where(o => query.Context == null || (o.Id != query.Context && o.Context().Contains(query.Context.Value)))
                .Where(o => query.Terms.All(t => t.Values.Any(v => Matches(o, t.Field, v))))
                .Select(o => o.Id);
            return query.Max.HasValue ? found.Take(query.Max.Value) : found;
        }

        private static bool Matches(DataObject obj, string field, object value)
        {
            switch (field)
            {
                case nameof(ObjectFields.TypeId):
                    return obj.Type.Id.Equals(value);
                case nameof(ObjectFields.ParentId):
                    return obj.ParentId.Equals(value);
                case nameof(ObjectFields.ObjectState):
                    return obj.StateInfo.State.Equals(value);
                default:
                    return obj.Attributes.TryGetValue(field, out var attribute) && attribute != null
                        && (attribute.Equals(value) || attribute.ToString() == value.ToString());
            }
        }
    }
}
