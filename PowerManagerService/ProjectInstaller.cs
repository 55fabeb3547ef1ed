/*
 * Registers the service with Windows at install time. RunInstaller lets installation tools find
 * this class. Its two child installers run the process as LocalSystem and start the service
 * automatically. The service name here must match the ServiceName set in the service class.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;


namespace PowerManagerService
{
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private IContainer components;
        private ServiceProcessInstaller powerManagerServiceProcessInstaller;
        private ServiceInstaller powerManagerServiceInstaller;

        public ProjectInstaller()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.powerManagerServiceProcessInstaller = new ServiceProcessInstaller();
            this.powerManagerServiceInstaller = new ServiceInstaller();
            this.powerManagerServiceProcessInstaller.Account = ServiceAccount.LocalSystem;
            this.powerManagerServiceProcessInstaller.Password = null;
            this.powerManagerServiceProcessInstaller.Username = null;
            this.powerManagerServiceInstaller.Description = "Provides Remote Management Support.";
            this.powerManagerServiceInstaller.DisplayName = "IXVEVO Power Manager Provider";
            this.powerManagerServiceInstaller.ServiceName = "HPPowerManagerProvider";
            this.powerManagerServiceInstaller.StartType = ServiceStartMode.Automatic;
            this.Installers.AddRange(new Installer[] {
                this.powerManagerServiceProcessInstaller,
                this.powerManagerServiceInstaller});
        }
    }
}
