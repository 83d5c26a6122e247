/*
 * Abstract UI content provider for brandable dialogs that only forwards the XML document and
 * resource manager to UIContentProvider.
 */
namespace Vertical.Framework
{
  using System.Xml;
  using System.Resources;

  internal abstract class BrandableDialogProvider : UIContentProvider
  {
    public BrandableDialogProvider(XmlDocument doc, ResourceManager manager) : base(doc, manager)
    {

    }
  }
}
