/*
 * Implements IDbContextManagerProxy by passing each request to DbContextManager as a primary,
 * non-replica context.
 */
using System;

namespace VELVOLIO.AlviRia.Data
{
    /// <summary>
    /// EF's DbContextManager Proxy
    /// </summary>
    public class EfDContextManagerProxy : IDbContextManagerProxy
    {
        public object CreateDbContext(string name, Type dbContextType)
        {
            return DbContextManager.CreateDbContext(name, dbContextType);
        }
    }
}
