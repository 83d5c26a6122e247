/*
 * Drives the sample vertical plug-in inside the fixture's host program. The tests cover window
 * branding and trace logging on load, provider ordering, first-logon content creation and tagging
 * under a database lock, and refusal for users without rights or when the lock is held. They also
 * cover schema updates on logon and on the host's database update, content for new databases, menu
 * placement and enablement across logons, the About dialog, and unloading. The fixture loads the
 * plug-in before each test and closes message boxes on a timer, recording their titles. The trace
 * log is read only after CloseTraceLog removes and disposes its listener.
 */
using System;
using System.IO;
using System.Linq;
using Act.Framework;
using Act.UI;
using Act.UI.Core;
using SampleVertical;
using Vertical.Framework;
using Vertical.Framework.SchemaUpdate.UI;
using Xunit;

namespace Tests
{
	public class VerticalFrameworkTests : VerticalFixture
	{
		[Fact]
		public void LoadBrandsTheWindowWritesTheTraceLogAndRegistersTheNonDatabaseProviders()
		{
			Assert.Equal("Sample Vertical", this.host.Text);
			Assert.Equal(16, this.host.Icon.Width);
			// Setting the title shows the rebranding: the "CRM" prefix is replaced while the
			// database part is kept.
			this.host.Text = "CRM - Sales";
			Assert.Equal("Sample Vertical - Sales", this.host.Text);
			// At load, only the three providers that need no database are registered.
			Assert.Equal(new[] { "Menus", "Supplemental menus", "Dialogs" }, this.plugin.ProviderCache.Values.Cast<BaseProvider>().Select(p => p.Name));
			// Rebuilding the bars runs the menu content, which writes the traced marker.
			this.host.Explorer.ResetBars();
			CloseTraceLog();
			Assert.Contains("Menu content entered", File.ReadAllText(TraceLog));

			// Providers of equal priority are both kept, ordered by name.
			BaseProvider second = new SampleDialogProvider(SampleContentManager.Content("Dialogs"), SampleContentManager.Resources),
				first = new SampleDialogProvider(SampleContentManager.Content("Dialogs"), SampleContentManager.Resources);
			second.SetName("Second");
			first.SetName("First");
			second.SetPriority(0);
			first.SetPriority(0);
			// Both priority-0 providers come before the three loaded ones and sort by name, not by
			// the order they were passed in.
			this.plugin.LoadContentProviders(new[] { second, first });
			Assert.Equal(new[] { "First", "Second", "Menus", "Supplemental menus", "Dialogs" }, this.plugin.ProviderCache.Values.Cast<BaseProvider>().Select(p => p.Name));

			// A log that cannot be opened is skipped, without the listener tracing into itself.
			VerticalTraceListener unopenable = new VerticalTraceListener("Sample\0Vertical", "Trace.log");
			System.Diagnostics.Trace.Listeners.Add(unopenable);
			// Passing without an exception is the assertion here.
			System.Diagnostics.Trace.WriteLine("not written");
			System.Diagnostics.Trace.Listeners.Remove(unopenable);
		}

