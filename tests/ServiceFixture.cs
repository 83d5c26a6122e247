using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web;
using System.Web.SessionState;
using System.Xml.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>A fresh copy of the test database and an ASP.NET context with its own session for the service.</summary>
	public abstract class ServiceFixture
	{
		protected readonly string DataPath = Path.Combine(Path.GetTempPath(), "apfw-" + Guid.NewGuid().ToString("N"));
		protected const string Ada = "11111111-0000-0000-0000-000000000002";

		protected ServiceFixture()
		{
			Directory.CreateDirectory(this.DataPath);
			File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "Test.xml"), Path.Combine(this.DataPath, "Test.xml"));
			Environment.SetEnvironmentVariable("ACT_DATA_PATH", this.DataPath);
		}

		protected static string Encrypt(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));

		/// <summary>The encrypted "host|database|user|password" a client sends, the password encrypted itself.</summary>
		protected static string Info(string user = "Casey Hart", string password = "secret", string database = "Test") =>
			Encrypt("localhost|" + database + "|" + user + "|" + Encrypt(password));

		/// <summary>The service as one request of the given session sees it.</summary>
		protected APFWHistoryService Service(string session = "main")
		{
			if (!this.sessions.TryGetValue(session, out SessionStateItemCollection items))
				this.sessions[session] = items = new SessionStateItemCollection();
			HttpContext context = new HttpContext(new HttpRequest("", "http://localhost/APFWHistoryService.asmx", ""), new HttpResponse(TextWriter.Null));
			SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer(session + this.DataPath,
				items, new HttpStaticObjectsCollection(), 20, false, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
			HttpContext.Current = context;
			return new APFWHistoryService();
		}

		readonly Dictionary<string, SessionStateItemCollection> sessions = new Dictionary<string, SessionStateItemCollection>();

		/// <summary>The database file as it is saved.</summary>
		protected XElement Saved => XDocument.Load(Path.Combine(this.DataPath, "Test.xml")).Root;
	}
}
