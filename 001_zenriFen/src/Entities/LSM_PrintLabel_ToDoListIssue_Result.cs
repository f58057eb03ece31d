/*
 * Holds one row returned by LabelPrinterEntities.LSM_PrintLabel_ToDoListIssue. The property names
 * are what a label format item's column name must match for GetPropertyValue in LabelPrintBase to
 * read a value.
 */
namespace zenriFen.Entities
{
    public class LSM_PrintLabel_ToDoListIssue_Result
    {
        public int TASK_ID { get; set; }
        public string LCUST_NAME { get; set; }
        public string DELY_NO { get; set; }
        public string SORDREFF { get; set; }
        public string STOCKNO { get; set; }
        public string PACK_NO { get; set; }
        public string PACK_NO1 { get; set; }
        public string PACK_NO2 { get; set; }
        public string PACK_NO3 { get; set; }
        public string PACK_NO4 { get; set; }
        public string TTL_PACK_NO { get; set; }
        public string TTL_PACK_NO1 { get; set; }
        public string TTL_PACK_NO2 { get; set; }
        public string TTL_PACK_NO3 { get; set; }
        public string LDELIVER_NAME { get; set; }
        public string ADDR1 { get; set; }
        public string ADDR2 { get; set; }
        public string ADDR3 { get; set; }
        public string ADDR4 { get; set; }
        public string BARCODE { get; set; }
        /// <summary>
        /// Unlike the fill-up-order row, PRTLBL_QTY, PRINT_PORT and LABEL_NO are non-nullable here,
        /// so Entity Framework fails to materialize a row that has a database null in one of these
        /// columns.
        /// </summary>
        public int PRTLBL_QTY { get; set; }
        public string PRINT_IPADDR { get; set; }
        public int PRINT_PORT { get; set; }
        public long LABEL_NO { get; set; }
        public string COMP_NO { get; set; }
    }
}
