// Stand-in for the CRM's SDK (Act.Framework): contacts, companies, groups, histories and attachments of the
// in-memory CRM (see Framework.cs). It is not the CRM; it only lets the project run.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Act.Framework.Contacts;
using Act.Framework.Lookups;
using Act.Framework.MutableEntities;
using Act.Shared.Collections;

namespace Act.Framework.Contacts
{
	[Flags]
	public enum ContactPermission { View = 1, Create = 2, Edit = 4, Delete = 8, CreateHistory = 16 }

	public class Contact : MutableEntity
	{
		internal Contact(ActFramework framework, XElement element) : base(framework, element) { }

		public string FirstName => this.Get("FIRSTNAME");
		public string LastName => this.Get("LASTNAME");

		public AccessType AccessType
		{
			get => this.Get("ACCESS") == "Private" ? AccessType.Private : AccessType.Public;
			set => this.Set("ACCESS", value);
		}

		/// <summary>Setting the full name sets the first and last name too.</summary>
		public string FullName
		{
			get => this.Get("FULLNAME");
			set
			{
				ContactNameParser parser = new ContactNameParser();
				parser.Parse(value);
				this.Set("FULLNAME", value);
				this.Set("FIRSTNAME", parser[ContactNameParser.NamePartType.First]);
				this.Set("LASTNAME", parser[ContactNameParser.NamePartType.Last]);
			}
		}

		/// <summary>Saves the contact into the database file.</summary>
		public void Update()
		{
			this.Framework.CheckLoggedOn();
			if (this.Element.Parent == null)
				this.Framework.Db.Section("contacts").Add(this.Element);
			this.Framework.Db.Save();
		}
	}

	public class ContactFieldDescriptor : MutableEntityFieldDescriptor
	{
		internal ContactFieldDescriptor(string name) : base(name) { }
		public void SetValue(Contact contact, object value) => contact.Set(this.ColumnName, value);
	}

	/// <summary>A named record whose members are contacts: a company or a group.</summary>
	public abstract class ContactSet : MutableEntity
	{
		internal ContactSet(ActFramework framework, XElement element) : base(framework, element) { }
		public string Name => this.Get("NAME");
		public ContactList GetContacts(SortCriteria[] sortCriteria) => SortCriteria.Sort(this.Framework.Contacts.All().Where(c => this.Members.Contains(c.ID)), sortCriteria);
	}

	public class ContactList : EntityList<Contact>
	{
		internal ContactList(IEnumerable<Contact> items) : base(items) { }
		public TaggedItemCollection TaggedItems { get; } = new TaggedItemCollection();
	}

	/// <summary>Splits a name into first and last name: "First Last", "Last, First" or "Last".</summary>
	public class ContactNameParser
	{
		public enum NamePartType { First, Last }

		readonly Dictionary<NamePartType, string> parts = new Dictionary<NamePartType, string>();

		public string this[NamePartType part] => this.parts.TryGetValue(part, out string value) ? value : null;

		public void Parse(string name)
		{
			this.parts.Clear();
			name = (name ?? "").Trim();
			if (name.Length == 0)
				return;
			int comma = name.IndexOf(',');
			int space = name.LastIndexOf(' ');
			if (comma > 0)
			{
				this.parts[NamePartType.Last] = name.Substring(0, comma).Trim();
				string first = name.Substring(comma + 1).Trim();
				if (first.Length > 0)
					this.parts[NamePartType.First] = first;
			}
			else if (space > 0)
			{
				this.parts[NamePartType.First] = name.Substring(0, space).Trim();
				this.parts[NamePartType.Last] = name.Substring(space + 1);
			}
			else
				this.parts[NamePartType.Last] = name;
		}
	}

	public class ContactManager
	{
		readonly ActFramework framework;
		internal ContactManager(ActFramework framework) { this.framework = framework; }

		public ContactNameParser ContactNameParser { get; } = new ContactNameParser();

		public ContactPermission ContactPermission => this.framework.CurrentUser.Role == this.framework.Roles.Role_Browse
			? ContactPermission.View : ContactPermission.View | ContactPermission.Create | ContactPermission.Edit | ContactPermission.Delete | ContactPermission.CreateHistory;

		internal IEnumerable<Contact> All() => this.framework.Records("contacts").Select(e => new Contact(this.framework, e));

		public Contact CreateContact() => new Contact(this.framework, new XElement("contact", new XAttribute("ID", Guid.NewGuid())));
		public ContactFieldDescriptor GetContactFieldDescriptor(string name, bool includeHidden) => new ContactFieldDescriptor(name);
		public MutableEntityFieldDescriptor GetMutableEntityFieldDescriptor(string name, bool includeHidden) => new ContactFieldDescriptor(name);
		public ContactList GetContacts(SortCriteria[] sortCriteria) => SortCriteria.Sort(this.All(), sortCriteria);
		public ContactList GetTaggedContacts(SortCriteria[] sortCriteria, ContactList contacts) => SortCriteria.Sort(contacts.Items.Where(c => contacts.TaggedItems.Ids.Contains(c.ID)), sortCriteria);
		public ContactList GetContactAsContactList(Contact contact) => new ContactList(new[] { contact });
		public Contact GetMyRecord() => this.All().FirstOrDefault(c => c.ID == this.framework.CurrentUser.ID);

		/// <summary>Duplicates are the saved contacts with the same full name, in any case.</summary>
		public ContactList GetDuplicateContacts(Contact contact, bool includePrivate) =>
			new ContactList(this.All().Where(c => c.ID != contact.ID && string.Equals(c.FullName, contact.FullName, StringComparison.OrdinalIgnoreCase)));
	}
}