		[Fact]
		public void LogonToAnUntaggedDatabaseCreatesTheContentUnderTheLockAndTagsIt()
		{
			this.host.LogOn("Casey Hart", "secret", "Test");
			Assert.Equal(new[] { "TBL_CONTACT", "Orders" }, this.host.ActFramework.Tables.GetTables(RecordType.Contact).Select(t => t.Name));
			Assert.Equal("SAMPLE", this.Preference("VERTICAL/SOLUTION"));
			Assert.Equal("1.1", this.Preference("VERTICAL/SCHEMAVERSION"));
			// The first command sets up conversion with a 3600-second timeout, and the config
			// value goes from 0 at command 1 to 1 at command 5.
			Assert.Equal("EstablishConversionSettings: EstablishConversionSettings DB_NAME=Test (timeout 3600)", this.Db.Commands[0]);
			Assert.Contains("CONFIGVALUE = N'0'", this.Db.Commands[1]);
			Assert.Contains("CONFIGVALUE = N'1'", this.Db.Commands[5]);
			Assert.Equal(9, this.Db.Commands.Count);
			// The lock taken for the content creation is released afterwards.
			Assert.Null(this.Db.LockedBy);
			ProgressDialog progress = (ProgressDialog)this.plugin.UpdateManager.ProgressDialog;
			// The dialog keeps its last task text but is hidden once the work is done.
			Assert.Equal("Creating Supplemental files...", progress.TaskText);
			Assert.False(progress.Visible);
			Assert.True(this.Menu(Orders).Enabled);
			Assert.Empty(this.failures);

			// A second run finds the stripped table; a table without a name is only traced.
			SampleTableProvider tables = new SampleTableProvider(SampleContentManager.Content("Tables"), SampleContentManager.Resources);
			// Processing the table provider again adds no second Orders table.
			this.plugin.ProcessProvider(tables, null);
			Assert.Equal(new[] { "TBL_CONTACT", "Orders" }, this.host.ActFramework.Tables.GetTables(RecordType.Contact).Select(t => t.Name));
			Assert.Equal(2, tables.Cast<object>().Count());
			// Enumerating twice gives the same count, so the provider can be enumerated more than
			// once.
			Assert.Equal(2, tables.Cast<object>().Count());
			// The level is raised so that the error for a nameless table is written; the finally
			// block turns tracing off again for later tests.
			VerticalTraceListener.TraceSwitch.Level = System.Diagnostics.TraceLevel.Error;
			try
			{
				// This table has a record type but no name.
				this.plugin.ProcessProvider(new SampleTableProvider(new System.Xml.XmlDocument { InnerXml = "<tables><table recordtype=\"Contact\" /></tables>" }, SampleContentManager.Resources), null);
			}
			finally
			{
				VerticalTraceListener.TraceSwitch.Level = System.Diagnostics.TraceLevel.Off;
			}
			CloseTraceLog();
			string log = File.ReadAllText(TraceLog);
			Assert.Contains("Name and/or record type was null", log);
			Assert.DoesNotContain("NullReferenceException", log);
		}

		[Fact]
		public void UsersWithoutRightsAndUnlockableDatabasesAreRefused()
		{
			this.host.LogOn("Betty Browse", "look", "Test");
			// A browse user causes one PermissionDenied failure and one message box, and the
			// database is left untagged.
			Assert.Equal(ContentManager.FailureResult.PermissionDenied, Assert.Single(this.failures));
			Assert.Single(messageBoxes);
			Assert.False(this.plugin.UpdateManager.ShowProgress);
			Assert.Null(this.Preference("VERTICAL/SOLUTION"));
			this.host.LogOff();

			ActFramework other = new ActFramework();
			other.LogOn("Betty Browse", "look", "localhost", "Test");
			// Another session holds the database lock, so the next logon cannot take it.
			other.Database.LockDatabase(DatabaseLockReason.AddField);
			this.host.LogOn("Casey Hart", "secret", "Test");
			Assert.Equal(ContentManager.FailureResult.DbLockUnattainable, this.failures.Last());
			Assert.Equal(2, messageBoxes.Count);
			Assert.False(this.plugin.UpdateManager.ShowProgress);
			Assert.Null(this.Preference("VERTICAL/SOLUTION"));
			// No command runs when the lock cannot be taken.
			Assert.Empty(this.Db.Commands);
		}

		[Fact]
		public void LogonAndTheHostsDatabaseUpdateApplyPendingSchemaUpdates()
		{
			this.WriteTaggedDatabase();
			string log = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ACT/Log Files/Tagged.log");
			// The tagged copy is at schema 1.0, so logon applies the 1.1 update.
			this.host.LogOn("Casey Hart", "secret", "Tagged");
			Assert.Equal("1.1", this.Preference("VERTICAL/SCHEMAVERSION"));
			Assert.Contains("CUST_Orders", this.Db.Tables.Select(t => t.TableName));
			// The update creates the table without any SQL commands and records itself in the
			// per-database log.
			Assert.Empty(this.Db.Commands);
			Assert.Contains("Schema update 1.1 applied: Tables", File.ReadAllText(log));
			Assert.Null(this.Db.LockedBy);

			File.Delete(log);
			this.host.UpdateDatabase();
			// At the current version the update does nothing and writes no log.
			Assert.False(File.Exists(log));
			this.host.ActFramework.Preferences.UserPreferences.SetStringValue("VERTICAL/SCHEMAVERSION", "1.0", true);
			// Setting the version back to 1.0 makes the host's update apply 1.1 again.
			this.host.UpdateDatabase();
			Assert.Equal("1.1", this.Preference("VERTICAL/SCHEMAVERSION"));
			Assert.True(File.Exists(log));
		}

