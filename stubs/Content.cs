// Stand-in for the CRM's SDK (Act.Framework) and data layer (Act.Data): the database content a plug-in
// defines (tables, fields, templates, sub-entities, pick lists, activity types and series, opportunity
// processes, supplemental files, sync log), kept with the open database of the in-memory CRM (see Framework.cs)
// and in sections of its file; locks, sessions and SQL commands, kept in memory. It is not the CRM; it only
// lets the project run.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Act.Data;
using Act.Framework.Activities;
using Act.Framework.CustomEntities;
using Act.Framework.Database;
using Act.Framework.Histories;
using Act.Framework.Opportunities;
using Act.Framework.PickLists;
using Act.Framework.SupplementalFiles;
using Act.Framework.Synchronization;
using Act.Framework.Synchronization.Utils;
using Series = Act.Framework.ActivitySeries;

namespace Act.Framework
{
	/// <summary>
	/// Keeps a plug-in's database content as lists on CrmDatabase, starting with four built-in TBL_
	/// tables, and saves it as XML sections of the database file. WriteContent replaces each
	/// section and leaves out empty ones, writing only the CUST_ tables; ReadContent rebuilds the
	/// lists. Pick lists are read before fields, because a field's bound pick-list attribute finds
	/// its list by name with First. Activity types are read before series, whose items find their
	/// type by name and get null when none matches. Each manager property of ActFramework builds a
	/// new manager over the open database's lists, a lock is just the holder's user name, and each
	/// executed command is kept as text in the database its connection string names.
	/// </summary>
	public enum RecordType { Contact, Company, Group, Opportunity }
	public enum DatabaseLockReason { AddField }

	internal partial class CrmDatabase
	{
		public string LockedBy;
		public readonly List<TableDescriptor> Tables = Enum.GetValues(typeof(RecordType)).Cast<RecordType>()
			.Select(r => new TableDescriptor("TBL_" + r.ToString().ToUpperInvariant(), r) { TableName = "TBL_" + r.ToString().ToUpperInvariant() }).ToList();
		public readonly List<Database.FieldDescriptor> Fields = new List<Database.FieldDescriptor>();
		public readonly List<TemplateBase> Templates = new List<TemplateBase>();
		public readonly List<CustomEntityDescriptor> SubEntities = new List<CustomEntityDescriptor>();
		public readonly List<PickList> PickLists = new List<PickList>();
		public readonly List<ActivityType> ActivityTypes = new List<ActivityType>();
		public readonly List<Series.ActivitySeries> Series = new List<Series.ActivitySeries>();
		public readonly List<OpportunityProcess> Processes = new List<OpportunityProcess>();
		public readonly List<string> SyncLog = new List<string>();
		public readonly List<string> Commands = new List<string>();

		public static CrmDatabase ByPath(string path)
		{
			lock (open)
				return open[path];
		}

		public ActivityType AddActivityType(string name, string description, Icon icon, bool isActive, BareCustomHistoryType[] historyTypes)
		{
			ActivityType type = new ActivityType
			{
				Name = name, Description = description, Icon = icon, IsActive = isActive, HistoryTypes = historyTypes,
				RegardingPickList = new PickList(PickListType.Character, name + " Regarding", "Regarding items of " + name),
			};
			this.ActivityTypes.Add(type);
			return type;
		}

		static XAttribute Attr(string name, object value) => value == null ? null : new XAttribute(name, value);
		static T Parse<T>(XElement element, string name) => (T)Enum.Parse(typeof(T), (string)element.Attribute(name));

		/// <summary>Replaces a section of the file with the items; an empty section is left out.</summary>
		void Write(string section, IEnumerable<XElement> items)
		{
			this.Root.Element(section)?.Remove();
			List<XElement> list = items.ToList();
			if (list.Count > 0)
				this.Root.Add(new XElement(section, list));
		}

		static IEnumerable<XElement> WriteItems(PickList list) => list.Items.Select(i => new XElement("item", Attr("value", i.Value), Attr("type", i.Type)));

		static void ReadItems(XElement element, PickList list) =>
			list.Items.AddRange(element.Elements("item").Select(i => new PickListItem((string)i.Attribute("value"), Parse<PickListType>(i, "type"))));

