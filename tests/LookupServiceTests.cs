/*
 * Runs the web lookup service against a fresh copy of the test database, using the fixture's
 * per-session request context. The tests cover logon checks, version checks, site databases read
 * from an admin file, contact search with sorting and paging, company and group members, contact
 * creation with duplicate detection, and e-mail lookup. Service() binds HttpContext.Current to a
 * named session, so a lookup cached in one session is reused across calls until LogOff.
 * Credentials travel as the encoded string Info() builds. Saved reloads the database file to check
 * what was written.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Act.Outlook.Service.Shared;
using Act.Outlook.Service.Web;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
	public class LookupServiceTests : ServiceFixture
	{
		/// <summary>
		/// Defaults to a contact lookup sorted by contact ascending, starting at position 1 with
		/// batch size -1, which returns every match.
		/// </summary>
		static ContactsRequest Request(string search, ColumnLookupSortType type = ColumnLookupSortType.Contact, ColumnLookupSortType sort = ColumnLookupSortType.Contact,
			ListSortDirection order = ListSortDirection.Ascending, int start = 1, int batch = -1) =>
			new ContactsRequest { SearchString = search, LookupType = type, SortColumn = sort, SortOrder = order, StartPostition = start, BatchSize = batch };

		/// <summary>
		/// Reduces contacts to their names so a whole result order can be compared in one
		/// assertion.
		/// </summary>
		static string[] Names(OutlookContact[] contacts) => contacts.Select(c => c.Name).ToArray();

		[Fact]
		public void TestLogOnAcceptsUsersAndRefusesWrongPasswordsAndBrowseUsers()
		{
			string error = null;
			// The default Info() user is Casey Hart with password "secret"; a successful logon
			// leaves error null.
			Assert.True(this.Service().TestLogOn(ref error, Info()));
			Assert.Null(error);
			// A wrong password returns false and puts the exception's type name into error.
			Assert.False(this.Service().TestLogOn(ref error, Info(password: "wrong")));
			Assert.Equal("Act.Framework.InvalidLogonException", error);
			// Reset so the next assertion sees only what the browse-user logon writes, not the
			// earlier exception name.
			error = null;
			// Only the message matters here; the return value is not checked.
			this.Service().TestLogOn(ref error, Info("Betty Browse", "look"));
			Assert.Equal(APFWOutlookSrvc.Strings.BrowseUserLogon, error);
		}

		[Fact]
		public void CheckVersionComparesWithTheInstalledVersion()
		{
			APFWHistoryService service = this.Service();
			// The installed version is the service assembly's own version.
			Assert.Equal(typeof(APFWHistoryService).Assembly.GetName().Version.ToString(), service.GetInstalledVersion());
			// An old version string needs an update, while the exact installed version is valid.
			Assert.Equal(APFWHistoryService.VersionCheckResult.InvalidUpdateRequired, service.CheckVersion("1.0"));
			Assert.Equal(APFWHistoryService.VersionCheckResult.Valid, service.CheckVersion(service.GetInstalledVersion()));
		}

		[Fact]
		public void GetSiteDatabasesReadsTheSitesDatabasesFromAdminXml()
		{
			Directory.CreateDirectory(Path.Combine(this.DataPath, "PadFiles"));
			// The service looks for the admin file under PadFiles of the install path, which the
			// registry value below points at this test's data folder.
			File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "Admin.xml"), Path.Combine(this.DataPath, "PadFiles", "Admin.xml"));
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\ACT\Install"))
				key.SetValue("InstallPath", this.DataPath);
			string[] databases = null;
			// With no current context, this service runs outside any request, unlike those from
			// Service().
			System.Web.HttpContext.Current = null;
			APFWHistoryService service = new APFWHistoryService();
			Assert.True(service.GetSiteDatabases("Sales", ref databases));
			// Each site database is given as name:host.
			Assert.Equal(new[] { "Demo:localhost" }, databases);
			// An empty site name fails, and so does a site the admin file lists without databases.
			Assert.False(service.GetSiteDatabases("", ref databases));
			Assert.False(service.GetSiteDatabases("Empty", ref databases));
		}

		[Fact]
		public void GetAddressBookContactsListsBusinessEmailContactsByLastNameDescending()
		{
			string error = null;
			OutlookContact[] contacts = this.Service().GetAddressBookContacts(ref error, Info());
			// Four of the six contacts have a business e-mail, and they come back in descending
			// last-name order: Wren, Pike, Moreno, Hart.
			Assert.Equal(new[] { "Sofia Wren", "Mira Pike", "Ada Moreno", "Casey Hart" }, Names(contacts));
			Assert.Equal("sofia@lantern.example", contacts[0].EmailAddress);
		}

		[Fact]
		public void GetContactsSearchesSortsAndPages()
		{
			// Three contacts match "lantern". Sorted by company descending, start position 2 with
			// batch 1 picks the second match only, and TotalContacts still counts all three.
			ContactsRequest request = Request("lantern", ColumnLookupSortType.Company, ColumnLookupSortType.Company, ListSortDirection.Descending, 2, 1);
			// A null return means the lookup succeeded.
			Assert.Null(this.Service().GetContacts(ref request, Info()));
			Assert.Equal(3, request.TotalContacts);
			Assert.Equal(new[] { "Ada Moreno" }, Names(request.Contacts));

			request = Request("o", sort: ColumnLookupSortType.Contact, order: ListSortDirection.Ascending);
			this.Service().GetContacts(ref request, Info());
			// Ascending contact order here is last-name order: Browse, Moreno, Stroud.
			Assert.Equal(new[] { "Betty Browse", "Ada Moreno", "Jonas Stroud" }, Names(request.Contacts));
			// Batch size -1 is replaced by the number of contacts returned.
			Assert.Equal(3, request.BatchSize);
		}

		[Fact]
		public void GetContactsPutsSelectedContactsFirst()
		{
			ContactsRequest request = Request("|*ALL*|");
			// The first selection matches only by its "Last, First" name and the second only by
			// e-mail, so either one is enough to select a contact.
			request.Contacts = new[] { new OutlookContact { Name = "Pike, Mira", EmailAddress = "nobody@x.example" }, new OutlookContact { Name = "Someone", EmailAddress = "sofia@lantern.example" } };
			// The returned string is the number of selected contacts found.
			Assert.Equal("2", this.Service().GetContacts(ref request, Info()));
			Assert.Equal(new[] { "Mira Pike", "Sofia Wren" }, Names(request.Contacts).Take(2));
			// Eight entries for six contacts, so the two selected ones are listed again ahead of
			// the full list.
			Assert.Equal(8, request.Contacts.Length);
		}

		[Fact]
		public void CachedLookupIsReusedUntilLogOff()
		{
			ContactsRequest request = Request("|*ALL*|");
			this.Service().GetContacts(ref request, Info());
			Assert.Equal(6, request.TotalContacts);
			CreateContactRequest create = new CreateContactRequest { FullName = "Dana Newman" };
			// The contact is created from another session, so the main session's cached lookup
			// does not change.
			Assert.NotEqual(Guid.Empty, this.Service("other").CreateContact(ref create, Info()));

			this.Service().GetContacts(ref request, Info());
			// Still six, because the main session reuses its cached lookup.
			Assert.Equal(6, request.TotalContacts);
			this.Service().LogOff();
			// After LogOff drops the cache, the lookup reads the database again and finds the
			// seventh contact.
			this.Service().GetContacts(ref request, Info());
			Assert.Equal(7, request.TotalContacts);
		}

		[Fact]
		public void CompanyAndGroupMembersArePaged()
		{
			// The company has two members; start 2 with batch 5 returns only the second.
			ContactsRequest request = Request(null, start: 2, batch: 5);
			Assert.Null(this.Service().GetContactsFromCompany(ref request, Info(), "22222222-0000-0000-0000-000000000001"));
			Assert.Equal(2, request.TotalContacts);
			Assert.Equal(new[] { "Jonas Stroud" }, Names(request.Contacts));

			request = Request(null, start: 1, batch: 1);
			// A separate session gets the first of the group's two members with batch 1.
			Assert.Null(this.Service("group").GetContactsFromGroup(ref request, Info(), "33333333-0000-0000-0000-000000000001"));
			Assert.Equal(2, request.TotalContacts);
			Assert.Equal(new[] { "Ada Moreno" }, Names(request.Contacts));

			// In one session, each company and group gives its own members, all of them with batch size -1.
			request = Request(null);
			Assert.Null(this.Service().GetContactsFromCompany(ref request, Info(), "22222222-0000-0000-0000-000000000002"));
			Assert.Equal(new[] { "Sofia Wren" }, Names(request.Contacts));
			request = Request(null);
			Assert.Null(this.Service().GetContactsFromGroup(ref request, Info(), "33333333-0000-0000-0000-000000000001"));
			Assert.Equal(new[] { "Ada Moreno", "Sofia Wren" }, Names(request.Contacts));
			request = Request(null);
			Assert.Null(this.Service().GetContactsFromGroup(ref request, Info(), "33333333-0000-0000-0000-000000000002"));
			Assert.Equal(new[] { "Mira Pike" }, Names(request.Contacts));
			request = Request(null);
			// The member lookups have left this session's full contact lookup intact.
			Assert.Null(this.Service().GetContacts(ref request, Info()));
			Assert.Equal(6, request.TotalContacts);
		}

		[Fact]
		public void GetCompaniesListsTopLevelCompaniesAndGetGroupsAllGroups()
		{
			CompanyRequest companies = new CompanyRequest();
			Assert.Null(this.Service().GetCompanies(ref companies, Info()));
			Assert.Equal(new[] { "Lantern Optics" }, companies.Companies.Select(c => c.Name));
			GroupRequest groups = new GroupRequest();
			Assert.Null(this.Service().GetGroups(ref groups, Info()));
			Assert.Equal(new[] { "Customers", "Suppliers" }, groups.Groups.Select(g => g.Name));
		}

		[Fact]
		public void CreateContactSavesFieldsAndAccess()
		{
			// FullName is split into first and last name. The b-prefixed fields are saved as
			// business fields, and Private sets the access level.
			CreateContactRequest request = new CreateContactRequest { FullName = "Dana Newman", bEmail = "dana@new.example", bCity = "Phoenix", bCompany = "New Co", Private = true };
			Guid id = this.Service().CreateContact(ref request, Info());
			Assert.Equal("Dana", request.FirstName);
			// Saved reloads the file, so these assertions check what was persisted, not the
			// request object.
			var saved = this.Saved.Element("contacts").Elements().Single(c => (string)c.Attribute("ID") == id.ToString());
			Assert.Equal("Newman", (string)saved.Attribute("LASTNAME"));
			Assert.Equal("dana@new.example", (string)saved.Attribute("BUSINESS_EMAIL"));
			Assert.Equal("Phoenix", (string)saved.Attribute("BUSINESS_CITY"));
			Assert.Equal("New Co", (string)saved.Attribute("COMPANYNAME"));
			Assert.Equal("Private", (string)saved.Attribute("ACCESS"));
		}

		[Fact]
		public void CreateContactReturnsDuplicatesUnlessDuplicateCheckingIsOff()
		{
			CreateContactRequest request = new CreateContactRequest { FullName = "ada moreno" };
			// Matching ignores case. The duplicate is returned in DupeContacts with an empty ID,
			// and nothing is saved, so the count stays at six.
			Assert.Equal(Guid.Empty, this.Service().CreateContact(ref request, Info()));
			Assert.Equal(Ada, request.DupeContacts.Single().ID.ToString());
			Assert.Equal(6, this.Saved.Element("contacts").Elements().Count());

			// Copies the database with a preference that turns duplicate checking off, inserted at
			// the start of its preferences.
			string db = File.ReadAllText(Path.Combine(this.DataPath, "Test.xml")).Replace("<preferences>", "<preferences><preference name=\"GENERAL/DUPLICATECHECKING/ENABLE\" value=\"False\" />");
			File.WriteAllText(Path.Combine(this.DataPath, "NoDupes.xml"), db);
			request = new CreateContactRequest { FullName = "ada moreno" };
			Assert.NotEqual(Guid.Empty, this.Service().CreateContact(ref request, Info(database: "NoDupes")));
			Assert.Null(request.DupeContacts);
		}

		[Fact]
		public void GetContactsByEmailMatchesAnyEmailFieldElseGivesMyRecord()
		{
			// The match ignores case and finds a home address, not only business ones.
			Assert.Equal(new[] { "Jonas Stroud" }, Names(this.Service().GetContactsByEmail("JONAS@home.example", Info())));
			// An empty or unmatched address returns the logged-on user's own record.
			Assert.Equal(new[] { "Casey Hart" }, Names(this.Service().GetContactsByEmail("", Info())));
			Assert.Equal(new[] { "Casey Hart" }, Names(this.Service().GetContactsByEmail("nobody@x.example", Info())));
		}

		[Fact]
		public void QueryContainingSearchesLastNameThenFirstNameAndNarrows()
		{
			ContactsRequest request = Request("Rou");
			this.Service().QueryContaining(ref request, Info());
			// "Rou" matches inside the last name Stroud.
			Assert.Equal(new[] { "Jonas Stroud" }, Names(request.Contacts));
			request = Request("Mira Zzz");
			this.Service().QueryContaining(ref request, Info());
			// No contact contains "Zzz", yet Mira Pike is still found, so an unmatched second word
			// does not empty the result.
			Assert.Equal(new[] { "Mira Pike" }, Names(request.Contacts));
			request = Request("Jon o");
			this.Service().QueryContaining(ref request, Info());
			// Two words narrow the matches to a single contact.
			Assert.Equal(new[] { "Jonas Stroud" }, Names(request.Contacts));
		}

		[Fact]
		public void BrowseUsersAreRefused()
		{
			ContactsRequest request = Request("|*ALL*|");
			// A browse user gets the permission message in place of a null success, and no
			// contacts are returned.
			Assert.Equal("You do not have permission to do this.", this.Service().GetContacts(ref request, Info("Betty Browse", "look")));
			Assert.Null(request.Contacts);
			GroupRequest groups = new GroupRequest();
			Assert.Equal("You do not have permission to do this.", this.Service().GetGroups(ref groups, Info("Betty Browse", "look")));
		}
	}
}
