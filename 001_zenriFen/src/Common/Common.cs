/*
 * Shared constants: status message texts, one second in milliseconds, and the default font name
 * and size that label text and barcode captions fall back to.
 */
namespace zenriFen.Common
{
    public static class CustomMessage
    {
        public static string NoData = "No data.";
        public static string PrintStart = "Printing Starts";
        public static string PrintDone = "Printing Done";

    }

    public static class TimeRange
    {
        public static int Second = 1000;
    }

    public static class DefaultText
    {
        public static string FontName = "Calibri";
        public static float FontSize = 12;
    }
}
