/*
 * Database content provider for sub-entities that builds SubEntityDescriptor instances and keeps
 * its priority below Int32.MaxValue.
 */
namespace Vertical.Framework
{
  using System;
  using System.Xml;
  using System.Resources;

  internal abstract class SubEntityProvider : DBContentProvider
  {
    public SubEntityProvider(XmlDocument doc, ResourceManager manager) : 
      base(doc, manager)
    {
    }

    protected override Type DescriptorType
    {
      get
      {
        return typeof(SubEntityDescriptor);
      }
    }

    public override int Priority
    {
      get
      {
        // A priority of Int32.MaxValue (2147483647) is lowered and stored as 2147483646; any other
        // value is returned unchanged.
        if (priority == Int32.MaxValue)
        {
          priority = Int32.MaxValue - 1;
        }

        return priority;
      }
    }
  }
}
