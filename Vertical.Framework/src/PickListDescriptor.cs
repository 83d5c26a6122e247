/*
 * Content descriptor for a pick list that turns each property tagged as a pick-list item into a
 * PickListItem, taking the item's value from its XML element's value attribute.
 */
namespace Vertical.Framework
{
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Resources;

  using Act.Framework.PickLists;

  internal class PickListDescriptor : BaseContentDescriptor
  {
    public PickListDescriptor(System.Xml.XmlNode node, ResourceManager manager)
      : base(node, manager)
    {
    }

    protected override Type PropertyDescriptorType
    {
      get
      {
        return typeof(PickListPropertyDescriptor);
      }
    }

    public PickListItem[] GetPickListItems()
    {
      PropertyDescriptorCollection pdc = this.GetProperties(new Attribute[] {new PickListItemType()});
      // Capacity matches the property count, and an empty collection yields an empty array.
      List<PickListItem> itemList = new List<PickListItem>(pdc.Count);

      foreach (PropertyDescriptor pd in pdc)
      {
        itemList.Add(this.CreatePickListItem(pd));
      }

      return itemList.ToArray();
    }

    private PickListItem CreatePickListItem(PropertyDescriptor pd)
    {
      System.Xml.XmlNode node = (System.Xml.XmlNode)pd.GetValue(this);
      System.Xml.XmlAttributeCollection xList = node.Attributes;

      string value = (string)this.GetResource(xList["value"].Value);
      // The type comes from the descriptor's own type property, not from the item, so every item
      // gets the same PickListType. Parsing ignores case and throws if the name is not a member.
      PickListType type = (PickListType) Enum.Parse(typeof(PickListType), (string)RetrieveProperty("type"), true);

      return new PickListItem(value, type);
    }
  }
}
