namespace Vertical.Framework
{
  using System;

  /// <summary>
  /// This property descriptor is bound to SubEntityDescriptor components, for sub-entity nodes.
  /// </summary>
  internal class SubEntityPropertyDescriptor : BasePropertyDescriptor
  {
    public SubEntityPropertyDescriptor(string name, Type xmlNodeType)
      : base(name, xmlNodeType)
    {
    }

    public SubEntityPropertyDescriptor(string name, Type xmlNodeType, int index)
      : base(name, xmlNodeType, index)
    {
    }

    public override Type ComponentType
    {
      get
      {
        return typeof(SubEntityDescriptor);
      }
    }
  }
}
