/*
 * Property descriptor for activity content that passes a name, an XML node type and an optional
 * index to its base, and reports ActivityDescriptor as the component type it applies to.
 */
namespace Vertical.Framework
{
  using System;

  internal class ActivityPropertyDescriptor : BasePropertyDescriptor
  {
    public ActivityPropertyDescriptor(string name, Type xmlNodeType)
      : base(name, xmlNodeType)
    {
    }

    public ActivityPropertyDescriptor(string name, Type xmlNodeType, int index)
      : base(name, xmlNodeType, index)
    {
    }

    public override Type ComponentType
    {
      get
      {
        return typeof(ActivityDescriptor);
      }
    }
  }
}
