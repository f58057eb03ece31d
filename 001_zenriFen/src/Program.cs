using System;
using System.Configuration;
using System.Linq;
using System.Threading;
using VELVOLIO.AlviRia.Data;
using zenriFen.Common;
using zenriFen.Entities;
using zenriFen.Library;
using zenriFen.Models;

namespace zenriFen
{
    /// <summary>
    /// The back end's start: polls the pending in-store refill-label tasks of this printer address,
    /// user and company (app settings PrinterIpAddress, UserNo, CompNo), prints them and marks them
    /// done, once a second until stopped.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            string printerIpAddress = ConfigurationManager.AppSettings["PrinterIpAddress"];
            string userNo = ConfigurationManager.AppSettings["UserNo"];
            string compNo = ConfigurationManager.AppSettings["CompNo"];
            while (true)
            {
                PrintPendingLabels(printerIpAddress, userNo, compNo);
                Thread.Sleep(TimeRange.Second);
            }
        }

        /// <summary>
        /// One pass: each pending task prints PRTLBL_QTY labels (one when unset) on the task's
        /// printer, then is marked done.
        /// </summary>
        public static void PrintPendingLabels(string printerIpAddress, string userNo, string compNo)
        {
            var db = DbContextManager.CreateDbContext<LabelPrinterEntities>("LabelPrinter");
            var tasks = db.LSM_PrintLabel_ToDoListFillUpOrder(printerIpAddress, userNo, compNo).ToList();
            if (tasks.Count == 0)
                Console.WriteLine(CustomMessage.NoData);

            foreach (var task in tasks)
            {
                Console.WriteLine(CustomMessage.PrintStart);
                var dto = new FillUpOrderDto
                {
                    CUST_NAME = task.CUST_NAME,
                    STOCKNO = task.STOCKNO,
                    QTY = task.QTY,
                    FACTOR = task.FACTOR,
                    PrinterName = task.PRINTER_NAME
                };
                for (int i = 0; i < (task.PRTLBL_QTY ?? 1); i++)
                    new FillUpOrderLabel().Print(dto);

                db.LSM_PrintLabel_Complete(task.TASK_ID);
                Console.WriteLine(CustomMessage.PrintDone);
            }
        }
    }
}