		static XElement WriteAttribute(FieldProperty property, object value)
		{
			XElement element = new XElement("attribute", Attr("property", property));
			if (value is DecimalPrecisionAttribute precision)
				element.Add(Attr("left", precision.Left), Attr("right", precision.Right));
			else if (value is DefaultValueAttribute defaultValue)
				element.Add(Attr("type", defaultValue.Value?.GetType().FullName), Attr("value", Convert.ToString(defaultValue.Value, CultureInfo.InvariantCulture)));
			else if (value is LengthAttribute length)
				element.Add(Attr("length", length.Length));
			else if (value is MaskAttribute mask)
				element.Add(Attr("mask", mask.Mask));
			else if (value is PickListAttribute bound)
				element.Add(Attr("picklist", bound.PickList.Name), Attr("limittolist", bound.LimitToList), Attr("multiselect", bound.MultiSelect),
					Attr("typeahead", bound.TypeAhead), Attr("showdescription", bound.ShowDescription));
			return element;
		}

		object ReadAttribute(FieldProperty property, XElement element)
		{
			switch (property)
			{
				case FieldProperty.Precision:
					return new DecimalPrecisionAttribute((int)element.Attribute("left"), (int)element.Attribute("right"));
				case FieldProperty.DefaultValue:
					string type = (string)element.Attribute("type");
					return new DefaultValueAttribute(type == null ? null : Convert.ChangeType((string)element.Attribute("value"), Type.GetType(type), CultureInfo.InvariantCulture));
				case FieldProperty.Length:
					return new LengthAttribute((int)element.Attribute("length"));
				case FieldProperty.Mask:
					return new MaskAttribute((string)element.Attribute("mask"));
				default:
					return new PickListAttribute(this.PickLists.First(p => p.Name == (string)element.Attribute("picklist")), (bool)element.Attribute("limittolist"),
						(bool)element.Attribute("multiselect"), (bool)element.Attribute("typeahead"), (bool)element.Attribute("showdescription"));
			}
		}

		static string IconText(Icon icon)
		{
			if (icon == null)
				return null;
			using (MemoryStream stream = new MemoryStream())
			{
				icon.Save(stream);
				return Convert.ToBase64String(stream.ToArray());
			}
		}

		/// <summary>Writes the content plug-ins defined, custom tables (CUST_) among it, into sections of the file, each replacing what it had.</summary>
		void WriteContent()
		{
			this.Write("tables", this.Tables.Where(t => t.TableName.StartsWith("CUST_")).Select(t => new XElement("table", Attr("name", t.Name), Attr("recordtype", t.RecordType), Attr("tablename", t.TableName))));
			this.Write("picklists", this.PickLists.Select(p => new XElement("picklist", Attr("name", p.Name), Attr("type", p.Type), Attr("description", p.Description),
				Attr("autoinsert", p.IsAutoInsert), Attr("editable", p.IsEditable), WriteItems(p))));
			this.Write("fields", this.Fields.Select(f => new XElement("field", Attr("name", f.Name), Attr("recordtype", f.RecordType), Attr("type", f.FieldDataType),
				Attr("column", f.ColumnName), Attr("table", f.TableName), Attr("primary", f.IsPrimary), Attr("readonly", f.IsReadOnly), Attr("allowempty", f.AllowEmpty),
				Attr("tracked", f.IsTracked), Attr("resize", f.NeedsResize), f.Attributes.Select(a => WriteAttribute(a.Key, a.Value)))));
			this.Write("templates", this.Templates.Select(t => new XElement(t is AddressTemplate ? "address" : "phone", Attr("name", t.Name), Attr("recordtype", t.RecordType))));
			this.Write("subentities", this.SubEntities.Select(e => new XElement("subentity", Attr("name", e.Name), Attr("displayname", e.DisplayName),
				Attr("parent", e.Parent), Attr("definefields", e.IsDefineFields), Attr("description", e.Description))));
			this.Write("activitytypes", this.ActivityTypes.Select(t => new XElement("activitytype", Attr("name", t.Name), Attr("description", t.Description),
				Attr("active", t.IsActive), Attr("icon", IconText(t.Icon)), new XElement("regarding", WriteItems(t.RegardingPickList)),
				t.HistoryTypes.Select(h => new XElement("result", Attr("name", h.Name), Attr("description", h.Description), Attr("cleartype", h.ClearType), Attr("default", h.IsDefault))))));
			this.Write("activityseries", this.Series.Select(s => new XElement("series", Attr("name", s.Name), Attr("description", s.Description),
				s.Items.Select(i => new XElement("item", Attr("id", i.ID), Attr("type", i.Type?.Name), Attr("regarding", i.Regarding), Attr("priority", i.Priority?.Name),
					Attr("duration", i.Duration), Attr("color", ColorTranslator.ToHtml(i.BannerColor)), Attr("alarmed", i.IsAlarmed), Attr("leadminutes", i.LeadMinutes),
					Attr("noweekends", i.IsNoWeekends), Attr("offset", i.AnchorOffset), Attr("period", i.AnchorOffsetPeriod))))));
			this.Write("processes", this.Processes.Select(p => new XElement("process", Attr("name", p.Name), Attr("description", p.Description), Attr("status", p.Status),
				p.Stages.Select(s => new XElement("stage", Attr("name", s.Name), Attr("description", s.Description), Attr("probability", s.Probability), Attr("ordinal", s.Ordinal))))));
			this.Write("synclog", this.SyncLog.Select(l => new XElement("entry", l)));
		}

