// Stand-in for the CRM's desktop program (Act.UI) and its shared library (Act.Shared): a plain WinForms main
// window that loads a vertical plug-in, logs on and off, creates and updates databases, keeps command bars
// and registered commands, and shows an About dialog. It is not the CRM; it only lets plug-ins run.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using Act.Framework;
using Act.Shared.Windows.Forms;
using Act.UI.Core;
using Act.UI.LayoutDesigner;

namespace Act.UI
{
	public class ViewEventArgs : EventArgs { }
	public delegate void ViewEventHandler(object sender, ViewEventArgs e);

	public class UIContactManager
	{
		/// <summary>The stand-in window draws no contact layout: there is nothing to refresh.</summary>
		public void RefreshLayout() { }
	}

	public class UIDatabaseManager
	{
		public delegate void onAfterDatabaseCreation(object sender, EventArgs e);
		public event onAfterDatabaseCreation AfterDatabaseCreation;
		internal void RaiseAfterDatabaseCreation(object sender) => this.AfterDatabaseCreation?.Invoke(sender, EventArgs.Empty);
	}

	/// <summary>The layouts in the open database's workgroup Layouts folder.</summary>
	public class UILayoutDesignerManager
	{
		readonly ActApplication application;
		LayoutFileInfo[] layouts = new LayoutFileInfo[0];
		internal UILayoutDesignerManager(ActApplication application) { this.application = application; }

		public LayoutFileInfo[] GetAvailableLayouts(LayoutType type) => this.layouts.Where(l => l.layoutType == type).ToArray();
		/// <summary>The stand-in window shows no layout, so it keeps none.</summary>
		public void SetCurrentLayout(LayoutFileInfo layout) { }

		public void RefreshAvailableLayouts()
		{
			string folder = Path.Combine(this.application.ActFramework.SupplementalFileManager.Workgroup.Path, "Layouts");
			this.layouts = Directory.Exists(folder) ? Directory.GetFiles(folder).Select(LayoutFileInfo.CreateLayoutFileInfo).ToArray() : new LayoutFileInfo[0];
		}
	}

	/// <summary>The main window's command bars; the connected menu bar holds the program's menus.</summary>
	public class ActExplorer
	{
		public const string Menu = "act-ui://com.act/application/menu/";
		readonly Dictionary<string, CommandBar> bars = new Dictionary<string, CommandBar>();

		internal ActExplorer() { this.CreateBars(); }

		public string CONNECTED_MENUBAR => "ConnectedMenuBar";
		public CommandBarCollection CommandBarCollection => new CommandBarCollection(this.bars);
		public event EventHandler BarsReset;

		void CreateBars()
		{
			CommandBar menuBar = new CommandBar();
			foreach (string menu in new[] { "schedule", "reports", "help" })
				menuBar.ControlCollection.Add(new CommandBarButton(menu, menu, null, Menu + menu, string.Empty));
			menuBar.ControlCollection[Menu + "schedule"].AddSubItem(new CommandBarButton("Activity Series...", "Schedule an activity series", null, Menu + "schedule/scheduleactivityseries", string.Empty));
			this.bars[this.CONNECTED_MENUBAR] = menuBar;
		}

		/// <summary>Puts the bars back as the program has them, then tells the plug-ins.</summary>
		public void ResetBars()
		{
			this.CreateBars();
			this.BarsReset?.Invoke(this, EventArgs.Empty);
		}

		public void SetActButtonItemEnabled(string command, bool enabled)
		{
			foreach (CommandBar bar in this.bars.Values)
			{
				CommandBarControl control = bar.ControlCollection[command];
				if (control != null)
					control.Enabled = enabled;
			}
		}
	}

	public class CommandBarCollection
	{
		readonly Dictionary<string, CommandBar> bars;
		internal CommandBarCollection(Dictionary<string, CommandBar> bars) { this.bars = bars; }
		public CommandBar this[string name] => this.bars.TryGetValue(name, out CommandBar bar) ? bar : null;
	}

	/// <summary>The program's main window.</summary>
	public class ActApplication : Form
	{
		readonly Dictionary<string, CommandHandler> commands = new Dictionary<string, CommandHandler>();
		readonly List<Plugins.IVerticalPlugin> plugins = new List<Plugins.IVerticalPlugin>();

		public ActApplication()
		{
			Instance = this;
			this.Text = "CRM";
			this.UILayoutDesignerManager = new UILayoutDesignerManager(this);
		}

