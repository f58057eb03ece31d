using System.Security.Principal;
using System.Threading;

namespace VELVOLIO.AlviRia.Security
{
    /// <summary>
    /// 登入使用者的Principal; the caller signs the user in and puts it on the thread
    /// </summary>
    public class AlviRiaPrincipal : GenericPrincipal
    {
        public AlviRiaPrincipal(IIdentity identity, string[] roles) : base(identity, roles)
        {
        }

        /// <summary>
        /// 使用者時區(小時)
        /// </summary>
        public int? TimeZoneHour { get; set; }

        /// <summary>
        /// The current thread's principal when it is an AlviRiaPrincipal, else null.
        /// </summary>
        public static AlviRiaPrincipal CurrentPrincipal
        {
            get { return Thread.CurrentPrincipal as AlviRiaPrincipal; }
        }
    }
}
