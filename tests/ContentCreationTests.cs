/*
 * Tests of what the sample vertical writes into the "Test" database at its first logon: a
 * sub-entity, fields with their attributes and templates, a pick list, activity types, an activity
 * series, an opportunity process, supplemental files and menus. Each test logs on through the
 * host, then asserts on the content it reads back through Db. Several tests run one provider again
 * over inline XML to check how a rerun merges with content that already exists. Others check that
 * the content is stored in the database's XML file, read back when a copy of that file is opened,
 * and kept through a logoff or a bar reset.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Act.Framework.Activities;
using Act.Framework.ActivitySeries;
using Act.Framework.Database;
using Act.Framework.Histories;
using Act.Framework.PickLists;
using SampleVertical;
using Xunit;

namespace Tests
{
	/// <summary>What the sample vertical creates on its first logon to the test database.</summary>
	public class ContentCreationTests : VerticalFixture
	{
		/// <summary>
		/// Every test logs on as the same user. Only the sync and reopen tests pass a database
		/// name, and each first writes that database's XML file beside Test.xml.
		/// </summary>
		void LogOn(string database = "Test") => this.host.LogOn("Casey Hart", "secret", database);

		/// <summary>Runs a provider of the sample again over other content, as a schema update does.</summary>
		void Run(Vertical.Framework.BaseProvider provider) => this.plugin.ProcessProvider(provider, null);
		/// <summary>
		/// Setting InnerXml parses the string at once, so malformed inline XML throws XmlException
		/// before any provider runs.
		/// </summary>
		static XmlDocument Xml(string xml) => new XmlDocument { InnerXml = xml };

		/// <summary>
		/// Single throws when no field or more than one field has the name, so every lookup also
		/// checks that a rerun left no duplicate field behind.
		/// </summary>
		Act.Framework.Database.FieldDescriptor Field(string name) => this.Db.Fields.Single(f => f.Name == name);

		[Fact]
		public void SubEntitiesNeedEveryValueAndUniqueNames()
		{
			this.LogOn();
			var vehicles = this.Db.SubEntities.Single();
			Assert.Equal(new object[] { "Vehicles", "Vehicles", Act.Framework.CustomEntities.ParentEntity.Contact, true, "Vehicles a contact owns" },
				new object[] { vehicles.Name, vehicles.DisplayName, vehicles.Parent, vehicles.IsDefineFields, vehicles.Description });
			// The log is closed before it is read so its full text is in the file when
			// File.ReadAllText opens it.
			CloseTraceLog();
			string log = File.ReadAllText(TraceLog);
			Assert.Contains("Custom Sub Entity display name must be unique", log);
			Assert.Contains("description", log);
		}

		[Fact]
		public void FieldsGetTheirColumnsFlagsAttributesAndTemplates()
		{
			this.LogOn();
			// Assert.Equal compares the two sequences element by element, so the fields must exist
			// in this order as well as with these names.
			Assert.Equal(new[] { "Order No.", "Order Total", "Vehicle Make", "Notes Web" }, this.Db.Fields.Select(f => f.Name));
			var orderNumber = this.Field("Order No.");
			Assert.Equal(new object[] { "CUST_Orders", "Vertical_OrderNumber", FieldDataType.Integer, true, 1000 },
				new object[] { orderNumber.TableName, orderNumber.ColumnName, orderNumber.FieldDataType, orderNumber.IsPrimary, ((DefaultValueAttribute)orderNumber.Attributes[FieldProperty.DefaultValue]).Value });
			var total = (DecimalPrecisionAttribute)this.Field("Order Total").Attributes[FieldProperty.Precision];
			// The Order Total precision must be 10 as Left and 2 as Right.
			Assert.Equal(new[] { 10, 2 }, new[] { total.Left, total.Right });
			Assert.Equal(0.5m, ((DefaultValueAttribute)this.Field("Order Total").Attributes[FieldProperty.DefaultValue]).Value);
			Assert.True(this.Field("Order Total").IsTracked);
			var make = this.Field("Vehicle Make");
			Assert.False(make.AllowEmpty);
			Assert.Equal("AAAA", ((MaskAttribute)make.Attributes[FieldProperty.Mask]).Mask);
			Assert.Equal(40, ((LengthAttribute)make.Attributes[FieldProperty.Length]).Length);
			var bound = (PickListAttribute)make.Attributes[FieldProperty.BoundPickList];
			Assert.Equal("Vehicle Make", bound.PickList.Name);
			Assert.True(bound.LimitToList && bound.TypeAhead && !bound.MultiSelect);
			// Notes Web must have no Mask entry at all, not one holding an empty mask.
			Assert.False(this.Field("Notes Web").Attributes.ContainsKey(FieldProperty.Mask));
			// Each template is checked by name and by the class name of its type, so Delivery
			// Address must be an AddressTemplate and Dispatch Phone a PhoneTemplate.
			Assert.Equal(new[] { "Delivery Address:AddressTemplate", "Dispatch Phone:PhoneTemplate" }, this.Db.Templates.Select(t => t.Name + ":" + t.GetType().Name));

			// Rerun over two existing names: afterwards Vehicle Make must be Note, Order No. must
			// stay Integer, and the count must stay 4, so neither entry creates a second field.
			this.Run(new SampleFieldProvider(Xml("<fields><field name=\"Vehicle Make\" recordtype=\"Contact\" fielddatatype=\"Note\" tablename=\"TBL_CONTACT\" />"
				+ "<field name=\"Order No.\" recordtype=\"Contact\" fielddatatype=\"Note\" tablename=\"Orders\" /></fields>"), SampleContentManager.Resources));
			Assert.Equal(FieldDataType.Note, this.Field("Vehicle Make").FieldDataType);
			Assert.Equal(FieldDataType.Integer, this.Field("Order No.").FieldDataType);
			Assert.Equal(4, this.Db.Fields.Count);
			// Two entries named Plate in one document, Character and then Note: the field must end
			// as Note, and Field's Single proves that only one Plate exists.
			this.Run(new SampleFieldProvider(Xml("<fields><field name=\"Plate\" recordtype=\"Contact\" fielddatatype=\"character\" tablename=\"TBL_CONTACT\" />"
				+ "<field name=\"Plate\" recordtype=\"Contact\" fielddatatype=\"note\" tablename=\"TBL_CONTACT\" /></fields>"), SampleContentManager.Resources));
			Assert.Equal(FieldDataType.Note, this.Field("Plate").FieldDataType);
		}

		[Fact]
		public void PickListsAreCreatedOrEditedWithEachItemOnce()
		{
			this.LogOn();
			PickList makes = this.Db.PickLists.Single();
			Assert.Equal(new[] { "Ford", "Volvo" }, makes.Items.Select(i => i.Value));
			Assert.False(makes.IsAutoInsert);
			Assert.True(makes.IsEditable);
			// The list name "vehicle make" and the item "volvo" differ from the stored ones only
			// in case. The same PickList object must be edited, with Saab appended and no second
			// Volvo, and addtolist="true" must turn IsAutoInsert on.
			this.Run(new SamplePickListProvider(Xml("<picklists><picklist name=\"vehicle make\" type=\"Character\" addtolist=\"true\"><item value=\"Saab\" /><item value=\"volvo\" /></picklist></picklists>"), SampleContentManager.Resources));
			Assert.Same(makes, this.Db.PickLists.Single());
			Assert.Equal(new[] { "Ford", "Volvo", "Saab" }, makes.Items.Select(i => i.Value));
			Assert.True(makes.IsAutoInsert);
		}

		[Fact]
		public void ActivityTypesAreInsertedOnceWithResultTypesAndRegardingItems()
		{
			this.LogOn();
			// The three built-in types come first, so indexes 3 and 4 below are Test Drive and
			// Service.
			Assert.Equal(new[] { "Call", "Meeting", "To-do", "Test Drive", "Service" }, this.Db.ActivityTypes.Select(t => t.Name));
			ActivityType drive = this.Db.ActivityTypes[3];
			Assert.Equal("A drive in a vehicle", drive.Description);
			Assert.Equal(new Size(16, 16), drive.Icon.Size);
			// Each result type is flattened to Name|Description|ClearType|IsDefault. Cancelled has
			// an empty description, and only Drove is the default.
			Assert.Equal(new[] { "Drove|The drive took place|Completed|True", "Cancelled||NotCompleted|False" },
				drive.HistoryTypes.Select(h => h.Name + "|" + h.Description + "|" + h.ClearType + "|" + h.IsDefault));
			// The regarding items are read through the framework's Activities for the type, not
			// from the ActivityType itself.
			Assert.Equal(new[] { "New vehicle", "Used vehicle" }, this.host.ActFramework.Activities.GetRegardingPicklist(drive).Items.Select(i => i.Value));
			ActivityType service = this.Db.ActivityTypes[4];
			Assert.True(service.IsActive);
			Assert.Equal(new Size(16, 16), service.Icon.Size);
		}

		[Fact]
		public void ActivitySeriesTemplatesAreCreatedWithTheirItemsAndEnableTheScheduleCommand()
		{
			this.LogOn();
			ActivitySeries series = this.Db.Series.Single();
			Assert.Equal("Welcome a new customer", series.Description);
			ActivitySeriesItem call = series.Items[0];
			// The first item's settings are compared as one array: a Call with a 30 duration, a
			// red banner compared by colour name, an alarm 15 minutes ahead, no weekends and an
			// anchor offset of 1 day.
			Assert.Equal(new object[] { "Call", "Welcome call", "High", 30, Color.Red.Name, true, 15, true, 1, AnchorOffsetPeriod.Days },
				new object[] { call.Type.Name, call.Regarding, call.Priority.Name, call.Duration, call.BannerColor.Name, call.IsAlarmed, call.LeadMinutes, call.IsNoWeekends, call.AnchorOffset, call.AnchorOffsetPeriod });
			Assert.Equal("Test Drive", series.Items[1].Type.Name);
			// After the series exists, the Schedule Activity Series menu command must be enabled.
			Assert.True(this.Menu("act-ui://com.act/application/menu/schedule/scheduleactivityseries").Enabled);
		}

		[Fact]
		public void OpportunityProcessesAreCreatedWithTheirStages()
		{
			this.LogOn();
			var process = this.Db.Processes.Single();
			Assert.Equal(Act.Framework.Opportunities.ProcessStatus.Active, process.Status);
			// Each stage is flattened to Name:Description:Probability:Ordinal. The ordinals run 1
			// to 3 while the probability rises 10, 50, 100.
			Assert.Equal(new[] { "Lead:First contact:10:1", "Test Drive:Drove the vehicle:50:2", "Closed:Signed:100:3" },
				process.Stages.Select(s => s.Name + ":" + s.Description + ":" + s.Probability + ":" + s.Ordinal));
		}

		[Fact]
		public void SupplementalFilesAreCopiedIntoTheWorkgroupLoggedForSyncAndTheLayoutMadeCurrent()
		{
			// Synced.xml is Test.xml with sync="true" on the database element. Its workgroup
			// folder is the database name plus "-workgroup", and Letter.adt is placed there with
			// its own text before logon.
			File.WriteAllText(Path.Combine(this.DataPath, "Synced.xml"), File.ReadAllText(Path.Combine(this.DataPath, "Test.xml")).Replace("<database>", "<database sync=\"true\">"));
			string workgroup = Path.Combine(this.DataPath, "Synced-workgroup");
			Directory.CreateDirectory(Path.Combine(workgroup, "Templates"));
			File.WriteAllText(Path.Combine(workgroup, "Templates", "Letter.adt"), "our own letter");
			this.LogOn("Synced");
			// The existing Letter.adt must keep its text, while the missing report and dashboard
			// are created.
			Assert.Equal("our own letter", File.ReadAllText(Path.Combine(workgroup, "Templates", "Letter.adt")));
			Assert.StartsWith("<report name=\"Orders\">", File.ReadAllText(Path.Combine(workgroup, "Reports", "Orders.rep")));
			Assert.True(File.Exists(Path.Combine(workgroup, "Dashboards", "Sales.dsh")));
			// The second space-separated word of each log line is its kind, and the last path part
			// is its file name. Letter.adt must be logged for sync even though it was not
			// overwritten.
			Assert.Equal(new[] { "FileSystemTemplate Letter.adt", "ReportTemplate Orders.rep", "UILayout Orders.cly", "PortalLayout Sales.dsh" },
				this.Db.SyncLog.Select(l => l.Split(' ')[1] + " " + Path.GetFileName(l)));
			// The copied Orders layout must become the default contact layout and the only
			// available contact view layout.
			Assert.Equal("Orders", this.Preference("VIEWS/CONTACT/DEFAULTLAYOUT"));
			Assert.Single(this.host.UILayoutDesignerManager.GetAvailableLayouts(Act.UI.LayoutDesigner.LayoutType.ContactView));
		}

		[Fact]
		public void ContentIsKeptInTheDatabaseFileAndReadWhenItOpens()
		{
			this.LogOn();
			// Test.xml is copied after the first logon, so the copy already holds all created
			// content and the "Reopened" logon must read it instead of creating it.
			string first = Path.Combine(this.DataPath, "Test.xml"), second = Path.Combine(this.DataPath, "Reopened.xml");
			File.Copy(first, second);
			this.host.LogOff();
			this.LogOn("Reopened");
			// Assert.Same checks that references are rebuilt to the loaded objects: the bound pick
			// list is the database's own list, and the series item's type is the stored activity
			// type.
			Assert.Same(this.Db.PickLists.Single(), ((PickListAttribute)this.Field("Vehicle Make").Attributes[FieldProperty.BoundPickList]).PickList);
			Assert.Equal(1000, ((DefaultValueAttribute)this.Field("Order No.").Attributes[FieldProperty.DefaultValue]).Value);
			Assert.Equal(new Size(16, 16), this.Db.ActivityTypes[3].Icon.Size);
			Assert.Same(this.Db.ActivityTypes[3], this.Db.Series.Single().Items[1].Type);

			// After preferences are written, each listed section must have the same text in both
			// files, so opening the copy and writing it back does not rewrite stored content.
			this.host.ActFramework.Preferences.UserPreferences.WritePreferences();
			XElement before = XDocument.Load(first).Root, after = XDocument.Load(second).Root;
			foreach (string section in new[] { "tables", "picklists", "fields", "templates", "subentities", "activitytypes", "activityseries", "processes" })
				Assert.Equal(before.Element(section).ToString(), after.Element(section).ToString());
		}

		[Fact]
		public void SupplementalMenusRunWithTheOtherMenus()
		{
			this.LogOn();
			Assert.Equal("Orders Report File", this.Menu("act-ui://sample/reports/ordersfile").Text);
			// RunCommand returns true when the supplemental command runs. After ResetBars the menu
			// must still be there, so supplemental menus are rebuilt with the other bars.
			Assert.True(this.host.RunCommand("act-ui://sample/reports/ordersfile"));
			this.host.Explorer.ResetBars();
			Assert.NotNull(this.Menu("act-ui://sample/reports/ordersfile"));
		}
	}
}
