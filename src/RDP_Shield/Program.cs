using System.ServiceProcess;

namespace RDP_Shield
{
    static class Program
    {
        // the service's start under the Service Control Manager (and Debian's mono-service)
        static void Main()
        {
            ServiceBase.Run(new ServiceBase[] { new RDP_Shield_Service() });
        }
    }
}
