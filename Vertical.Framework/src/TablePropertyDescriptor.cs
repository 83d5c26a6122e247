/*
 * Property descriptor for table content that reports TableDescriptor as its component type; it has
 * no constructor that takes an index.
 */
namespace Vertical.Framework
{
  using System;

  internal class TablePropertyDescriptor : BasePropertyDescriptor
  {
    public TablePropertyDescriptor(string name, Type xmlNodeType)
      : base(name, xmlNodeType)
    {
    }

    public override Type ComponentType
    {
      get
      {
        return typeof(TableDescriptor);
      }
    }
  }
}
