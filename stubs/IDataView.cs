// Stand-in for VallaLio.Seed.NLayer.Data.IDataView<T, K> of the maker's framework.
using System;
using System.Linq;
using System.Linq.Expressions;

namespace VallaLio.Seed.NLayer.Data
{
    /// <summary>
    /// The entities of one type, found by key of type K.
    /// </summary>
    public interface IDataView<T, K> where T : class
    {
        T Get(K key);

        void Add(T entity);

        void Modify(T entity);

        int Count(Expression<Func<T, bool>> predicate);

        IQueryable<T> Query(Expression<Func<T, bool>> predicate);
    }
}
