/*
 * Applies branding content from a DialogDescriptor to the brandable dialog it refers to. For the
 * help-about dialog it first rewrites the ProductInfo property, replacing the culture, version and
 * product-name tags. The culture is the current UI culture's English name, the version comes from
 * an embedded tag plus any hotfix names, and the product name is the product long name. Hotfix
 * names come from a resource manager loaded lazily from a hotfix assembly in the install folder,
 * which is found through the registry, and the manager is cached for the process. Errors during
 * content creation are traced and swallowed.
 */
namespace Vertical.Framework
{
  using System;
  using System.ComponentModel;
  using System.Diagnostics;
  using System.IO;
  using System.Reflection;
  using System.Resources;
  using System.Runtime.InteropServices;
  using System.Threading;

  using Act.Framework.Dialogs;
  using Act.Shared;
  using Act.Shared.Windows.Forms;
  using Microsoft.Win32;

  /// <summary>
  /// A base adapter class for creating a window.
  /// </summary>
  internal abstract class DialogAdapter : BaseAdapter
  {
    #region Static Constants & Private members

    private const string HotfixResourceKeyBaseName = "Hotfix";
    private const string HotfixAssemblyname = "Act.Hotfix.dll";

    private const string ProductNameTag = "<productname>";
    private const string VersionNumberTag = "<versionnumber>";
    private const string CultureStringTag = "<culturestring>";

    /// <summary>
    /// Shared by all instances. It stays null while the hotfix assembly cannot be found or loaded,
    /// so each later access retries the lookup.
    /// </summary>
    private static ResourceManager hotfixResMan;

    /// <summary>
    /// Reset on every GetVersionNumber call, so hotfix names do not pile up across calls.
    /// </summary>
    private string sHotfix = string.Empty;

    #endregion

    #region Construction & Destructors

    public DialogAdapter()
    {
    }

    #endregion

    #region Content Provider impl

    /// <summary>
    /// Create a custom dialog based on properties set in the user defined XML database.
    /// </summary>
    /// <param name="typeDescriptor">The descriptor which need to process and create the dialog.</param>
    public override void CreateContent(BaseContentDescriptor typeDescriptor)
    {
      DialogDescriptor dialogDescriptor = null;

      try
      {
        // A descriptor of another type gives null here, and the next line then throws; the catch
        // logs that case without a dialog id.
        dialogDescriptor = typeDescriptor as DialogDescriptor;
        if (dialogDescriptor.DialogId.Equals(this.HelpAboutDialogId))
        {
          this.ModifyHelpAboutDialogDescriptor(dialogDescriptor);
        }

        // Branding is assigned only when the descriptor's id matches the SDK dialog's own id. A
        // mismatch is skipped without error and is still traced as added.
        IBrandableDialog dlg = (IBrandableDialog)dialogDescriptor.SDKEntity;
        if (dialogDescriptor.DialogId.Equals(dlg.DialogId))
        {
          dlg.BrandingDescriptor = dialogDescriptor;
        }
      }
      catch(Exception ex)
      {
        string sDesc = "Error creating Dialog Content";

        if ( dialogDescriptor != null)
          sDesc = sDesc + ": " + dialogDescriptor.DialogId.ToString();

        sDesc = sDesc + " : " + ex.Message;

        Trace.WriteLine(sDesc);

        return ;
      }

      Trace.WriteLine("Added Dialog Content: " + dialogDescriptor.DialogId.ToString(),
        Act.Shared.Diagnostics.TraceCategory.Data.ToString());
    }

    #endregion

    #region Helper Methods

    private Guid HelpAboutDialogId
    {
      get
      {
        // Id of the help-about dialog; a new Guid is built on each access.
        return new Guid("40408256-18E5-48b3-9A16-6AF816D4E6C5");
      }
    }

    private void ModifyHelpAboutDialogDescriptor(DialogDescriptor helpAboutDialogDescr)
    {
      // If the descriptor has no ProductInfo property, pd is null and the next line throws;
      // CreateContent's catch handles it.
      PropertyDescriptor pd = helpAboutDialogDescr.GetProperties()["ProductInfo"];

      string val = (string)pd.GetValue(helpAboutDialogDescr);
      val = this.CreateProductInfoString(val);

      pd.SetValue(helpAboutDialogDescr, val);
    }

    private string CreateProductInfoString(string Value)
    {
      string sCulture = Thread.CurrentThread.CurrentUICulture.EnglishName;
      string sVersion = this.GetVersionNumber();

      // Each tag is replaced wherever it occurs, and a value without tags comes back unchanged.
      Value = Value.Replace(CultureStringTag, sCulture);
      Value = Value.Replace(VersionNumberTag, sVersion);
      Value = Value.Replace(ProductNameTag, this.ContentManager.ProductLongName);
      
      return Value;
    }

    private string GetVersionNumber()
    {
      string sTagName = "$Name: REL_183x201_TAG_AFFP_1110 $";

      System.Text.RegularExpressions.Regex rx = 
        new System.Text.RegularExpressions.Regex("(_)");

      // Because the pattern has a capture group, the underscores are kept as separate entries, so
      // index 2 is the second underscore-delimited piece. Example: "A_12b_C" splits into "A", "_",
      // "12b", "_", "C" and yields "12b".
      string[] arrColl = rx.Split(sTagName);
      
      string sRelCode = string.Empty;
      
      // With fewer than three entries, the build code falls back to "81".
      if (arrColl.Length > 2)
        sRelCode = arrColl[2];
      else
        sRelCode = "81";

      // Last Character, needs to be parsed off and not cast into an integer
      Char cLast = Convert.ToChar(sRelCode.Substring(sRelCode.Length - 1,1));
      bool bIsChar = Char.IsLetter(cLast);
      string sBuildNum = string.Empty;

      if (bIsChar)
      {
        sBuildNum = sRelCode.Substring(0, sRelCode.Length - 1);
      }
      else  
      {
        sBuildNum = sRelCode;
      }

      string sVersionNum = "11.1.0." + sBuildNum;

      int k = 1;
      sHotfix = string.Empty;

      if (HotfixResMan != null)
      {
        while (HotfixResMan.GetString(HotfixResourceKeyBaseName + k) != null)
        {
          string s = HotfixResMan.GetString(HotfixResourceKeyBaseName + k++);
          if (!s.Equals(string.Empty))
            sHotfix = sHotfix + ", " + s;
        }
      }

      return sVersionNum + sHotfix;
    }

    private static ResourceManager HotfixResMan
    {
      get
      {
        if (hotfixResMan == null)
        {
          try
          {
            string InstallPath = string.Empty;

            RegistryKey hklm = Registry.LocalMachine;
            // If the key or the InstallPath value is missing, this throws, and the empty catch
            // leaves the cache null.
            RegistryKey software = hklm.OpenSubKey(@"Software\Act\Install");

            InstallPath = (string)software.GetValue("InstallPath");
            software.Close();

            string hotfix = InstallPath + @"\" + HotfixAssemblyname;

            if (File.Exists(hotfix))
            {
              Assembly hotfixAsm = Assembly.LoadFrom(hotfix);
              if (hotfixAsm != null)
              {
                // IgnoreCase makes the Hotfix key lookups case-insensitive.
                hotfixResMan = new ResourceManager("Act.Hotfix.Resource", hotfixAsm);
                hotfixResMan.IgnoreCase = true;
              }
            }
          }
          catch
          {
          }
        }

        return hotfixResMan;
      }
    }
    #endregion
  }
}
