using System.Configuration;
using System.Data.Entity;
using System.Data.Entity.Core.EntityClient;
using System.Data.SqlClient;
using System.Runtime.CompilerServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method)]
    sealed class ModuleInitializerAttribute : Attribute
    {
    }
}

namespace Backend.Tests
{
    /// <summary>
    /// Direct access to the SQL Server stand-in that tests/run.sh starts, for test data.
    /// </summary>
    static class TestDatabase
    {
        public static string ConnectionString => ConfigurationManager.ConnectionStrings["AlviRia"].ConnectionString;

        public static object Scalar(string sql, params SqlParameter[] parameters)
        {
            using (var connection = new SqlConnection(ConnectionString))
            using (var command = new SqlCommand(sql, connection))
            {
                connection.Open();
                command.Parameters.AddRange(parameters);
                return command.ExecuteScalar();
            }
        }

        public static void Execute(string sql, params SqlParameter[] parameters) => Scalar(sql, parameters);

        /// <summary>
        /// A pending print task; tests give each one their own user so their to-do lists stay apart.
        /// </summary>
        public static void AddTask(string type, string user, string printer, string stockNo, int qty, int? factor, int? labels)
        {
            Execute("INSERT INTO dbo.LSM_PRINTLABEL_TASK (TASK_TYPE, COMP_NO, USER_NO, PRINT_IPADDR, PRINTER_NAME, PRTLBL_QTY, CUST_NAME, LCUST_NAME, STOCKNO, QTY, FACTOR) " +
                    "VALUES (@type, '01', @user, '127.0.0.1', @printer, @labels, 'Corner Shop', 'Corner Shop', @stockNo, @qty, @factor)",
                new SqlParameter("@type", type), new SqlParameter("@user", user), new SqlParameter("@printer", printer),
                new SqlParameter("@labels", (object)labels ?? System.DBNull.Value), new SqlParameter("@stockNo", stockNo),
                new SqlParameter("@qty", qty), new SqlParameter("@factor", (object)factor ?? System.DBNull.Value));
        }
    }

    static class EfMetadata
    {
        /// <summary>
        /// EF looks for ASP.NET while it resolves res://* metadata, and in an AppDomain other than
        /// the first, where the test host runs the tests, Mono's System.Web then takes over that
        /// AppDomain's configuration. Loading the metadata once, before any test has loaded
        /// System.Web, leaves it cached, so EF does not look again.
        /// </summary>
        [ModuleInitializer]
        internal static void Load()
        {
            typeof(zenriFen.Entities.LabelPrinterEntities).Assembly.GetManifestResourceNames();
            new EntityConnection("metadata=res://*/LabelPrinterModel.csdl|res://*/LabelPrinterModel.ssdl|res://*/LabelPrinterModel.msl;provider=System.Data.SqlClient;provider connection string=''")
                .GetMetadataWorkspace();
        }
    }

    public class TestItem
    {
        public int ID { get; set; }
        public string NAME { get; set; }
    }

    /// <summary>
    /// A code-first context over dbo.TEST_ITEM, created by DbContextManager without EF metadata.
    /// </summary>
    public class TestItemContext : DbContext
    {
        static TestItemContext()
        {
            Database.SetInitializer<TestItemContext>(null);
            TestDatabase.Execute("CREATE TABLE dbo.TEST_ITEM (ID INT IDENTITY(1,1) NOT NULL PRIMARY KEY, NAME NVARCHAR(50) NULL)");
            TestDatabase.Execute("CREATE PROCEDURE dbo.TEST_RenameItem @ID INT, @NAME NVARCHAR(50) AS UPDATE dbo.TEST_ITEM SET NAME = @NAME WHERE ID = @ID");
            TestDatabase.Execute("CREATE PROCEDURE dbo.TEST_ItemsNamed @NAME NVARCHAR(50) AS SELECT ID, NAME FROM dbo.TEST_ITEM WHERE NAME = @NAME ORDER BY ID");
        }

        public TestItemContext(string nameOrConnectionString) : base(nameOrConnectionString)
        {
        }

        public DbSet<TestItem> Items { get; set; }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            modelBuilder.Entity<TestItem>().ToTable("TEST_ITEM", "dbo");
        }
    }
}
