namespace Vertical.Framework
{
  using System;
  using System.Resources;
  using System.Xml;

  /// <summary>
  /// This is the base for providers of menu content; its descriptors are MenuDescriptors and its
  /// adapter must be a MenuAdapter.
  /// </summary>
  internal abstract class MenuProvider : UIContentProvider
  {
    protected MenuProvider(XmlDocument doc, ResourceManager manager) : base(doc, manager)
    {
    }

    protected override Type DescriptorType
    {
      get { return typeof(MenuDescriptor); }
    }
  }
}
