using System;

namespace VELVOLIO.AlviRia.Data
{
    /// <summary>
    /// Data transaction; disposing it without Commit rolls it back
    /// </summary>
    public interface IDataTransaction : IDisposable
    {
        void Commit();

        void Rollback();
    }
}
