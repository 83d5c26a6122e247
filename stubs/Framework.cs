// Stand-in for the CRM's SDK (Act.Framework): an in-memory CRM whose databases are XML files in the
// folder named by the environment variable ACT_DATA_PATH. It is not the CRM; it only lets the project run.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Act.Framework.Companies;
using Act.Framework.Contacts;
using Act.Framework.Groups;
using Act.Framework.Histories;
using Act.Framework.Lookups;
using Act.Framework.SupplementalFiles;

namespace Act.Framework
{
	/// <summary>An open database file, shared by every ActFramework of the process.</summary>
	internal partial class CrmDatabase
	{
		static readonly Dictionary<string, CrmDatabase> open = new Dictionary<string, CrmDatabase>(StringComparer.OrdinalIgnoreCase);

		public readonly string FilePath, Name;
		public readonly XElement Root;

		CrmDatabase(string path, string name)
		{
			this.FilePath = path;
			this.Name = name;
			this.Root = XDocument.Load(path).Root;
			this.ReadContent();
		}

		public static string DataPath => Environment.GetEnvironmentVariable("ACT_DATA_PATH") ?? ".";

		public static CrmDatabase Open(string name)
		{
			string path = System.IO.Path.GetFullPath(System.IO.Path.Combine(DataPath, name + ".xml"));
			lock (open)
			{
				if (!open.TryGetValue(path, out CrmDatabase db))
				{
					if (!File.Exists(path))
						throw new FileNotFoundException("The database could not be found.", name);
					open[path] = db = new CrmDatabase(path, name);
				}
				return db;
			}
		}

		/// <summary>The child elements of a section such as "contacts", the section created when missing.</summary>
		public XElement Section(string name)
		{
			XElement section = this.Root.Element(name);
			if (section == null)
				this.Root.Add(section = new XElement(name));
			return section;
		}

		public IEnumerable<XElement> Items(string section) => this.Section(section).Elements().ToList();

		public void Save()
		{
			lock (this)
			{
				this.WriteContent();
				this.Root.Document.Save(this.FilePath);
			}
		}
	}

	public class InvalidLogonException : Exception
	{
		public InvalidLogonException() : base("The user name or password is not valid.") { }
	}

	public class NotLoggedOnException : Exception
	{
		public NotLoggedOnException() : base("The framework is not logged on.") { }
	}

	public class PermissionDeniedException : Exception
	{
		public PermissionDeniedException() : base("Permission denied.") { }
		public PermissionDeniedException(string message) : base(message) { }
	}

	public class Role
	{
		static readonly Dictionary<string, Role> roles = new Dictionary<string, Role>(StringComparer.OrdinalIgnoreCase);
		public string Name { get; private set; }

		/// <summary>Administrators and managers may use every feature, other roles none of the database ones.</summary>
		public bool CanI(object feature) => this.Name == "Administrator" || this.Name == "Manager";

		internal static Role Get(string name)
		{
			name = name ?? "Standard";
			lock (roles)
			{
				if (!roles.TryGetValue(name, out Role role))
					roles[name] = role = new Role { Name = name };
				return role;
			}
		}
	}

	public class RoleManager
	{
		public Role Role_Browse => Role.Get("Browse");
	}

	public class User
	{
		internal User(XElement element) { this.Element = element; }
		internal readonly XElement Element;
		public string Name => (string)this.Element.Attribute("name");
		public Guid ID => (Guid)this.Element.Attribute("contact");
		public Role Role => Role.Get((string)this.Element.Attribute("role"));
	}

	public class UserPreferences
	{
		readonly ActFramework framework;
		internal UserPreferences(ActFramework framework) { this.framework = framework; }

		internal IEnumerable<XElement> All() => this.framework.Db.Section("preferences").Elements();
		internal XElement Find(string key) => this.All().FirstOrDefault(e => (string)e.Attribute("name") == key);

		public string GetStringValue(string key, string defaultValue) => (string)this.Find(key)?.Attribute("value") ?? defaultValue;
		public bool GetBoolValue(string key, bool defaultValue) => bool.Parse(this.GetStringValue(key, defaultValue.ToString()));
		public bool GetBoolValue(string key, bool defaultValue, bool cached) => this.GetBoolValue(key, defaultValue);
		public void SetBoolValue(string key, bool value) => this.SetStringValue(key, value.ToString(), true);

		public void SetStringValue(string key, string value, bool save)
		{
			XElement pref = this.Find(key);
			if (pref == null)
				this.framework.Db.Section("preferences").Add(pref = new XElement("preference", new XAttribute("name", key)));
			pref.SetAttributeValue("value", value);
			if (save)
				this.WritePreferences();
		}