		[Fact]
		public void NewDatabaseGetsItsContentWithoutTheSqlSetup()
		{
			this.host.CreateDatabase("Fresh", "Dana Admin", "pw");
			Assert.Contains("CUST_Orders", this.Db.Tables.Select(t => t.TableName));
			Assert.Equal("SAMPLE", this.Preference("VERTICAL/SOLUTION"));
			Assert.Equal("1.1", this.Preference("VERTICAL/SCHEMAVERSION"));
			// A new database gets its tables and tag without the SQL setup commands, and the title
			// is branded with its name.
			Assert.Empty(this.Db.Commands);
			Assert.Equal("Sample Vertical - Fresh", this.host.Text);
		}

		[Fact]
		public void MenusArePlacedEnabledPerDatabaseRunRebuiltAndDisabledOnLogoff()
		{
			this.host.LogOn("Betty Browse", "look", "Test");
			CommandBarControl[] reports = this.Menu("act-ui://com.act/application/menu/reports").SubItems;
			Assert.Equal(new[] { Orders, "act-ui://sample/reports/ordersfile" }, reports.Select(c => c.Command));
			// The first vertical report item starts a new section with a separator and has an
			// icon.
			Assert.True(reports[0].HasSeparator);
			Assert.NotNull(reports[0].Icon);
			Assert.Equal("Orders Report", reports[0].Text);
			// The Orders report is disabled for a browse user, while the website help stays
			// enabled.
			Assert.False(this.Menu(Orders).Enabled);
			Assert.True(this.Menu(Website).Enabled);
			this.host.LogOff();

			this.host.LogOn("Casey Hart", "secret", "Test");
			StringWriter output = new StringWriter();
			// Console output is captured to read the report's result, and is restored to standard
			// output afterwards.
			Console.SetOut(output);
			Assert.True(this.host.RunCommand(Orders));
			// The two contact tables are TBL_CONTACT and the Orders table added on logon.
			Assert.Equal("Orders report: 2 contact tables", output.ToString().Trim());
			Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });

			this.host.Explorer.ResetBars();
			Assert.True(this.Menu(Orders).Enabled);
			// After a bar reset, the Orders item is rebuilt at the top of the reports menu and is
			// still enabled.
			Assert.Equal(Orders, this.Menu("act-ui://com.act/application/menu/reports").SubItems[0].Command);
			this.host.LogOff();
			Assert.False(this.Menu(Orders).Enabled);
			Assert.False(this.Menu(Website).Enabled);
			Assert.False(this.Menu("act-ui://sample/reports/ordersfile").Enabled);
			// After logoff, every vertical item is disabled and its command does not run.
			Assert.False(this.host.RunCommand(Website));
			this.host.LogOn("Casey Hart", "secret", "Test");
			Assert.True(this.Menu("act-ui://sample/reports/ordersfile").Enabled);
			// Menus are built once per logon, logoff and bar reset, however many times the user logs on.
			CloseTraceLog();
			// Three logons, two logoffs and one reset make six markers; splitting gives one more
			// piece than there are markers.
			Assert.Equal(6, File.ReadAllText(TraceLog).Split(new[] { "Menu content entered" }, StringSplitOptions.None).Length - 1);
		}

		[Fact]
		public void HelpAboutShowsTheProductInformation()
		{
			AboutDialog about = new AboutDialog();
			this.host.ShowBrandableDialog(about);
			Assert.StartsWith("Sample Vertical version 11.1.0.183x201 (", about.ProductInfo);
			// The culture-string placeholder has been resolved in the product text.
			Assert.DoesNotContain("<culturestring>", about.ProductInfo);
			about.Close();
		}

		[Fact]
		public void UnloadDetachesTheHostsEvents()
		{
			this.WriteTaggedDatabase();
			this.host.UnloadPlugins();
			this.host.LogOn("Casey Hart", "secret", "Tagged");
			// With the plug-in unloaded, logon leaves the schema at 1.0 and the database update
			// changes nothing.
			Assert.Equal("1.0", this.Preference("VERTICAL/SCHEMAVERSION"));
			this.host.UpdateDatabase();
			Assert.Equal("1.0", this.Preference("VERTICAL/SCHEMAVERSION"));
			Assert.Equal("CRM - Tagged", this.host.Text);
			this.host.Explorer.ResetBars();
			// Neither the title nor the menus are branded, and the Orders item is gone.
			Assert.Null(this.Menu(Orders));
		}
	}
}
