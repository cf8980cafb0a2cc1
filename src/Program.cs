/*
 * Process entry point that passes one SimpleLogService instance to ServiceBase.Run, which blocks
 * while the service control manager drives it.
 */
using System.ServiceProcess;

using DotNet.Common;
using DotNet.Common.Util;
using DotNet.Common.WinSvcInstaller;


namespace SimpleWinService
{
    static class Program
    {
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] 
			{ 
				new SimpleLogService()
			};
            ServiceBase.Run(ServicesToRun);
        }
    }

}
