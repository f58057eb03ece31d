using System;
using System.Threading;

namespace VELVOLIO.AlviRia
{
    /// <summary>
    /// 重試執行器
    /// </summary>
    public class Retryer
    {
        private readonly int _tries;
        private readonly int _waitMilliseconds;

        /// <param name="tries">嘗試次數</param>
        /// <param name="waitMilliseconds">重試等待時間，毫秒</param>
        public Retryer(int tries, int waitMilliseconds)
        {
            _tries = tries;
            _waitMilliseconds = waitMilliseconds;
        }

        /// <summary>
        /// Runs the action; on an exception waits and tries again, up to the given number of tries,
        /// then rethrows the last exception.
        /// </summary>
        public void Execute(Action action)
        {
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    action();
                    return;
                }
                catch when (attempt < _tries)
                {
                    Thread.Sleep(_waitMilliseconds);
                }
            }
        }
    }
}
