/*
 * Exposes an activity content node as properties and turns selected ones into Act history types
 * and regarding pick-list items. GetProperties(Attribute[]) keeps only the properties that the
 * first attribute's Match accepts. GetResultTypes passes an ActivityHistoryType matcher and
 * GetPicklistItems passes an ActivityRegardingItem matcher. Each then reads the matched property's
 * XML element and resolves its attribute values through GetResource before building the resulting
 * objects.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Resources;
using System.Xml;
using System.Xml.XPath;
using Act.Framework.Activities;
using Act.Framework.Database;
using Act.Framework.Histories;
using Act.Framework.PickLists;
using System;

namespace Vertical.Framework
{
	internal class ActivityDescriptor : BaseContentDescriptor
	{
		public ActivityDescriptor(XmlNode node, ResourceManager manager)
			: base(node, manager){}

		protected override Type PropertyDescriptorType
		{
			get{return typeof(ActivityPropertyDescriptor);}
		}


		/// <summary>
		/// Returns the subset of Properties matched by the first attribute
		/// </summary>
		public override PropertyDescriptorCollection GetProperties(Attribute[] a)
		{
			//declare Base Properties
			PropertyDescriptorCollection properties = this.GetProperties();
			List <PropertyDescriptor> filteredProperties = new List<PropertyDescriptor>();

			foreach (PropertyDescriptor pd in properties)
			{
				// Only a[0] is consulted and any further attributes are ignored; a null array
				// throws NullReferenceException and an empty one throws IndexOutOfRangeException.
				if(a[0].Match(pd))
				{
					filteredProperties.Add(pd);
				}
			}
			return new PropertyDescriptorCollection(filteredProperties.ToArray());
		}

		public BareCustomHistoryType[] GetResultTypes()
		{
			// The matcher accepts only XmlElement-typed properties named HistoryType, so each
			// matched property yields exactly one history type.
			PropertyDescriptorCollection pdc = this.GetProperties(new Attribute[]{new ActivityHistoryType()});
			List<BareCustomHistoryType> historyTypes = new List<BareCustomHistoryType>(pdc.Count);

			foreach(PropertyDescriptor p in pdc)
			{
				historyTypes.Add(CreateHistoryType(p));
			}
			return historyTypes.ToArray();
		}

        public PickListItem[] GetPicklistItems()
		{
			PropertyDescriptorCollection pdc = this.GetProperties(new Attribute[]{new ActivityRegardingItem()});
			List<PickListItem> pickListItemType = new List<PickListItem>(pdc.Count);

			foreach(PropertyDescriptor p in pdc)
			{
				pickListItemType.Add(this.CreatePicklistItem(p));
			}
            return pickListItemType.ToArray();
		}
        
        private BareCustomHistoryType CreateHistoryType(PropertyDescriptor pd)
		{
			// The property value is the XML element itself, and its attributes hold resource keys
			// rather than literal text.
			XmlNode activityNode = (XmlNode) pd.GetValue(this);
			XmlAttributeCollection attributeCollection = activityNode.Attributes;

			//get item from resource file
			string historyName = (string)this.GetResource(attributeCollection["name"].Value); 
			// description is optional and stays empty when the attribute is absent; a missing
			// name, cleartype or default attribute makes the indexer return null and throws
			// NullReferenceException.
			string description = string.Empty; 
			if(attributeCollection.GetNamedItem("description") != null)
			{
				description = (string)this.GetResource(attributeCollection["description"].Value);
			}
			// The resolved text is parsed case-insensitively, so any casing of a HistoryClearType
			// member name works; unknown text throws ArgumentException.
			HistoryClearType clearType = (HistoryClearType)Enum.Parse(typeof(HistoryClearType), (string)this.GetResource(attributeCollection["cleartype"].Value), true);
			// bool.Parse accepts only True or False in any casing, allowing surrounding
			// whitespace; any other text throws FormatException.
			bool isDefault = bool.Parse((string)this.GetResource(attributeCollection["default"].Value));
				
            BareCustomHistoryType bType = new BareCustomHistoryType(historyName, 
				description, clearType, isDefault);

			return bType;
		}

		private PickListItem CreatePicklistItem(PropertyDescriptor pd)
		{
            XmlNode activityNode = (XmlNode)pd.GetValue(this);
            XmlAttributeCollection attributeCollection = activityNode.Attributes;

            // The value attribute is a resource key, and its resolved text is what the new
            // pick-list item receives.
            string value = (string)this.GetResource(attributeCollection["value"].Value);
            return new PickListItem(value);
		}
	}
}
