/*
 * An EF command interceptor that sets READ UNCOMMITTED isolation before scalar and reader commands
 * run. It skips any command whose text contains INSERT, UPDATE or DELETE, and it does not act on
 * non-query commands.
 */
using System.Data.Common;
using System.Data.Entity.Core;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Infrastructure.Interception;
using System.Linq;

namespace VELVOLIO.AlviRia.Data
{
    /// <summary>
    /// 避免锁表的interceptor
    /// </summary>
    public class NoLockInterceptor : DbCommandInterceptor
    {
        private static string[] IgnorePattern = new string[]
        {
            "INSERT",
            "UPDATE",
            "DELETE"
        };
        

        public override void ScalarExecuting(DbCommand command, DbCommandInterceptionContext<object> interceptionContext)
        {
            SetReadUncommited(command);
        }

        public override void ReaderExecuting(DbCommand command, DbCommandInterceptionContext<DbDataReader> interceptionContext)
        {
            SetReadUncommited(command);
        }

        private void SetReadUncommited(DbCommand command)
        {
            // The match is a substring test on upper-cased text anywhere in the command, so a
            // SELECT of a column "UpdatedAt" becomes "UPDATEDAT", contains "UPDATE" and is
            // skipped.
            var commandText = command.CommandText.ToUpper();

            //忽略insert update delete
            if (IgnorePattern.Any(p => commandText.IndexOf(p) > -1))
                return;

            using (DbCommand tmpCmd = command.Connection.CreateCommand())
            {
                tmpCmd.Connection = command.Connection;
                tmpCmd.CommandText = "SET TRANSACTION ISOLATION LEVEL READ UNCOMMITTED ";
                // The SET must run on the same connection and transaction as the command; in SQL
                // Server the level then stays for that session, so it carries over to later
                // commands on the connection.
                tmpCmd.Transaction = command.Transaction;
                tmpCmd.ExecuteNonQuery();
            }
        }
    }
}
