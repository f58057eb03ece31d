/*
 * Produces short lowercase base-36 ids from the local clock's tick count, with the lock
 * serializing all callers.
 */
using System;
using System.Threading;

namespace VELVOLIO.AlviRia.Core
{
    /// <summary>
    /// 產生短碼Id(以時間刻度轉36進位),因應手機簡訊回覆使用
    /// </summary>
    public class ShortIdGenerator
    {
        private static object instance = new object();

        public static string NewId()
        {
            lock (instance)
            {
                // Sleeping while holding the lock spaces out successive clock reads, which makes
                // back-to-back calls unlikely to see the same tick value.
                Thread.Sleep(1);
                long uniqueNumber = DateTime.Now.Ticks;
                return ConvertToBase(uniqueNumber, 36);

            }

        }
        private static string ConvertToBase(long num, int nbase)
        {
            const string digit = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";

            if (nbase < 2 || nbase > digit.Length)
                return "";

            long l;
            string tmpRet = "";
            // Repeated division yields the least significant digit first and prepends it. For 100
            // in base 36, remainder 28 gives S and quotient 2 ends the loop; 2 is then prepended,
            // giving "2S", returned as "2s".
            while (num >= nbase)
            {
                l = num % nbase;
                tmpRet = digit[(int)l] + tmpRet;
                num = num / nbase;

            }

            tmpRet = digit[(int)num] + tmpRet;
            return tmpRet.ToLower();
        }
    }
}