		/// <summary>Reads the content the file's sections hold, as the last save wrote it.</summary>
		void ReadContent()
		{
			foreach (XElement t in this.Items("tables"))
				this.Tables.Add(new TableDescriptor((string)t.Attribute("name"), Parse<RecordType>(t, "recordtype")) { TableName = (string)t.Attribute("tablename") });
			foreach (XElement p in this.Items("picklists"))
			{
				PickList list = new PickList(Parse<PickListType>(p, "type"), (string)p.Attribute("name"), (string)p.Attribute("description"))
					{ IsAutoInsert = (bool)p.Attribute("autoinsert"), IsEditable = (bool)p.Attribute("editable") };
				ReadItems(p, list);
				this.PickLists.Add(list);
			}
			foreach (XElement f in this.Items("fields"))
			{
				Database.FieldDescriptor field = new Database.FieldDescriptor((string)f.Attribute("name"), Parse<RecordType>(f, "recordtype"), Parse<FieldDataType>(f, "type"))
				{
					IsPrimary = (bool)f.Attribute("primary"), IsReadOnly = (bool)f.Attribute("readonly"), AllowEmpty = (bool)f.Attribute("allowempty"),
					IsTracked = (bool)f.Attribute("tracked"), NeedsResize = (bool)f.Attribute("resize"),
				};
				field.SetColumnName((string)f.Attribute("column"));
				field.SetTableName((string)f.Attribute("table"));
				foreach (XElement a in f.Elements("attribute"))
				{
					FieldProperty property = Parse<FieldProperty>(a, "property");
					field.Attributes[property] = this.ReadAttribute(property, a);
				}
				this.Fields.Add(field);
			}
			foreach (XElement t in this.Items("templates"))
				this.Templates.Add(t.Name == "address" ? (TemplateBase)new AddressTemplate((string)t.Attribute("name"), Parse<RecordType>(t, "recordtype"))
					: new PhoneTemplate((string)t.Attribute("name"), Parse<RecordType>(t, "recordtype")));
			foreach (XElement e in this.Items("subentities"))
				this.SubEntities.Add(new CustomEntityDescriptor { Name = (string)e.Attribute("name"), DisplayName = (string)e.Attribute("displayname"),
					Parent = Parse<ParentEntity>(e, "parent"), IsDefineFields = (bool)e.Attribute("definefields"), Description = (string)e.Attribute("description") });
			foreach (XElement t in this.Items("activitytypes"))
			{
				string icon = (string)t.Attribute("icon");
				ActivityType type = this.AddActivityType((string)t.Attribute("name"), (string)t.Attribute("description"), icon == null ? null : new Icon(new MemoryStream(Convert.FromBase64String(icon))),
					(bool)t.Attribute("active"), t.Elements("result").Select(h => new BareCustomHistoryType((string)h.Attribute("name"), (string)h.Attribute("description"),
						Parse<HistoryClearType>(h, "cleartype"), (bool)h.Attribute("default"))).ToArray());
				ReadItems(t.Element("regarding"), type.RegardingPickList);
			}
			foreach (XElement s in this.Items("activityseries"))
			{
				Series.ActivitySeries series = new Series.ActivitySeries { Name = (string)s.Attribute("name"), Description = (string)s.Attribute("description") };
				series.Items.AddRange(s.Elements("item").Select(i => new Series.ActivitySeriesItem((Guid)i.Attribute("id"))
				{
					Type = this.ActivityTypes.FirstOrDefault(t => t.Name == (string)i.Attribute("type")), Regarding = (string)i.Attribute("regarding"),
					Priority = i.Attribute("priority") == null ? null : new ActivityPriority { Name = (string)i.Attribute("priority") }, Duration = (int)i.Attribute("duration"),
					BannerColor = ColorTranslator.FromHtml((string)i.Attribute("color")), IsAlarmed = (bool)i.Attribute("alarmed"), LeadMinutes = (int)i.Attribute("leadminutes"),
					IsNoWeekends = (bool)i.Attribute("noweekends"), AnchorOffset = (int)i.Attribute("offset"), AnchorOffsetPeriod = Parse<Series.AnchorOffsetPeriod>(i, "period"),
				}));
				this.Series.Add(series);
			}
			foreach (XElement p in this.Items("processes"))
				this.Processes.Add(new OpportunityProcess { Name = (string)p.Attribute("name"), Description = (string)p.Attribute("description"), Status = Parse<ProcessStatus>(p, "status"),
					Stages = p.Elements("stage").Select(s => new StageInfo { Name = (string)s.Attribute("name"), Description = (string)s.Attribute("description"),
						Probability = (int)s.Attribute("probability"), Ordinal = (int)s.Attribute("ordinal") }).ToArray() });
			this.SyncLog.AddRange(this.Items("synclog").Select(e => e.Value));
		}
	}

