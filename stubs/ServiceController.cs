// Stand-in for Windows' service control manager: System.ServiceProcess.ServiceController and
// ServiceControllerStatus with just the members that SourceWatchApp calls, compiled into
// SourceWatchCfg.exe in place of Mono's, which throws NotImplementedException on Linux.
// The service runs under Mono's service host, mono-service (Debian's mono-4.0-service), which calls
// OnStart, OnStop on SIGTERM, OnPause on SIGUSR1 and OnContinue on SIGUSR2, and keeps the pid in its
// lock file while it runs. The service's program is the ImagePath that the setup recorded.
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace System.ServiceProcess
{
	public enum ServiceControllerStatus
	{
		Stopped = 1,
		Running = 4,
		Paused = 7
	}

	public class ServiceController : IDisposable
	{
		private string serviceName;
		private string imagePath;
		private string lockFileName;
		private string pausedFileName;

		public ServiceController(string name)
		{
			serviceName = name;
			RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\" + name);
			if (key == null)
			{
				throw new InvalidOperationException("Service " + name + " was not found on computer '.'.");
			}
			imagePath = (string) key.GetValue("ImagePath");
			key.Close();

			lockFileName = Path.ChangeExtension(imagePath, ".lock");
			pausedFileName = Path.ChangeExtension(imagePath, ".paused");
		}

		public ServiceControllerStatus Status
		{
			get
			{
				if (GetProcessId() == 0)
				{
					return ServiceControllerStatus.Stopped;
				}
				return File.Exists(pausedFileName) ? ServiceControllerStatus.Paused : ServiceControllerStatus.Running;
			}
		}

		public void Start()
		{
			if (GetProcessId() != 0)
			{
				throw new InvalidOperationException("An instance of the service " + serviceName + " is already running.");
			}
			File.Delete(pausedFileName);
			Run("mono-service", "-l:" + lockFileName + " -n:" + serviceName + " " + imagePath);
		}

		public void Stop()
		{
			Signal("TERM");
		}

		public void Pause()
		{
			Signal("USR1");
			File.WriteAllText(pausedFileName, "");
		}

		public void Continue()
		{
			Signal("USR2");
			File.Delete(pausedFileName);
		}

		public void Dispose()
		{
		}

		private int GetProcessId()
		{
			int pid;
			if (File.Exists(lockFileName) && Int32.TryParse(File.ReadAllText(lockFileName).Trim(), out pid) && Directory.Exists("/proc/" + pid))
			{
				return pid;
			}
			return 0;
		}

		private void Signal(string signal)
		{
			int pid = GetProcessId();
			if (pid == 0)
			{
				throw new InvalidOperationException("The service " + serviceName + " is not running.");
			}
			Run("kill", "-" + signal + " " + pid);
		}

		private static void Run(string program, string arguments)
		{
			ProcessStartInfo info = new ProcessStartInfo(program, arguments);
			info.UseShellExecute = false;
			Process p = Process.Start(info);
			p.WaitForExit();
			p.Dispose();
		}
	}
}
