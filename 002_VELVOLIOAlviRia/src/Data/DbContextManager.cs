/*
 * Caches Entity Framework contexts per database name and replica flag in a storage whose type is
 * named in configuration. CreateDbContext builds a context on first request under a lock: it picks
 * the main or replica connection string, wraps it in an entity connection string when the named
 * setting has EF metadata, then creates and configures the context through CreateDb.
 * CloseAllDbContexts either closes the cached connections in place or removes every cached entry
 * and disposes its connection. All keys share one prefix, so pattern removal reaches contexts for
 * every name and both flags.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.EntityClient;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Validation;
using System.Transactions;
using System.Configuration;
using VELVOLIO.AlviRia.Configuration;
using System.Security.Principal;
using IsolationLevel = System.Transactions.IsolationLevel;
using System.Linq;
using VELVOLIO.AlviRia.Core;
using VELVOLIO.AlviRia.Caching;

namespace VELVOLIO.AlviRia.Data
{
    /// <summary>
    /// Database DbContext Management
    /// <para>Include DbContext Creation, DbContext Cache </para>
    /// </summary>
    public static class DbContextManager
    {

        /// <summary>
        /// Created by reflection from a configured type name when the class is first used; a name
        /// that does not resolve makes Type.GetType return null, and the type initializer then
        /// fails.
        /// </summary>
        private static ICacheManager _storage = (ICacheManager)Activator.CreateInstance(Type.GetType(AlviRiaConfig.Database.DbContextCacheType));

        /// <summary>
        /// A prefix of every key GetCacheName builds, so RemoveByPattern with it reaches contexts
        /// for all names and both replica flags.
        /// </summary>
        private const string DBCONTEXT_PATTERN_KEY = "AlviRia.DbContextManager.";

        /// <summary>
        /// Key is name plus the replica flag, e.g. "AlviRia.DbContextManager.Sales.True", so
        /// primary and replica contexts for one database are cached apart.
        /// </summary>
        private const string DBCONTEXT_KEY = "AlviRia.DbContextManager.{0}.{1}";

        /// <summary>
        /// Serializes CreateDbContext calls so the lookup and build for a key run one at a time.
        /// </summary>
        private static object _syncLock = new Object();

        /// <summary>
        /// Read only in CreateDb, so a change affects only contexts created after it.
        /// </summary>
        public static int CommandTimeout = 150;

        static string GetCacheName(string name, bool isReadonlyConnection)
        {

            return string.Format(DBCONTEXT_KEY, name, isReadonlyConnection);
        }

        /// <summary>
        /// Create a database context for a current context at the request or if no context is created at, this method always create a new context
        /// </summary>
        /// <typeparam name="T">DbContext type</typeparam>
        /// <param name="name">database name</param>
        /// <param name="isSlave">is enable read-Write Separation</param>
        /// <returns></returns>
        public static T CreateDbContext<T>(string name, bool isSlave = false) where T : DbContext
        {
            // The cache key holds no type, so if a name was first used with another context type,
            // the cached instance comes back and the cast throws InvalidCastException.
            var dbContextType = typeof(T);
            var dbContext = CreateDbContext(name, dbContextType, isSlave);

            return (T)(object)dbContext;
        }

        public static DbContext CreateDbContext(string name, Type dbContextType, bool isSlave = false)
        {
            // An empty name is rejected with ArgumentNullException, just as null is.
            if (string.IsNullOrEmpty(name)) throw new ArgumentNullException(nameof(name));
            DbContext dbContext = null;

            lock (_syncLock)
            {
                // The lambda passed to the storage builds the context for this name and flag.
                dbContext = _storage.Get(GetCacheName(name, isSlave), () =>
                {
                    // The name indexes DatabaseSettings here, but the connection string itself is
                    // chosen only by isSlave.
                    if (!string.IsNullOrWhiteSpace(AlviRiaConfig.Database.DatabaseSettings[name].EfMetadata))
                    {
                        var entityBuilder = new EntityConnectionStringBuilder();
                        entityBuilder.Metadata = string.Format("res://*/{0}.csdl|res://*/{0}.ssdl|res://*/{0}.msl", AlviRiaConfig.Database.DatabaseSettings[name].EfMetadata);
                        entityBuilder.Provider = "System.Data.SqlClient";
                        entityBuilder.ProviderConnectionString = GetConnectionString(isSlave);

                        return CreateDb(dbContextType, entityBuilder.ToString());
                    }

                    return CreateDb(dbContextType, GetConnectionString(isSlave));
                });
            }

            return dbContext;
        }

        /// <summary>
        /// get connection string
        /// </summary>
        /// <param name="isSlave"></param>
        /// <returns></returns>
        internal static string GetConnectionString(bool isSlave)
        {
            // The replica string is used only when isSlave is set and that entry exists and is not
            // blank; otherwise it falls back to the main connection string.
            if (isSlave && !string.IsNullOrWhiteSpace(ConfigurationManager.ConnectionStrings[AlviRiaConfig.Database.SlaveConnStringName]?.ConnectionString))
                return ConfigurationManager.ConnectionStrings[AlviRiaConfig.Database.SlaveConnStringName].ConnectionString;
            else
                return ConfigurationManager.ConnectionStrings[AlviRiaConfig.Database.MainConnStringName].ConnectionString;
        }

        internal static DbContext CreateDb(Type type, string nameOrString)
        {
            // Calls the context type's constructor that takes one string, which gets either a
            // connection name or a full connection string.
            var db = (DbContext)Activator.CreateInstance(type, nameOrString);
            // With proxies and lazy loading off, navigation properties stay unloaded unless the
            // query includes them.
            db.Configuration.ProxyCreationEnabled = false;
            db.Configuration.LazyLoadingEnabled = false;
            db.Database.CommandTimeout = CommandTimeout;

            return db;
        }

        /// <summary>
        /// Close All DbContexts for the current thread or request
        /// </summary>
        public static void CloseAllDbContexts(bool closeOnly = false)
        {
            // The closeOnly path leaves contexts in storage with closed connections; the other
            // path removes them and disposes their connections.
            if (closeOnly)
            {
                CloseOnlyAllDbContext();
            }
            else
                _storage.RemoveByPattern(DBCONTEXT_PATTERN_KEY, (key, value) =>
                {
                    // Errors from one entry are swallowed so the rest are still closed and
                    // disposed.
                    try
                    {
                        if (((IObjectContextAdapter)value).ObjectContext.Connection.State == ConnectionState.Open)
                        {
                            ((IObjectContextAdapter)value).ObjectContext.Connection.Close();
                        }
                        ((IObjectContextAdapter)value).ObjectContext.Connection.Dispose();
                    }
                    catch
                    { }
                });
        }

        /// <summary>
        /// just close all DbContext belongs to the registerd DatabaseSetting
        /// </summary>
        private static void CloseOnlyAllDbContext()
        {
            // Reaches only names listed in the settings, under both the primary and replica keys.
            foreach (DatabaseSetting databaseSetting in AlviRiaConfig.Database.DatabaseSettings)
            {
                CloseDbContextByName(GetCacheName(databaseSetting.Name, false));
                CloseDbContextByName(GetCacheName(databaseSetting.Name, true));
            }
        }

        private static void CloseDbContextByName(string cacheName)
        {
            // The storage may hold no context for the key, so a null result is checked before
            // closing.
            var dbContext = _storage.Get<DbContext>(cacheName);
            if (dbContext != null && dbContext.Database != null && dbContext.Database.Connection.State == ConnectionState.Open)
                dbContext.Database.Connection.Close();
        }

        /// <summary>
        /// Register MiniProfiler
        /// </summary>
        public static void RegisterMiniProfiler()
        {

        }

        /// <summary>
        /// get the entire detailed error message
        /// </summary>
        /// <param name="ex"></param>
        /// <returns></returns>
        public static string GetDbEntityValidationExceptionMessage(DbEntityValidationException ex)
        {
            // Flattens every entity's errors into one list of messages.
            var entityErrors = ex.EntityValidationErrors.SelectMany(x => x.ValidationErrors).Select(x => x.ErrorMessage);

            var fullErrorMessage = string.Join("; ", entityErrors);

            // For example, with errors "A is required" and "B is too long" the result ends with "
            // The validation errors are: A is required; B is too long"; with no errors it ends
            // after "are: ".
            var exceptionMessage = ex.Message + " The validation errors are: " + fullErrorMessage;


            return exceptionMessage;
        }
    }
}
