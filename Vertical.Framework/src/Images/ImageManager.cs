namespace Vertical.Images
{
  using System;
  using System.Drawing;
  using System.IO;
  using System.Reflection;

  /// <summary>
  /// Loads icons and images by name, from a file or from an embedded resource of the loaded
  /// assemblies whose name ends with that name.
  /// </summary>
  public class ImageManager
  {
    public static Icon GetIcon(string name)
    {
      using (Stream stream = Open(name))
      {
        return stream == null ? null : new Icon(stream);
      }
    }

    public static Image GetImageByName(string name)
    {
      using (Stream stream = Open(name))
      {
        // The image is copied so that it no longer needs the stream.
        return stream == null ? null : new Bitmap(Image.FromStream(stream));
      }
    }

    private static Stream Open(string name)
    {
      if (string.IsNullOrEmpty(name))
        return null;
      if (File.Exists(name))
        return File.OpenRead(name);

      foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
      {
        if (assembly.IsDynamic)
          continue;
        foreach (string resource in assembly.GetManifestResourceNames())
        {
          if (resource.EndsWith("." + name, StringComparison.OrdinalIgnoreCase) || resource.Equals(name, StringComparison.OrdinalIgnoreCase))
            return assembly.GetManifestResourceStream(resource);
        }
      }
      return null;
    }
  }
}
