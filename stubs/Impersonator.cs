// Stand-in: Windows logon impersonation (LogonUser and a WindowsImpersonationContext) does not
// exist on Mono/Linux. SettingVo.SetNetworkCredentials builds this object; the stand-in takes the
// account and impersonates nobody.
using System;

namespace Com.Obtarix.KUpload.Util
{
    [Serializable]
    public class Impersonator
    {
        public Impersonator(string userName, string domainName, string password)
        {
        }
    }
}
