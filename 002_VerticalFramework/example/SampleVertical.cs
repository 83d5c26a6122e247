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
		internal static readonly ResourceManager Resources = ProviderUtility.GetResourceManager("SampleVertical.Resources", typeof(SampleContentManager));
		private UpdateManager updateManager;

		public SampleContentManager()
		{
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
			get { return new Version(1, 1); }
		}

		public override UpdateManager UpdateManager
		{
			get { return updateManager; }
		}

		protected override Icon ApplicationIcon
		{
			get { return ImageManager.GetIcon("sample.ico"); }
		}

		internal static XmlDocument Content(string name)
		{
			return ProviderUtility.GetUpdateDocument("SampleVertical." + name + ".xml", typeof(SampleContentManager));
		}

		private static BaseProvider Named(BaseProvider provider, string name, int priority)
		{
			provider.SetName(name);
			provider.SetPriority(priority);
			return provider;
		}

		internal override BaseProvider[] RegisterProviders()
		{
			return new BaseProvider[]
			{
				Named(new SampleTableProvider(Content("Tables"), Resources), "Tables", 10),
				Named(new SampleMenuProvider(Content("Menus"), Resources), "Menus", 100),
				Named(new SampleDialogProvider(Content("Dialogs"), Resources), "Dialogs", 200),
			};
		}
	}

	#region Providers and adapters
	internal class SampleTableProvider : TableProvider
	{
		private BaseAdapter adapter = new SampleTableAdapter();
		public SampleTableProvider(XmlDocument doc, ResourceManager manager) : base(doc, manager) { }
		internal override BaseAdapter Adapter { get { return adapter; } }
	}

	internal class SampleTableAdapter : TableAdapter { }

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
			if (command == "act-ui://sample/reports/orders")
				return delegate { Console.WriteLine("Orders report: " + ContentManager.ActFramework.Tables.GetTables(Act.Framework.RecordType.Contact).Count + " contact tables"); };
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
