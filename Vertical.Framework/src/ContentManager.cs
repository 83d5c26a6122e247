/*
 * Plugs a vertical solution into the ACT! application. At load it hooks application events and
 * caches content providers in priority order. It then feeds each provider's descriptors through
 * that provider's adapter to build database content, menus and dialog content. At logon it checks
 * whether the database carries this solution's tag, upgrading or updating it as needed, then
 * rebuilds menus; at logoff it runs the menu providers once with every item disabled. Creating
 * database content needs define-field and lock rights and an immediate lock, and runs between SQL
 * steps that turn OLE DB support off and back on.
 */
using System;
using System.Windows.Forms;
using System.Data;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.Resources;
using System.ComponentModel;
using Act.UI;
using Act.Data;
using Act.Framework;
using Act.Framework.Features;
using Act.Shared.Windows.Forms;
using Act.UI.Core;
using Act.Shared.Diagnostics;
using Act.Shared.Win32;
using Act.Framework.Synchronization;
using Vertical.Framework.SchemaUpdate;
using Vertical.Framework.SchemaUpdate.UI;
using Trace = System.Diagnostics.Trace;


namespace Vertical.Framework
{
	/// <summary>
	/// ContentManager manages content creation and update for a Plugin.  It handles the initial content creation when a Plugin requests content or when a dialog opens for the first time.
	/// It loads all necessary providers that supply the base content which will then call the adapters that supply the sdk objects.
	/// </summary>
    public abstract class ContentManager : Act.UI.Plugins.IVerticalPlugin
	{
		internal abstract BaseProvider[] RegisterProviders();
		/// <summary>
		/// Used for the main window title, every failure message box and the trace listener's name.
		/// </summary>
		public abstract string ProductLongName { get; }
		/// <summary>
		/// Value written under VERTICAL/SOLUTION by TagDB; IsVerticalDB treats the database as this
		/// solution's only when the stored value matches it exactly.
		/// </summary>
		protected abstract string Vertical_Solution { get; }
		/// <summary>
		/// Stored as the UpdateManager schema version when a new database is created.
		/// </summary>
		internal abstract Version LatestVersion { get; }
		public abstract UpdateManager UpdateManager { get; }

		/// <summary>
		/// Handlers get the failure kind and, for lock and permission failures, a null exception.
		/// </summary>
		public delegate void ContentCreationFailed(ContentManager.FailureResult result, Exception ex);
	
		/// <summary>
		/// Each member picks one message box in OnContentCreationFailed; DbContentFailure and
		/// GeneralException share the last one, which shows the exception message.
		/// </summary>
		public enum FailureResult
		{
			DbContentFailure,
			DbLockUnattainable,
			PermissionDenied,
			MenuFailure,
			DialogFailure,
			GeneralException
		}

		public event ContentCreationFailed ContentCreateFailed;

		/// <summary>
		/// The link demand limits direct callers to assemblies signed with this public key.
		/// LicenseManager.Validate throws a LicenseException when no valid license exists for
		/// ContentManager, so construction fails without one.
		/// </summary>
		[System.Security.Permissions.StrongNameIdentityPermission(System.Security.Permissions.SecurityAction.LinkDemand, PublicKey="0024000004800000940000000602000000240000525341310004000001000100ffb588687dd34846298e42099d07915675600a07ef5c22070f3b717fb351f2e10ab7d7abb106d8be29d98242ff09199169869810123a3cb36df58ae1ce3155d2b6bb9dc1c0fe2997112af235b4011a160ede8d81cd0b886b00a123958657821edb5decf42c1128a5f4c5441d7d76f32691dfdd9dbfba1ae36f0f05ae82b2b8ed")]
		public ContentManager()
		{
			LicenseManager.Validate(typeof(ContentManager), this);
		}

		private void RegisterProvider(BaseProvider provider)
		{
			// Cache order comes from ProviderComparer: ascending Priority, then ordinal name, so a
			// provider with priority 1 runs before one with priority 2.
			SortedListKey key = new SortedListKey(provider.Name , provider.Priority);
			if(VerticalTraceListener.TraceSwitch.TraceVerbose)
				Trace.WriteLine("ContentManager.RegisterProvider: " + provider.Name + " Priority: " + provider.Priority);
			// Registration is skipped when Contains finds a key the comparer treats as equal,
			// meaning the same provider name at any priority. The first provider registered under
			// a name keeps its place, and only its adapter is bound to this manager.
			if(!ProviderCache.Contains(key))
			{
				provider.Adapter.ContentManager = this;
				ProviderCache.Add(key, provider);		
			}
		}
		