	public class DatabaseManager
	{
		readonly ActFramework framework;
		internal DatabaseManager(ActFramework framework) { this.framework = framework; }

		/// <summary>A lock another user holds cannot be taken.</summary>
		public bool CanILockImmediately()
		{
			string holder = this.framework.Db.LockedBy;
			return holder == null || holder == this.framework.CurrentUser.Name;
		}

		public void LockDatabase(DatabaseLockReason reason)
		{
			if (!this.CanILockImmediately())
				throw new Exceptions.LockedDatabaseException(this.framework.Db.LockedBy);
			this.framework.Db.LockedBy = this.framework.CurrentUser.Name;
		}

		public void UnlockDatabase()
		{
			if (this.framework.Db.LockedBy == this.framework.CurrentUser.Name)
				this.framework.Db.LockedBy = null;
		}
	}

	public class SessionManager
	{
		readonly ActFramework framework;
		internal SessionManager(ActFramework framework) { this.framework = framework; }

		public bool IsSubscriber => (bool?)this.framework.CurrentUser.Element.Attribute("subscriber") ?? false;
		public string CurrentDatabase => this.framework.Db.Name;
		public CommandLoader CommandLoader => new CommandLoader(this.framework.Db.FilePath);
	}

	public class UserPreferencesDB
	{
		readonly UserPreferences preferences;
		internal UserPreferencesDB(UserPreferences preferences) { this.preferences = preferences; }

		public void AdminUpdateDBPreference(string key, string value) => this.preferences.SetStringValue(key, value, true);

		public Hashtable RetrieveAllDBPreferencesForCurrentUser()
		{
			Hashtable all = new Hashtable();
			foreach (var pref in this.preferences.All())
				all[(string)pref.Attribute("name")] = (string)pref.Attribute("value");
			return all;
		}
	}

	public class SchemaMetaData
	{
		readonly ActFramework framework;
		internal SchemaMetaData(ActFramework framework) { this.framework = framework; }

		/// <summary>The tables by their names in the database.</summary>
		public IDictionary TableByName => this.framework.Db.Tables.ToDictionary(t => t.TableName, t => (object)t);
		/// <summary>The stand-in's content is always current: there is nothing to reload.</summary>
		public void Reload(bool notify) { }
	}

	public class DefineFieldsMetaData
	{
		internal DefineFieldsMetaData() { }
		/// <summary>The stand-in's content is always current: there is nothing to reload.</summary>
		public void Reload(bool notify) { }
	}

	public partial class ActFramework
	{
		public string CurrentDatabase => this.Db?.Name;
		public SessionManager SessionManager => new SessionManager(this);
		public DatabaseManager Database => new DatabaseManager(this);
		public SchemaMetaData SchemaMetaData => new SchemaMetaData(this);
		public DefineFieldsMetaData DefineFieldsMetaData => new DefineFieldsMetaData();
		public FieldManager Fields => new FieldManager(this);
		public TableManager Tables => new TableManager(this);
		public TemplateManager Templates => new TemplateManager(this);
		public CustomEntityManager CustomEntities => new CustomEntityManager(this);
		public PickListManager PickLists => new PickListManager(this);
		public ActivityManager Activities => new ActivityManager(this);
		public Series.ActivitySeriesManager ActivitySeries => new Series.ActivitySeriesManager(this);
		public StageManager StageManager => new StageManager(this);
		public SynchronizationManager SynchronizationManager => new SynchronizationManager(this);

		/// <summary>Applies the settings of the open database, which must be the one named.</summary>
		public void SetRelevantDBSettings(string database)
		{
			if (!string.Equals(database, this.CurrentDatabase, StringComparison.OrdinalIgnoreCase))
				throw new ArgumentException("Not the open database: " + database);
		}
	}
}

namespace Act.Framework.Exceptions
{
	public class LockedDatabaseException : Exception
	{
		public LockedDatabaseException(string holder) : base("The database is locked by " + holder + ".") { }
	}
}

namespace Act.Framework.Dialogs
{
	public static class DialogIds
	{
		public static readonly Guid HelpAbout = new Guid("40408256-18E5-48b3-9A16-6AF816D4E6C5");
	}
}

