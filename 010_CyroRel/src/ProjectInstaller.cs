/*
 * Installs the service to run under the LocalSystem account, so no user name or password is set.
 * It starts automatically at boot, without delayed start and with no dependencies. Its ServiceName
 * matches the name the service sets for itself.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace CyroRel
{
    /// <summary>
    /// RunInstaller(true) lets installer tools such as InstallUtil find and run this class.
    /// </summary>
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private System.ComponentModel.IContainer components;
        private System.ServiceProcess.ServiceProcessInstaller SettingsServiceInstaller;
        public System.ServiceProcess.ServiceInstaller serviceInstaller;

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
            this.SettingsServiceInstaller = new System.ServiceProcess.ServiceProcessInstaller();
            this.serviceInstaller = new ServiceInstaller();

            this.SettingsServiceInstaller.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
            this.SettingsServiceInstaller.Password = null;
            this.SettingsServiceInstaller.Username = null;

            this.serviceInstaller.DelayedAutoStart = false;
            this.serviceInstaller.Description = "Settings Service";
            this.serviceInstaller.DisplayName = "SettingsService";
            this.serviceInstaller.ServiceName = "SettingsService";
            this.serviceInstaller.ServicesDependedOn = new string[] { };
            this.serviceInstaller.StartType = System.ServiceProcess.ServiceStartMode.Automatic;

            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.SettingsServiceInstaller,
            this.serviceInstaller});
        }
    }
}
