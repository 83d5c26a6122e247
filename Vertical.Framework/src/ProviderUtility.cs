/*
 * Static helpers that read embedded content from the assembly of a given type: a ResourceManager
 * for a base name, and an XML document from a manifest resource stream. Both return null on
 * failure and trace the exception when error tracing is on.
 */
namespace Vertical.Framework
{
	using System;
  using System.IO;
  using System.Reflection;
  using System.Resources;
  using System.Xml;

  using Act.Shared.Diagnostics;

  public class ProviderUtility
  {
    public static ResourceManager GetResourceManager(string baseName, Type manager)
    {
      try
      {
        // Checks first, so a ResourceManager is created only when the compiled resources are
        // present; otherwise the method returns null.
        if (ResourceExists(baseName, manager))
        {
          return new ResourceManager(baseName, manager.Assembly);
        }
        return null;
      }
      catch (Exception ex)
      {
        if (VerticalTraceListener.TraceSwitch.TraceError)
        {
          Act.Shared.Diagnostics.Trace.WriteLine(ex, TraceCategory.IO, System.Diagnostics.TraceLevel.Error);
        }
      }

      return null;
    }

		public static XmlDocument GetUpdateDocument(string strFileName, Type manager)
		{
			try
			{
        XmlDocument Doc = null;

        using (Stream strm = manager.Assembly.GetManifestResourceStream(strFileName))
        {
          Doc = new XmlDocument();
          // With no resolver, external DTDs and entities that the XML refers to are not fetched.
          Doc.XmlResolver = null;
          // A missing resource gives a null stream, so Load throws and the method returns null.
          Doc.Load(strm);
        }

        return Doc;
			}
			catch (Exception ex)
			{
				if (VerticalTraceListener.TraceSwitch.TraceError)
				{
					Act.Shared.Diagnostics.Trace.WriteLine(ex, TraceCategory.IO, System.Diagnostics.TraceLevel.Error);
				}
			}

			return null;
		}

    private static bool ResourceExists(string baseName, Type type)
    {
      string[] resourceNames = type.Assembly.GetManifestResourceNames();
      int i = 0;
      bool found = false;

      while ((!found) && (i < resourceNames.Length))
      {
        // Needs an exact, case-sensitive match: base name "X.Strings" requires the entry
        // "X.Strings.resources". The loop stops at the first match.
        if (resourceNames[i] == baseName + ".resources")
          found = true;

        i++;
      }

      return found;
    }
  }
}