namespace Act.Framework.Features
{
	public static class FeatureManager
	{
		public static readonly object Database_DefineFields = "Database/DefineFields";
		public static readonly object Database_Lock = "Database/Lock";
	}
}

namespace Act.Framework.Database
{
	public enum FieldDataType { Boolean, Character, Currency, DateTime, Decimal, Integer, LongString, MemoCharacter, Note, Relationship, TinyInteger, URI }
	public enum FieldDescriptorAccess { None }
	public enum FieldProperty { BoundPickList, DefaultValue, Length, Mask, Precision }
	public enum EntityState { Modified }

	public class DecimalPrecisionAttribute
	{
		public DecimalPrecisionAttribute(int left, int right) { this.Left = left; this.Right = right; }
		public int Left { get; }
		public int Right { get; }
	}

	public class DefaultValueAttribute
	{
		public DefaultValueAttribute(object value) { this.Value = value; }
		public object Value { get; }
	}

	public class LengthAttribute
	{
		public LengthAttribute(int length) { this.Length = length; }
		public int Length { get; }
	}

	public class MaskAttribute
	{
		public MaskAttribute(string mask) { this.Mask = mask; }
		public string Mask { get; }
	}

	public class PickListAttribute
	{
		public PickListAttribute(PickList pickList, bool limitToList, bool multiSelect, bool typeAhead, bool showDescription)
		{
			this.PickList = pickList;
			this.LimitToList = limitToList;
			this.MultiSelect = multiSelect;
			this.TypeAhead = typeAhead;
			this.ShowDescription = showDescription;
		}

		public PickList PickList { get; }
		public bool LimitToList { get; }
		public bool MultiSelect { get; }
		public bool TypeAhead { get; }
		public bool ShowDescription { get; }
	}

	public class FieldAttributeCollection : Dictionary<FieldProperty, object> { }

	/// <summary>Notifications of schema changes, suspended while content is created; the stand-in sends none.</summary>
	public static class DescriptorBaseManager
	{
		public static void SuspendNotification() { }
		public static void ResumeNotification() { }
	}

	public class TableDescriptor
	{
		public TableDescriptor(string name, RecordType recordType)
		{
			this.Name = name;
			this.RecordType = recordType;
			this.TableName = "CUST_" + name;
		}

		public string Name { get; }
		public RecordType RecordType { get; }
		/// <summary>The table's name in the database; custom tables have the CUST_ prefix.</summary>
		public string TableName { get; internal set; }
	}

	public class TableDescriptorCollection : List<TableDescriptor>
	{
		internal TableDescriptorCollection(IEnumerable<TableDescriptor> tables) : base(tables) { }
	}

	public class TableManager
	{
		readonly ActFramework framework;
		internal TableManager(ActFramework framework) { this.framework = framework; }

		public TableDescriptorCollection GetTables(RecordType recordType) => new TableDescriptorCollection(this.framework.Db.Tables.Where(t => t.RecordType == recordType));

		public void Save(TableDescriptor table, string name)
		{
			if (!this.framework.Db.Tables.Contains(table))
				this.framework.Db.Tables.Add(table);
		}
	}

	public class FieldDescriptor
	{
		public FieldDescriptor(string name, RecordType recordType, FieldDataType dataType)
		{
			this.Name = name;
			this.RecordType = recordType;
			this.FieldDataType = dataType;
			this.ColumnName = name;
		}

		public string Name { get; set; }
		public RecordType RecordType { get; }
		public FieldDataType FieldDataType { get; private set; }
		public string ColumnName { get; private set; }
		public string TableName { get; private set; }
		public bool IsPrimary { get; set; }
		public bool IsReadOnly { get; set; }
		public bool AllowEmpty { get; set; } = true;
		public bool IsTracked { get; set; }
		public bool NeedsResize { get; set; }
		public FieldAttributeCollection Attributes { get; } = new FieldAttributeCollection();

		public void SetColumnName(string name) => this.ColumnName = name;
		public void SetTableName(string name) => this.TableName = name;
		public void SetFieldType(FieldDataType type) => this.FieldDataType = type;
		/// <summary>Every field is saved as it is, so its state is not kept.</summary>
		public void SetEntityState(EntityState state) { }

		/// <summary>Text fields bind to character pick lists, number fields to number ones, dates to date ones.</summary>
		public bool CanBindTo(PickListType type)
		{
			switch (this.FieldDataType)
			{
				case FieldDataType.Character:
				case FieldDataType.LongString:
				case FieldDataType.MemoCharacter:
					return type == PickListType.Character;
				case FieldDataType.Integer:
				case FieldDataType.TinyInteger:
				case FieldDataType.Decimal:
				case FieldDataType.Currency:
					return type == PickListType.Number;
				case FieldDataType.DateTime:
					return type == PickListType.Date;
			}
			return false;
		}
	}

