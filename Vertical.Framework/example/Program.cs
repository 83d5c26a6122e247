/*
 * Drives the sample vertical end to end from the console. Main creates the host window, loads
 * SampleContentManager as a plugin, logs on, runs two menu commands and opens the about dialog. It
 * then logs off and on again, creates a second database and unloads the plugin. After each stage
 * it prints what the host and its framework expose. Main calls Describe and Preference only
 * between a log on or CreateDatabase and the following LogOff, since both read the open database
 * through host.ActFramework.
 */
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
			// The first command-line argument names the database, and Demo is used when there is
			// none. The database created later takes that name with New appended, e.g. DemoNew.
			string database = args.Length > 0 ? args[0] : "Demo";
			ActApplication host = new ActApplication();
			host.Show();
			host.LoadPlugin(new SampleContentManager());
			// The title and icon are printed after loading but before any database is open, so the
			// plugin's effect on them shows on its own; a host without an icon prints none.
			Console.WriteLine("Loaded: window title \"" + host.Text + "\", icon " + (host.Icon != null ? host.Icon.Width + "x" + host.Icon.Height : "none"));
			// This only prints where the trace log folder would be, under the machine-wide
			// application data folder; nothing here checks that the folder exists.
			Console.WriteLine("Trace log: " + Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ACT/Log Files/Sample Vertical"));

			host.LogOn("Casey Hart", "secret", database);
			Console.WriteLine("Logged on to " + database + ": window title \"" + host.Text + "\"");
			Describe(host);

			Console.WriteLine("Running the orders report menu commands:");
			// These strings must match, character for character, the commands
			// SampleMenuAdapter.GetHandler tests with ==, since an unknown command gets no handler
			// from it.
			host.RunCommand("act-ui://sample/reports/orders");
			host.RunCommand("act-ui://sample/reports/ordersfile");

			AboutDialog about = new AboutDialog();
			// ProductInfo is read only after the host has shown the dialog, and the dialog is
			// closed right after.
			host.ShowBrandableDialog(about);
			Console.WriteLine("Help About shows: " + about.ProductInfo);
			about.Close();

			host.LogOff();
			// The menu bar is listed again after LogOff so it can be compared with the listing
			// Describe printed while logged on.
			Console.WriteLine("Logged off; menu items:");
			PrintMenus(host);

			host.LogOn("Casey Hart", "secret", database);
			// UpdateManager keeps the schema version under this same preference key, where a
			// missing value reads as 0.0; Preference prints (none) instead.
			Console.WriteLine("Logged on again: schema version " + Preference(host, "VERTICAL/SCHEMAVERSION"));
			host.LogOff();

			// CreateDatabase leaves the new database open, which is why Describe runs right after
			// it and LogOff follows.
			host.CreateDatabase(database + "New", "Casey Hart", "secret");
			Console.WriteLine("Created database " + database + "New:");
			Describe(host);
			host.LogOff();

			// Plugins are unloaded only after the last LogOff, and the title is printed again to
			// show what remains once the vertical is gone.
			host.UnloadPlugins();
			Console.WriteLine("Unloaded: window title \"" + host.Text + "\"");
			host.Close();
		}

		private static string Preference(ActApplication host, string key)
		{
			// Gives (none) when the open database has no such user preference.
			return host.ActFramework.Preferences.UserPreferences.GetStringValue(key, "(none)");
		}

		private static void Describe(ActApplication host)
		{
			CrmDatabase db = host.ActFramework.Db;
			Console.WriteLine("  tables: " + string.Join(", ", db.Tables.Select(t => t.TableName + " (" + t.RecordType + ")").ToArray()));
			Console.WriteLine("  sub-entities: " + string.Join(", ", db.SubEntities.Select(e => e.Name + " (" + e.DisplayName + ", " + e.Parent + ")").ToArray()));
			foreach (Act.Framework.Database.FieldDescriptor field in db.Fields)
				Console.WriteLine("  field: " + field.Name + " = " + field.TableName + "." + field.ColumnName + " " + field.FieldDataType
					+ (field.IsPrimary ? " primary" : "") + (field.AllowEmpty ? "" : " required") + (field.IsTracked ? " tracked" : "")
					+ string.Concat(field.Attributes.Keys.Select(k => " " + k).ToArray()));
			Console.WriteLine("  templates: " + string.Join(", ", db.Templates.Select(t => t.Name + " (" + t.GetType().Name + ")").ToArray()));
			foreach (Act.Framework.PickLists.PickList list in db.PickLists)
				Console.WriteLine("  pick list: " + list.Name + ": " + string.Join(", ", list.Items.Select(i => i.Value).ToArray()));
			foreach (Act.Framework.Activities.ActivityType type in db.ActivityTypes)
				Console.WriteLine("  activity type: " + type.Name + " results: " + string.Join(", ", type.HistoryTypes.Select(h => h.Name).ToArray())
					+ "; regarding: " + string.Join(", ", type.RegardingPickList.Items.Select(i => i.Value).ToArray()));
			foreach (Act.Framework.ActivitySeries.ActivitySeries series in db.Series)
				Console.WriteLine("  activity series: " + series.Name + ": " + string.Join(", ", series.Items.Select(i => i.Type.Name + " +" + i.AnchorOffset + "d").ToArray()));
			foreach (Act.Framework.Opportunities.OpportunityProcess process in db.Processes)
				Console.WriteLine("  opportunity process: " + process.Name + ": " + string.Join(", ", process.Stages.Select(st => st.Name + " " + st.Probability + "%").ToArray()));
			string workgroup = host.ActFramework.SupplementalFileManager.Workgroup.Path;
			// Directory.GetFiles throws for a missing folder, so the listing is skipped when the
			// workgroup folder does not exist.
			if (Directory.Exists(workgroup))
				Console.WriteLine("  supplemental files: " + string.Join(", ", Directory.GetFiles(workgroup, "*", SearchOption.AllDirectories).Select(f => f.Substring(workgroup.Length + 1)).ToArray()));
			Console.WriteLine("  tag: " + Preference(host, "VERTICAL/SOLUTION") + ", schema version: " + Preference(host, "VERTICAL/SCHEMAVERSION"));
			Console.WriteLine("  SQL commands issued:");
			foreach (string command in db.Commands)
				Console.WriteLine("    " + command);
			Console.WriteLine("  menu bar:");
			PrintMenus(host);
		}

		private static void PrintMenus(ActApplication host)
		{
			// Only the connected menu bar is listed, taken from host.Explorer by the
			// CONNECTED_MENUBAR key.
			foreach (CommandBarControl menu in host.Explorer.CommandBarCollection[host.Explorer.CONNECTED_MENUBAR].ControlCollection)
				PrintMenu(menu, "    ");
		}

		private static void PrintMenu(CommandBarControl control, string indent)
		{
			// Each level indents two more spaces. An item with a separator is prefixed by ----,
			// followed by its text and its command in angle brackets, with (disabled) and [icon]
			// added as they apply.
			Console.WriteLine(indent + (control.HasSeparator ? "---- " : "") + control.Text + " <" + control.Command + ">"
				+ (control.Enabled ? "" : " (disabled)") + (control.Icon != null ? " [icon]" : ""));
			foreach (CommandBarControl item in control.SubItems)
				PrintMenu(item, indent + "  ");
		}
	}
}
