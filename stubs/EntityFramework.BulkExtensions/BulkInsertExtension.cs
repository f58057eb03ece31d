// Stand-in for the EntityFramework.BulkExtensions package, which is not served here: BulkInsert
// adds the entities through the context and saves them, so EF writes their identities back.
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace EntityFramework.BulkExtensions
{
    public enum InsertOptions
    {
        Default,
        OutputIdentity
    }

    public static class BulkInsertExtension
    {
        public static int BulkInsert<TEntity>(this DbContext context, IEnumerable<TEntity> entities, InsertOptions options) where TEntity : class
        {
            var list = entities.ToList();
            context.Set<TEntity>().AddRange(list);
            context.SaveChanges();
            return list.Count;
        }
    }
}