		internal void LoadContentProviders(BaseProvider[] contentProviders)
		{
			foreach (BaseProvider provider in contentProviders)
			{
				// Null entries in the array are skipped.
				if (provider != null)
				{
					RegisterProvider(provider);
				}
			}
		}

		#region Properties
		internal ActApplication ActApplication
		{
			get
			{
				return actApplication;
			}
		}

		internal ActFramework ActFramework
		{
			get 
			{ 
				return actFramework; 
			}
		}
		#endregion

		#region Methods
		

		/// <summary>
		/// Only replaces the framework reference; OnLoad later overwrites it with the application's
		/// own framework.
		/// </summary>
		public void LoadFramework(ActFramework actFM)
		{
			actFramework = actFM;
		}

		/// <summary>
		/// True only when the current user's role grants both Database_DefineFields and
		/// Database_Lock and the session is not a subscriber; any missing right gives false.
		/// </summary>
		internal bool IsUserPermitted()
		{
			bool permitted = false;
			bool isSubscriber = ActFramework.SessionManager.IsSubscriber;
			if(ActFramework.CurrentUser.Role.CanI(FeatureManager.Database_DefineFields) &&
				ActFramework.CurrentUser.Role.CanI(FeatureManager.Database_Lock) && 
				!isSubscriber)
			{
				permitted = true;
			}
			return permitted;
		}

		#region SQL Performance Property "Hack"
		protected void PrepairSQL()
		{
			try
			{
				// The EstablishConversionSettings command comes from the session's command loader
				// and is bound to the current database name; its timeout is 3600 seconds, one
				// hour.
				CommandLoader cl = ActFramework.SessionManager.CommandLoader;
				Command command = cl.GetCommand(EntityType.UnknownEntity, "EstablishConversionSettings");
                command.Parameters["DB_NAME"].Value = ActFramework.SessionManager.CurrentDatabase;
                command.CommandTimeout = 3600;
				
				CommandProcessor cp = new CommandProcessor();
				try
				{
					cp.ExecuteNonQuery(command);
				}
				finally
				{
					// Disposal happens even if the command throws; the exception then skips
					// SwitchOleDB and is only traced below.
					command.Dispose();
				}
				// With the conversion settings applied, the OLE DB configuration value is turned
				// off while content is created; ResetSQL turns it back on.
				SwitchOleDB(false);
				
			}
			catch (Exception err)
			{
				if(VerticalTraceListener.TraceSwitch.TraceError) 
					System.Diagnostics.Trace.WriteLine(err);
			}
		}

		protected void ResetSQL()
		{
			try
			{
				// Settings are reapplied for the current database before OLE DB support is enabled
				// again; a failure in either step is traced and not rethrown.
				ActFramework.SetRelevantDBSettings(ActFramework.SessionManager.CurrentDatabase);
				SwitchOleDB(true);
			}
			catch (Exception err)
			{
				if(VerticalTraceListener.TraceSwitch.TraceError) 
					System.Diagnostics.Trace.WriteLine(err);
			}
		}

		private void SwitchOleDB(bool Enable)
		{
			// The configuration flag is written as the string 0 or 1.
			string value = "0";
			string DB = ActApplication.ActFramework.CurrentDatabase;

			if(Enable)
				value = "1";

			// The database name goes inside square brackets with any closing bracket doubled, so
			// Sales]2 becomes [Sales]]2]; a null name gives empty brackets.
			string comText = @"USE [" + (DB ?? string.Empty).Replace("]", "]]") + @"]; UPDATE dbo.CTL_DBCONFIG SET CONFIGVALUE = N'" + value + "' WHERE DBCONFIGID = '06276aab-4a8c-4ea8-bc77-87c8313f67a0';";
			
			Command command = new Command("DisableOleDB", comText, "Disables OLE DB Views", new ParameterCollection(), CommandType.Text);
			// Runs on a connection built from the command loader's connection string; its
			// exceptions reach PrepairSQL or ResetSQL, which trace them.
			command.ConnectionString = new Act.Data.ActDb.ConnectionString(ActFramework.SessionManager.CommandLoader.ConnectionString);
			CommandProcessor cp = new CommandProcessor();
			cp.ExecuteNonQuery(command);
			// Every switch, on or off, is followed by a rebuild of the OLE DB field and report
			// objects.
			ReBuildOleDB();
		}
		
