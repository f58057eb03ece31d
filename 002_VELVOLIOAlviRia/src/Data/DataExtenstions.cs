/*
 * Extension methods over an Entity Framework DbContext, and over queries and lists of entities
 * that carry COMP_NO, ID, IDNO, CHANGE_NUM and ACTIVEYN columns. To call a stored procedure,
 * callers build SqlParameter objects with CreateDbParameter or CreateListDbParameter and pass them
 * to ExecuteStoredProcedure or ExecuteStoredProcedureList, which append the parameter names to the
 * procedure name before running it. Every lookup helper builds a System.Linq.Dynamic.Core string
 * predicate that filters on COMP_NO, and the List overloads reuse the IQueryable versions through
 * AsQueryable. The remaining helpers set active flags on dynamic entities, copy keys back into a
 * BaseDto when an inactive duplicate is found, open a read-committed transaction and pass entity
 * batches to a bulk-insert library.
 */
using EntityFramework.BulkExtensions;
using VELVOLIO.AlviRia.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Web;

namespace VELVOLIO.AlviRia.Data
{
    public static class DataExtenstions
    {
        /// <summary>
        /// 建立Procedure的Parameter
        /// </summary>
        /// <param name="db"></param>
        /// <param name="parameterName"></param>
        /// <param name="parameterValue"></param>
        /// <returns></returns>
        public static DbParameter CreateDbParameter(this DbContext db, string parameterName, object parameterValue)
        {
            // Only the name is validated, so a null value is accepted and stored as DBNull below.
            if (string.IsNullOrEmpty(parameterName))
                throw new ArgumentNullException("parameterName");

            DbParameter p = new SqlParameter(parameterName, parameterValue);
            p.ParameterName = parameterName;

            // A null and an explicit DBNull are treated the same way: the value becomes DBNull and
            // Size is fixed at 3000, so no size has to be inferred from a value. Any other value
            // keeps the type SqlParameter inferred from it.
            if ((parameterValue == null) || (parameterValue == DBNull.Value))
            {
                p.Value = DBNull.Value;
                p.Size = 3000;
            }
            else
                p.Value = parameterValue;
            return p;

        }
        public static DbParameter CreateDbParameter(this DbContext db, string parameterName, object parameterValue, DbType dbType)
        {
            // The DbType is set after the base overload has assigned the value, so it replaces the
            // type SqlParameter inferred from that value.
            DbParameter p = CreateDbParameter(db, parameterName, parameterValue);

            p.DbType = dbType;
            return p;
        }
        public static DbParameter CreateListDbParameter<T>(this DbContext db, string parameterName, IList<T> data, string userDefinedTableType)
        {
            if (string.IsNullOrEmpty(parameterName))
                throw new ArgumentNullException("parameterName");

            // Structured marks a table-valued parameter, and TypeName must name the user-defined
            // table type that already exists on the server.
            var parameter = new SqlParameter(parameterName, SqlDbType.Structured);
            parameter.ParameterName = parameterName;
            parameter.TypeName = userDefinedTableType;
            // The rows are built from the public properties of T, so those properties must line up
            // with the table type's columns in the same order.
            parameter.Value = ListToDataTable<T>(data);

            return parameter;
        }
        private static DataTable ListToDataTable<T>(IList<T> data)
        {
            // TypeDescriptor returns T's properties in a fixed order, and both the column loop and
            // the row loop use this same collection, so each value lands in the column of the same
            // name.
            PropertyDescriptorCollection props = TypeDescriptor.GetProperties(typeof(T));
            DataTable table = new DataTable();

            foreach (PropertyDescriptor prop in props)
                table.Columns.Add(prop.Name, Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType);

            // An empty list gives a table that has columns but no rows. A null list throws here.
            foreach (T item in data)
            {
                DataRow row = table.NewRow();
                foreach (PropertyDescriptor prop in props)
                    row[prop.Name] = prop.GetValue(item) ?? DBNull.Value;

                table.Rows.Add(row);
            }

            return table;
        }