		public void WritePreferences() => this.framework.Db.Save();
	}

	public class PreferenceManager
	{
		internal PreferenceManager(ActFramework framework)
		{
			this.UserPreferences = new UserPreferences(framework);
			this.UserPreferencesDB = new UserPreferencesDB(this.UserPreferences);
		}

		public UserPreferences UserPreferences { get; }
		/// <summary>The database's preferences: one store with the user preferences saved to the database.</summary>
		public UserPreferencesDB UserPreferencesDB { get; }
	}

	public partial class ActFramework : IDisposable
	{
		internal CrmDatabase Db;

		public bool IsLoggedOn => this.Db != null;
		public User CurrentUser { get; private set; }
		public RoleManager Roles { get; } = new RoleManager();
		public ContactManager Contacts { get; private set; }
		public CompanyManager Companies { get; private set; }
		public GroupManager Groups { get; private set; }
		public LookupManager Lookups { get; private set; }
		public PreferenceManager Preferences { get; private set; }
		public HistoryManager Histories { get; private set; }
		public SupplementalFileManager SupplementalFileManager { get; private set; }

		public void LogOn(string userName, string password, string host, string database) => this.LogOn(userName, password, "SQL", host, database);

		/// <summary>Opens the database file; the host names no machine here.</summary>
		public void LogOn(string userName, string password, string serverType, string host, string database)
		{
			CrmDatabase db = CrmDatabase.Open(database);
			XElement user = db.Section("users").Elements().FirstOrDefault(u =>
				string.Equals((string)u.Attribute("name"), userName, StringComparison.OrdinalIgnoreCase)
				&& ((string)u.Attribute("password") ?? "") == (password ?? ""));
			if (user == null)
				throw new InvalidLogonException();
			this.Db = db;
			this.CurrentUser = new User(user);
			this.Contacts = new ContactManager(this);
			this.Companies = new CompanyManager(this);
			this.Groups = new GroupManager(this);
			this.Lookups = new LookupManager(this);
			this.Preferences = new PreferenceManager(this);
			this.Histories = new HistoryManager(this);
			this.SupplementalFileManager = new SupplementalFileManager(this);
		}

		public void LogOff()
		{
			this.Db = null;
			this.CurrentUser = null;
		}

		public void Dispose() => this.LogOff();

		internal void CheckLoggedOn()
		{
			if (!this.IsLoggedOn)
				throw new NotLoggedOnException();
		}

		/// <summary>The records of a section of the open database, such as "contacts".</summary>
		internal IEnumerable<XElement> Records(string section)
		{
			this.CheckLoggedOn();
			return this.Db.Items(section);
		}
	}
}

namespace Act.Framework.MutableEntities
{
	public enum AccessType { Public, Private }

	/// <summary>A record of the database: an element whose attributes are its fields.</summary>
	public class MutableEntity
	{
		internal readonly ActFramework Framework;
		internal readonly XElement Element;

		internal MutableEntity(ActFramework framework, XElement element)
		{
			this.Framework = framework;
			this.Element = element;
		}

		public Guid ID => (Guid)this.Element.Attribute("ID");
		internal string Get(string column) => (string)this.Element.Attribute(column);
		internal void Set(string column, object value) => this.Element.SetAttributeValue(column, value?.ToString());
		internal Guid[] Members => (this.Get("CONTACTS") ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(Guid.Parse).ToArray();
	}

	/// <summary>A field of a record, named "TABLE.COLUMN".</summary>
	public class MutableEntityFieldDescriptor
	{
		internal MutableEntityFieldDescriptor(string name) { this.ColumnName = name.Substring(name.IndexOf('.') + 1).ToUpperInvariant(); }

		public string ColumnName { get; }
		public object GetValue(MutableEntity entity) => entity.Get(this.ColumnName);
	}

	/// <summary>A list of records with their keys.</summary>
	public class EntityList<T> : IEnumerable where T : MutableEntity
	{
		internal readonly List<T> Items;
		internal EntityList(IEnumerable<T> items) { this.Items = items.ToList(); }

		public int Count => this.Items.Count;
		public T this[int index] => this.Items[index];
		public Guid[] Keys => this.Items.Select(i => i.ID).ToArray();
		public int IndexOfKey(Guid id) => this.Items.FindIndex(i => i.ID == id);
		public IEnumerator GetEnumerator() => this.Items.GetEnumerator();
	}
}

namespace Act.Shared.Collections
{
	public class TaggedItemCollection
	{
		internal readonly HashSet<Guid> Ids = new HashSet<Guid>();
		public void AddRangeUnique(Guid[] ids) => this.Ids.UnionWith(ids);
	}
}
