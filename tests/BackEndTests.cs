/*
 * End-to-end tests of the label printing pass. Task rows are added through TestDatabase, and
 * RunPass calls Program.PrintPendingLabels while capturing its console messages. New PDFs are
 * found by comparing snapshots of the PDF folder taken before and after the pass. Each PDF is then
 * read back as text with pdftotext, and as Code 128 values by rendering it with pdftoppm and
 * scanning it with ZXing. Each test takes its snapshot before running the pass, so files from
 * earlier runs are not counted.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using VELVOLIO.AlviRia.Data;
using Xunit;
using ZXing;
using ZXing.Common;
using zenriFen;
using zenriFen.Common;
using zenriFen.Entities;

namespace Backend.Tests
{
    /// <summary>
    /// Z1: the back end's own pass, printing on the LabelPDF queue of tests/run.sh, whose cups-pdf
    /// writes each printed label to ~/PDF.
    /// </summary>
    public class BackEndTests
    {
        static readonly string PdfFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "PDF");

        /// <summary>
        /// A missing folder gives an empty set, so the first run works before anything has ever
        /// been printed.
        /// </summary>
        static HashSet<string> Pdfs() =>
            new HashSet<string>(Directory.Exists(PdfFolder) ? Directory.GetFiles(PdfFolder, "*.pdf") : new string[0]);

        /// <summary>
        /// Polls every half second for up to 60 seconds until at least the expected number of new
        /// files exists. It then waits two seconds more so that late or extra labels are included.
        /// After a timeout it returns whatever is new, so a count assertion catches any shortfall.
        /// </summary>
        static List<string> NewPdfs(HashSet<string> before, int expected)
        {
            var stopAt = DateTime.UtcNow.AddSeconds(60);
            while (Pdfs().Except(before).Count() < expected && DateTime.UtcNow < stopAt)
                Thread.Sleep(500);
            Thread.Sleep(2000);
            return Pdfs().Except(before).ToList();
        }

        /// <summary>
        /// Console.Out is restored in the finally block even if the pass throws, so later output
        /// goes to the real console. Each non-empty captured line is one message.
        /// </summary>
        static string[] RunPass(string userNo)
        {
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                Program.PrintPendingLabels("127.0.0.1", userNo, "01");
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// The page's text and the values of its Code 128 barcodes.
        /// </summary>
        static (string text, string[] barcodes) ReadLabel(string pdf)
        {
            // GetTempFileName creates an empty file whose path serves as a prefix. With
            // -singlefile, pdftoppm appends ".png" to the prefix, which is why the bitmap is
            // opened as png + ".png".
            string png = Path.GetTempFileName();
            Process.Start(new ProcessStartInfo("pdftoppm", $"-png -r 300 -singlefile \"{pdf}\" \"{png}\"") { UseShellExecute = false }).WaitForExit();
            // The "-" argument makes pdftotext write to standard output, which is read to the end.
            var text = Process.Start(new ProcessStartInfo("pdftotext", $"\"{pdf}\" -") { UseShellExecute = false, RedirectStandardOutput = true }).StandardOutput.ReadToEnd();
            var reader = new BarcodeReader { AutoRotate = false, Options = new DecodingOptions { PossibleFormats = new[] { BarcodeFormat.CODE_128 }, TryHarder = true } };
            using (var page = new Bitmap(png + ".png"))
                return (text, reader.DecodeMultiple(page).Select(r => r.Text).OrderBy(t => t).ToArray());
        }

        [Fact]
        public void OnePass_PrintsEachTasksLabelsAndLeavesNoPendingTask()
        {
            // The asserts below expect this task to print two labels carrying 24, its code and 6.
            // They expect the next task, whose last two values are null, to print one label
            // without a third barcode.
            TestDatabase.AddTask("FILLUP", "Z1", "LabelPDF", "4710012345678", 24, 6, 2);
            TestDatabase.AddTask("FILLUP", "Z1", "LabelPDF", "4710087654321", 12, null, null);
            var before = Pdfs();

            // Each task logs a start message and then a done message, in task order.
            Assert.Equal(new[] { CustomMessage.PrintStart, CustomMessage.PrintDone, CustomMessage.PrintStart, CustomMessage.PrintDone }, RunPass("Z1"));

            var labels = NewPdfs(before, 3).Select(ReadLabel).ToList();
            Assert.Equal(3, labels.Count);
            Assert.All(labels, label => Assert.Contains("Corner Shop", label.text));
            Assert.Equal(2, labels.Count(label => label.barcodes.SequenceEqual(new[] { "24", "4710012345678", "6" })));
            Assert.Single(labels, label => label.barcodes.SequenceEqual(new[] { "12", "4710087654321" }));
            // After the pass, the to-do query for this host, user and company returns no rows.
            Assert.Empty(DbContextManager.CreateDbContext<LabelPrinterEntities>("LabelPrinter").LSM_PrintLabel_ToDoListFillUpOrder("127.0.0.1", "Z1", "01"));
        }

        [Fact]
        public void OnePass_OverAnEmptyToDoListPrintsNothing()
        {
            // A task row exists for this user, yet the pass is expected to report only NoData.
            TestDatabase.AddTask("ISSUE", "Z1-empty", "LabelPDF", "4710012345678", 1, null, 1);
            var before = Pdfs();

            Assert.Equal(new[] { CustomMessage.NoData }, RunPass("Z1-empty"));
            // No count of new files is expected, so a fixed wait comes before checking that no PDF
            // appeared.
            Thread.Sleep(3000);
            Assert.Empty(Pdfs().Except(before));
        }
    }
}
