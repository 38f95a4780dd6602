// STAND-IN for the Windows Service Control Manager, for runs and tests off Windows.
// Creates RDP_Shield_Service, calls OnStart with this program's arguments, then reads standard
// input a line at a time: a number is delivered as OnCustomCommand(number); "stop" or the end of
// input calls OnStop. When the service stops (also by itself, e.g. with the firewall off), the
// program ends, as the service's process does under the SCM.
using System;

namespace ServiceHost
{
    class HostedService : RDP_Shield.RDP_Shield_Service
    {
        protected override void OnStop()
        {
            base.OnStop();
            Environment.Exit(0);
        }

        static void Main(string[] pArgs)
        {
            HostedService xService = new HostedService();
            xService.OnStart(pArgs);
            string xLine;
            while ((xLine = Console.ReadLine()) != null && xLine.Trim() != "stop")
            {
                int xCommand;
                if (int.TryParse(xLine.Trim(), out xCommand))
                    xService.OnCustomCommand(xCommand);
            }
            xService.OnStop();
        }
    }
}