        /// <summary>
        /// 執行Procedure並轉成List
        /// </summary>
        /// <typeparam name="TEntity"></typeparam>
        /// <param name="db"></param>
        /// <param name="sql"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public static IQueryable<TEntity> ExecuteStoredProcedureList<TEntity>(this DbContext db, string sql, params object[] parameters) where TEntity : new()
        {
            // The SQL text and the parameter array are built from the same parameters, so each
            // name in the generated call has its value bound. SqlQuery maps the result columns
            // onto TEntity properties by name.
            string fixSql = FormatProcedureWithParameter(sql, parameters);
            // AsQueryable only wraps the SqlQuery result, so any further LINQ operators run in
            // memory once the procedure has executed.
            var data = db.Database.SqlQuery<TEntity>(fixSql, parameters).AsQueryable();
            return data;
        }
        /// <summary>
        /// 執行Procedure
        /// </summary>
        /// <param name="db"></param>
        /// <param name="sql"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public static int ExecuteStoredProcedure(this DbContext db, string sql, params object[] parameters)
        {
            // Returns whatever ExecuteSqlCommand reports, which for a procedure is usually the
            // affected row count. Output parameter values can be read back from the same
            // DbParameter objects after the call.
            string fixSql = FormatProcedureWithParameter(sql, parameters);

            var data = db.Database.ExecuteSqlCommand(fixSql, parameters);
            return data;
        }
        private static string FormatProcedureWithParameter(string sql, object[] parameters)
        {
            List<string> parameterString = new List<string>();
            foreach (var p in parameters)
            {
                DbParameter para = (DbParameter)p;
                if (para.Direction == ParameterDirection.Output || para.Direction == ParameterDirection.InputOutput)
                    parameterString.Add(para.ParameterName + " OUTPUT");
                else
                    parameterString.Add(para.ParameterName);
            }
            // With no parameters the result is the procedure name followed by a single trailing
            // space.
            var result = string.Format("{0} {1}", sql, string.Join(",", parameterString));
            return result;
        }

        /// <summary>
        /// 依據IDNO或ID查詢資料
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source"></param>
        /// <param name="dto"></param>
        /// <returns></returns>
        public static IQueryable<T> WhereIdOrNo<T>(this IQueryable<T> source, BaseDto dto) where T : class
        {
            // A non-blank IDNO takes priority. The numeric ID is used only when IDNO is null,
            // empty or whitespace.
            if (!dto.IDNO.IsNullOrWhiteSpace())
                return WhereIdOrNo(source, dto.COMP_NO, dto.IDNO);
            else
                return WhereIdOrNo(source, dto.COMP_NO, dto.ID);
        }
        public static IQueryable<T> WhereIdOrNo<T>(this IQueryable<T> source, string comp_no, string idno) where T : class
        {
            // The column names are plain text in the expression, so T must expose COMP_NO and IDNO
            // properties, or Dynamic LINQ throws when it parses the predicate.
            var result = source.Where("COMP_NO==@0 && IDNO==@1", comp_no, idno);
            // AsNoTracking means the context does not track the returned rows, so changing them is
            // not saved unless they are attached again.
            return result.AsNoTracking();
        }
        public static IQueryable<T> WhereIdOrNo<T>(this IQueryable<T> source, string comp_no, int id) where T : class
        {
            var result = source.Where("COMP_NO==@0 && ID==@1", comp_no, id);
            return result.AsNoTracking();
        }

        /// <summary>
        /// 依據查詢條件找出具有Update條件的資料
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source"></param>
        /// <param name="dto"></param>
        /// <param name="checkActive">是否檢查啟用中資料</param>
        /// <param name="activeYN">檢查是否啟用的值</param>
        /// <returns></returns>
        public static T FindByUpdate<T>(this IQueryable<T> source, BaseDto dto, bool checkActive = true, string activeYN = "Y") where T : class
        {
            return FindByUpdate<T>(source, dto.COMP_NO, dto.ID, dto.CHANGE_NUM, checkActive, activeYN);
        }

