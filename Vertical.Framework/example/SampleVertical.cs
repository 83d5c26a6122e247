/*
 * Defines the sample vertical's content manager and one provider and adapter per kind of content.
 * The manager builds its UpdateManager from the embedded Updates document. When asked through
 * RegisterProviders, it returns a fresh set of providers, each fed its own embedded XML document
 * and the shared resource manager and given a name and priority. UpdateManager matches those names
 * against the provider attribute of update tasks and shows them in its task text, and
 * LatestVersion caps which updates it applies. Each provider owns one adapter instance, and among
 * the adapters only the menu adapter adds behaviour, turning command strings into console
 * handlers.
 */
using System;
using System.Drawing;
using System.Resources;
using System.Xml;

using Act.UI.Core;
using Vertical.Framework;
using Vertical.Framework.SchemaUpdate;
using Vertical.Images;

namespace SampleVertical
{
	/// <summary>
	/// A sample vertical: its content manager names the product, tags databases with its solution and
	/// registers one provider per kind of content, each read from an embedded XML document.
	/// </summary>
	public class SampleContentManager : ContentManager
	{
		/// <summary>
		/// Being static readonly, this is set before any instance exists, so the constructor and
		/// every provider share one resource manager.
		/// </summary>
		internal static readonly ResourceManager Resources = ProviderUtility.GetResourceManager("SampleVertical.Resources", typeof(SampleContentManager));
		private UpdateManager updateManager;

		public SampleContentManager()
		{
			// The update document is read once here, while the providers are not built until
			// UpdateManager first asks for them.
			updateManager = new UpdateManager(this, Content("Updates"), Resources);
		}

		public override string ProductLongName
		{
			get { return "Sample Vertical"; }
		}

		protected override string Vertical_Solution
		{
			get { return "SAMPLE"; }
		}

		internal override Version LatestVersion
		{
			// UpdateManager applies only updates whose version is above the database's and at most
			// 1.1, and after an upgrade of a database for which IsVerticalDB holds, it sets the
			// schema version to 1.1.
			get { return new Version(1, 1); }
		}

		public override UpdateManager UpdateManager
		{
			get { return updateManager; }
		}

		protected override Icon ApplicationIcon
		{
			// ImageManager looks for a file named sample.ico, then for an embedded resource whose
			// name ends in .sample.ico in any case, and gives null when neither exists.
			get { return ImageManager.GetIcon("sample.ico"); }
		}

		internal static XmlDocument Content(string name)
		{
			// Resource names take the form SampleVertical. plus the name plus .xml, so
			// Content("Tables") reads SampleVertical.Tables.xml.
			return ProviderUtility.GetUpdateDocument("SampleVertical." + name + ".xml", typeof(SampleContentManager));
		}

		private static BaseProvider Named(BaseProvider provider, string name, int priority)
		{
			// ApplyUpdates finds providers by provider.Name == name, so this name must equal a
			// task's provider attribute exactly, case included. It also forms the progress text,
			// e.g. Creating Tables...
			provider.SetName(name);
			provider.SetPriority(priority);
			return provider;
		}

		internal override BaseProvider[] RegisterProviders()
		{
			// Each call builds eleven new providers and reads their documents again, and
			// UpdateManager caches the array until ResetProviderCache. Priorities run from 5 for
			// pick lists to 200 for dialogs.
			return new BaseProvider[]
			{
				Named(new SamplePickListProvider(Content("PickLists"), Resources), "Pick lists", 5),
				Named(new SampleTableProvider(Content("Tables"), Resources), "Tables", 10),
				Named(new SampleSubEntityProvider(Content("SubEntities"), Resources), "Sub-entities", 20),
				Named(new SampleFieldProvider(Content("Fields"), Resources), "Fields", 30),
				Named(new SampleActivityProvider(Content("Activities"), Resources), "Activity types", 40),
				Named(new SampleActivitySeriesProvider(Content("ActivitySeries"), Resources), "Activity series", 50),
				Named(new SampleProcessProvider(Content("Processes"), Resources), "Opportunity processes", 60),
				Named(new SampleSupplementalFileProvider(Content("SupplementalFiles"), Resources), "Supplemental files", 70),
				Named(new SampleMenuProvider(Content("Menus"), Resources), "Menus", 100),
				Named(new SampleSupplementalMenuProvider(Content("SupplementalMenus"), Resources), "Supplemental menus", 110),
				Named(new SampleDialogProvider(Content("Dialogs"), Resources), "Dialogs", 200),
			};
		}
	}

	#region Providers and adapters
	internal class SampleTableProvider : TableProvider
	{
		/// <summary>
		/// The adapter is created with the provider, and Adapter returns that same instance every
		/// time; the providers below follow the same pattern.
		/// </summary>
		private BaseAdapter adapter = new SampleTableAdapter();
		public SampleTableProvider(XmlDocument doc, ResourceManager manager) : base(doc, manager) { }
		internal override BaseAdapter Adapter { get { return adapter; } }
	}

	internal class SampleTableAdapter : TableAdapter { }

	internal class SamplePickListProvider : PickListProvider
	{
		private BaseAdapter adapter = new SamplePickListAdapter();
		public SamplePickListProvider(XmlDocument doc, ResourceManager manager) : base(doc, manager) { }
		internal override BaseAdapter Adapter { get { return adapter; } }
	}