		private void ReBuildOleDB()
		{
			try
			{
				string database = ActApplication.ActFramework.CurrentDatabase;
				string commandText = @"PRC_UPD_OLEDBFIELDS";
				// One command object is reused for the three stored procedures, run in turn with a
				// 90-second timeout by changing only its text; if one fails, the rest are skipped
				// and the error is only traced.
				Command command = new Command("Update OLEDB Fields", commandText, "Update OLEDB Fields", new ParameterCollection(), CommandType.StoredProcedure);
				command.ConnectionString = new Act.Data.ActDb.ConnectionString(ActFramework.SessionManager.CommandLoader.ConnectionString);
				CommandProcessor cp = new CommandProcessor();
				command.CommandTimeout = 90;
				cp.ExecuteNonQuery(command);
	
				commandText = @"PRC_REPORT_MAKE_TABLEFUNCTIONS";
				command.Text = commandText;
				cp.ExecuteNonQuery(command);
	
				commandText = @"PRC_REPORT_MAKE_VRPVIEWS";
				command.Text = commandText;
				cp.ExecuteNonQuery(command);
			}
			catch (Exception err)
			{
				if(VerticalTraceListener.TraceSwitch.TraceError) 
					System.Diagnostics.Trace.WriteLine(err);
			}
		}
		#endregion
		
		internal virtual void DBContentNeeded()
		{
			// Rights are checked first, then whether the lock can be taken now; each failure
			// reports its own result and nothing else runs.
			if(!IsUserPermitted())
			{
				OnContentCreationFailed(FailureResult.PermissionDenied, null);

			}
			else if (ActFramework.Database.CanILockImmediately())
			{
				try
				{
					#region New Behavior
					DateTime StartTime = DateTime.Now;
					Trace.WriteLine("db creation start time: " + StartTime.ToLongTimeString());
					try
					{
						// Any exception from taking the lock is swallowed and creation goes on.
						ActFramework.Database.LockDatabase(DatabaseLockReason.AddField);
					}
					catch{}

					if(UpdateManager.ShowProgress)
					{
						// The progress dialog is owned by the main window while shown and released
						// again in the finally block.
						ActApplication.AddOwnedForm(UpdateManager.ProgressDialog as Form);
						UpdateManager.ProgressDialog.Show();
						Application.DoEvents();
					}
										
					// For a database being created by ProcessNewDatabase, which sets NewDbCreated,
					// both the SQL preparation and the reset are skipped.
					if(!this.NewDbCreated)
						PrepairSQL();
					
					// Runs every cached provider whose type derives from DBContentProvider, in
					// cache order.
					ProcessProviderType(typeof(DBContentProvider), null);

					if(!this.NewDbCreated)
						ResetSQL();
					
					// The tag is written only when every step before it returned without throwing;
					// otherwise the catch reports DbContentFailure.
					TagDB();
					
					RefreshUI();
					
					Trace.WriteLine("db content creation end time: " + DateTime.Now.ToLongTimeString());
					#endregion
				}
				catch(Exception err)
				{
					if(VerticalTraceListener.TraceSwitch.TraceError) 
						System.Diagnostics.Trace.WriteLine(err);
					
					OnContentCreationFailed(FailureResult.DbContentFailure, err);
				}
				finally
				{
					// Progress is turned off and hidden even after a failure, so later provider
					// runs do not report to it.
					UpdateManager.ShowProgress = false;
					UpdateManager.ProgressDialog.Hide();
					
					if (ActFramework.Database.CanILockImmediately())
					{
						//single user mode unlock the database.  Is taken care of by server
						ActFramework.Database.UnlockDatabase();
					}
					if (ActApplication != null)
					{
						ActApplication.RemoveOwnedForm(UpdateManager.ProgressDialog as Form);
					}
				}
			}
			else
			{
				OnContentCreationFailed(FailureResult.DbLockUnattainable, null);
			}
		}

