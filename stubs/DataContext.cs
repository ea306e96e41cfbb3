// Stand-in for the maker's data context: an IDataContext that hands the storing on to
// Entity Framework Core's in-memory database. Its model is every EntityAutoInc class of the assembly it is given.
using System;
using System.Linq;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using VallaLio.Seed.NLayer.Domain;

namespace VallaLio.Seed.NLayer.Data
{
    public class DataContext : DbContext, IDataContext
    {
        private readonly Assembly domain;

        /// <param name="domain">The assembly that holds the entities.</param>
        public DataContext(Assembly domain)
        {
            this.domain = domain;
        }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            optionsBuilder.UseInMemoryDatabase(Guid.NewGuid().ToString());
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            foreach (var type in domain.GetTypes().Where(t => !t.IsAbstract && t.IsSubclassOf(typeof(EntityAutoInc))))
                modelBuilder.Entity(type);
        }

        /// <summary>
        /// Joins what was added to a tracked entity's collections before handing on the view.
        /// </summary>
        public IDataView<T, K> GetView<T, K>() where T : class
        {
            ChangeTracker.DetectChanges();
            return new DataView<T, K>(Set<T>());
        }

        public void ApplyChanges(bool validate)
        {
            SaveChanges();
        }
    }
}
