/*
 * Holds the settings of a pick list bound to a field: its name and flags for multi-select,
 * type-ahead, limiting input to the list and showing descriptions. FieldDescriptor also passes an
 * instance as a filter when it looks up the bound pick-list property.
 */
namespace Vertical.Framework
{
  using System;
  using System.Xml;

  internal class BoundPickListType : FrameworkType
  {
    internal string Name;
    /// <summary>
    /// These are the defaults the parameterless constructor keeps: multi-select off and the other
    /// three flags on.
    /// </summary>
    internal bool MultiSelect = false;
    internal bool TypeAhead = true;
    internal bool LimitToList = true;
    internal bool ShowDescription = true;

    public BoundPickListType() : base()
    {
    }

    public BoundPickListType(string Name, bool MultiSelect, bool TypeAhead, bool LimitToList, bool ShowDescription) : 
      base()
    {
      this.Name = Name;
      this.MultiSelect = MultiSelect;
      this.TypeAhead = TypeAhead;
      this.LimitToList = LimitToList;
      this.ShowDescription = ShowDescription;
    }

    protected override Type aType
    {
      get
      {
        return typeof(XmlElement);
      }
    }
  }
}
