/*
 * Converts a byte count and its total into a whole percentage for upload progress events.
 */
namespace VELVOLIO.AlviRia
{
    internal static class Procent_
    {
        internal static int Get(long sendBytes, long totalBytes)
        {
            var procent = 0;
            if (totalBytes switch { 0 => true, _ => false })
            {
                procent = 100;
                return procent;
            }
            try
            {
                // The cast truncates toward zero: 1 of 3 bytes gives 33.33, returned as 33.
                procent = (int)(((double)sendBytes / (double)totalBytes) * 100);
            }
            catch
            {
                procent = 0;
            }
            return procent;
        }
    }
}
