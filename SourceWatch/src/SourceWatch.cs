using System;
using System.ComponentModel;
using System.Threading;
using Fenrivia.SourceSafe;
using Fenrivia.Utility;

namespace SourceWatch
{
	using System.ServiceProcess;

	/// <summary>
	/// Watches the journal file of SourceSafe for changes
	/// </summary>
	public class SourceWatch : System.ServiceProcess.ServiceBase
	{
		public Fenrivia.SourceSafe.JournalWatcher Watcher;
		public Logger Log;

		private System.ComponentModel.Container components = null;


		//=====================================================//
		public SourceWatch()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// If the watcher cannot be built, the exception goes to a logger made just for this,
			// so the service object still gets constructed. Watcher is left null in that case.
			try
			{
				Watcher = new JournalWatcher(CONFIG_FILE_NAME, LOG_FILE_NAME  );
				// The service shares the watcher's logger, so its start and stop messages land in
				// the same log as the watcher's own.
				Log = Watcher.Log;
			}
			catch(Exception Ex)
			{
				Log = new Logger(LOG_FILE_NAME);
				Log.LogException(Ex);
			}

			// Without this flag the service control manager never sends pause or continue, and
			// OnPause and OnContinue are never called.
			this.CanPauseAndContinue = true;
		}

		//=====================================================//
		/// <summary>
		/// The main entry point for the process
		/// </summary>
		static void Main()
		{
			System.ServiceProcess.ServiceBase[] ServicesToRun;
	
			ServicesToRun = new System.ServiceProcess.ServiceBase[] { new SourceWatch() };

			System.ServiceProcess.ServiceBase.Run(ServicesToRun);
		}
		
		#region Component Designer generated code
		//=====================================================//
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			// 
			// SourceWatch
			// 
			this.ServiceName = "SourceWatch";

		}
		#endregion

		//=====================================================//
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		
		//=====================================================//
		/// <summary>
		/// Set things in motion so your service can do its work.
		/// </summary>
		protected override void OnStart(string[] args)
		{
			Log.Log("Starting SourceWatcher service");

			// Watcher.run gets its own thread so OnStart can return to the service control manager
			// right away.
			thread = new Thread(new ThreadStart(Watcher.run));
			thread.Start();
		}

		//=====================================================//
		/// <summary>
		/// Stop this service.
		/// </summary>
		protected override void OnStop()
		{
			// Clearing IsRunning asks the watcher thread to end. OnStop does not wait for it.
			this.Watcher.IsRunning = false;
			if ((this.thread.ThreadState & (ThreadState.Suspended | ThreadState.SuspendRequested)) != 0)
				this.thread.Resume();	// a paused thread would never see IsRunning, and may hold the log's lock
			Log.Log("Stopping SourceWatcher service");
			// The log is disposed only after the stop message is written. Nothing may log through
			// it after this.
			Log.Dispose();
		}

		//=====================================================//
		/// <summary>
		/// Pause this service.
		/// </summary>
		protected override void OnPause()
		{
			// Suspend freezes the thread wherever it stands. OnStop resumes a suspended thread so
			// it can see IsRunning.
			this.thread.Suspend();
		}

		//=====================================================//
		/// <summary>
		/// Resume this service.
		/// </summary>
		protected override void OnContinue()
		{
			this.thread.Resume();		
		}

		//=====================================================//
		private System.Threading.Thread thread = null;

		//=====================================================//
		private static string CONFIG_FILE_NAME = "sourcewatch.xml";
		private static string LOG_FILE_NAME = "sourcewatch.log";
	}
}