		/// <summary>
		/// The event is raised before any message box, so handlers run before the user sees the
		/// message.
		/// </summary>
		protected virtual void OnContentCreationFailed(FailureResult result, Exception ex)
		{
			if(VerticalTraceListener.TraceSwitch.TraceError) 
				Trace.WriteLine("ContentCreationFailed: " + result);

			if (ContentCreateFailed != null)
			{
				ContentCreateFailed(result, ex);
			}
			
			// Only DbLockUnattainable uses an error icon; the other messages are warnings.
			if(result.Equals(FailureResult.DbLockUnattainable))
			{
				//this message would be if they open a menu level command
				MessageBox.Show(ActApplication, this.ProductLongName + " cannot update the database at this time because the database cannot be locked. You will be prompted to update the database again the next time you log on.", "ACT!", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			else if (result.Equals(FailureResult.PermissionDenied))
			{
				MessageBox.Show(ActApplication, "A required update or upgrade must be performed to enable " + this.ProductLongName + " features and layouts in this database.  The database may still be opened, but features and layouts will not be present. Please contact your administrator for assistance.", "ACT!", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
			else if (result.Equals(FailureResult.DialogFailure))
			{
				MessageBox.Show(ActApplication, "An error occured processing dialog content.", "ACT!", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
			else if (result.Equals(FailureResult.MenuFailure))
			{
				MessageBox.Show(ActApplication, "An error occured processing the menu item.", "ACT!", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
			else
			{
				// Reached for DbContentFailure and GeneralException; the exception's message
				// follows a blank line.
				MessageBox.Show(actApplication, "An error occured while attempting to update this database.\r\n\r\n" + ex.Message, "ACT!", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}

		/// <summary>
		/// Override to supply an Icon to use for the Act! application.
		/// </summary>
		/// <remarks>Icon must be 16x16 to work correctly in the splash screen</remarks>
		protected virtual Icon ApplicationIcon
		{
			get
			{
                return null;
			}
		}

		/// <summary>
		/// Called directly with null arguments from OnLoad and OnUnLoad, as well as on TextChanged.
		/// </summary>
		private void ActApplication_TextChanged(object sender, EventArgs e)
		{
			ActApplication.Icon = ApplicationIcon;
			ActApplication.Refresh();

			string title = ProductLongName;

			//be sure to keep database name
			if(ActApplication.Text.Contains(" - "))
			{
				// Everything from the first " - " onward is kept: with text ACT! - Sales and
				// product name Pro, the title becomes Pro - Sales.
				title += ActApplication.Text.Substring(ActApplication.Text.IndexOf(" - "));
			}

			// Assigning only when the title differs stops the handler's own assignment, which
			// raises TextChanged again, from repeating; an empty title leaves the text as is.
			if(title != null && !string.Empty.Equals(title) && ActApplication.Text != title)
				ActApplication.Text = title;
		}

		// Dialogs will call into this method before their ShowDialog method is called to allow the ContentManager to inject content.
		protected virtual void DialogContentNeeded(IBrandableDialog dialog)
		{
			// Once any dialog asks for content, the title handler is detached and stays detached;
			// removing a handler that is not attached does nothing.
			ActApplication.TextChanged -= new EventHandler(this.ActApplication_TextChanged);
			try
			{
				// Only subclasses of BrandableDialogProvider run, each getting the dialog as its
				// SDK entity.
				ProcessProviderType(typeof(BrandableDialogProvider), dialog);
			}
			catch(Exception err)
			{    
				OnContentCreationFailed(FailureResult.DialogFailure, err);
			}
		}

		protected virtual void MenuContentNeeded(bool ResetBars)
		{
			try
			{
				UpdateManager.ResetProviderCache();
				// ACT! menus are built by providers of type MenuProvider
                Trace.WriteLine("Menu content entered", TraceCategory.ContentManager.ToString());
                Trace.WriteLine("Providers loaded: " + ProviderCache.Values.Count, TraceCategory.ContentManager.ToString());

				foreach(BaseProvider provider in ProviderCache.Values)
				{
                    Trace.WriteLine("\tProvider: " + provider.Name, TraceCategory.ContentManager.ToString());
					// Unlike ProcessProviderType, the is test also matches a provider whose type
					// is exactly MenuProvider.
					if (provider is MenuProvider)
					{					
						((MenuAdapter)provider.Adapter).ResetBars = ResetBars;
						ProcessProvider(provider, null);
					}
				}
				
				// Cleared only after the menu providers ran without an escaping exception, so a
				// failed build leaves the reset pending for the next logon.
				this.ResetMenus = false;
                Trace.WriteLine("Menu content exited", TraceCategory.ContentManager.ToString());
            }
			catch(Exception err)
			{
				OnContentCreationFailed(FailureResult.MenuFailure, err);
			}
		}

		/// <summary>
		/// Providers run in ProviderCache order, which is ascending priority, then name.
		/// </summary>
		private void ProcessProviderType(Type providerType, object sdkEntity)
		{
			foreach(object provider in ProviderCache.Values)
			{
				// Process only the specified types
				if(provider.GetType().IsSubclassOf(providerType))
				{
					BaseProvider baseProvider = provider as BaseProvider;
					if(UpdateManager.ShowProgress)
					{
						// With progress shown, each provider opens a task sized by its Count, and
						// ProcessProvider advances it once per non-null descriptor.
						string TaskText = UpdateManager.GetTaskText(baseProvider);
						UpdateManager.ProgressDialog.NewTask(TaskText, baseProvider.Count);
					}
					ProcessProvider(baseProvider, sdkEntity);
				}
			}
		}

		//called from other classes out of ContentManager scope
		internal virtual void ProcessProvider(BaseProvider provider, object sdkEntity)
		{
			// During logoff every menu provider is run once with every item disabled; the flag
			// is cleared while recursing so the inner call takes the normal path, and BeforeLogoff
			// clears it once all have run.
			if(LoggingOff && provider.Adapter is IMenuAdapter)
			{
				LoggingOff = false;
				((IMenuAdapter)provider.Adapter).DisableAllMenuItems = true;
				ProcessProvider(provider, sdkEntity);
				((IMenuAdapter)provider.Adapter).DisableAllMenuItems = false;
				LoggingOff = true;
				return;
			}

			// The adapter is bound to this manager on each run, whether or not the provider went
			// through RegisterProvider.
			provider.Adapter.ContentManager = this;
			BaseContentDescriptor descriptor = null;
                        
            Trace.WriteLine("Begin Pre-Processing: " + provider.Name, TraceCategory.General.ToString());
			provider.Adapter.BeforeProcessing();
            Trace.WriteLine("End Pre-Processing: " + provider.Name, TraceCategory.General.ToString());
            // The provider is walked as an enumerator. Null descriptors are skipped, and each
            // other descriptor gets the SDK entity, which is null for database and menu content,
            // before its adapter creates the content.
            while (provider.MoveNext())
			{
				descriptor = provider.Current;
				if (descriptor != null)
				{
					descriptor.SDKEntity = sdkEntity;
					try
					{
						if(UpdateManager.ShowProgress)
						{
							UpdateManager.ProgressDialog.MakeProgress();
						}

						provider.Adapter.CreateContent(descriptor);
					}
					catch (Exception err)
					{
						// A failing descriptor is traced and the loop moves on to the next one.
						if(VerticalTraceListener.TraceSwitch.TraceError) 
							Trace.WriteLine(err);
					}
				}
			}
			// Reset rewinds the provider, so the cached instance can be walked again on the next
			// logon, dialog or bar reset.
			provider.Reset();

            Trace.WriteLine("Begin Post-Processing: " + provider.Name, TraceCategory.General.ToString());
			// Runs after the whole walk; an exception from BeforeProcessing or EndProcessing is
			// not caught here.
			provider.Adapter.EndProcessing();
            Trace.WriteLine("End Post-Processing: " + provider.Name, TraceCategory.General.ToString());
        }
		
		#region Private Members
		internal SortedList ProviderCache
		{
			get
			{
				// Created on first use, with ProviderComparer as the key comparer.
				if (providerCache == null)
				{
					providerCache = new SortedList(new ProviderComparer());
				}
				return providerCache;
			}
		}

		internal VerticalTraceListener TraceListener
		{
			// Each read builds a new listener; OnLoad keeps the one it adds in traceListener so
			// OnUnLoad can remove and close that same instance.
			get { return new VerticalTraceListener(this.ProductLongName, "Trace.log"); }
		}
		#endregion

		#endregion

		#region event handling
		public virtual void OnLoad(ActApplication actApp)
		{
			try
			{
				actApplication = actApp;
				actFramework = actApp.ActFramework;

                // The title is applied once right away, then again on every later text change.
                ActApplication_TextChanged(null, null);
			    ActApplication.TextChanged += new EventHandler(ActApplication_TextChanged);
				
				// BeforeLogoff is not hooked here; actApp_AfterLogon attaches it at logon.
				actApp.AfterLogon += new EventHandler(actApp_AfterLogon); 
				actApp.Explorer.BarsReset += new EventHandler(Explorer_BarsReset);
                actApp.AfterDBUpdate += new Act.UI.ActApplication.onAfterDBUpdate(actApp_AfterDBUpdate);

                ActApplication.UIDatabaseManager.AfterDatabaseCreation += new Act.UI.UIDatabaseManager.onAfterDatabaseCreation(AfterDatabaseCreation);
				
				//FYI, Listeners can be the best thing in the world for debuging
				//but can also hang up your app for minutes on every method call
				//so only turn on when you have a problem you can reproduce
				Trace.Listeners.Add(traceListener = TraceListener);
				
				if(VerticalTraceListener.TraceSwitch.TraceVerbose)
					Trace.WriteLine("ContentManager.OnLoad");

				// Registering the providers will load and cache all providers that will process within the ACT! host
				OnBeforeRegisterProvidersLoad(actApp);
				try
				{
					// Only the non-database providers are registered at load; a failure here is
					// traced and the rest of the load is unaffected.
					LoadContentProviders(this.UpdateManager.NonDBProviders);
				}
				catch(Exception err)
				{
					if(VerticalTraceListener.TraceSwitch.TraceError) 
						Trace.WriteLine(err);
				}
			}

			catch(Exception err)
			{
				Act.Shared.Diagnostics.Trace.WriteLine(err, TraceCategory.ContentManager, TraceLevel.Error);
			}
		}

        void actApp_AfterDBUpdate(object sender, EventArgs e)
        {
	        //
	        // put some progress message up as the update can take a while
            // on large DBs
	        //
	        AsyncDialog progressDlg = new AsyncDialog(AsyncDialogType.Progress);
	        progressDlg.ShowFormWait(5000);

            // The progress dialog closes after this returns; the base ProcessDatabaseUpdate
            // catches its own errors.
            ProcessDatabaseUpdate();

	        progressDlg.CloseFormWait();
	        progressDlg = null;
        }

        protected virtual void ProcessDatabaseUpdate()
        {
            try
            {
                // Updates are applied only to a database tagged for this solution.
                if (IsVerticalDB())
                {
                    UpdateManager.ApplyUpdates(false, false);
                }
            }
            catch (Exception err)
            {
                if (VerticalTraceListener.TraceSwitch.TraceError)
                    Act.Shared.Diagnostics.Trace.WriteLine(err, TraceCategory.General, TraceLevel.Error);
            }
        }

		public virtual void OnBeforeRegisterProvidersLoad(ActApplication actApp)
		{
		}
		
		public virtual void OnUnLoad()
		{
			try
			{
				if(VerticalTraceListener.TraceSwitch.TraceVerbose)
					Trace.WriteLine("ContentManager.OnUnLoad");

				ActApplication.AfterLogon -= new EventHandler(actApp_AfterLogon);
				ActApplication.Explorer.BarsReset -= new EventHandler(Explorer_BarsReset);
				ActApplication.UIDatabaseManager.AfterDatabaseCreation -= new Act.UI.UIDatabaseManager.onAfterDatabaseCreation(AfterDatabaseCreation);
				ActApplication.BeforeLogoff -= new EventHandler(actApp_BeforeLogoff);
				ActApplication.AfterDBUpdate -= new Act.UI.ActApplication.onAfterDBUpdate(actApp_AfterDBUpdate);
				ActApplication.TextChanged -= new EventHandler(ActApplication_TextChanged);
				// Called once more after detaching, so the title is set a final time.
				ActApplication_TextChanged(null, null);
				Trace.Listeners.Remove(traceListener);
				traceListener.Close();
			}
			catch(Exception err)
			{
				if(VerticalTraceListener.TraceSwitch.TraceError)
					Act.Shared.Diagnostics.Trace.WriteLine(err, TraceCategory.General, TraceLevel.Error);
			}

		}

		public virtual void BeforeBrandableDialogShowHandle(IBrandableDialog dialog)
		{
			if(VerticalTraceListener.TraceSwitch.TraceVerbose)
				Trace.WriteLine("ContentManager.BeforeBrandableDialogShowHandle dialogId: " + dialog.DialogId);

			DialogContentNeeded(dialog);
		}

		public virtual void BeforeLogoff()
		{
			try
			{
				// The flag makes ProcessProvider run every menu provider with all items disabled.
				// Afterward it is cleared along with the tag cache, so the next logon reads the
				// database again.
				LoggingOff = true;
				this.MenuContentNeeded(false);
				LoggingOff = false;
				isVerticalDB = false;
			}
			catch(Exception err)
			{
				if(VerticalTraceListener.TraceSwitch.TraceError)
					Act.Shared.Diagnostics.Trace.WriteLine(err, TraceCategory.General, TraceLevel.Error);
			}
		}

		protected virtual void actApp_AfterLogon(object sender, EventArgs e)
		{
			try
			{
				// The tag cache is cleared so this logon reads the database preference afresh.
				isVerticalDB = false;
				if(VerticalTraceListener.TraceSwitch.TraceVerbose)
					Trace.WriteLine("ContentManager.actApp_AfterLogon");

				// This handler detaches itself and hooks BeforeLogoff; actApp_BeforeLogoff
				// reverses both, so each logon and each logoff is handled once.
				ActApplication.AfterLogon -= new EventHandler(actApp_AfterLogon);

				actApplication.BeforeLogoff += new EventHandler(actApp_BeforeLogoff);

				// An existing database without this solution's tag is upgraded, which also sets
				// ResetMenus; a database being created in this session skips the check.
				if (!NewDbCreated)
				{
					if (!IsVerticalDB())
					{
						ProcessDatabaseUpgrade(false);
					}
				}
				// only load the other content if the ACT! database has been tagged for vertical
				if (IsVerticalDB())
				{
					UpdateManager.ProcessDatabaseUpdates();
				}
			}
			catch(Exception err)
			{
				if(VerticalTraceListener.TraceSwitch.TraceError)
					Act.Shared.Diagnostics.Trace.WriteLine(err, TraceCategory.General, TraceLevel.Error);
			}
			// Menus are built even when the steps above failed, with the bars reset when an
			// upgrade asked for it.
			MenuContentNeeded(this.ResetMenus);
		}

        internal virtual void ProcessDatabaseUpgrade(bool Silent)
        {
            // Set before the upgrade, so the next menu build resets the bars even if the upgrade
            // throws.
            this.ResetMenus = true;
            this.UpdateManager.ProcessDatabaseUpgrade(Silent);
        }

		protected virtual void ProcessNewDatabase()
		{
			// NewDbCreated is true only while this runs and is cleared in finally, even on
			// failure; during that time DBContentNeeded skips its SQL preparation.
			this.NewDbCreated = true;
			try
			{
				UpdateManager.ProcessNewDatabase();
				// A new database is recorded at LatestVersion and tagged, so later logons treat it
				// as this solution's database.
				this.UpdateManager.SchemaVersion = this.LatestVersion;
				TagDB();
			}
			finally
			{
				this.NewDbCreated = false;
			}
		}
				
		protected void Explorer_BarsReset(object sender, EventArgs e)
		{
			try
			{
				if(VerticalTraceListener.TraceSwitch.TraceVerbose)
					Trace.WriteLine("ContentManager.Explorer_BarsReset");

				// A bar reset from the explorer gets a full menu rebuild with ResetBars true.
				this.MenuContentNeeded(true);
			}
			catch(Exception err)
			{
				if(VerticalTraceListener.TraceSwitch.TraceError)
					Act.Shared.Diagnostics.Trace.WriteLine(err, TraceCategory.General, TraceLevel.Error);
			}
		}

		internal bool NewDbCreated{get{return newDbCreated;}set{newDbCreated = value;}}

		private void AfterDatabaseCreation(object sender, EventArgs e)
		{
			try
			{
				ProcessNewDatabase();
			}
			catch(Exception err)
			{
				if(VerticalTraceListener.TraceSwitch.TraceError) 
					System.Diagnostics.Trace.WriteLine(err);
			}
		}

		private void RefreshUI()
		{
			if (this.ActApplication != null)
			{
				// Nothing changes when the connected menu bar or the schedule activity series
				// button is missing.
				string menuBar = ActApplication.Explorer.CONNECTED_MENUBAR;
				string scheduleMenuSeriesURL = "act-ui://com.act/application/menu/schedule/scheduleactivityseries";
				CommandBarButton schedSeriesCmdBarButton = null;

                if (ActApplication.Explorer.CommandBarCollection[menuBar] != null)
                {
                    schedSeriesCmdBarButton =
                        ActApplication.Explorer.CommandBarCollection[menuBar].ControlCollection[scheduleMenuSeriesURL] as CommandBarButton;
                }

                if (schedSeriesCmdBarButton != null)
				{
					// The button is enabled only when at least one activity series template
					// exists.
					schedSeriesCmdBarButton.Enabled = ActFramework.ActivitySeries.GetActivitySeriesTemplates().Count > 0;
				}
			}
		}

		internal virtual void TagDB()
		{
			// Add the product info to the database so that we know which one it is
			ActFramework.Preferences.UserPreferences.SetStringValue("VERTICAL/SOLUTION", Vertical_Solution, true);
		}
				
		protected internal virtual bool IsVerticalDB()
		{
			// Only a true result is cached; false is re-read from the preferences on every call.
			if(isVerticalDB)
			{
			  return true;
			}

			string solution = string.Empty;
			try
			{
				Hashtable ht = ActFramework.Preferences.UserPreferencesDB.RetrieveAllDBPreferencesForCurrentUser();
				
				// A missing key returns false without touching the cache.
				if(!ht.ContainsKey("VERTICAL/SOLUTION"))
					return false;
				else
					solution = ht["VERTICAL/SOLUTION"].ToString();

				// Exact, case-sensitive comparison with Vertical_Solution.
				isVerticalDB = solution.Equals(this.Vertical_Solution);
			}
			catch(Exception err)
			{
				// Any failure, such as a null stored value, is traced as a warning. The method
				// then returns false, since the cache still held false at this point.
				if(VerticalTraceListener.TraceSwitch.TraceWarning)
					Trace.WriteLine(err);
			}
			return isVerticalDB;
		}
		
		protected void actApp_BeforeLogoff(object sender, EventArgs e)
		{
			try
			{
				if(VerticalTraceListener.TraceSwitch.TraceVerbose)
					Trace.WriteLine("ContentManager.actApp_BeforeLogoff");
			
				// BeforeLogoff is detached after it runs and re-attached in actApp_AfterLogon, so it
				// fires once per logoff.
				ActApplication.BeforeLogoff -= new EventHandler(actApp_BeforeLogoff);
				ActApplication.AfterLogon += new EventHandler(actApp_AfterLogon);

				this.BeforeLogoff();
			}
			catch(Exception err)
			{
				if(VerticalTraceListener.TraceSwitch.TraceError)
					Act.Shared.Diagnostics.Trace.WriteLine(err, TraceCategory.General, TraceLevel.Error);
			}
		}
		#endregion
		
		#region Member Variables

		/// <summary>
		/// Set by ProcessDatabaseUpgrade and passed to the next logon's menu build; cleared after a
		/// successful menu build.
		/// </summary>
		bool ResetMenus;
        /// <summary>
        /// True only inside BeforeLogoff, where it changes how ProcessProvider runs menu providers.
        /// </summary>
        bool LoggingOff;
		private SortedList providerCache;
		private VerticalTraceListener traceListener;
		protected ActApplication actApplication;
		protected ActFramework actFramework;
		private bool newDbCreated;
		/// <summary>
		/// Cache for IsVerticalDB; it holds only a confirmed match and is cleared at logon and
		/// logoff.
		/// </summary>
		protected bool isVerticalDB;
		#endregion
	}

		
	internal class ProviderComparer : IComparer
	{
		/// <summary>
		/// Equal names give equality whatever the priority. Otherwise a lower priority sorts first,
		/// and equal priorities fall back to ordinal name order. Example: (Fields, 1) against
		/// (Menus, 2) gives a negative result, and (B, 3) against (A, 3) gives a positive one.
		/// </summary>
		public int Compare(Object x, Object y)
		{
			int result = 0;

			SortedListKey x_key = x as SortedListKey;
			SortedListKey y_key = y as SortedListKey;

			if(x_key.ProviderName.Equals(y_key.ProviderName))
			{
				result = 0;
			}
			else if(y_key.Priority == x_key.Priority)
			{
				// With different names and equal priority the names give the order.
				result = string.CompareOrdinal(x_key.ProviderName, y_key.ProviderName);
			}
			else
			{
				result = x_key.Priority.CompareTo(y_key.Priority);
			}

			return result;
		}
	}

	/// <summary>
	/// Key stored in ProviderCache, pairing a provider's name with its priority for
	/// ProviderComparer.
	/// </summary>
	internal class SortedListKey
	{
		internal SortedListKey(string strProviderName, int iPriority)
		{
			this.strProviderName = strProviderName;
			this.iPriority = iPriority;
		}

		internal string ProviderName
		{
			get { return strProviderName; }

		}
		
		internal int Priority
		{
			get { return iPriority; }

		}

		private string strProviderName;
		private int iPriority;
	}
}
