using System.ServiceProcess;

namespace WinMyDNS {

    public partial class DnsSyncService : System.ServiceProcess.ServiceBase {
    }


}
