/*
 * Builds command buttons on the connected menu bar from XML content descriptors and wires them to
 * command handlers. BeforeProcessing loads a per-user flag saying whether menus were already
 * created. CreateContent then handles each descriptor: it adds the button when needed, enables or
 * disables it by database type, and registers the subclass's handler only for enabled items.
 * EndProcessing sets that flag unless every item was being disabled. When DisableAllMenuItems is
 * set, each descriptor only disables its command.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using Trace = System.Diagnostics.Trace;
using System.Drawing;
using System.Xml;

using Act.Framework.Opportunities;
using Act.Shared.Diagnostics;
using Act.UI;
using Act.UI.Core;

namespace Vertical.Framework
{
    internal abstract class MenuAdapter : BaseAdapter, IMenuAdapter
    {
        /// <summary>
        /// Forces CreateContent to call CreateMenu even when the preference and the menu bar say
        /// the command exists; CreateMenu still skips a command already present.
        /// </summary>
        protected internal bool ResetBars = false;

        public MenuAdapter()
        {
        }

        /// <summary>
        /// Adds one button under the control found by parentUrn; if the command is already on the
        /// bar, or the parent is not found, nothing is added.
        /// </summary>
        private void CreateMenu(
            string menuText,
            string menuTooltip,
            string command,
            string parentUrn,
            int position,
            bool separator,
            Icon anIcon
            )
        {
            CommandBar menuBar = ContentManager.ActApplication.Explorer.CommandBarCollection[ContentManager.ActApplication.Explorer.CONNECTED_MENUBAR];
            // This check keeps repeated processing from adding the same command twice.
            if (!menuBar.ControlCollection.Contains(command))
            {
                CommandBarControl parent = menuBar.ControlCollection[parentUrn];
                CommandBarControl commandCtl = new CommandBarButton(menuText, menuTooltip, null, command, string.Empty);
                commandCtl.HasSeparator = separator;
                if (anIcon != null)
                {
                    commandCtl.Icon = anIcon;
                }

                if (null != parent)
                {
                    // Int32.MaxValue appends; an index below the current sub-item count inserts
                    // there. For example, with 3 sub-items, position 1 inserts second and position
                    // 5 appends.
                    if (Int32.MaxValue == position)
                    {
                        parent.AddSubItem(commandCtl);
                    }
                    else if (position < parent.SubItems.Length)
                    {
                        parent.AddSubItem(commandCtl, position);
                    }
                    else
                    {
                        //can't determine where to put it.
                        parent.AddSubItem(commandCtl);
                    }
                }
            }
        }

        public override void CreateContent(BaseContentDescriptor contentDescriptor)
        {
            if (this.DisableAllMenuItems)
            {
                // In disable mode no menu is built and no handler is registered; only the command
                // URN is greyed out.
                DisableMenuItem((String)contentDescriptor.RetrieveProperty("command"));
                return;
            }

            ICustomTypeDescriptor ctd = contentDescriptor;
            CommandBar menuBar = ContentManager.ActApplication.Explorer.CommandBarCollection[ContentManager.ActApplication.Explorer.CONNECTED_MENUBAR];
            Hashtable props = contentDescriptor.CreatePropertyCollection(this.XmlPropertyKeys);
            String strCommand = props["command"].ToString();

            bool menuCreated = menuBar.ControlCollection.Contains(strCommand);
            // The menu is rebuilt when a reset is requested, when this user has no record of
            // created menus, or when the command is missing from the bar.
            if (this.ResetBars || !createdMenus || !menuCreated)
            {
                this.CreateMenu(contentDescriptor);
            }

            // Enabling runs on every pass, so state follows the current database even for existing
            // buttons; handlers are registered only for enabled items.
            if (this.SetMenuEnabled(ctd))
            {
                this.RegisterCommandHandler(ctd);
            }
        }

        protected virtual void DisableMenuItem(String URN)
        {
            ContentManager.ActApplication.Explorer.SetActButtonItemEnabled(URN, false);
        }

        private bool disableAllMenuItems = false;
        /// <summary>
        /// Set before processing to switch CreateContent into disable-only mode and to stop
        /// EndProcessing from recording that menus were created.
        /// </summary>
        public bool DisableAllMenuItems
        {
            get
            {
                return this.disableAllMenuItems;
            }
            set
            {
                this.disableAllMenuItems = value;
            }
        }

        /// <summary>
        /// User preference key under which each subclass records that its menus were created.
        /// </summary>
        public abstract string CreatedMenusPrefKey
        {
            get;
        }

        private bool createdMenus = false;

        public override void BeforeProcessing()
        {
            base.BeforeProcessing();
            // The field's current value, false unless changed, serves as the default when the
            // preference is absent.
            this.createdMenus = this.ContentManager.ActFramework.Preferences.UserPreferences.GetBoolValue(CreatedMenusPrefKey, createdMenus);
        }

        public override void EndProcessing()
        {
            base.EndProcessing();
            // Skipped in disable mode, so a later normal run still treats the menus as not yet
            // created.
            if (!this.DisableAllMenuItems)
                this.ContentManager.ActFramework.Preferences.UserPreferences.SetBoolValue(CreatedMenusPrefKey, true);
        }

        private string installPath = string.Empty;

        /// <summary>
        /// Read lazily from HKLM Software\Act\Install and cached; an empty string means not yet
        /// read, so an empty registry value is read again on each access.
        /// </summary>
        protected string InstallPath
        {
            get
            {
                if (String.Empty.Equals(installPath))
                {
                    Microsoft.Win32.RegistryKey localMachine = Microsoft.Win32.Registry.LocalMachine;
                    Microsoft.Win32.RegistryKey key = localMachine.OpenSubKey(@"Software\Act\Install");
                    installPath = (string)key.GetValue("InstallPath");
                    key.Close();
                }
                return installPath;
            }
        }

        /// <summary>
        /// A "dbspecific" value of "true" enables the item only on a vertical database; absent or
        /// "false" always enables it. Example: dbspecific="true" on a non-vertical database gives
        /// false, so no handler is registered. Text other than true/false makes Boolean.Parse
        /// throw.
        /// </summary>
        private bool SetMenuEnabled(ICustomTypeDescriptor ctd)
        {
            bool isVertical = false;
            bool enabled = true;
            string command = string.Empty;
            PropertyDescriptor pd = ctd.GetProperties()["dbspecific"];

            if (pd != null)
            {
                isVertical = Boolean.Parse((string)pd.GetValue(ctd));
            }

            enabled = !isVertical || this.IsVerticalDB();

            pd = ctd.GetProperties()["command"];
            if (pd != null)
            {
                command = (string)pd.GetValue(ctd);
            }

            SetEnableDisable(command, enabled);
            return enabled;
        }

        protected void SetEnableDisable(string strCommand, bool enabled)
        {
            ContentManager.ActApplication.Explorer.SetActButtonItemEnabled(strCommand, enabled);
        }

        private bool IsVerticalDB()
        {
            return this.ContentManager.IsVerticalDB();
        }

        /// <summary>
        /// Registers only when the descriptor has a command and the subclass returns a non-null
        /// handler for it.
        /// </summary>
        private void RegisterCommandHandler(ICustomTypeDescriptor ctd)
        {
            string command = string.Empty;
            CommandHandler handler = null;
            PropertyDescriptor pd = ctd.GetProperties()["command"];

            if (pd != null)
            {
                command = (string)pd.GetValue(ctd);
                handler = GetHandler(command);

                if (null != handler)
                {
                    ContentManager.ActApplication.RegisterCommand(command, handler);
                }
            }
        }

        /// <summary>
        /// Subclasses map a command string to its handler; returning null leaves the command
        /// without one.
        /// </summary>
        protected abstract CommandHandler GetHandler(string command);

        #region Xml

        /// <summary>
        /// Keys pulled from each descriptor; CreateMenu reads all seven, and CreateContent requires
        /// "command" to be present.
        /// </summary>
        protected virtual string[] XmlPropertyKeys
        {
            get
            {
                return new string[] { "text", "tooltip", "parenturn", "position", "separator", "icon", "command" };
            }
        }

        /// <summary>
        /// Collects the XML properties, keeping defaults for any that are absent (empty strings,
        /// last position, no separator, no icon), and passes them to the button-building overload.
        /// </summary>
        private void CreateMenu(BaseContentDescriptor ctd)
        {
            string menuText = string.Empty;
            string menuTooltip = string.Empty;
            string command = string.Empty;
            string parentUrn = string.Empty;
            int position = Int32.MaxValue; // MaxValue means last
            Icon anIcon = null;
            bool separator = false;

            try
            {
                Hashtable props = ctd.CreatePropertyCollection(this.XmlPropertyKeys);

                if (props["text"] != null)
                {
                    menuText = (String)props["text"];
                }

                if (props["tooltip"] != null)
                {
                    menuTooltip = (String)props["tooltip"];
                }

                if (props["parenturn"] != null)
                {
                    parentUrn = (String)props["parenturn"];
                }

                if (props["position"] != null)
                {
                    // Non-numeric text throws here and is handled by the catch below.
                    position = Int32.Parse((String)props["position"]);
                }

                if (props["separator"] != null)
                {
                    separator = Boolean.Parse((String)props["separator"]);
                }

                if (props["icon"] != null)
                {
                    anIcon = (Icon)props["icon"];
                }

                if (props["command"] != null)
                {
                    command = (String)props["command"];
                }

                this.CreateMenu(menuText, menuTooltip, command, parentUrn, position, separator, anIcon);

            }
            catch (Exception e)
            {
                // Any failure while reading, parsing or adding is traced and swallowed, so one bad
                // entry does not stop later descriptors. The message includes the menu text if it
                // was read before the failure, and the success trace is skipped.
                string message = "Error creating Menu Content";
                if (menuText != string.Empty)
                {
                    message = message + ": " + menuText;
                }
                message = message + " : " + e.Message;

                Trace.WriteLine(message);
                return;
            }

            // Traced even when the button already existed and nothing was added.
            Trace.WriteLine("Added Menu Content: " + menuText, TraceCategory.Performance.ToString());
        }

        #endregion
    }
}
