/*
 * Registers a Windows service named "SourceWatch" that runs as LocalSystem and starts
 * automatically, then launches a configuration program once installation finishes. The constructor
 * builds the process and service installers, adds them to Installers, and hooks AfterInstall,
 * which reads the install folder from the local machine registry.
 */
using System;
using System.Configuration.Install;
using System.ServiceProcess;
using System.ComponentModel;

//=====================================================//
namespace SourceWatchSvc
{
	using Microsoft.Win32;

	[RunInstaller(true)]
	public class ProjectInstaller: Installer
	{
		private ServiceProcessInstaller SourceWatchProcessInstaller;
		private ServiceInstaller SourceWatchInstaller;

		private System.ComponentModel.Container components = null;

		// ---------------------------------------------

		public ProjectInstaller()
		{
			// This call is required by the Designer.
			InitializeComponent();

			// The handler fires only after the service installers have completed.
			AfterInstall += new InstallEventHandler(this.AfterInstallEventHandler);
		}

		//---------------------------------------------

		public void AfterInstallEventHandler(object sender, InstallEventArgs e)
		{
			//run configurator

			RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Fenrivia Software\SourceWatch");
			// InstallDir is joined directly to the file name, so it must end with a separator:
			// "C:\Tools\" gives "C:\Tools\SourceWatchCfg.exe".
			string installPath = (string)rk.GetValue("InstallDir");

			//set current dir
			Environment.CurrentDirectory = installPath;

			System.Diagnostics.ProcessStartInfo info = new System.Diagnostics.ProcessStartInfo(installPath + @"SourceWatchCfg.exe", null);
            System.Diagnostics.Process p = new System.Diagnostics.Process();
			info.WindowStyle = System.Diagnostics.ProcessWindowStyle.Normal;
			// .NET only allows redirecting standard output when UseShellExecute is false, as set
			// next.
			info.RedirectStandardOutput = true;
			info.UseShellExecute = false;

			p.StartInfo = info;
			// Start does not wait for the configurator to exit.
			p.Start();
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.SourceWatchProcessInstaller = new System.ServiceProcess.ServiceProcessInstaller();
			this.SourceWatchInstaller = new System.ServiceProcess.ServiceInstaller();

			// 
			// SourceWatchProcessInstaller
			// 
			this.SourceWatchProcessInstaller.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
			this.SourceWatchProcessInstaller.Password = null;
			this.SourceWatchProcessInstaller.Username = null;
			this.SourceWatchInstaller.ServiceName = "SourceWatch";
			this.SourceWatchInstaller.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
			// 
			// ProjectInstaller
			// 
			this.Installers.AddRange(new System.Configuration.Install.Installer[] {this.SourceWatchProcessInstaller,
				this.SourceWatchInstaller});
		}
		#endregion
	}
}
//=====================================================//
