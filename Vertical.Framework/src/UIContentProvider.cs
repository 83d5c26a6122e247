/*
 * Abstract base for UI content providers that forwards the XML document and resource manager to
 * BaseProvider.
 */
namespace Vertical.Framework
{
  using System.Xml;
  using System.Resources;

  internal abstract class UIContentProvider : BaseProvider
  {
    public UIContentProvider(XmlDocument doc, ResourceManager manager) : base(doc, manager)
    {

    }
  }
}
