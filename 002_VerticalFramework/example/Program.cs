using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using Act.Framework;
using Act.UI;
using Act.UI.Core;

namespace SampleVertical
{
	/// <summary>
	/// Plays the CRM desktop program's part on the stand-in host: loads the sample vertical, logs on to the
	/// database named by the first argument (Demo by default) and shows what the vertical created.
	/// </summary>
	public static class Program
	{
		[STAThread]
		public static void Main(string[] args)
		{
			string database = args.Length > 0 ? args[0] : "Demo";
			ActApplication host = new ActApplication();
			host.Show();
			host.LoadPlugin(new SampleContentManager());
			Console.WriteLine("Loaded: window title \"" + host.Text + "\", icon " + (host.Icon != null ? host.Icon.Width + "x" + host.Icon.Height : "none"));
			Console.WriteLine("Trace log: " + Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ACT/Log Files/Sample Vertical"));

			host.LogOn("Chris Huffman", "secret", database);
			Console.WriteLine("Logged on to " + database + ": window title \"" + host.Text + "\"");
			Describe(host);

			Console.WriteLine("Running the orders report menu command:");
			host.RunCommand("act-ui://sample/reports/orders");

			AboutDialog about = new AboutDialog();
			host.ShowBrandableDialog(about);
			Console.WriteLine("Help About shows: " + about.ProductInfo);
			about.Close();

			host.LogOff();
			Console.WriteLine("Logged off; menu items:");
			PrintMenus(host);

			host.LogOn("Chris Huffman", "secret", database);
			Console.WriteLine("Logged on again: schema version " + Preference(host, "VERTICAL/SCHEMAVERSION"));
			host.LogOff();

			host.CreateDatabase(database + "New", "Chris Huffman", "secret");
			Console.WriteLine("Created database " + database + "New:");
			Describe(host);
			host.LogOff();

			host.UnloadPlugins();
			Console.WriteLine("Unloaded: window title \"" + host.Text + "\"");
			host.Close();
		}

		private static string Preference(ActApplication host, string key)
		{
			return host.ActFramework.Preferences.UserPreferences.GetStringValue(key, "(none)");
		}

		private static void Describe(ActApplication host)
		{
			CrmDatabase db = host.ActFramework.Db;
			Console.WriteLine("  tables: " + string.Join(", ", db.Tables.Select(t => t.TableName + " (" + t.RecordType + ")").ToArray()));
			Console.WriteLine("  tag: " + Preference(host, "VERTICAL/SOLUTION") + ", schema version: " + Preference(host, "VERTICAL/SCHEMAVERSION"));
			Console.WriteLine("  SQL commands issued:");
			foreach (string command in db.Commands)
				Console.WriteLine("    " + command);
			Console.WriteLine("  menu bar:");
			PrintMenus(host);
		}

		private static void PrintMenus(ActApplication host)
		{
			foreach (CommandBarControl menu in host.Explorer.CommandBarCollection[host.Explorer.CONNECTED_MENUBAR].ControlCollection)
				PrintMenu(menu, "    ");
		}

		private static void PrintMenu(CommandBarControl control, string indent)
		{
			Console.WriteLine(indent + (control.HasSeparator ? "---- " : "") + control.Text + " <" + control.Command + ">"
				+ (control.Enabled ? "" : " (disabled)") + (control.Icon != null ? " [icon]" : ""));
			foreach (CommandBarControl item in control.SubItems)
				PrintMenu(item, indent + "  ");
		}
	}
}
