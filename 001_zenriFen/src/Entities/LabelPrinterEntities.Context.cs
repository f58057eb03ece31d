/*
 * Entity Framework context for the label printer database, used only to call three stored
 * procedures: two fetch to-do rows for a printer address, user and company, and one marks a task
 * complete. Each wrapper turns its arguments into ObjectParameters and executes the procedure
 * through the underlying ObjectContext. SaveChanges is overridden so that validation failures
 * carry a readable message. The model comes from the mapping named in the connection string, not
 * from code.
 */
namespace zenriFen.Entities
{
    using System;
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    using System.Data.Entity.Validation;
    using System.Data.Entity.Core.Objects;
    using VELVOLIO.AlviRia.Data;
    
    public class LabelPrinterEntities : DbContext
    {
        public LabelPrinterEntities(string name): base(name)
        {
        }

        #region 關聯檢查
        /// <summary>
        /// Save Entity
        /// </summary>
        public override int SaveChanges()
        {
            // The rethrown exception keeps the original EntityValidationErrors, but its message is
            // built by DbContextManager from the caught exception.
            try
            {
                return base.SaveChanges();
            }
            catch(DbEntityValidationException e)
            {
                throw new DbEntityValidationException(DbContextManager
                                                      .GetDbEntityValidationExceptionMessage(e), 
                                                      e.EntityValidationErrors);
            }
        }
        #endregion
    
        public LabelPrinterEntities()
            : base("name=LabelPrinterEntities")
        {
        }
    
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // The context must be created from a connection string that carries the model mapping;
            // any attempt to build the model from code throws here.
            throw new UnintentionalCodeFirstException();
        }
    
        public virtual int LSM_PrintLabel_Complete(Nullable<int> tASK_ID)
        {
            // A null task id is still sent, as a parameter typed int with no value, so the
            // procedure receives a database null instead of losing the parameter.
            var tASK_IDParameter = tASK_ID.HasValue ?
                new ObjectParameter("TASK_ID", tASK_ID) :
                new ObjectParameter("TASK_ID", typeof(int));
    
            // The int result is whatever ExecuteFunction reports for a non-query procedure call,
            // not a value selected by the procedure.
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("LSM_PrintLabel_Complete", tASK_IDParameter);
        }
    
        public virtual ObjectResult<LSM_PrintLabel_ToDoListFillUpOrder_Result> LSM_PrintLabel_ToDoListFillUpOrder(string pRINTER_IPADDR, string uSER_NO, string cOMP_NO)
        {
            // The same null rule applies to each string argument: null becomes a string-typed
            // parameter with no value.
            var pRINTER_IPADDRParameter = pRINTER_IPADDR != null ?
                new ObjectParameter("PRINTER_IPADDR", pRINTER_IPADDR) :
                new ObjectParameter("PRINTER_IPADDR", typeof(string));
    
            var uSER_NOParameter = uSER_NO != null ?
                new ObjectParameter("USER_NO", uSER_NO) :
                new ObjectParameter("USER_NO", typeof(string));
    
            var cOMP_NOParameter = cOMP_NO != null ?
                new ObjectParameter("COMP_NO", cOMP_NO) :
                new ObjectParameter("COMP_NO", typeof(string));
    
            // The ObjectResult streams rows from the open reader and can be enumerated only once,
            // so callers that need the rows twice must copy them to a list.
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<LSM_PrintLabel_ToDoListFillUpOrder_Result>("LSM_PrintLabel_ToDoListFillUpOrder", pRINTER_IPADDRParameter, uSER_NOParameter, cOMP_NOParameter);
        }
    
        public virtual ObjectResult<LSM_PrintLabel_ToDoListIssue_Result> LSM_PrintLabel_ToDoListIssue(string pRINTER_IPADDR, string uSER_NO, string cOMP_NO)
        {
            var pRINTER_IPADDRParameter = pRINTER_IPADDR != null ?
                new ObjectParameter("PRINTER_IPADDR", pRINTER_IPADDR) :
                new ObjectParameter("PRINTER_IPADDR", typeof(string));
    
            var uSER_NOParameter = uSER_NO != null ?
                new ObjectParameter("USER_NO", uSER_NO) :
                new ObjectParameter("USER_NO", typeof(string));
    
            var cOMP_NOParameter = cOMP_NO != null ?
                new ObjectParameter("COMP_NO", cOMP_NO) :
                new ObjectParameter("COMP_NO", typeof(string));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<LSM_PrintLabel_ToDoListIssue_Result>("LSM_PrintLabel_ToDoListIssue", pRINTER_IPADDRParameter, uSER_NOParameter, cOMP_NOParameter);
        }
    }
}