        /// <summary>
        /// 依據查詢條件找出具有Update條件的資料
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source"></param>
        /// <param name="comp_no"></param>
        /// <param name="id"></param>
        /// <param name="change_num"></param>
        /// <param name="checkActive">是否檢查啟用中資料</param>
        /// <param name="activeYN">檢查是否啟用的值</param>
        /// <returns></returns>
        public static T FindByUpdate<T>(this IQueryable<T> source, string comp_no, int id, int? change_num, bool checkActive = true, string activeYN = "Y") where T : class
        {
            // A null change_num becomes -1, so the match then succeeds only for a row whose
            // CHANGE_NUM is literally -1. Otherwise a row is returned only when its CHANGE_NUM
            // equals the number the caller holds.
            var current_change_num = change_num.HasValue ? change_num.Value : -1;
            IQueryable<T> query = null;
            // The ACTIVEYN condition is added only when checking is on and the flag value is
            // non-blank. With checkActive set to false, inactive rows can match as well.
            if (checkActive && !activeYN.IsNullOrWhiteSpace())
                query = source.Where("COMP_NO==@0 && ID==@1 && CHANGE_NUM==@2 && ACTIVEYN=@3", comp_no, id, current_change_num, activeYN);
            else
                query = source.Where("COMP_NO==@0 && ID==@1 && CHANGE_NUM==@2", comp_no, id, current_change_num);

            // SingleOrDefault returns null when nothing matches and throws when more than one row
            // matches the key. Unlike WhereIdOrNo, the query is tracked, so the returned entity
            // can be changed and saved.
            return query.SingleOrDefault();
        }

        /// <summary>
        /// 依據查詢條件找出具有Update條件的資料
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source"></param>
        /// <param name="dto"></param>
        /// <param name="checkActive">是否檢查啟用中資料</param>
        /// <param name="activeYN">檢查是否啟用的值</param>
        /// <returns></returns>
        public static T FindByUpdate<T>(this List<T> source, BaseDto dto, bool checkActive = true, string activeYN = "Y") where T : class
        {
            return FindByUpdate<T>(source, dto.COMP_NO, dto.ID, dto.CHANGE_NUM, checkActive, activeYN);
        }

        /// <summary>
        /// 依據查詢條件找出具有Update條件的資料
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source"></param>
        /// <param name="comp_no"></param>
        /// <param name="id"></param>
        /// <param name="change_num"></param>
        /// <param name="checkActive">是否檢查啟用中資料</param>
        /// <param name="activeYN">檢查是否啟用的值</param>
        /// <returns></returns>
        public static T FindByUpdate<T>(this List<T> source, string comp_no, int id, int? change_num, bool checkActive = true, string activeYN = "Y") where T : class
        {
            // Over a List, AsQueryable runs the same dynamic predicate in memory, so the match
            // rules are identical to the IQueryable overload.
            return source.AsQueryable().FindByUpdate<T>(comp_no, id, change_num, checkActive, activeYN);
        }

        /// <summary>
        /// 依據ID找出資料
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source"></param>
        /// <param name="dto"></param>
        /// <returns></returns>
        public static T FindById<T>(this IQueryable<T> source, BaseDto dto) where T : class
        {
            return FindById<T>(source, dto.COMP_NO, dto.ID);
        }

        /// <summary>
        /// 依據ID找出資料
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source"></param>
        /// <param name="comp_no"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public static T FindById<T>(this IQueryable<T> source, string comp_no, int id) where T : class
        {
            var query = source.Where("COMP_NO==@0 && ID==@1", comp_no, id);
            // Returns null when there is no match and throws when several rows share COMP_NO and
            // ID. ACTIVEYN and CHANGE_NUM are not checked.
            return query.SingleOrDefault();
        }

        /// <summary>
        /// 依據ID找出資料
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source"></param>
        /// <param name="dto"></param>
        /// <returns></returns>
        public static T FindById<T>(this List<T> source, BaseDto dto) where T : class
        {
            return FindById<T>(source, dto.COMP_NO, dto.ID);
        }

        /// <summary>
        /// 依據ID找出資料
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source"></param>
        /// <param name="comp_no"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public static T FindById<T>(this List<T> source, string comp_no, int id) where T : class
        {
            // Filters the in-memory list with the IQueryable overload, so the same duplicate rule
            // applies.
            return source.AsQueryable().FindById<T>(comp_no, id);
        }


        /// <summary>
        /// 依據指定欄位的值找出資料
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source"></param>
        /// <param name="comp_no"></param>
        /// <param name="keyColumnName"></param>
        /// <param name="keyColumnValue"></param>
        /// <returns></returns>
        public static T FindByColumn<T>(this IQueryable<T> source, string comp_no, string keyColumnName, object keyColumnValue) where T : class
        {
            // keyColumnName is inserted into the predicate text, so it must be the name of a
            // property on T. The value is passed as parameter @1.
            var query = source.Where($"COMP_NO==@0 && {keyColumnName}==@1", comp_no, keyColumnValue);
            // FirstOrDefault returns the first of several matches rather than throwing, and the
            // entity is not tracked.
            return query.AsNoTracking().FirstOrDefault();
        }

