/*
 * Property descriptor for opportunity process content that passes a name, an XML node type and an
 * optional index to its base, and reports OpportunityProcessDescriptor as its component type.
 */
namespace Vertical.Framework
{
  using System;

  internal class OpportunityProcessPropertyDescriptor : BasePropertyDescriptor
  {
    public OpportunityProcessPropertyDescriptor(string name, Type xmlNodeType)
      : base(name, xmlNodeType)
    {
    }

    public OpportunityProcessPropertyDescriptor(string name, Type xmlNodeType, int index)
      : base(name, xmlNodeType, index)
    {
    }

    public override Type ComponentType
    {
      get
      {
        return typeof(OpportunityProcessDescriptor);
      }
    }
  }
}
