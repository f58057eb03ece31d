/*
 * Holds one row returned by LabelPrinterEntities.LSM_PrintLabel_ToDoListFillUpOrder. The nullable
 * properties accept database nulls in those result columns.
 */
namespace zenriFen.Entities
{
    using System;
    
    public class LSM_PrintLabel_ToDoListFillUpOrder_Result
    {
        public int TASK_ID { get; set; }
        public string CUST_NAME { get; set; }
        public string STOCKNO { get; set; }
        public int QTY { get; set; }
        public Nullable<int> FACTOR { get; set; }
        public Nullable<int> PRTLBL_QTY { get; set; }
        public string PRINT_IPADDR { get; set; }
        public Nullable<int> PRINT_PORT { get; set; }
        public string PRINTER_NAME { get; set; }
        public Nullable<long> LABEL_NO { get; set; }
    }
}
