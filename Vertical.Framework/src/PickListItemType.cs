/*
 * Framework type used as a filter to select pick-list item properties; it reports XmlElement.
 */
namespace Vertical.Framework
{
  using System;
  using System.Xml;

  internal class PickListItemType : FrameworkType
  {
    protected override Type aType
    {
      get
      {
        return typeof(XmlElement);
      }
    }
  }
}