	public class FieldManager
	{
		readonly ActFramework framework;
		internal FieldManager(ActFramework framework) { this.framework = framework; }

		public FieldDescriptor GetField(RecordType recordType, FieldDescriptorAccess access, string name) =>
			this.framework.Db.Fields.FirstOrDefault(f => f.RecordType == recordType && (string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase) || string.Equals(f.ColumnName, name, StringComparison.OrdinalIgnoreCase)));

		/// <summary>The stand-in's schema is always current: there is nothing to refresh.</summary>
		public void RefreshSchema() { }
		public void RefreshSchema(bool notify) { }

		public void Save(FieldDescriptor field)
		{
			if (!this.framework.Db.Fields.Contains(field))
				this.framework.Db.Fields.Add(field);
		}

		public void Save(FieldDescriptor field, string columnName)
		{
			field.SetColumnName(columnName);
			this.Save(field);
		}
	}

	public class TemplateBase
	{
		protected TemplateBase(string name, RecordType recordType)
		{
			this.Name = name;
			this.RecordType = recordType;
		}

		public string Name { get; }
		public RecordType RecordType { get; }
	}

	public class AddressTemplate : TemplateBase
	{
		public AddressTemplate(string name, RecordType recordType) : base(name, recordType) { }
	}

	public class PhoneTemplate : TemplateBase
	{
		public PhoneTemplate(string name, RecordType recordType) : base(name, recordType) { }
	}

	public class TemplateManager
	{
		readonly ActFramework framework;
		internal TemplateManager(ActFramework framework) { this.framework = framework; }

		/// <summary>The stand-in's templates are always current: there is nothing to refresh.</summary>
		public void RefreshSchema() { }

		public void Save(TemplateBase template)
		{
			if (template == null)
				throw new ArgumentNullException(nameof(template));
			this.framework.Db.Templates.Add(template);
		}
	}
}

namespace Act.Framework.CustomEntities
{
	public enum ParentEntity { Contact, Company, Group, Opportunity }

	public class CustomEntityDescriptor
	{
		public string Name { get; internal set; }
		public string DisplayName { get; internal set; }
		public ParentEntity Parent { get; internal set; }
		public bool IsDefineFields { get; internal set; }
		public string Description { get; internal set; }
	}

	public class CustomEntityManager
	{
		readonly ActFramework framework;
		internal CustomEntityManager(ActFramework framework) { this.framework = framework; }

		public CustomEntityDescriptor[] GetCustomSubEntities() => this.framework.Db.SubEntities.ToArray();

		public void CreateCustomSubEntity(string name, string displayName, ParentEntity parent, bool isDefineFields, string description) =>
			this.framework.Db.SubEntities.Add(new CustomEntityDescriptor { Name = name, DisplayName = displayName, Parent = parent, IsDefineFields = isDefineFields, Description = description });
	}
}

namespace Act.Framework.PickLists
{
	public enum PickListType { Character, Number, Date }

	public class PickListItem
	{
		public PickListItem(string value) : this(value, PickListType.Character) { }
		public PickListItem(string value, PickListType type) { this.Value = value; this.Type = type; }

		public string Value { get; }
		public PickListType Type { get; }

		/// <summary>Items with the same value, in any case, are the same item.</summary>
		public override bool Equals(object obj) => obj is PickListItem item && string.Equals(item.Value, this.Value, StringComparison.OrdinalIgnoreCase);
		public override int GetHashCode() => (this.Value ?? "").ToUpperInvariant().GetHashCode();
	}

	public class PickListItemCollection : List<PickListItem> { }

	public class PickList
	{
		internal PickList(PickListType type, string name, string description)
		{
			this.Type = type;
			this.Name = name;
			this.Description = description;
		}

		public string Name { get; }
		public string Description { get; }
		public PickListType Type { get; }
		public bool IsAutoInsert { get; set; }
		public bool IsEditable { get; set; }
		public PickListItemCollection Items { get; } = new PickListItemCollection();
	}

	public class PickListManager
	{
		readonly ActFramework framework;
		internal PickListManager(ActFramework framework) { this.framework = framework; }

		public PickList CreatePickList(PickListType type, string name, string description) => new PickList(type, name, description);
		public PickList GetPickList(string name) => this.framework.Db.PickLists.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));

		/// <summary>Saves the pick list; a new one is added to the database.</summary>
		public void UpdatePickList(PickList pickList)
		{
			if (!this.framework.Db.PickLists.Contains(pickList) && !this.framework.Db.ActivityTypes.Any(t => t.RegardingPickList == pickList))
				this.framework.Db.PickLists.Add(pickList);
		}
	}
}

