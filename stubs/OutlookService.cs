// Stand-in for the CRM maker's e-mail-client service library (Act.Outlook.Service): request and result types,
// the session store, messages and the stand-in encryption scheme (Base64 of UTF-8 text). It is not that
// library; it only lets the project run.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using Act.Framework;
using Act.Framework.Companies;
using Act.Framework.Contacts;
using Act.Framework.Groups;
using Act.Outlook.Service.Interfaces;

namespace Act.Outlook.Service
{
	public class Security
	{
		public string Decrypt(string value) => Encoding.UTF8.GetString(Convert.FromBase64String(value));

		/// <summary>Attachments travel as they are in the stand-in scheme.</summary>
		public byte[] Decrypt2(byte[] buffer) => buffer;
	}

	public static class Localization
	{
		static readonly Dictionary<string, string> texts = new Dictionary<string, string>
		{
			{ "HistorySubjectFormatString", "E-mail: {0}" },
			{ "ContactNotFoundException", "No contact matches this e-mail." },
		};

		public static string GetText(string key) => texts.TryGetValue(key, out string text) ? text : key;
	}

	public class InvalidColumnException : Exception
	{
		public InvalidColumnException(string message) : base(message) { }
	}

	public class NoContactsFoundException : Exception
	{
		public NoContactsFoundException(string message) : base(message) { }
	}

	/// <summary>Caught by the service; the stand-in library throws none.</summary>
	public class HistoryException : Exception
	{
		public string ErrorType { get; }
	}

	/// <summary>Caught by the service; the stand-in library throws none.</summary>
	public class AddressBookEntryNotFoundException : Exception
	{
		public IDatabaseInfo AdrressBook { get; }
	}
}

namespace Act.Outlook.Service.Interfaces
{
	public interface IDatabaseInfo
	{
		string Host { get; }
		string Database { get; }
		string UserName { get; }
		string Password { get; }
	}

	public interface IEmailHistoryInfo
	{
		List<Guid> Contacts { get; }
		bool ExcludeMyRecord { get; }
		Shared.OutlookHistoryType HistoryType { get; }
		bool RecordToEmailAddresses { get; }
	}

	public interface IRecipientInfo
	{
		string Email { get; }
		string Name { get; }
	}
}

namespace Act.Outlook.Service.Desktop
{
	/// <summary>A logon; two with the same values are equal.</summary>
	public class DatabaseInfo : IDatabaseInfo
	{
		public DatabaseInfo(string host, string database, string userName, string password)
		{
			this.Host = host;
			this.Database = database;
			this.UserName = userName;
			this.Password = password;
		}

		public string Host { get; }
		public string Database { get; }
		public string UserName { get; }
		public string Password { get; }

		public override bool Equals(object obj) => obj is IDatabaseInfo o && o.Host == this.Host && o.Database == this.Database && o.UserName == this.UserName && o.Password == this.Password;
		public override int GetHashCode() => (this.Host + "|" + this.Database + "|" + this.UserName).GetHashCode();
	}
}

namespace Act.Outlook.Service.Shared
{
	public enum OutlookHistoryType { Email = 0, Task = 1, Note = 2 }
	public enum HistoryFormatOptions { None = 0, Body = 1, Attachment = 2 }
	public enum QuickAttachContactType { None, From, FromTo, FromCC, FromToCC }

	public class EmailInfoHistoryHelper
	{
		public string Decrypt(string value) => new Security().Decrypt(value);
	}

	public class EmailHistoryInfo : IEmailHistoryInfo
	{
		public List<Guid> Contacts { get; set; }
		public bool CreateMissingContacts { get; set; }
		public bool ExcludeMyRecord { get; set; }
		public HistoryFormatOptions HistoryFormatOptions { get; set; }
		public bool HistoryPrivateOption { get; set; }
		public OutlookHistoryType HistoryType { get; set; }
		public string MessageFileLocation { get; set; }
		public QuickAttachContactType QuickAttachContactType { get; set; }
		public bool RecordToEmailAddresses { get; set; }
		public bool RecordToSenderAddress { get; set; }
	}

	public class RecipientInfo : IRecipientInfo
	{
		public RecipientInfo(string email, string name)
		{
			this.Email = email;
			this.Name = name;
		}

		public string Email { get; }
		public string Name { get; }
	}

	public class OutlookRecipient
	{
		public string Name { get; set; }
		public string EmailAddress { get; set; }
	}

	public class OutlookContact
	{
		public OutlookContact() { }