		public static ActApplication Instance { get; private set; }
		public ActFramework ActFramework { get; } = new ActFramework();
		public ActExplorer Explorer { get; } = new ActExplorer();
		public UIDatabaseManager UIDatabaseManager { get; } = new UIDatabaseManager();
		public UIContactManager UIContactManager { get; } = new UIContactManager();
		public UILayoutDesignerManager UILayoutDesignerManager { get; }
		public object CurrentView { get; private set; }

		public delegate void onAfterDBUpdate(object sender, EventArgs e);
		public event onAfterDBUpdate AfterDBUpdate;
		public event EventHandler AfterLogon;
		public event EventHandler BeforeLogoff;
		public event ViewEventHandler ViewLoaded;

		public void LoadPlugin(Plugins.IVerticalPlugin plugin)
		{
			this.plugins.Add(plugin);
			plugin.OnLoad(this);
		}

		public void UnloadPlugins()
		{
			foreach (Plugins.IVerticalPlugin plugin in this.plugins)
				plugin.OnUnLoad();
			this.plugins.Clear();
		}

		public void LogOn(string userName, string password, string database)
		{
			this.ActFramework.LogOn(userName, password, "SQL", Environment.MachineName, database);
			this.Text = "CRM - " + database;
			this.AfterLogon?.Invoke(this, EventArgs.Empty);
			this.ShowView();
		}

		public void LogOff()
		{
			this.BeforeLogoff?.Invoke(this, EventArgs.Empty);
			this.CurrentView = null;
			this.ActFramework.LogOff();
		}

		/// <summary>Creates an empty database whose only user is its administrator, and opens it.</summary>
		public void CreateDatabase(string database, string userName, string password)
		{
			Guid me = Guid.NewGuid();
			new XElement("database",
				new XElement("users", new XElement("user", new XAttribute("name", userName), new XAttribute("password", password), new XAttribute("role", "Administrator"), new XAttribute("contact", me))),
				new XElement("contacts", new XElement("contact", new XAttribute("ID", me), new XAttribute("FULLNAME", userName)))).Save(Path.Combine(CrmDatabase.DataPath, database + ".xml"));
			this.ActFramework.LogOn(userName, password, "SQL", Environment.MachineName, database);
			this.Text = "CRM - " + database;
			this.UIDatabaseManager.RaiseAfterDatabaseCreation(this);
			this.AfterLogon?.Invoke(this, EventArgs.Empty);
			this.ShowView();
		}

		/// <summary>The program's own update of the open database, then the plug-ins' part.</summary>
		public void UpdateDatabase() => this.AfterDBUpdate?.Invoke(this, EventArgs.Empty);

		void ShowView()
		{
			this.CurrentView = "Contact Detail";
			this.ViewLoaded?.Invoke(this, new ViewEventArgs());
		}

		public void RegisterCommand(string command, CommandHandler handler) => this.commands[command] = handler;

		/// <summary>Runs the command of an enabled menu item; false when it has no handler or is disabled.</summary>
		public bool RunCommand(string command)
		{
			CommandBarControl control = this.Explorer.CommandBarCollection[this.Explorer.CONNECTED_MENUBAR].ControlCollection[command];
			if (control == null || !control.Enabled || !this.commands.TryGetValue(command, out CommandHandler handler))
				return false;
			handler(command);
			return true;
		}

		/// <summary>Lets the plug-ins brand the dialog before it is shown.</summary>
		public void ShowBrandableDialog(IBrandableDialog dialog)
		{
			foreach (Plugins.IVerticalPlugin plugin in this.plugins)
				plugin.BeforeBrandableDialogShowHandle(dialog);
			((Form)dialog).Show(this);
		}
	}

	/// <summary>The program's Help About dialog; it shows the product information of its branding.</summary>
	public class AboutDialog : Form, IBrandableDialog
	{
		readonly Label info = new Label { Dock = DockStyle.Fill, Text = "CRM" };
		ICustomTypeDescriptor branding;

		public AboutDialog()
		{
			this.Text = "About CRM";
			this.ClientSize = new Size(400, 120);
			this.Controls.Add(this.info);
		}

		public Guid DialogId => Act.Framework.Dialogs.DialogIds.HelpAbout;
		public string ProductInfo => this.info.Text;

		public ICustomTypeDescriptor BrandingDescriptor
		{
			get => this.branding;
			set
			{
				this.branding = value;
				PropertyDescriptor productInfo = value?.GetProperties()["ProductInfo"];
				if (productInfo != null)
					this.info.Text = (string)productInfo.GetValue(value);
			}
		}
	}
}

namespace Act.UI.Plugins
{
	public interface IVerticalPlugin
	{
		void OnLoad(ActApplication application);
		void OnUnLoad();
		void BeforeBrandableDialogShowHandle(IBrandableDialog dialog);
	}
}

