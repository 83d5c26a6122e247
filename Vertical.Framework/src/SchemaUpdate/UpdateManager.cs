using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Resources;
using System.Xml;

using Act.Framework;
using Vertical.Framework.SchemaUpdate.UI;
using Trace = System.Diagnostics.Trace;

namespace Vertical.Framework.SchemaUpdate
{
	/// <summary>
	/// Asks the vertical's ContentManager for its providers and keeps them: the database ones create the
	/// content of an upgraded or new database, the others (menus, dialogs) are handed on as NonDBProviders.
	/// Applies the schema updates of the update document that are newer than the database's schema version.
	/// </summary>
	public class UpdateManager
	{
		private const string SchemaVersionKey = "VERTICAL/SCHEMAVERSION";

		private ContentManager contentManager;
		private XmlDocument updateDocument;
		private ResourceManager resourceManager;
		private BaseProvider[] providers;
		private ProgressDialog progressDialog;
		private bool showProgress;

		/// <summary>
		/// The update document's root holds "update" nodes with a "version" attribute, each with "task"
		/// nodes whose "provider" attribute names a provider to run again.
		/// </summary>
		public UpdateManager(ContentManager contentManager, XmlDocument updateDocument, ResourceManager resourceManager)
		{
			this.contentManager = contentManager;
			this.updateDocument = updateDocument;
			this.resourceManager = resourceManager;
		}

		#region Properties
		public bool ShowProgress
		{
			get { return showProgress; }
			set { showProgress = value; }
		}

		public IProgressDialog ProgressDialog
		{
			get
			{
				if (progressDialog == null)
					progressDialog = new ProgressDialog();
				return progressDialog;
			}
		}

		public BaseProvider[] NonDBProviders
		{
			get { return this.SelectProviders(false); }
		}

		/// <summary>
		/// The schema version of the open database, kept in its preferences.
		/// </summary>
		public Version SchemaVersion
		{
			get { return new Version(contentManager.ActFramework.Preferences.UserPreferences.GetStringValue(SchemaVersionKey, "0.0")); }
			set { contentManager.ActFramework.Preferences.UserPreferences.SetStringValue(SchemaVersionKey, value.ToString(), true); }
		}

		private BaseProvider[] Providers
		{
			get
			{
				if (providers == null)
					providers = contentManager.RegisterProviders();
				return providers;
			}
		}
		#endregion

		#region Methods
		public string GetTaskText(BaseProvider provider)
		{
			return "Creating " + provider.Name + "...";
		}

		/// <summary>
		/// The providers are asked for again on next use.
		/// </summary>
		public void ResetProviderCache()
		{
			providers = null;
		}

		/// <summary>
		/// Creates the content of an untagged database; once it is tagged its content is the latest.
		/// </summary>
		public void ProcessDatabaseUpgrade(bool silent)
		{
			this.ShowProgress = !silent;
			contentManager.LoadContentProviders(this.SelectProviders(true));
			contentManager.DBContentNeeded();
			this.ShowProgress = false;
			if (contentManager.IsVerticalDB())
				this.SchemaVersion = contentManager.LatestVersion;
		}

		public void ProcessNewDatabase()
		{
			this.ShowProgress = true;
			contentManager.LoadContentProviders(this.SelectProviders(true));
			contentManager.DBContentNeeded();
			this.ShowProgress = false;
		}

		public void ProcessDatabaseUpdates()
		{
			this.ApplyUpdates(true, true);
		}

		/// <summary>
		/// Runs again the providers of each pending update, in version order, raising the schema version
		/// and logging each one.
		/// </summary>
		/// <param name="showProgress">Whether this shows its own progress dialog.</param>
		/// <param name="lockDatabase">Whether the updates need the user's rights and the database lock;
		/// after the program's own database update they do not.</param>
		public void ApplyUpdates(bool showProgress, bool lockDatabase)
		{
			SortedList<Version, List<string>> pending = this.PendingUpdates();
			if (pending.Count == 0)
				return;

			ActFramework framework = contentManager.ActFramework;
			if (lockDatabase)
			{
				if (!contentManager.IsUserPermitted() || !framework.Database.CanILockImmediately())
				{
					if (VerticalTraceListener.TraceSwitch.TraceWarning)
						Trace.WriteLine("UpdateManager.ApplyUpdates: the updates wait for a user who may lock the database");
					return;
				}
				framework.Database.LockDatabase(DatabaseLockReason.AddField);
			}

			Logging.Logger logger = new Logging.Logger(framework.CurrentDatabase, string.Empty);
			try
			{
				this.ShowProgress = showProgress;
				if (showProgress)
					this.ProgressDialog.Show();
				foreach (KeyValuePair<Version, List<string>> update in pending)
				{
					foreach (string providerName in update.Value)
					{
						foreach (BaseProvider provider in this.Providers)
						{
							if (provider.Name == providerName)
							{
								if (this.ShowProgress)
									this.ProgressDialog.NewTask(this.GetTaskText(provider), provider.Count);
								contentManager.ProcessProvider(provider, null);
							}
						}
					}
					this.SchemaVersion = update.Key;
					logger.LogEntry("Schema update " + update.Key + " applied: " + string.Join(", ", update.Value.ToArray()));
				}
			}
			finally
			{
				this.ShowProgress = false;
				this.ProgressDialog.Hide();
				logger.Close();
				if (lockDatabase)
					framework.Database.UnlockDatabase();
			}
		}

		private BaseProvider[] SelectProviders(bool database)
		{
			List<BaseProvider> selected = new List<BaseProvider>();
			foreach (BaseProvider provider in this.Providers)
			{
				if (provider != null && (provider is DBContentProvider) == database)
					selected.Add(provider);
			}
			return selected.ToArray();
		}

		/// <summary>
		/// The updates newer than the schema version and not newer than the latest version, with the
		/// names of the providers their tasks run.
		/// </summary>
		private SortedList<Version, List<string>> PendingUpdates()
		{
			SortedList<Version, List<string>> pending = new SortedList<Version, List<string>>();
			if (updateDocument == null)
				return pending;

			Version current = this.SchemaVersion;
			SchemaUpdateProvider updates = new SchemaUpdateProvider(updateDocument, resourceManager);
			while (updates.MoveNext())
			{
				BaseContentDescriptor update = updates.Current;
				Version version = new Version((string)update.RetrieveProperty("version"));
				if (version > current && version <= contentManager.LatestVersion)
				{
					XmlDocument taskDocument = new XmlDocument();
					taskDocument.AppendChild(taskDocument.ImportNode(update.Node, true));
					UpdateTaskProvider tasks = new UpdateTaskProvider(taskDocument, resourceManager);
					List<string> providerNames = new List<string>();
					while (tasks.MoveNext())
						providerNames.Add((string)tasks.Current.RetrieveProperty("provider"));
					pending.Add(version, providerNames);
				}
			}
			updates.Reset();
			return pending;
		}
		#endregion
	}
}
