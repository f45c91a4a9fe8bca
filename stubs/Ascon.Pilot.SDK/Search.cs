// Заглушка (stand-in) Ascon.Pilot.SDK: поиск объектов. Условия хранят поле и значения; их вычисляет хост-заглушка.
using System;
using System.Collections.Generic;

namespace Ascon.Pilot.SDK
{
    public enum SearchResultKind { Remote }

    public interface ISearchResult
    {
        SearchResultKind Kind { get; }
        IEnumerable<Guid> Result { get; }
    }

    public interface ISearchService
    {
        IQueryBuilder GetObjectQueryBuilder();
        IQueryBuilder GetEmptyQueryBuilder();
        IObservable<ISearchResult> Search(IQueryBuilder builder);
    }

    public interface IQueryBuilder
    {
        IQueryBuilder Must(SearchTerm term);
        IQueryBuilder InContext(Guid id);
        IQueryBuilder MaxResults(int count);
    }

    /// <summary>
    /// Условие поиска: поле и допустимые значения
    /// </summary>
    public class SearchTerm
    {
        public SearchTerm(string field, params object[] values)
        {
            Field = field;
            Values = values;
        }

        public string Field { get; }

        public object[] Values { get; }
    }

    /// <summary>
    /// Поле поиска
    /// </summary>
    public class SearchField<T>
    {
        private readonly string _field;

        public SearchField(string field)
        {
            _field = field;
        }

        public SearchTerm Be(T value) => new SearchTerm(_field, value);

        public SearchTerm BeAnyOf(params T[] values) => new SearchTerm(_field, Array.ConvertAll(values, v => (object)v));
    }

    public static class ObjectFields
    {
        public static SearchField<int> TypeId { get; } = new SearchField<int>(nameof(TypeId));
        public static SearchField<Guid> ParentId { get; } = new SearchField<Guid>(nameof(ParentId));
        public static SearchField<ObjectState> ObjectState { get; } = new SearchField<ObjectState>(nameof(ObjectState));
    }

    public static class AttributeFields
    {
        public static SearchField<string> String(string name) => new SearchField<string>(name);
        public static SearchField<long> Integer(string name) => new SearchField<long>(name);
    }
}