namespace Act.Framework.Companies
{
	public class Company : ContactSet
	{
		internal Company(ActFramework framework, XElement element) : base(framework, element) { }
	}

	public class CompanyList : EntityList<Company>
	{
		internal CompanyList(IEnumerable<Company> items) : base(items) { }
	}

	public class CompanyManager
	{
		readonly ActFramework framework;
		internal CompanyManager(ActFramework framework) { this.framework = framework; }

		IEnumerable<Company> All() => this.framework.Records("companies").Select(e => new Company(this.framework, e));

		/// <summary>Companies passing every filter; a filter reads "COLUMN IS NULL" or "COLUMN IS NOT NULL".</summary>
		public CompanyList GetCompanies(SortCriteria[] sortCriteria, IFilterCriteria[] filters)
		{
			// In this stub, a filter whose text is not COLUMN IS NULL or COLUMN IS NOT NULL throws
			// ArgumentException. sortCriteria is also ignored, so companies come in stored order,
			// unlike the SDK, which sorts by it.
			IEnumerable<Company> companies = this.All();
			foreach (IFilterCriteria filter in filters ?? new IFilterCriteria[0])
			{
				Match m = Regex.Match(filter.ToString(), @"^\s*(\w+)\s+IS\s+(NOT\s+)?NULL\s*$", RegexOptions.IgnoreCase);
				if (!m.Success)
					throw new ArgumentException("Unsupported filter: " + filter);
				companies = companies.Where(c => string.IsNullOrEmpty(c.Get(m.Groups[1].Value.ToUpperInvariant())) != m.Groups[2].Success);
			}
			return new CompanyList(companies);
		}

		/// <summary>
		/// sortCriteria is ignored in this stub, so companies come in stored order rather than
		/// sorted as the SDK does.
		/// </summary>
		public CompanyList GetCompaniesByID(SortCriteria[] sortCriteria, Guid[] ids) => new CompanyList(this.All().Where(c => ids.Contains(c.ID)));
	}
}

namespace Act.Framework.Groups
{
	public class Group : ContactSet
	{
		internal Group(ActFramework framework, XElement element) : base(framework, element) { }
	}

	public class GroupList : EntityList<Group>
	{
		internal GroupList(IEnumerable<Group> items) : base(items) { }
	}

	public class GroupManager
	{
		readonly ActFramework framework;
		internal GroupManager(ActFramework framework) { this.framework = framework; }

		IEnumerable<Group> All() => this.framework.Records("groups").Select(e => new Group(this.framework, e));

		/// <summary>
		/// Both group queries ignore sortCriteria in this stub and return groups in stored order,
		/// unlike the SDK, which sorts by it.
		/// </summary>
		public GroupList GetGroups(SortCriteria[] sortCriteria) => new GroupList(this.All());
		public GroupList GetGroupsByID(SortCriteria[] sortCriteria, Guid[] ids) => new GroupList(this.All().Where(g => ids.Contains(g.ID)));
	}
}

namespace Act.Framework.Histories
{
	public enum SystemHistoryType { Email, Task, Note }

	public class HistoryType
	{
		public HistoryType(SystemHistoryType type) { this.Type = type; }
		public SystemHistoryType Type { get; }
	}

	public class History : MutableEntity
	{
		internal History(ActFramework framework, XElement element) : base(framework, element) { }
	}

	public class HistoryManager
	{
		readonly ActFramework framework;
		internal HistoryManager(ActFramework framework) { this.framework = framework; }

		/// <summary>Saves a history on the given contacts into the database file.</summary>
		public History CreateHistory(ContactList contacts, Guid id, HistoryType type, bool isPrivate, DateTime startTime, DateTime endTime, string regarding, string details, SupplementalFiles.Attachment attachment)
		{
			this.framework.CheckLoggedOn();
			XElement element = new XElement("history",
				new XAttribute("ID", id == Guid.Empty ? Guid.NewGuid() : id),
				new XAttribute("TYPE", type.Type),
				new XAttribute("CONTACTS", string.Join(" ", contacts.Keys)),
				new XAttribute("PRIVATE", isPrivate),
				new XAttribute("START", startTime),
				new XAttribute("END", endTime),
				new XAttribute("REGARDING", regarding ?? ""),
				new XAttribute("DETAILS", details ?? ""));
			if (attachment != null)
				element.SetAttributeValue("ATTACHMENT", attachment.FileName);
			this.framework.Db.Section("histories").Add(element);
			this.framework.Db.Save();
			return new History(this.framework, element);
		}
	}
}

namespace Act.Framework.SupplementalFiles
{
	public enum AttachmentMate { Outlook }

	public class Attachment
	{
		public string FileName { get; internal set; }
	}

	public partial class SupplementalFileManager
	{
		readonly ActFramework framework;
		internal SupplementalFileManager(ActFramework framework) { this.framework = framework; }

		/// <summary>Copies the file into the attachments folder beside the database file.</summary>
		public Attachment CreateAttachment(AttachmentMate mate, string fullName, string name, bool move)
		{
			this.framework.CheckLoggedOn();
			string folder = Path.Combine(Path.GetDirectoryName(this.framework.Db.FilePath), this.framework.Db.Name + "-attachments");
			Directory.CreateDirectory(folder);
			string target = Path.Combine(folder, name);
			File.Copy(fullName, target, true);
			return new Attachment { FileName = target };
		}
	}
}
