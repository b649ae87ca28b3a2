/*
 * Entry point that hands one VersaAIPlusService instance to ServiceBase.Run, which blocks while
 * the Service Control Manager drives its start and stop.
 */
using System.ServiceProcess;

namespace VersaAIPlusService
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        static void Main()
        {        
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[]
            {
                new VersaAIPlusService()
            };
            ServiceBase.Run(ServicesToRun);
        }
    }
}