        public static Tuple<string, object> FindByUnique<T>(this IQueryable<T> source, BaseDto traget, string keyColumn, string keyValue, string displayColumnName) where T : class
        {
            // dynamic lets ACTIVEYN, ID, CHANGE_NUM and IDNO be read without knowing T. A missing
            // property fails only at run time.
            dynamic dbEntity = source.FindByColumn(traget.COMP_NO, keyColumn, keyValue);
            // Three outcomes are possible: null when the key is unused; a message with a null
            // object when an active row already holds the key; and a null message with traget when
            // the row is inactive, with its keys copied into traget.
            if (dbEntity == null)
                return null;
            else
                if (dbEntity.ACTIVEYN == "Y")
                    return Tuple.Create<string, object>(DuplicateErrorMessage(displayColumnName, keyValue), null);
                else
                {
                    //是否要變成修改
                    TransferCommonField(dbEntity, traget);
                    return Tuple.Create<string, object>(null, traget);
                }
        }
        private static string DuplicateErrorMessage(string columnName, string code)
        {
            // For example, columnName "Code" with code "A01" gives "The Code (A01) already
            // exists.".
            return $"The {columnName} ({code}) already exists.";
        }

        private static void TransferCommonField(dynamic source, BaseDto traget)
        {
            // These three values are what the update lookups match on later, so traget then points
            // at the existing inactive row instead of a new one.
            traget.ID = source.ID;
            traget.CHANGE_NUM = source.CHANGE_NUM;
            traget.IDNO = source.IDNO;
        }

        public static void MarkUnActived(this DbContext db, dynamic entity, BaseDto dto)
        {
            MarkUnActived(db, entity, dto.COMP_NO, dto.MOD_DEPT, dto.MOD_USER);
        }
        public static void MarkUnActived(this DbContext db, dynamic entity, string comp_no, string mod_dept, string mod_user)
        {
            // Only the entity's properties are set here; nothing is written to the database until
            // the context saves changes. COMP_NO and the MOD_ fields are overwritten along with
            // the flag.
            entity.ACTIVEYN = "N";
            entity.COMP_NO = comp_no;
            entity.MOD_DEPT = mod_dept;
            entity.MOD_USER = mod_user;
        }

        public static void MarkActived(this DbContext db, dynamic entity, BaseDto dto)
        {
            MarkActived(db, entity, dto.COMP_NO, dto.MOD_DEPT, dto.MOD_USER);
        }
        public static void MarkActived(this DbContext db, dynamic entity, string comp_no, string mod_dept, string mod_user)
        {
            // Same as MarkUnActived, except that ACTIVEYN is set to "Y".
            entity.ACTIVEYN = "Y";
            entity.COMP_NO = comp_no;
            entity.MOD_DEPT = mod_dept;
            entity.MOD_USER = mod_user;
        }


        public static IDataTransaction BeginDataTransaction(this DbContext db)
        {
            // Opens the transaction on the context's own connection at ReadCommitted, so later
            // commands on the same context run inside it. The context and the transaction are
            // passed together to EfDataTransaction.
            var eft = new EfDataTransaction(db, db.Database.BeginTransaction(IsolationLevel.ReadCommitted));
            return eft;
        }


        /// <summary>
        /// 批次新增
        /// </summary>
        /// <typeparam name="TEntity"></typeparam>
        /// <param name="context"></param>
        /// <param name="entities"></param>
        /// <returns></returns>
        public static int BulkInserts<TEntity>(this DbContext context, IEnumerable<TEntity> entities) where TEntity : class
        {
            // Count() enumerates the sequence once here and BulkInsert enumerates it again, so the
            // sequence must return the same items each time. An empty input returns 0 and never
            // reaches the bulk library.
            if (entities.Count() == 0)
                return 0;
            // The OutputIdentity option is passed to the bulk insert, and its return value is
            // handed back to the caller unchanged.
            return context.BulkInsert(entities, InsertOptions.OutputIdentity);
        }
    }
}
