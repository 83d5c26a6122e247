using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Act.Framework;
using Act.UI;
using Act.UI.Core;
using SampleVertical;
using Vertical.Framework;

namespace Tests
{
	/// <summary>The stand-in desktop program with the sample vertical loaded, on a fresh copy of the test database.</summary>
	public abstract class VerticalFixture : ServiceFixture
	{
		protected const string Orders = "act-ui://sample/reports/orders", Website = "act-ui://sample/help/website";
		protected readonly ActApplication host = new ActApplication();
		protected readonly SampleContentManager plugin = new SampleContentManager();
		protected readonly List<ContentManager.FailureResult> failures = new List<ContentManager.FailureResult>();
		protected static readonly List<string> messageBoxes = new List<string>();
		static readonly Timer closer = new Timer { Interval = 50 };

		/// <summary>Closes each message box the vertical shows, so that no test waits for a click.</summary>
		static VerticalFixture()
		{
			closer.Tick += (sender, e) =>
			{
				foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
				{
					messageBoxes.Add(form.Text);
					form.Close();
				}
			};
		}

		protected VerticalFixture()
		{
			// The program hosts one plug-in per process: the trace listener of an earlier test's plug-in is closed.
			CloseTraceLog();
			File.Delete(TraceLog);
			this.plugin.ContentCreateFailed += (result, ex) => this.failures.Add(result);
			this.host.LoadPlugin(this.plugin);
			messageBoxes.Clear();
			closer.Start();
		}

		protected static readonly string TraceLog = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ACT/Log Files/Sample Vertical", Environment.UserName + "-Trace.log");
		protected static void CloseTraceLog()
		{
			foreach (System.Diagnostics.TraceListener listener in System.Diagnostics.Trace.Listeners.OfType<VerticalTraceListener>().ToList())
			{
				System.Diagnostics.Trace.Listeners.Remove(listener);
				listener.Dispose();
			}
		}

		internal CrmDatabase Db => this.host.ActFramework.Db;
		protected string Preference(string key) => this.host.ActFramework.Preferences.UserPreferences.GetStringValue(key, null);
		protected CommandBarControl Menu(string command) => this.host.Explorer.CommandBarCollection[this.host.Explorer.CONNECTED_MENUBAR].ControlCollection[command];

		/// <summary>A copy of the test database already tagged by the sample vertical at schema version 1.0.</summary>
		protected void WriteTaggedDatabase() => File.WriteAllText(Path.Combine(this.DataPath, "Tagged.xml"), File.ReadAllText(Path.Combine(this.DataPath, "Test.xml"))
			.Replace("<preferences>", "<preferences><preference name=\"VERTICAL/SOLUTION\" value=\"SAMPLE\" /><preference name=\"VERTICAL/SCHEMAVERSION\" value=\"1.0\" />"));
	}
}
