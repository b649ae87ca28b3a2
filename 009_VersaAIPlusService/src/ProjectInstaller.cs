/*
 * Installer picked up by installation tools through RunInstaller(true). It registers the service
 * under the same name the service class sets for itself, running as LocalSystem with no
 * credentials and starting automatically at boot.
 */
using System.Collections.Generic;
using System.ServiceProcess;
using System.Configuration.Install;
using System.ComponentModel;

namespace VersaAIPlusService
{
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private IContainer components = null;
        private ServiceProcessInstaller serviceProcessInstaller;
        private ServiceInstaller serviceInstaller;

        public ProjectInstaller()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            serviceProcessInstaller = new ServiceProcessInstaller();
            serviceInstaller = new ServiceInstaller();

            // Service will run under system account
            serviceProcessInstaller.Account = ServiceAccount.LocalSystem;
            serviceProcessInstaller.Password = null;
            serviceProcessInstaller.Username = null;

            // Service will have Start Type of Auto
            serviceInstaller.Description = "VersaAIPlusService";
            serviceInstaller.DisplayName = "VersaAIPlusService";
            serviceInstaller.ServiceName = "VersaAIPlusService";
            serviceInstaller.StartType = ServiceStartMode.Automatic;

            Installers.AddRange(new Installer[] { serviceProcessInstaller, serviceInstaller });
        }
    }
}