	internal class SamplePickListAdapter : PickListAdapter { }

	internal class SampleSubEntityProvider : SubEntityProvider
	{
		private BaseAdapter adapter = new SampleSubEntityAdapter();
		public SampleSubEntityProvider(XmlDocument doc, ResourceManager manager) : base(doc, manager) { }
		internal override BaseAdapter Adapter { get { return adapter; } }
	}

	internal class SampleSubEntityAdapter : SubEntityAdapter { }

	internal class SampleFieldProvider : FieldProvider
	{
		private BaseAdapter adapter = new SampleFieldAdapter();
		public SampleFieldProvider(XmlDocument doc, ResourceManager manager) : base(doc, manager) { }
		internal override BaseAdapter Adapter { get { return adapter; } }
	}

	internal class SampleFieldAdapter : FieldAdapter { }

	internal class SampleActivityProvider : ActivityProvider
	{
		private BaseAdapter adapter = new SampleActivityAdapter();
		public SampleActivityProvider(XmlDocument doc, ResourceManager manager) : base(doc, manager) { }
		internal override BaseAdapter Adapter { get { return adapter; } }
	}

	internal class SampleActivityAdapter : ActivityAdapter { }

	internal class SampleActivitySeriesProvider : ActivitySeriesProvider
	{
		private BaseAdapter adapter = new SampleActivitySeriesAdapter();
		public SampleActivitySeriesProvider(XmlDocument doc, ResourceManager manager) : base(doc, manager) { }
		internal override BaseAdapter Adapter { get { return adapter; } }
	}

	internal class SampleActivitySeriesAdapter : ActivitySeriesAdapter { }

	internal class SampleProcessProvider : OpportunityProcessProvider
	{
		private BaseAdapter adapter = new SampleProcessAdapter();
		public SampleProcessProvider(XmlDocument doc, ResourceManager manager) : base(doc, manager) { }
		internal override BaseAdapter Adapter { get { return adapter; } }
	}

	internal class SampleProcessAdapter : OpportunityProcessAdapter { }

	/// <summary>
	/// Copies the sample's template, report, layout and dashboard files into the database's workgroup.
	/// </summary>
	internal class SampleSupplementalFileProvider : DBContentProvider
	{
		private BaseAdapter adapter = new SampleSupplementalFileAdapter();
		public SampleSupplementalFileProvider(XmlDocument doc, ResourceManager manager) : base(doc, manager) { }
		internal override BaseAdapter Adapter { get { return adapter; } }
		/// <summary>
		/// Its descriptors are read as SupplementalFileDescriptor, and because it derives from
		/// DBContentProvider, UpdateManager counts it among the database providers rather than the
		/// NonDBProviders.
		/// </summary>
		protected override Type DescriptorType { get { return typeof(SupplementalFileDescriptor); } }
	}

	internal class SampleSupplementalFileAdapter : SupplementalFileAdapter { }

	internal class SampleSupplementalMenuProvider : SupplementalMenuProvider
	{
		/// <summary>
		/// It uses the same adapter type as SampleMenuProvider but holds a separate instance. Both
		/// therefore resolve commands through the same GetHandler and use the same created-menus
		/// preference key.
		/// </summary>
		private BaseAdapter adapter = new SampleMenuAdapter();
		public SampleSupplementalMenuProvider(XmlDocument doc, ResourceManager manager) : base(doc, manager) { }
		internal override BaseAdapter Adapter { get { return adapter; } }
	}

	internal class SampleMenuProvider : MenuProvider
	{
		private BaseAdapter adapter = new SampleMenuAdapter();
		public SampleMenuProvider(XmlDocument doc, ResourceManager manager) : base(doc, manager) { }
		internal override BaseAdapter Adapter { get { return adapter; } }
	}

	/// <summary>
	/// The sample's menu commands: each tells what it does on the console.
	/// </summary>
	internal class SampleMenuAdapter : MenuAdapter
	{
		public override string CreatedMenusPrefKey
		{
			get { return "SAMPLE/MENUS/CREATED"; }
		}

		protected override CommandHandler GetHandler(string command)
		{
			// Commands are compared with exact, case-sensitive ==, and any other command falls
			// through to null.
			if (command == "act-ui://sample/reports/orders")
				return delegate { Console.WriteLine("Orders report: " + ContentManager.ActFramework.Tables.GetTables(Act.Framework.RecordType.Contact).Count + " contact tables"); };
			if (command == "act-ui://sample/reports/ordersfile")
				return delegate { Console.WriteLine("Orders report file: " + System.IO.Path.Combine(ContentManager.ActFramework.SupplementalFileManager.Workgroup.Path, "Reports/Orders.rep")); };
			if (command == "act-ui://sample/help/website")
				return delegate { Console.WriteLine("Sample Vertical website: https://sample-vertical.example/"); };
			return null;
		}
	}

	internal class SampleDialogProvider : DialogProvider
	{
		private BaseAdapter adapter = new SampleDialogAdapter();
		public SampleDialogProvider(XmlDocument doc, ResourceManager manager) : base(doc, manager) { }
		internal override BaseAdapter Adapter { get { return adapter; } }
	}

	internal class SampleDialogAdapter : DialogAdapter { }
	#endregion
}
