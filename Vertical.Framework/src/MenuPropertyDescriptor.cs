namespace Vertical.Framework
{
  using System;

  /// <summary>
  /// This property descriptor is bound to MenuDescriptor components, for menu nodes.
  /// </summary>
  internal class MenuPropertyDescriptor : BasePropertyDescriptor
  {
    public MenuPropertyDescriptor(string name, Type xmlNodeType)
      : base(name, xmlNodeType)
    {
    }

    public MenuPropertyDescriptor(string name, Type xmlNodeType, int index)
      : base(name, xmlNodeType, index)
    {
    }

    public override Type ComponentType
    {
      get
      {
        return typeof(MenuDescriptor);
      }
    }
  }
}
