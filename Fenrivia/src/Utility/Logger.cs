/*
 * Appends timestamped, thread-tagged ASCII lines to a log file, and formats an exception, its
 * inner-exception chain and its stack frames into one entry. A level threshold set by SetLevel
 * decides which calls write anything. Writes from every Logger instance are serialized by one lock
 * and flushed per message, and Dispose closes the file.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Reflection;
using System.Diagnostics;

namespace Fenrivia.Utility
{
	/// <summary>
	/// Ordered by verbosity: a call passes when its level is not above the logger's level, e.g.
	/// with Notice set, Always and Notice pass and Trace is dropped.
	/// </summary>
	public enum LogLevel {Always, Notice, Trace}

	/// <summary>
	/// A logging utility class that writes messages to a log file.
	/// </summary>
	/// <remarks>
	/// It is specifically designed to write timevalued logged events
	/// into a logfile.
	/// Requirements of the system are that errors in the logger cannot
	/// impact the rest of the app. However, Logger will still throw
	/// E$FileNotFound or equivalent at object creation. So caveat
	/// programmer.
	/// </remarks>
	public class Logger
	{
		public string FileName;
		private LogLevel logLevel;
		private Stream logStream;
		private const int BUFFER_SIZE = 4096;

		private static byte[] CRLFBytes = new byte[] {13, 10};
		private static byte[] InThreadBytes 
			= ASCIIEncoding.ASCII.GetBytes( "T0x" );

		private static byte[] ColonBytes = new byte[] { 32, 58, 32 };

		public Logger( string fileName )
		{
			FileName = fileName;
			logLevel = LogLevel.Notice;

			// Append mode keeps earlier entries, and ReadWrite sharing lets other handles open the
			// file while this one holds it.
			FileStream tempStream = File.Open( 
				FileName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);

			logStream = new BufferedStream( tempStream, BUFFER_SIZE );

		}

		public void Log( string msg )
		{
			this.Log( msg, LogLevel.Notice );
		}

		public void Log( string msg, LogLevel level )
		{
			if ( logLevel < level )
			{
				return;
			}

			ASCIIEncoding enc = new System.Text.ASCIIEncoding();

			// The invariant culture keeps this layout independent of regional settings; the
			// escapes make the dot and the colon literal.
			byte[] dtBytes = enc.GetBytes(DateTime.Now.ToString("MM/dd/yy HH:mm:ss\\.fff \\: ", DateTimeFormatInfo.InvariantInfo));

			// The hash code of the current thread object, in hex, tags each line so that output
			// from different threads can be told apart.
			byte[] threadIdBytes
				= enc.GetBytes(Thread.CurrentThread.GetHashCode().ToString("x"));

			// ASCII encoding turns any character outside ASCII into a question mark.
			byte[] msgBytes
				= System.Text.Encoding.ASCII.GetBytes( msg );

			// Locking on the type serializes writes across all Logger instances in the process, so
			// the pieces of two lines do not interleave.
			lock ( typeof( Logger ) )
			{
				logStream.Write( dtBytes, 0, dtBytes.Length );
				logStream.Write( InThreadBytes, 0, InThreadBytes.Length );
				logStream.Write( threadIdBytes, 0, threadIdBytes.Length );
				logStream.Write(ColonBytes,0,ColonBytes.Length);
				logStream.Write( msgBytes, 0, msgBytes.Length );
				logStream.Write( CRLFBytes, 0,CRLFBytes.Length );
                // Flushing after each message puts the line into the file immediately instead of
                // waiting for the 4096-byte buffer to fill.
                logStream.Flush();
			}
		}

		public void LogException( Exception ex )
		{
			this.LogException( ex, LogLevel.Always );
		}

		public void LogException( Exception ex, LogLevel level )
		{

			if ( logLevel < level )
			{
				return;
			}

			StringBuilder sb = new StringBuilder(200);

			try
			{
				// If formatting throws, the catch writes the secondary failure and then the
				// original message and trace as separate lines.
				NotifyException( ex, 0, sb );
			}
			catch( Exception innerEx )
			{
				Log("Exception while reporting exception : "
					+ innerEx.GetType() + " : " + innerEx.Message);

				Log(innerEx.StackTrace);
				Log("Original Exception : " + ex.Message);
				Log(ex.StackTrace);
				return;
			}

			// Written at Notice level, so the entry appears only while the logger level is Notice
			// or Trace, even though the level check above passed.
			Log( sb.ToString() );
		}

		/// <summary>
		/// Level is the depth in the inner-exception chain, starting at 0. Each exception appends
		/// its header, frames and extra data and then recurses, so the outermost comes first, and
		/// only level 0 adds the current call stack, after all inner exceptions.
		/// </summary>
		private void NotifyException( Exception ex, int Level, StringBuilder sb )
		{
			string sourceStr = GetSource( ex );
			string NL = "\n"; 

			sb
				.Append("SBException\n (")
				.Append(Level)
				.Append(")")
				.Append("[")
				.Append( sourceStr )
				.Append("] ")
				.Append( ex.GetType() )
				.Append(" : ")
				.Append(ex.Message)
				.Append(ex.StackTrace)
				.Append(NL);

			DescribeStackTrace( new StackTrace( ex, true ), sb );
			AppendSpecificData( ex, sb );

			Exception inner = ex.InnerException;

			if( inner != null )
			{
				NotifyException( inner, Level+1,sb );
			}

			if ( Level == 0)
			{
				sb.Append("Caught and traced from:\n");
				sb.Append(new StackTrace(true)).Append('\n');
				DescribeStackTrace(new StackTrace(true),sb);
			}
		}

		private void DescribeStackTrace( StackTrace Stack, StringBuilder sb )
		{
			int cnt = Stack.FrameCount;

			for(int i = 0;i < cnt;i++)
			{
				StackFrame frame = Stack.GetFrame( i );
				MethodBase method = frame.GetMethod();
				string tempstr = method.ToString();
				// Drops the return type before the first space, e.g. "Void Load()" becomes
				// "Load()"; line and column are 0 when no symbol file is available.
				int index = tempstr.IndexOf(' ');
				if(index >= 0)
				{
					tempstr = tempstr.Substring( index + 1 );
				}
				sb.Append( "\tat " )
					.Append(method.DeclaringType)
					.Append(".")
					.Append(tempstr)
					.Append( "#" )
					.Append(frame.GetFileLineNumber())
					.Append("@")
					.Append(frame.GetFileColumnNumber())
					.Append( '\n' );
			}
		}

		private void AppendSpecificData( Exception ex, StringBuilder sb )
		{
			try
			{
				// Also matches derived types such as ArgumentNullException.
				if( ex is System.ArgumentException )
				{
					System.ArgumentException AEx = (System.ArgumentException) ex;
					sb
						.Append("{ Source=")
						.Append( AEx.Source )
						.Append(",Param=")
						.Append( AEx.ParamName )
						.Append(",TargetSite=")
						.Append( AEx.TargetSite )
						.Append(" }");
				}
			}
			catch( Exception )
			{
				;//eat exceptions to prevent recursive failures.
			}
		}

		private string GetSource( Exception ex)
		{
			// Returned when reading Source throws a NullReferenceException.
			string source = "?No Source?";

			try
			{
				source = ex.Source;
			}
			catch( NullReferenceException )
			{
				 ;//expected behavior: bad implementation
			}

			return source;
		}

		public void  Dispose()
		{
			this.logStream.Close();
		}

		public void SetLevel( LogLevel level )
		{
			this.logLevel = level;
		}

		public LogLevel GetLevel()
		{
			return logLevel;
		}
	}
}
