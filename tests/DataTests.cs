/*
 * Integration tests against the test database. They cover configuration loaded from SYSWEBCONFIG,
 * cached contexts in DbContextManager, stored procedure and table-valued parameter helpers,
 * transactions, bulk inserts and NoLockInterceptor. For the interceptor, BatchRecorder relays a
 * context's TCP traffic to the database and decodes each SQL batch message, so the test can see
 * which statements are sent and in what order. LabelPrinterEntitiesTests checks the task
 * procedures, including the fill-up to-do query that BackEndTests also uses.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity.Infrastructure.Interception;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using VELVOLIO.AlviRia.Configuration;
using VELVOLIO.AlviRia.Data;
using Xunit;
using zenriFen.Entities;

namespace Backend.Tests
{
    public class DataTests
    {
        /// <summary>
        /// Repeated calls return the same cached context until CloseAllDbContexts drops it, as
        /// CreateDbContext_IsCachedUntilCloseAllDbContexts checks.
        /// </summary>
        static TestItemContext NewItemContext() => DbContextManager.CreateDbContext<TestItemContext>("Plain");

        /// <summary>
        /// The name goes in as a SQL parameter, not as part of the query text.
        /// </summary>
        static int CountNamed(string name) =>
            Convert.ToInt32(TestDatabase.Scalar("SELECT COUNT(*) FROM dbo.TEST_ITEM WHERE NAME = @name", new SqlParameter("@name", name)));

        [Fact]
        public void LoadFromDatabase_ReplacesTheSectionsInSysWebConfigAndKeepsTheOthers()
        {
            // The row's key names the Develop section, and its JSON holds that section's values.
            TestDatabase.Execute("INSERT INTO dbo.SYSWEBCONFIG (PF_KEY, PF_VALUE) VALUES ('Develop', @json)",
                new SqlParameter("@json", "{\"ExportLimitRecoreds\":42,\"SettingTrasferApi\":\"https://transfer.example.com\"}"));
            try
            {
                AlviRiaConfig.LoadFromDatabase(3, 10);

                Assert.Equal(42, AlviRiaConfig.Develop.ExportLimitRecoreds);
                Assert.Equal("https://transfer.example.com", AlviRiaConfig.Develop.SettingTrasferApi);
                // The MicroService section has no row in the table, so it keeps the value it had.
                Assert.Equal("https://barcode.example.com", AlviRiaConfig.MicroService.BarcodeUrl);
            }
            finally
            {
                TestDatabase.Execute("DELETE FROM dbo.SYSWEBCONFIG");
                // After Develop is set to null, reading it gives 500 rather than 42 or null.
                AlviRiaConfig.Develop = null;
            }
            Assert.Equal(500, AlviRiaConfig.Develop.ExportLimitRecoreds);
        }

        [Fact]
        public void LoadFromDatabase_WithNothingListeningRetriesThenThrows()
        {
            var started = DateTime.UtcNow;
            // Nothing listens on port 1, and the one-second connect timeout makes each attempt
            // fail quickly.
            Assert.Throws<SqlException>(() => AlviRiaConfig.LoadFromDatabase("Data Source=127.0.0.1,1;Connect Timeout=1;User ID=x;Password=x", 3, 300));
            // The 600 ms floor equals two pauses of 300 ms, as between three attempts.
            Assert.True(DateTime.UtcNow - started >= TimeSpan.FromMilliseconds(600));
        }

        [Fact]
        public void CreateDbContext_IsCachedUntilCloseAllDbContexts()
        {
            var first = NewItemContext();
            Assert.Same(first, NewItemContext());
            // The isSlave flag gives a separate context from the one cached for the same name.
            Assert.NotSame(first, DbContextManager.CreateDbContext<TestItemContext>("Plain", isSlave: true));

            // With closeOnly the cached instance is kept. The full close below drops it, so the
            // next call builds a new one.
            DbContextManager.CloseAllDbContexts(closeOnly: true);
            Assert.Same(first, NewItemContext());

            DbContextManager.CloseAllDbContexts();
            Assert.NotSame(first, NewItemContext());
            Assert.Throws<NullReferenceException>(() => DbContextManager.CreateDbContext<TestItemContext>("Unknown"));
        }

        [Fact]
        public void ExecuteStoredProcedure_SendsNullAndTypedParameters()
        {
            var db = NewItemContext();
            var item = new TestItem { NAME = "L6-before" };
            db.BulkInserts(new[] { item });

            // The ID is passed as text with DbType.Int32. The call returns the count of affected
            // rows, 1.
            Assert.Equal(1, db.ExecuteStoredProcedure("dbo.TEST_RenameItem", db.CreateDbParameter("@ID", item.ID.ToString(), DbType.Int32), db.CreateDbParameter("@NAME", "L6-after")));
            var rows = db.ExecuteStoredProcedureList<TestItem>("dbo.TEST_ItemsNamed", db.CreateDbParameter("@NAME", "L6-after")).ToList();
            Assert.Equal(item.ID, Assert.Single(rows).ID);

            // A null value is stored as DBNull.Value, so the procedure receives SQL NULL, which
            // the query below reads back.
            var nullName = db.CreateDbParameter("@NAME", null);
            Assert.Equal(DBNull.Value, nullName.Value);
            db.ExecuteStoredProcedure("dbo.TEST_RenameItem", db.CreateDbParameter("@ID", item.ID), nullName);
            Assert.Equal(DBNull.Value, TestDatabase.Scalar("SELECT NAME FROM dbo.TEST_ITEM WHERE ID = @id", new SqlParameter("@id", item.ID)));

            Assert.Throws<ArgumentNullException>(() => db.CreateDbParameter("", 1));
            // Plain values instead of DbParameter objects end in InvalidCastException.
            Assert.Throws<InvalidCastException>(() => db.ExecuteStoredProcedure("dbo.TEST_RenameItem", 1, "x"));
        }

        [Fact]
        public void CreateListDbParameter_BuildsATableValuedParameter()
        {
            var db = NewItemContext();
            // The table columns follow TestItem's properties, ID then NAME. The second item has no
            // NAME, so its cell becomes DBNull.
            var parameter = (SqlParameter)db.CreateListDbParameter("@items", new List<TestItem> { new TestItem { ID = 1, NAME = "a" }, new TestItem { ID = 2 } }, "dbo.TestItemList");

            Assert.Equal(SqlDbType.Structured, parameter.SqlDbType);
            Assert.Equal("dbo.TestItemList", parameter.TypeName);
            var table = (DataTable)parameter.Value;
            Assert.Equal(new[] { "ID", "NAME" }, table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(DBNull.Value, table.Rows[1]["NAME"]);
        }

        [Fact]
        public void BeginDataTransaction_CommitKeepsAndDisposeRollsBack()
        {
            var db = NewItemContext();
            using (var transaction = db.BeginDataTransaction())
            {
                db.Database.ExecuteSqlCommand("INSERT INTO dbo.TEST_ITEM (NAME) VALUES (@p0)", "L8-commit");
                transaction.Commit();
            }
            // This transaction is disposed without Commit, so its insert is rolled back.
            using (db.BeginDataTransaction())
            {
                db.Database.ExecuteSqlCommand("INSERT INTO dbo.TEST_ITEM (NAME) VALUES (@p0)", "L8-rollback");
            }

            Assert.Equal(1, CountNamed("L8-commit"));
            Assert.Equal(0, CountNamed("L8-rollback"));
        }

        [Fact]
        public void BulkInserts_FillsIdentitiesAndSkipsAnEmptyList()
        {
            var db = NewItemContext();
            var items = new[] { new TestItem { NAME = "L9" }, new TestItem { NAME = "L9" } };

            // The generated identities are written back into the objects, and they are
            // consecutive.
            Assert.Equal(2, db.BulkInserts(items));
            Assert.True(items[0].ID > 0 && items[1].ID == items[0].ID + 1);
            Assert.Equal(2, CountNamed("L9"));
            Assert.Equal(0, db.BulkInserts(new TestItem[0]));
        }

        [Fact]
        public void NoLockInterceptor_SendsTheIsolationStatementBeforeAReadAndNoneBeforeAnInsert()
        {
            // EF asks the server for its edition when it first builds the model: done here, before recording.
            NewItemContext().Database.Initialize(force: false);
            var recorder = new BatchRecorder();
            var interceptor = new NoLockInterceptor();
            DbInterception.Add(interceptor);
            try
            {
                // Built on the recorder's connection string, so every batch from this context
                // passes through the relay.
                var db = new TestItemContext(recorder.ConnectionString);
                db.Items.Add(new TestItem { NAME = "L10" });
                db.SaveChanges();
                // No batch is recorded for the insert. A statement from the interceptor would
                // arrive as a batch of its own, and none appears.
                Assert.Empty(recorder.Batches);

                Assert.Equal("L10", db.Items.Single(i => i.NAME == "L10").NAME);
                // The read sends two batches: the isolation statement first, then the query
                // itself.
                Assert.Equal(2, recorder.Batches.Count);
                Assert.Equal("SET TRANSACTION ISOLATION LEVEL READ UNCOMMITTED", recorder.Batches[0].Trim());
                Assert.StartsWith("SELECT", recorder.Batches[1]);
            }
            finally
            {
                // Interceptors added to DbInterception are process-wide, so leaving this one in
                // place would affect later tests.
                DbInterception.Remove(interceptor);
            }
        }
    }

    /// <summary>
    /// Passes each connection on to the SQL Server stand-in and keeps, in order, the text of every
    /// SQL batch that the client sends.
    /// </summary>
    sealed class BatchRecorder
    {
        /// <summary>
        /// Port 0 lets the system choose a free port, which ConnectionString reads back.
        /// </summary>
        readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        /// <summary>
        /// The server's DataSource must be in "host,port" form; the port after the comma is where
        /// each connection is relayed.
        /// </summary>
        readonly SqlConnectionStringBuilder _server = new SqlConnectionStringBuilder(TestDatabase.ConnectionString);
        /// <summary>
        /// Record threads add to this list under a lock.
        /// </summary>
        public readonly List<string> Batches = new List<string>();

        /// <summary>
        /// A background thread accepts connections. For each one, a thread copies the server's
        /// replies back unchanged, and Record inspects and forwards what the client sends.
        /// Background threads do not keep the test process alive.
        /// </summary>
        public BatchRecorder()
        {
            _listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    var client = _listener.AcceptTcpClient().GetStream();
                    var server = new TcpClient("127.0.0.1", int.Parse(_server.DataSource.Split(',')[1])).GetStream();
                    // An IOException when either side closes ends that copy quietly.
                    new Thread(() => { try { server.CopyTo(client); } catch (IOException) { } }) { IsBackground = true }.Start();
                    new Thread(() => Record(client, server)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// The connection string keeps the same credentials and database; only DataSource is
        /// pointed at the relay.
        /// </summary>
        public string ConnectionString =>
            new SqlConnectionStringBuilder(_server.ConnectionString) { DataSource = "127.0.0.1," + ((IPEndPoint)_listener.LocalEndpoint).Port }.ConnectionString;

        /// <summary>
        /// Reads the client's TDS packets; a batch message (type 1) is its headers, whose length
        /// comes first, then the text in UTF-16.
        /// </summary>
        void Record(Stream client, Stream server)
        {
            var reader = new BinaryReader(client);
            var message = new MemoryStream();
            try
            {
                // Each TDS packet starts with an 8-byte header. The loop ends when fewer than 8
                // bytes arrive, which means the stream has closed.
                for (var header = reader.ReadBytes(8); header.Length == 8; header = reader.ReadBytes(8))
                {
                    // Header bytes 2 and 3 hold the packet's total length, high byte first,
                    // including the header. For example, 0x00 then 0x30 gives 48, which leaves 40
                    // payload bytes.
                    var payload = reader.ReadBytes((header[2] << 8 | header[3]) - 8);
                    message.Write(payload, 0, payload.Length);
                    // Status bit 0x01 marks the last packet of a message. Payloads are collected
                    // until that bit appears, so a batch split over several packets is joined
                    // before decoding.
                    if ((header[1] & 1) == 1)
                    {
                        var bytes = message.ToArray();
                        message.SetLength(0);
                        // Only type 1 messages, SQL batches, are recorded. All other packets are
                        // forwarded without being stored.
                        if (header[0] == 1)
                            lock (Batches)
                                Batches.Add(Encoding.Unicode.GetString(bytes, BitConverter.ToInt32(bytes, 0), bytes.Length - BitConverter.ToInt32(bytes, 0)));
                    }
                    // Each packet is recorded before it is forwarded, so a batch is in Batches
                    // before the server can answer it.
                    server.Write(header, 0, header.Length);
                    server.Write(payload, 0, payload.Length);
                }
            }
            catch (IOException)
            {
            }
        }
    }

    /// <summary>
    /// Tests the label task procedures: which rows the to-do lists return for a host, user and
    /// company, and how LSM_PrintLabel_Complete removes a task.
    /// </summary>
    public class LabelPrinterEntitiesTests
    {
        [Fact]
        public void ToDoListIssue_ReturnsOnlyThePendingRowsOfThePrinterUserAndCompany()
        {
            TestDatabase.AddTask("ISSUE", "Z2", "LabelPDF", "ST-Z2-A", 1, null, null);
            TestDatabase.AddTask("ISSUE", "Z2-other", "LabelPDF", "ST-Z2-B", 1, null, 2);
            // Only the first of these three rows matches: the second has another user and the
            // third is a FILLUP task.
            TestDatabase.AddTask("FILLUP", "Z2", "LabelPDF", "ST-Z2-C", 1, null, 2);
            var db = DbContextManager.CreateDbContext<LabelPrinterEntities>("LabelPrinter");

            var row = Assert.Single(db.LSM_PrintLabel_ToDoListIssue("127.0.0.1", "Z2", "01").ToList());
            Assert.Equal("ST-Z2-A", row.STOCKNO);
            Assert.Equal(1, row.PRTLBL_QTY);
            Assert.Equal("01", row.COMP_NO);
            // A different company or a different host returns no rows.
            Assert.Empty(db.LSM_PrintLabel_ToDoListIssue("127.0.0.1", "Z2", "02"));
            Assert.Empty(db.LSM_PrintLabel_ToDoListIssue("10.1.1.1", "Z2", "01"));
            // The proxy builds the context from its name and its type.
            Assert.IsType<LabelPrinterEntities>(new EfDContextManagerProxy().CreateDbContext("LabelPrinter", typeof(LabelPrinterEntities)));
        }

        [Fact]
        public void Complete_TakesTheTaskOutOfTheToDoList()
        {
            TestDatabase.AddTask("FILLUP", "Z3", "LabelPDF", "ST-Z3", 5, 2, 1);
            var db = DbContextManager.CreateDbContext<LabelPrinterEntities>("LabelPrinter");
            var task = Assert.Single(db.LSM_PrintLabel_ToDoListFillUpOrder("127.0.0.1", "Z3", "01").ToList());

            Assert.Equal(1, db.LSM_PrintLabel_Complete(task.TASK_ID));
            Assert.Empty(db.LSM_PrintLabel_ToDoListFillUpOrder("127.0.0.1", "Z3", "01"));

            // Setting DONEYN back to N puts the same task back on the to-do list.
            TestDatabase.Execute("UPDATE dbo.LSM_PRINTLABEL_TASK SET DONEYN = @doneYn WHERE TASK_ID = @taskId",
                new SqlParameter("@doneYn", "N"), new SqlParameter("@taskId", task.TASK_ID));
            Assert.Equal(task.TASK_ID, Assert.Single(db.LSM_PrintLabel_ToDoListFillUpOrder("127.0.0.1", "Z3", "01").ToList()).TASK_ID);
            // A null task ID changes nothing and returns 0.
            Assert.Equal(0, db.LSM_PrintLabel_Complete(null));
        }
    }
}
