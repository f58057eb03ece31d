namespace zenriFen.Models
{
    /// <summary>
    /// Data of one in-store refill label. Property names serve as layout column names.
    /// </summary>
    public class FillUpOrderDto
    {
        public string CUST_NAME { get; set; }
        public string STOCKNO { get; set; }
        public int QTY { get; set; }
        public int? FACTOR { get; set; }
        /// <summary>
        /// The printer queue the label goes to.
        /// </summary>
        public string PrinterName { get; set; }
    }
}