namespace Act.UI.Core
{
	public delegate void CommandHandler(string command);

	public class CommandBarControl
	{
		readonly List<CommandBarControl> subItems = new List<CommandBarControl>();

		public string Text { get; set; }
		public string Command { get; set; }
		public bool HasSeparator { get; set; }
		public Icon Icon { get; set; }
		public bool Enabled { get; set; } = true;
		public CommandBarControl[] SubItems => this.subItems.ToArray();

		public void AddSubItem(CommandBarControl item) => this.subItems.Add(item);
		public void AddSubItem(CommandBarControl item, int position) => this.subItems.Insert(position, item);

		internal CommandBarControl Find(string command) =>
			this.Command == command ? this : this.subItems.Select(s => s.Find(command)).FirstOrDefault(c => c != null);
	}

	public class CommandBarButton : CommandBarControl
	{
		public CommandBarButton(string text, string tooltip, Image image, string command, string shortcut)
		{
			this.Text = text;
			this.Command = command;
		}
	}

	/// <summary>The controls of a bar, found by command URN at any depth.</summary>
	public class CommandBarControlCollection : List<CommandBarControl>
	{
		public CommandBarControl this[string command] => this.Select(c => c.Find(command)).FirstOrDefault(c => c != null);
		public bool Contains(string command) => this[command] != null;
	}

	public class CommandBar
	{
		public CommandBarControlCollection ControlCollection { get; } = new CommandBarControlCollection();
	}
}

namespace Act.UI.LayoutDesigner
{
	public enum LayoutType { ContactView, CompanyView, GroupView }

	public class LayoutFileInfo
	{
		public static readonly LayoutFileInfo Empty = new LayoutFileInfo();
		public string fileName;
		public string layoutName;
		public LayoutType layoutType;

		/// <summary>The layout's name is its file name; the stand-in's layouts are contact layouts (.cly).</summary>
		public static LayoutFileInfo CreateLayoutFileInfo(string fileName) =>
			new LayoutFileInfo { fileName = fileName, layoutName = Path.GetFileNameWithoutExtension(fileName), layoutType = LayoutType.ContactView };
	}
}

namespace Act.Shared.Diagnostics
{
	using System.Diagnostics;
	using System.Text;

	public enum TraceCategory { General, ContentManager, Configuration, Data, Information, Init, IO, Performance }

	public static class Trace
	{
		public static void WriteLine(Exception ex, TraceCategory category, TraceLevel level) =>
			System.Diagnostics.Trace.WriteLine(level + ": " + ex, category.ToString());
	}

	/// <summary>Base of XML log files: the derived class opens the stream and writer and starts the log.</summary>
	public class Logger
	{
		protected FileStream fs;
		protected XmlTextWriter writer;

		protected Logger() { }

		public void LogEntry(string message)
		{
			if (this.writer == null)
				return;
			this.writer.WriteStartElement("Entry");
			this.writer.WriteAttributeString("Timestamp", DateTime.Now.ToString());
			this.writer.WriteString(message);
			this.writer.WriteEndElement();
			this.writer.Flush();
		}

		public void Close()
		{
			if (this.writer == null)
				return;
			this.writer.WriteEndDocument();
			this.writer.Close();
			this.writer = null;
		}
	}
}

namespace Act.Shared.Win32
{
	using Microsoft.Win32;

	public static class Registry
	{
		public static object GetRegistryValue(RegistryHive hive, string keyPath, string valueName, object defaultValue)
		{
			using (RegistryKey key = RegistryKey.OpenBaseKey(hive, RegistryView.Default).OpenSubKey(keyPath))
				return key?.GetValue(valueName, defaultValue) ?? defaultValue;
		}
	}
}

namespace Act.Shared.Windows.Forms
{
	public enum AsyncDialogType { Progress }

	public interface IBrandableDialog
	{
		Guid DialogId { get; }
		ICustomTypeDescriptor BrandingDescriptor { get; set; }
	}

	/// <summary>A "please wait" window that appears only when the work takes longer than the given time.</summary>
	public class AsyncDialog
	{
		readonly Timer timer = new Timer();
		Form form;

		public AsyncDialog(AsyncDialogType type)
		{
			this.timer.Tick += (sender, e) =>
			{
				this.timer.Stop();
				this.form = new Form { Text = "Please wait...", ClientSize = new Size(240, 40) };
				this.form.Show();
			};
		}

		public void ShowFormWait(int milliseconds)
		{
			this.timer.Interval = milliseconds;
			this.timer.Start();
		}

		public void CloseFormWait()
		{
			this.timer.Stop();
			this.form?.Close();
		}
	}
}
