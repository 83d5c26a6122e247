/*
 * Content descriptor for a field whose properties use FieldPropertyDescriptor. GetBoundPickList
 * finds the property tagged as a bound pick list and builds a BoundPickListType from the
 * attributes of that property's XML element. Each attribute value is resolved through GetResource.
 */
namespace Vertical.Framework
{
  using System;
  using System.ComponentModel;
  using System.Diagnostics;
  using System.Resources;
  using System.Xml;

  internal class FieldDescriptor : BaseContentDescriptor
  {
    public FieldDescriptor(XmlNode node, ResourceManager manager)
      : base(node, manager)
    {
    }

    protected override Type PropertyDescriptorType
    {
      get
      {
        return typeof(FieldPropertyDescriptor);
      }
    }

    internal BoundPickListType GetBoundPickList()
    {
      // Returns null when no pick-list property exists or when more than one does. The second case
      // is traced only when error tracing is on.
      PropertyDescriptorCollection pdc = this.GetProperties(new Attribute[] {new BoundPickListType()});
      BoundPickListType p = null;

      if (pdc.Count == 1)
      {
        p = this.CreatePickListType(pdc[0]);
      }
      else if (pdc.Count > 1)
      {
        if (VerticalTraceListener.TraceSwitch.TraceError)
        {
          Trace.WriteLine("A FieldDescriptor cannot be bound to more than one pickList");
        }
      }

      return p;
    }

    private BoundPickListType CreatePickListType(PropertyDescriptor pd)
    {
      XmlNode node = (XmlNode)pd.GetValue(this);
      XmlAttributeCollection xList = node.Attributes;

      // Every attribute must be present, or reading Value on null throws. Flag values must parse
      // as true or false (case-insensitive), or bool.Parse throws FormatException.
      string name = (string)this.GetResource(xList["name"].Value);
      bool multiselect = bool.Parse((string)this.GetResource(xList["multiselect"].Value));
      bool typeahead = bool.Parse((string)this.GetResource(xList["typeahead"].Value));
      bool limittolist = bool.Parse((string)this.GetResource(xList["limittolist"].Value));
      bool showdescription = bool.Parse((string)this.GetResource(xList["showdescription"].Value));

      return new BoundPickListType(name, multiselect, typeahead, limittolist, showdescription);
    }
  }
}
