/*
 * Tests that call ProcessOutlookHistory with a Base64-encoded history XML, optional recipient
 * arrays and an optional DIME attachment placed in the request's SOAP context. On success the call
 * returns a history id, and the test finds that history in the saved XML and reads its attributes.
 * On failure it returns an error text, such as an exception type name or a fixed message, which
 * the tests compare directly.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Xml.Linq;
using Act.Outlook.Service.Shared;
using Act.Outlook.Service.Web;
using Microsoft.Web.Services2;
using Microsoft.Web.Services2.Dime;
using Xunit;

namespace Tests
{
	public class HistoryServiceTests : ServiceFixture
	{
		/// <summary>
		/// Contact ids in the test database. Casey is the record that excludemyrecord drops and the
		/// one attached in the None case below.
		/// </summary>
		const string Casey = "11111111-0000-0000-0000-000000000001", Sofia = "11111111-0000-0000-0000-000000000003", Mira = "11111111-0000-0000-0000-000000000005";
		/// <summary>
		/// A fixed send time lets START be compared exactly.
		/// </summary>
		static readonly DateTime Sent = new DateTime(2026, 12, 1, 9, 30, 0);

		/// <summary>The encrypted history XML with the logon and the given attributes and contact ids.</summary>
		static string HistoryXml(string attributes, string password = "secret", params string[] contacts) => Encrypt(
			"<outlookhistory " + attributes + "><contacts>" + string.Concat(contacts.Select(c => "<contact id=\"" + c + "\"/>")) + "</contacts><database>" +
			"<data name=\"host\" value=\"localhost\"/><data name=\"database\" value=\"Test\"/><data name=\"username\" value=\"Casey Hart\"/>" +
			"<data name=\"password\" value=\"" + Encrypt(password) + "\"/></database></outlookhistory>");

		/// <summary>
		/// Arguments are read as name and e-mail pairs; integer division drops an unpaired last
		/// argument.
		/// </summary>
		static OutlookRecipient[] To(params string[] nameAndEmail) => Enumerable.Range(0, nameAndEmail.Length / 2)
			.Select(i => new OutlookRecipient { Name = nameAndEmail[2 * i], EmailAddress = nameAndEmail[2 * i + 1] }).ToArray();

		/// <summary>
		/// The addresses are encrypted only when given, and the body only when non-empty, so an
		/// empty body is sent as an empty string. The subject is always "Quote", which gives the
		/// regarding text "E-mail: Quote".
		/// </summary>
		string Process(string xml, string addresses = null, string body = "", string info = null, OutlookRecipient[] from = null, OutlookRecipient[] to = null, OutlookRecipient[] cc = null, byte[] attachment = null)
		{
			APFWHistoryService service = this.Service();
			if (attachment != null)
			{
				SoapContext soap = new SoapContext();
				soap.Attachments.Add(new DimeAttachment(attachment));
				// The attachment is stored under the key the SOAP context is read from, so the
				// service finds it as the request's one DIME attachment.
				HttpContext.Current.Items["Microsoft.Web.Services2.SoapContext"] = soap;
			}
			return service.ProcessOutlookHistory(xml, addresses == null ? null : Encrypt(addresses), Sent, Encrypt("Quote"), body.Length > 0 ? Encrypt(body) : body, info,
				from ?? new OutlookRecipient[0], to ?? new OutlookRecipient[0], cc ?? new OutlookRecipient[0]);
		}

		/// <summary>
		/// Single fails the test when no saved history, or more than one, has this ID.
		/// </summary>
		XElement History(string id) => this.Saved.Element("histories").Elements().Single(h => (string)h.Attribute("ID") == id);
		/// <summary>
		/// CONTACTS holds space-separated ids, which are sorted so that comparisons ignore their
		/// order.
		/// </summary>
		static string[] ContactsOf(XElement history) => ((string)history.Attribute("CONTACTS")).Split(' ').OrderBy(c => c).ToArray();

		[Fact]
		public void RecordsAnEmailOnTheAddressedAndListedContacts()
		{
			// The addresses are separated by "|". An upper-case address must still find Sofia, and
			// an unknown address is skipped without failing the call.
			string id = this.Process(HistoryXml("type=\"0\" formatoptions=\"1\" recordtoemailcontacts=\"true\"", "secret", Mira), "SOFIA@home.example|nobody@x.example", "Hello there");
			XElement history = this.History(id);
			Assert.Equal(new[] { Sofia, Mira }, ContactsOf(history));
			Assert.Equal("Email", (string)history.Attribute("TYPE"));
			Assert.Equal("E-mail: Quote", (string)history.Attribute("REGARDING"));
			Assert.Equal("Hello there", (string)history.Attribute("DETAILS"));
			Assert.Equal(Sent, (DateTime)history.Attribute("START"));
		}

		[Fact]
		public void QuickAttachMatchesRecipientsExcludesMyRecordAndCreatesMissingContacts()
		{
			// Sam Wren is created first with Sofia's address. The history must still name Sofia,
			// the contact whose name matches the recipient, and not the twin.
			CreateContactRequest twin = new CreateContactRequest { FullName = "Sam Wren", bEmail = "sofia@lantern.example" };
			this.Service("setup").CreateContact(ref twin, Info());
			string id = this.Process(HistoryXml("type=\"0\" quickattachcontacttype=\"FromToCC\" excludemyrecord=\"true\" createmissingcontacts=\"true\""), info: Info(),
				from: To("Casey Hart", "casey@fernleaf.example"), to: To("Sofia Wren", "sofia@lantern.example"), cc: To("Nora New", "nora@new.example"));
			XElement nora = this.Saved.Element("contacts").Elements().Single(c => (string)c.Attribute("FULLNAME") == "Nora New");
			Assert.Equal("nora@new.example", (string)nora.Attribute("BUSINESS_EMAIL"));
			Assert.Equal(new[] { Sofia, (string)nora.Attribute("ID") }.OrderBy(c => c), ContactsOf(this.History(id)));
		}

		[Fact]
		public void QuickAttachOptionsChooseTheRecipientLists()
		{
			OutlookRecipient[] from = To("Casey Hart", "casey@fernleaf.example"), to = To("Sofia Wren", "sofia@lantern.example"), cc = To("Mira Pike", "mira@fernleaf.example");
			Assert.Equal(new[] { Casey }, ContactsOf(this.History(this.Process(HistoryXml("type=\"1\" quickattachcontacttype=\"None\""), from: from, to: to, cc: cc))));
			Assert.Equal(new[] { Casey, Sofia }, ContactsOf(this.History(this.Process(HistoryXml("quickattachcontacttype=\"FromTo\""), from: from, to: to, cc: cc))));
			Assert.Equal(new[] { Casey, Mira }, ContactsOf(this.History(this.Process(HistoryXml("quickattachcontacttype=\"FromCC\""), from: from, to: to, cc: cc))));
			// An unknown sender with the From option returns the type name of
			// NoContactsFoundException instead of an id.
			Assert.Equal("Act.Outlook.Service.NoContactsFoundException", this.Process(HistoryXml("quickattachcontacttype=\"From\""), from: To("Nobody", "nobody@x.example")));
		}

		[Fact]
		public void AttachmentFormatAttachesTheDimeFileAndRemovesTheTemporaryFile()
		{
			// Temporary .msg files are counted first, so the count afterwards proves that the
			// attachment's temporary file was deleted.
			int temporary = Directory.GetFiles(Path.GetTempPath(), "*.msg").Length;
			string id = this.Process(HistoryXml("formatoptions=\"2\"", "secret", Sofia), body: "not kept", attachment: Encoding.UTF8.GetBytes("the message file"));
			XElement history = this.History(id);
			// The attachment format keeps no body text, and the file at ATTACHMENT must still
			// exist after the temporary file is gone.
			Assert.Equal("", (string)history.Attribute("DETAILS"));
			Assert.Equal("the message file", File.ReadAllText((string)history.Attribute("ATTACHMENT")));
			Assert.Equal(temporary, Directory.GetFiles(Path.GetTempPath(), "*.msg").Length);
			Assert.Equal("System.IO.FileNotFoundException", this.Process(HistoryXml("formatoptions=\"2\"", "secret", Sofia)));
		}

		[Fact]
		public void ErrorsAreReported()
		{
			Assert.Equal(APFWOutlookSrvc.Strings.MissingHistoryInfo, this.Process(""));
			Assert.Equal(APFWOutlookSrvc.Strings.UnableToDecryptHistory, this.Process("not base64!"));
			Assert.Equal("Act.Outlook.Service.NoContactsFoundException", this.Process(HistoryXml("recordtoemailcontacts=\"true\""), "nobody@x.example"));
			Assert.Equal("Act.Framework.InvalidLogonException", this.Process(HistoryXml("", "wrong", Sofia)));
			Assert.Equal("Act.Framework.PermissionDeniedException", this.Process(HistoryXml("", "wrong", Sofia), info: Info("Betty Browse", "look")));
			// The XML's password is wrong, but the call succeeds with the default info logon;
			// Guid.Parse throws if an error text came back instead of an id.
			Guid.Parse(this.Process(HistoryXml("", "wrong", Sofia), info: Info()));
		}

		[Fact]
		public void DebugSettingAnswersWithTheExceptionsText()
		{
			// With no current request and Debug set to "1", the reply starts with the exception's
			// type name and message. The setting is removed in finally so other tests do not see
			// it.
			HttpContext.Current = null;
			System.Configuration.ConfigurationManager.AppSettings["Debug"] = "1";
			try
			{
				Assert.StartsWith("Act.Framework.InvalidLogonException: The user name or password is not valid.",
					new APFWHistoryService().ProcessOutlookHistory(HistoryXml("", "wrong", Sofia), null, Sent, "", "", null, null, null, null));
			}
			finally
			{
				System.Configuration.ConfigurationManager.AppSettings.Remove("Debug");
			}
		}
	}
}
