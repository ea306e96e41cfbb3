// Stand-in for the maker's data view: an IDataView over one DbSet of Entity Framework Core.
using System;
using System.Linq;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;

namespace VallaLio.Seed.NLayer.Data
{
    public class DataView<T, K> : IDataView<T, K> where T : class
    {
        private readonly DbSet<T> set;

        public DataView(DbSet<T> set)
        {
            this.set = set;
        }

        public T Get(K key)
        {
            return set.Find(key);
        }

        public void Add(T entity)
        {
            set.Add(entity);
        }

        public void Modify(T entity)
        {
            set.Update(entity);
        }

        public int Count(Expression<Func<T, bool>> predicate)
        {
            return set.Count(predicate);
        }

        public IQueryable<T> Query(Expression<Func<T, bool>> predicate)
        {
            return set.Where(predicate);
        }
    }
}