		public OutlookContact(Contact contact, ContactFieldDescriptor emailField)
		{
			this.ID = contact.ID;
			this.Name = contact.FullName;
			this.EmailAddress = (string)emailField.GetValue(contact);
			this.Company = contact.Get("COMPANYNAME");
		}

		public Guid ID { get; set; }
		public string Name { get; set; }
		public string EmailAddress { get; set; }
		public string Company { get; set; }
	}

	public class OutlookCompany
	{
		public OutlookCompany() { }
		public OutlookCompany(Company company) { this.ID = company.ID; this.Name = company.Name; }
		public Guid ID { get; set; }
		public string Name { get; set; }
	}

	public class OutlookGroup
	{
		public OutlookGroup() { }
		public OutlookGroup(Group group) { this.ID = group.ID; this.Name = group.Name; }
		public Guid ID { get; set; }
		public string Name { get; set; }
	}
}

namespace Act.Outlook.Service.Web
{
	using Act.Outlook.Service.Shared;

	public enum ColumnLookupSortType { Contact, Company }

	public class ContactsRequest
	{
		public string SearchString { get; set; }
		public ColumnLookupSortType LookupType { get; set; }
		public ColumnLookupSortType SortColumn { get; set; }
		public ListSortDirection SortOrder { get; set; }
		public int StartPostition { get; set; }
		public int BatchSize { get; set; }
		public int TotalContacts { get; set; }
		public OutlookContact[] Contacts { get; set; }
	}

	public class CompanyRequest
	{
		public int Total { get; set; }
		public OutlookCompany[] Companies { get; set; }
	}

	public class GroupRequest
	{
		public int Total { get; set; }
		public OutlookGroup[] Groups { get; set; }
	}

	public class CreateContactRequest
	{
		public Guid ID { get; set; }
		public string FullName { get; set; }
		public string FirstName { get; set; }
		public string LastName { get; set; }
		public bool Private { get; set; }
		public string bEmail { get; set; }
		public string bCity { get; set; }
		public string bCompany { get; set; }
		public string bCountry { get; set; }
		public string bFax { get; set; }
		public string bJobTitle { get; set; }
		public string bLine1 { get; set; }
		public string bLine2 { get; set; }
		public string bLine3 { get; set; }
		public string bMobile { get; set; }
		public string bPhone { get; set; }
		public string bPhoneExt { get; set; }
		public string bState { get; set; }
		public string bWeb { get; set; }
		public string bZip { get; set; }
		public OutlookContact[] DupeContacts { get; set; }
	}

	public class CompanySessionInfo
	{
		public CompanyList CompanyList { get; set; }
	}

	public class GroupSessionInfo
	{
		public GroupList GroupList { get; set; }
	}

	/// <summary>What one ASP.NET session keeps: its framework, logon, lookup, companies and groups.</summary>
	public class CustomSessionManager
	{
		public ActFramework Framework { get; set; }
		public IDatabaseInfo CurrentDatabase { get; set; }
		public ContactList CurrentLookup { get; set; }
		public CompanySessionInfo CompanyInfo { get; } = new CompanySessionInfo();
		public GroupSessionInfo GroupInfo { get; } = new GroupSessionInfo();

		public void ClearSessionValues()
		{
			if (this.Framework != null && this.Framework.IsLoggedOn)
				this.Framework.LogOff();
			this.Framework = null;
			this.CurrentDatabase = null;
			this.CurrentLookup = null;
			this.CompanyInfo.CompanyList = null;
			this.GroupInfo.GroupList = null;
		}
	}

	public static class SessionStore
	{
		static readonly Dictionary<string, CustomSessionManager> sessions = new Dictionary<string, CustomSessionManager>();

		public static CustomSessionManager Get(string sessionId)
		{
			lock (sessions)
			{
				if (!sessions.TryGetValue(sessionId, out CustomSessionManager manager))
					sessions[sessionId] = manager = new CustomSessionManager();
				return manager;
			}
		}
	}

	/// <summary>Messages by exception type name; empty for a type it does not know.</summary>
	public class ErrorMessageTable
	{
		static readonly Dictionary<string, string> messages = new Dictionary<string, string>
		{
			{ "System.IO.FileNotFoundException", "The file {0} could not be found." },
			{ "Act.Framework.PermissionDeniedException", "You do not have permission to do this." },
			{ "Act.Framework.NotLoggedOnException", "You are not logged on to the database." },
		};

		public string GetMessage(string key) => key != null && messages.TryGetValue(key, out string message) ? message : string.Empty;
	}

	public static class WebErrorMessageHandlerService
	{
		public static ErrorMessageTable ErrorMessages { get; } = new ErrorMessageTable();
	}
}