namespace Act.Framework.Histories
{
	public enum HistoryClearType { Completed, NotCompleted, Erased }
}

namespace Act.Framework.Activities
{
	public class ActivityPriority
	{
		public string Name { get; internal set; }
	}

	public class BareCustomHistoryType
	{
		public BareCustomHistoryType(string name, string description, HistoryClearType clearType, bool isDefault)
		{
			this.Name = name;
			this.Description = description;
			this.ClearType = clearType;
			this.IsDefault = isDefault;
		}

		public string Name { get; }
		public string Description { get; }
		public HistoryClearType ClearType { get; }
		public bool IsDefault { get; }
	}

	public class ActivityType
	{
		public string Name { get; internal set; }
		public string Description { get; internal set; }
		public Icon Icon { get; internal set; }
		public bool IsActive { get; internal set; }
		public BareCustomHistoryType[] HistoryTypes { get; internal set; }
		internal PickList RegardingPickList;
	}

	public class ActivityManager
	{
		static readonly string[] priorities = { "Low", "Medium", "High" };
		readonly ActFramework framework;
		internal ActivityManager(ActFramework framework) { this.framework = framework; }

		IEnumerable<ActivityType> Types
		{
			get
			{
				CrmDatabase db = this.framework.Db;
				lock (db)
				{
					if (db.ActivityTypes.Count == 0)
						foreach (string name in new[] { "Call", "Meeting", "To-do" })
							db.AddActivityType(name, name, null, true, new BareCustomHistoryType[0]);
				}
				return db.ActivityTypes;
			}
		}

		public ActivityPriority GetActivityPriority(string name)
		{
			string known = priorities.FirstOrDefault(p => string.Equals(p, name, StringComparison.OrdinalIgnoreCase));
			return known == null ? null : new ActivityPriority { Name = known };
		}

		public ActivityType GetActivityType(string name) => this.Types.FirstOrDefault(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase));
		public ActivityType[] GetActivityTypes(bool includeInactive) => this.Types.Where(t => includeInactive || t.IsActive).ToArray();
		public PickList GetRegardingPicklist(ActivityType type) => type.RegardingPickList;
	}

	public class ActivityManagerDB
	{
		readonly ActFramework framework;
		public ActivityManagerDB(ActFramework framework) { this.framework = framework; }

		public void InsertCustomActivityType(string name, string description, Icon icon, bool isActive, BareCustomHistoryType[] historyTypes)
		{
			if (new ActivityManager(this.framework).GetActivityType(name) != null)
				throw new ArgumentException("The activity type exists: " + name);
			this.framework.Db.AddActivityType(name, description, icon, isActive, historyTypes);
		}
	}
}

namespace Act.Framework.ActivitySeries
{
	using Act.Framework.Activities;

	public enum AnchorOffsetPeriod { Days }

	public class ActivitySeriesItem
	{
		public ActivitySeriesItem(Guid id) { this.ID = id; }
		public Guid ID { get; }
		public ActivityType Type { get; set; }
		public string Regarding { get; set; }
		public ActivityPriority Priority { get; set; }
		public int Duration { get; set; }
		public Color BannerColor { get; set; }
		public bool IsAlarmed { get; set; }
		public int LeadMinutes { get; set; }
		public bool IsNoWeekends { get; set; }
		public int AnchorOffset { get; set; }
		public AnchorOffsetPeriod AnchorOffsetPeriod { get; set; }
	}

	public class ActivitySeriesItemCollection : List<ActivitySeriesItem> { }

	public class ActivitySeries
	{
		public string Name { get; set; }
		public string Description { get; set; }
		public ActivitySeriesItemCollection Items { get; } = new ActivitySeriesItemCollection();
	}

	public class ActivitySeriesList : List<ActivitySeries>
	{
		internal ActivitySeriesList(IEnumerable<ActivitySeries> series) : base(series) { }
	}

	public class ActivitySeriesManager
	{
		readonly ActFramework framework;
		internal ActivitySeriesManager(ActFramework framework) { this.framework = framework; }

		public ActivitySeries CreateSeries() => new ActivitySeries();
		public ActivitySeriesList GetActivitySeriesTemplates() => new ActivitySeriesList(this.framework.Db.Series);
		public void InsertActivitySeries(ActivitySeries series) => this.framework.Db.Series.Add(series);
	}
}

namespace Act.Framework.Opportunities
{
	public enum ProcessStatus { Active, Inactive }

	public class StageInfo
	{
		public string Name { get; set; }
		public string Description { get; set; }
		public int Probability { get; set; }
		public int Ordinal { get; set; }
	}

	public class OpportunityProcess
	{
		public string Name { get; internal set; }
		public string Description { get; internal set; }
		public ProcessStatus Status { get; internal set; }
		public StageInfo[] Stages { get; internal set; }
	}

