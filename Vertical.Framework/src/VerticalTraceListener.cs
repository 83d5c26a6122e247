/*
 * Trace listener that writes timestamped lines to a log file per vertical, in a folder under the
 * common application data directory. TraceStream opens the file lazily on first use. If the
 * existing file is larger than RolloverLength, it is renamed to a time-stamped name and a fresh
 * file is started. Each write flushes at once, and the static TraceSwitch is what the adapters
 * check before tracing errors.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Vertical.Framework
{
	internal class VerticalTraceListener : TraceListener
	{
		internal VerticalTraceListener(string verticalname, string tracename) : base(tracename)
		{
			this.verticalName = verticalname;
		}

		public static TraceSwitch TraceSwitch = new TraceSwitch("ACTUISwitch", "Vertical Trace Switch");
		/// <summary>
		/// Size limit in bytes; it is compared with the stream length when the file is opened.
		/// </summary>
		private const int RolloverLength = 800000;
		private string verticalName;

		protected override void Dispose(bool disposing)
		{
			base.Dispose (disposing);
			// Flushes before closing so buffered text reaches the file.
			Flush();
			if (TraceStream != null)
			{
				TraceStream.Close();
			}
		}

		public string VerticalName
		{
			get { return verticalName; }
		}

		public override void Flush()
		{
			base.Flush ();
			if (TraceStream != null)
			{
				TraceStream.Flush();
			}
		}

		protected string GetFileTime(string FileName)
		{
			// Appends the month, day, year, hour and minute without zero padding, followed by
			// ".txt".
			return FileName + "_" + DateTime.Now.Month + "_" + DateTime.Now.Day + "_"
				 + DateTime.Now.Year + "_" + DateTime.Now.Hour + "_" + DateTime.Now.Minute + ".txt";
		}

		public override void WriteLine(object o)
		{
			WriteLine(o.ToString());
		}

		public override void Write(object o)
		{

			Write(o.ToString());
		}

		public override void WriteLine(string message)
		{
			// When the file could not be opened, messages are dropped.
			if (TraceStream != null)
			{
				TraceStream.WriteLine(DateTime.Now.ToString() + " : " + message);
				TraceStream.Flush();
			}
		}

		public override void Write(string message)
		{
			if (TraceStream != null)
			{
				TraceStream.Write(DateTime.Now.ToString() + " : " + message);
				TraceStream.Flush();
			}
		}

		protected virtual StreamWriter TraceStream
		{
			get
			{
				// While the log is being opened, a trace of the failure to open it re-enters here and
				// is skipped.
				if (traceStream == null && !opening)
				{
					opening = true;
					try
					{
						string traceDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),@"ACT\Log Files\" + VerticalName);
						if(!Directory.Exists(traceDir))
						{
							Directory.CreateDirectory(traceDir);
						}

						// The file is named after the user and the listener's Name, with no
						// extension.
						string logFilePath = Path.Combine(traceDir, Environment.UserName +'-'+ Name);

						FileInfo logFile = new FileInfo(logFilePath);
						FileStream stream = logFile.OpenWrite();

						// The rollover check runs only when the file is first opened; it is not
						// repeated on later writes.
						if (stream.Length > RolloverLength)
						{
							string newLogName = GetFileTime(logFile.FullName);
							stream.Close();
							stream = null;
							logFile.MoveTo(newLogName);

							logFile = new FileInfo(logFilePath);
							stream = logFile.OpenWrite();
						}

						// OpenWrite does not truncate the file, so moving the position to the end
						// makes new lines append.
						stream.Position = stream.Length;
						traceStream = new StreamWriter(stream);
					}
					catch(Exception ex)
					{
						Trace.WriteLine(ex);
					}
					finally
					{
						// Cleared even after a failure, so the next access tries to open the file
						// again.
						opening = false;
					}
				}

				return traceStream;
			}
		}

		private StreamWriter traceStream;
		private bool opening;
	}
}
