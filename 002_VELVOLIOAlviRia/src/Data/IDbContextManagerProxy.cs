/*
 * Creates a database context object from a name and a context type.
 */
using System;

namespace VELVOLIO.AlviRia.Data
{
    /// <summary>
    /// DbContextManager Proxy
    /// </summary>
    public interface IDbContextManagerProxy
    {
        object CreateDbContext(string name, Type dbContextType);
    }
}
