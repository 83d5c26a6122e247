namespace Vertical.Framework
{
  using System;
  using System.IO;
  using System.Collections;
  using System.Diagnostics;
  using System.Reflection;
  using System.Resources;

  using Act.Framework.SupplementalFiles;
  using Act.Framework.Synchronization.Utils;
  using Act.UI;
  using Act.UI.LayoutDesigner;
  using Act.Shared;

  /// <summary>
  /// A base adapter class to create basic supplemental files.
  /// </summary>
  internal abstract class SupplementalFileAdapter : BaseAdapter
  {
    #region Private/Protected Members

    protected const string TemplateResourceName = "TemplateResourceLocation";
    protected const string LayoutResourceName = "LayoutResourceLocation";
    protected const string ReportResourceName = "ReportResourceLocation";
    protected const string DashboardResourceName = "DashboardResourceLocation";

    /// <summary>
    /// Key relative to CurrentTypeRootKey.
    /// </summary>
    protected virtual string[] XmlPropertyKeys
    {
      get
      {
        return new string[] {"supplementalfiletype",
                             "filename",
                             "menucommand",
                             "resource"};
      }
    }

    #endregion

    #region Content Provider/ResourceProviderAdapter impl

    /// <summary>
    /// Create an assorted file.
    /// </summary>
    /// <param name="typeDescriptor">Contains the details of the file like which file to copy and the extension of the file.</param>
    public override void CreateContent(BaseContentDescriptor typeDescriptor)
    {
      string filePath = string.Empty;

      try
      {
        // Get the key name/value hash table
        Hashtable h = typeDescriptor.CreatePropertyCollection(XmlPropertyKeys);
        SupplementalType suppType = SupplementalType.Null;

        if (h["supplementalfiletype"] != null)
        {
          // Parsing ignores case, so "uilayout" and "UILayout" both match; an unknown name throws
          // and is logged by the catch below.
          suppType = (SupplementalType) Enum.Parse(typeof(SupplementalType), (String) h["supplementalfiletype"], true);
        }

        if (suppType != SupplementalType.Null)
        {
          // An explicit "resource" entry wins over the location built from the type's resource
          // root.
          if (h["resource"] != null && h["resource"].ToString() != "")
          {
            this.ResourceLocation = h["resource"].ToString();
          }
          else
          {
            // The location is the type's resource root plus the file name, for example
            // "Root.Templates" and "a.tpl" give "Root.Templates.a.tpl". Types not listed here keep
            // whatever ResourceLocation was set before.
            switch (suppType)
            {
              case SupplementalType.FileSystemTemplate:
                this.ResourceLocation = typeDescriptor.GetResource(TemplateResourceName) + "." + h["filename"].ToString();
                break;
              case SupplementalType.ReportTemplate:
                this.ResourceLocation = typeDescriptor.GetResource(ReportResourceName) + "." + h["filename"].ToString();
                break;
              case SupplementalType.UILayout:
                this.ResourceLocation = typeDescriptor.GetResource(LayoutResourceName) + "." + h["filename"].ToString();
                break;
              case SupplementalType.PortalLayout:
                this.ResourceLocation = typeDescriptor.GetResource(DashboardResourceName) + "." + h["filename"].ToString();
                break;
            }
          }

          filePath = CopyFile((String) h["filename"], suppType);
        
          if (this.ContentManager.ActFramework.SynchronizationManager.IsSyncEnabled)
          {
            // Now, add the file to the sync log. We need to determine the correct suppFileType based on the SupplementalFile type
            SupplementalFileType suppFileType = (SupplementalFileType) Enum.Parse(typeof(SupplementalFileType), Enum.GetName(typeof(SupplementalType), suppType));

            this.ContentManager.ActFramework.SynchronizationManager.AddFileToSyncLogs(filePath, suppFileType, SyncOperationType.Install);
          }
        }
        else
        {
          throw new Exception("Unknown file file type");
        }
      }
      catch (Exception ex)
      {
        // Failures are only traced and never rethrown, so one bad file does not stop the rest of
        // the install.
        string strLog = "Error adding Supplemental File";

        if (filePath != null && filePath!= "")
          strLog = strLog + ": " + Path.GetFileName(filePath);

        if (VerticalTraceListener.TraceSwitch.TraceVerbose)
          strLog = strLog + " : " + ex.ToString();
        else
          strLog = strLog + " : " + ex.Message;

        Trace.WriteLine(strLog);
        return ;
      }

      Trace.WriteLine("Added Supplemental File: " + filePath, Act.Shared.Diagnostics.TraceCategory.Data.ToString());
    }

    /// <summary>
    /// Restores the user interface if control buttons were removed.
    /// </summary>
    public override void EndProcessing()
    {
      // Layouts copied during processing are only offered by the designer once the list has been
      // refreshed.
      base.EndProcessing();

      if (this.ContentManager.ActApplication != null)
      {
        this.ContentManager.ActApplication.UILayoutDesignerManager.RefreshAvailableLayouts();
      }
    }

    #endregion

    #region Supplemental File Methods

    /// <summary>
    /// Get the file to pack into file folder.
    /// </summary>
    /// <param name="FileName"></param>
    /// <returns></returns>
    public virtual BinaryReader ProviderFile(SupplementalType suppType, String FileName)
    {
      return this.GetEmbeddedFile(suppType, FileName);
    }

    #endregion

    #region Copy file utlities

    private string ResourceLocation;

    /// <summary>
    /// Get the file folder from the wizard classes if available
    /// </summary>
    /// <param name="strFileName">Filename without the path</param>
    /// <returns>BinaryReader</returns>
    private BinaryReader GetEmbeddedFile(SupplementalType suppType, String strFileName)
    {
      // Resources are read from the assembly of the concrete subclass, so the packaged files must
      // be embedded there.
      Assembly assembly = this.GetType().Module.Assembly;

      // Get any type embedded in the assembly manifest using GetManifestResourceStream, passing a
      // relative path to the resource including the file extension.
      Stream stream = assembly.GetManifestResourceStream(this.ResourceLocation);

      // Create a new BinaryReader from the stream.
      return new BinaryReader(stream);
    }

    /// <summary>
    /// Adds a file to the folder that exists the same level and in this same assembly - keep as protected
    /// </summary>
    /// <param name="filePath">Path of Filename</param>
    protected virtual String CopyFile(String filePath, SupplementalType suppType)
    {
      String sFileFolderPath = this.GetSupplementalFileDirectory(suppType);
      // Only the part after the last backslash is kept, so "sub\\a.cly" is written as "a.cly".
      String sFilename = filePath.Substring(filePath.LastIndexOf("\\") + 1);
      String tempFileFolderPath = Path.Combine(sFileFolderPath, sFilename);

      // This is worked out before the copy, because afterwards the file always exists. Only a
      // layout that is new becomes the current one.
      bool isLayoutUpdate = suppType == SupplementalType.UILayout && !File.Exists(tempFileFolderPath);

      // First, lets create an instance of the bindary reader
      BinaryReader br = null;
      FileStream fs = null;

      // An existing file is never overwritten, and a later install leaves a customized copy
      // untouched.
      if (!System.IO.File.Exists(tempFileFolderPath))
      {
        br = this.ProviderFile(suppType, filePath);
    
        // Copy file to filefolder 
        fs = new FileStream(tempFileFolderPath, FileMode.OpenOrCreate);

        if (br != null)
        {
          // The resource is copied in 512-byte chunks until Read returns 0.
          int length = 512;
          Byte[] abyte = new Byte[length];

          int bytesRead = br.Read(abyte, 0, length);
          while (bytesRead != 0)
          {
            fs.Write(abyte, 0, bytesRead);
            bytesRead = br.Read(abyte, 0, length);
          }
        }
      }

      if (fs != null)
      {
        fs.Flush();
        fs.Close();
        fs = null;
      }

      if (br != null)
      {
        br.Close();
        br = null;
      }
      
      // Set new Layout as current layout
      if (isLayoutUpdate)
        SetLayoutAsCurrentLayout(tempFileFolderPath);

      return tempFileFolderPath;
    }

    private void SetLayoutAsCurrentLayout(string FileName)
    {
      Act.UI.LayoutDesigner.LayoutFileInfo insLFI = 
        Act.UI.LayoutDesigner.LayoutFileInfo.CreateLayoutFileInfo(FileName);

      if (this.ContentManager.ActApplication != null)
      {
        // The refresh has to happen first so that the file just copied appears among the available
        // layouts.
        this.ContentManager.ActApplication.UILayoutDesignerManager.RefreshAvailableLayouts();

        Act.UI.LayoutDesigner.LayoutFileInfo lfi = GetMatchingLayoutFile(insLFI);
        
        if (lfi != Act.UI.LayoutDesigner.LayoutFileInfo.Empty)
        {
          this.ContentManager.ActApplication.UILayoutDesignerManager.SetCurrentLayout(lfi);

          // only run if it is a ContactView type of layout file
          if (lfi.layoutType == LayoutType.ContactView)
          {
            // When no view is loaded yet, the contact layout refresh is deferred until the first
            // ViewLoaded event.
            if (this.ContentManager.ActApplication.CurrentView == null)
            {
              this.ContentManager.ActApplication.ViewLoaded +=
                new Act.UI.ViewEventHandler(this.ActApplication_ViewLoaded);
            }
            else
            {
              this.ContentManager.ActApplication.UIContactManager.RefreshLayout();
            }
          }
        }    
      }

      // Lets write the preference now ...
      string strPrefKey = GetPrefKeyFromLayoutType(insLFI.layoutType);

      this.ContentManager.ActFramework.Preferences.UserPreferences.WritePreferences();
      // The default layout is stored by name in the database preferences, so it applies to other
      // users as well.
      this.ContentManager.ActFramework.Preferences.UserPreferencesDB.AdminUpdateDBPreference(strPrefKey, insLFI.layoutName);
    }

    private void ActApplication_ViewLoaded(object sender, Act.UI.ViewEventArgs e)
    {
      // The handler unsubscribes itself, so the deferred refresh runs only once.
      this.ContentManager.ActApplication.ViewLoaded -= new Act.UI.ViewEventHandler(ActApplication_ViewLoaded);
      this.ContentManager.ActApplication.UIContactManager.RefreshLayout();
    }

    private string GetPrefKeyFromLayoutType(Act.UI.LayoutDesigner.LayoutType layoutType)
    {
      string prefKey = null;

      switch (layoutType)
      {
        case LayoutType.ContactView:
          prefKey = "VIEWS/CONTACT/DEFAULTLAYOUT";
          break;
        case LayoutType.CompanyView:
          prefKey = "VIEWS/COMPANY/DEFAULTLAYOUT";
          break;
        case LayoutType.GroupView:
          prefKey = "VIEWS/GROUP/DEFAULTLAYOUT";
          break;
      }

      return prefKey;
    }

    /// <summary>
    /// A layout counts as a match only if it has the same name and its file sits under a
    /// grandparent folder of the same name. It returns LayoutFileInfo.Empty when nothing matches.
    /// </summary>
    private LayoutFileInfo GetMatchingLayoutFile(LayoutFileInfo lfi)
    {
      LayoutFileInfo retVal = LayoutFileInfo.Empty;

      LayoutFileInfo[] lfis =
        this.ContentManager.ActApplication.UILayoutDesignerManager.GetAvailableLayouts(lfi.layoutType);

      FileInfo fi_test = null;
      FileInfo fi_input = null;

      foreach (Act.UI.LayoutDesigner.LayoutFileInfo ilfi in lfis)
      {
        if (ilfi.layoutName.Equals(lfi.layoutName))
        {
          fi_test = new FileInfo(ilfi.fileName);
          fi_input = new FileInfo(lfi.fileName);

          if (fi_test.Directory.Parent.Name.Equals(fi_input.Directory.Parent.Name))
          {
            retVal = ilfi;
            break;
          }
        }
      }

      return retVal;
    }

    protected string GetSupplementalFileDirectory(SupplementalType suppType)
    {
      string localPath = this.ContentManager.
        ActFramework.SupplementalFileManager.Workgroup.GetLocalPath(this.ContentManager.ActFramework);

      // This falls back to the workgroup path when there is no local path.
      if (string.IsNullOrEmpty(localPath))
        localPath = this.ContentManager.ActFramework.SupplementalFileManager.Workgroup.Path;

      String sFileFolderPath = this.ContentManager.
        ActFramework.SupplementalFileManager.Workgroup.GetTypePath(suppType, false);

      String fileFolderPath = Path.Combine(localPath, sFileFolderPath);
       
      // First, determine if this file folder already exists for this type
      if (!Directory.Exists(fileFolderPath))
      {
        // Now, lets create a file folder on this type
        Directory.CreateDirectory(fileFolderPath);
      }

      return fileFolderPath;
    }
    #endregion
  }
}
