/*
 * Sets up a Windows service installation under the LocalSystem account, with both installers added
 * in the constructor. The ServiceName property reads and writes the held ServiceInstaller
 * directly, so a name set any time before installing takes effect.
 */
using System.Configuration.Install;
using System.ServiceProcess;

namespace DotNet.Common.WinSvcInstaller
{
    /// <summary>
    /// 安装程序基类：以 LocalSystem 账户安装名为 ServiceName 的服务。
    /// </summary>
    public class DynamicInstaller : Installer
    {
        private readonly ServiceInstaller serviceInstaller = new ServiceInstaller();

        public DynamicInstaller()
        {
            Installers.Add(new ServiceProcessInstaller { Account = ServiceAccount.LocalSystem });
            Installers.Add(serviceInstaller);
        }

        public string ServiceName
        {
            get { return serviceInstaller.ServiceName; }
            set { serviceInstaller.ServiceName = value; }
        }
    }
}