	public class StageManager
	{
		readonly ActFramework framework;
		internal StageManager(ActFramework framework) { this.framework = framework; }

		public void CreateProcess(string name, string description, ProcessStatus status, StageInfo[] stages) =>
			this.framework.Db.Processes.Add(new OpportunityProcess { Name = name, Description = description, Status = status, Stages = stages });
	}
}

namespace Act.Framework.SupplementalFiles
{
	public enum SupplementalType { Null, FileSystemTemplate, ReportTemplate, UILayout, PortalLayout }

	/// <summary>The workgroup folder beside the database file, with a folder per kind of file.</summary>
	public class Workgroup
	{
		readonly ActFramework framework;
		internal Workgroup(ActFramework framework) { this.framework = framework; }

		public string Path => System.IO.Path.Combine(System.IO.Path.GetDirectoryName(this.framework.Db.FilePath), this.framework.Db.Name + "-workgroup");
		public string GetLocalPath(ActFramework framework) => string.Empty;

		public string GetTypePath(SupplementalType type, bool create)
		{
			string folder = type == SupplementalType.FileSystemTemplate ? "Templates" : type == SupplementalType.ReportTemplate ? "Reports"
				: type == SupplementalType.UILayout ? "Layouts" : type == SupplementalType.PortalLayout ? "Dashboards" : throw new ArgumentException(type.ToString());
			if (create)
				Directory.CreateDirectory(System.IO.Path.Combine(this.Path, folder));
			return folder;
		}
	}

	public partial class SupplementalFileManager
	{
		public Workgroup Workgroup => new Workgroup(this.framework);
	}
}

namespace Act.Framework.Synchronization.Utils
{
	public enum SupplementalFileType { FileSystemTemplate, ReportTemplate, UILayout, PortalLayout }
	public enum SyncOperationType { Install }
}

namespace Act.Framework.Synchronization
{
	/// <summary>Synchronization is on when the database file's root says sync="true".</summary>
	public class SynchronizationManager
	{
		readonly ActFramework framework;
		internal SynchronizationManager(ActFramework framework) { this.framework = framework; }

		public bool IsSyncEnabled => (bool?)this.framework.Db.Root.Attribute("sync") ?? false;
		public void AddFileToSyncLogs(string filePath, SupplementalFileType fileType, SyncOperationType operation) =>
			this.framework.Db.SyncLog.Add(operation + " " + fileType + " " + filePath);
	}
}

namespace Act.Data
{
	using System.Data;

	public enum EntityType { UnknownEntity }

	public class Parameter
	{
		public string Name { get; internal set; }
		public object Value { get; set; }
	}

	public class ParameterCollection : List<Parameter>
	{
		/// <summary>The parameter of that name, added when missing.</summary>
		public Parameter this[string name]
		{
			get
			{
				Parameter parameter = this.FirstOrDefault(p => p.Name == name);
				if (parameter == null)
					this.Add(parameter = new Parameter { Name = name });
				return parameter;
			}
		}
	}

	public class Command : IDisposable
	{
		public Command(string name, string text, string description, ParameterCollection parameters, CommandType commandType)
		{
			this.Name = name;
			this.Text = text;
			this.Parameters = parameters;
		}

		public string Name { get; }
		public string Text { get; set; }
		public ParameterCollection Parameters { get; }
		public int CommandTimeout { get; set; } = 30;
		public ActDb.ConnectionString ConnectionString { get; set; }
		public void Dispose() { }

		public override string ToString() => this.Name + ": " + this.Text + string.Concat(this.Parameters.Select(p => " " + p.Name + "=" + p.Value)) + " (timeout " + this.CommandTimeout + ")";
	}

	/// <summary>The open database's named commands; its connection string is the database file.</summary>
	public class CommandLoader
	{
		internal CommandLoader(string connectionString) { this.ConnectionString = connectionString; }
		public string ConnectionString { get; }

		public Command GetCommand(EntityType entityType, string name) =>
			new Command(name, name, name, new ParameterCollection(), CommandType.StoredProcedure) { ConnectionString = new ActDb.ConnectionString(this.ConnectionString) };
	}

	/// <summary>The CRM's SQL Server is not here: each command run is kept in its database, as it was run.</summary>
	public class CommandProcessor
	{
		public void ExecuteNonQuery(Command command) => Act.Framework.CrmDatabase.ByPath(command.ConnectionString.Value).Commands.Add(command.ToString());
	}
}

namespace Act.Data.ActDb
{
	public class ConnectionString
	{
		public ConnectionString(string connectionString) { this.Value = connectionString; }
		public string Value { get; }
	}
}
