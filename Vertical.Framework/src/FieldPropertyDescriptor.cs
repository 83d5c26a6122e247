namespace Vertical.Framework
{
  using System;

  /// <summary>
  /// This property descriptor is bound to FieldDescriptor components, for field nodes, whose child elements such as a bound pick list use the indexed constructor.
  /// </summary>
  internal class FieldPropertyDescriptor : BasePropertyDescriptor
  {
    public FieldPropertyDescriptor(string name, Type xmlNodeType)
      : base(name, xmlNodeType)
    {
    }

    public FieldPropertyDescriptor(string name, Type xmlNodeType, int index)
      : base(name, xmlNodeType, index)
    {
    }

    public override Type ComponentType
    {
      get
      {
        return typeof(FieldDescriptor);
      }
    }
  }
}
