/*
 * Reads one activity series definition from XML and turns each child element named activitytype
 * into an ActivitySeriesItem. GetSeriesItems filters the inherited property list down to those
 * element properties. CreateSeriesItem then reads each element's attributes and passes every value
 * through GetResource. It converts the results with the framework's activity type and priority
 * lookups and the standard parsers.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Resources;

using System.Xml;

using Act.Framework.Activities;
using Act.Framework.ActivitySeries;
using Act.UI;


namespace Vertical.Framework
{
	/// <summary>
	/// Summary description for ActivitySeriesDescriptor.
	/// </summary>
	internal class ActivitySeriesDescriptor : BaseContentDescriptor
	{
		public ActivitySeriesDescriptor(XmlNode node, ResourceManager manager) : base(node,manager)
		{

		}

		/// <summary>
		/// The base Collection builds one ActivitySeriesPropertyDescriptor per attribute and child
		/// node by reflection, so this type decides which properties count as elements.
		/// </summary>
		protected override Type PropertyDescriptorType
		{
			get
			{
				return typeof(ActivitySeriesPropertyDescriptor);
			}
		}
 

		/// <summary>
		/// Only the first attribute in the array is used as the filter, so the array must hold at
		/// least one.
		/// </summary>
		public override PropertyDescriptorCollection GetProperties( Attribute[] a )
		{
			PropertyDescriptorCollection pdc = this.GetProperties();
			System.Collections.Generic.List<PropertyDescriptor> keepers = new System.Collections.Generic.List<PropertyDescriptor>(); 
			foreach( PropertyDescriptor pd in pdc ) 
 		{
				if ( a[0].Match( pd ) ) keepers.Add( pd ); 
			} 
			return new PropertyDescriptorCollection(keepers.ToArray()); 
		}

		/// <summary>
		/// Get an array of ActivitySeriesItem from this descriptor
		/// </summary>
		public ActivitySeriesItem[] GetSeriesItems()
		{
			// ActivitySeriesType matches descriptors whose PropertyType is XmlElement, which
			// ActivitySeriesPropertyDescriptor reports only for the name activitytype; every other
			// attribute and child node is left out.
			PropertyDescriptorCollection props = this.GetProperties(new Attribute[] { new ActivitySeriesType () });
			System.Collections.Generic.List<ActivitySeriesItem> items = new System.Collections.Generic.List<ActivitySeriesItem>( props.Count );
			foreach (PropertyDescriptor pd in props)
			{
				items.Add( CreateSeriesItem( pd ) );
			}
			return items.ToArray();
		}
                
		
		private ActivitySeriesItem CreateSeriesItem ( PropertyDescriptor pd )
		{
			// A new Guid per call, so building the items twice yields items with different ids.
			ActivitySeriesItem ret = new ActivitySeriesItem( Guid.NewGuid() );
			// For an element property the value is the child XmlNode at the descriptor's index,
			// not a resolved string.
			XmlNode node = (XmlNode)pd.GetValue(this);
			XmlAttributeCollection atts = node.Attributes;
        
			string name = string.Empty;
			string regarding = string.Empty;
			string duration = string.Empty;
			string priority = string.Empty;
			string alarm = string.Empty;
			string nonworkday = string.Empty;
			string color = string.Empty;
			string offset = string.Empty;
			string alarmlead = string.Empty;
        
			// An activitytype element without a name attribute aborts the whole GetSeriesItems
			// call.
			if ( atts[ "name" ] == null )
			{
				throw new Exception("Name is a required value for an activity series item");
			}

			// GetResource returns the raw attribute text when no resource exists for it; the cast
			// needs any resource it does find to be a string.
			name = (string)GetResource(atts["name"].Value);
			if (atts[ "regarding" ] != null )
			{
				regarding = (string)GetResource(atts["regarding"].Value);
			}
			if (atts[ "duration" ] != null)
			{
				duration = (string)GetResource(atts["duration"].Value);
			}
			if (atts[ "priority" ] != null)
			{
				priority = (string)GetResource(atts["priority"].Value);
			}
			if (atts[ "alarm" ] != null)
			{
				alarm = (string)GetResource(atts["alarm"].Value);
			}
			if (atts[ "nonworkday" ] != null)
			{
				nonworkday = (string)GetResource(atts["nonworkday"].Value);
			}
			if (atts[ "color" ] != null)
			{
				color = (string)GetResource(atts["color"].Value);
			}
			if (atts[ "offset" ] != null)
			{
				offset = (string)GetResource(atts["offset"].Value);
			}
			if (atts[ "alarmlead" ] != null)
			{
				alarmlead = (string)GetResource(atts["alarmlead"].Value);
			}
			Act.Framework.ActFramework fwk = ActApplication.Instance.ActFramework;
			Act.Framework.Activities.ActivityType workingType = fwk.Activities.GetActivityType(name);
			
			ret.Type = workingType;
			ret.Regarding = regarding;

			// Optional values keep the item's own defaults when their attribute is absent; present
			// ones are converted, and int.Parse or bool.Parse throw on text such as "ten".
			if (priority != string.Empty)
			{
				ActivityPriority activityPriority = fwk.Activities.GetActivityPriority(priority);
				ret.Priority = activityPriority;
			}
			if (duration != string.Empty)
			{
				ret.Duration = int.Parse(duration);
			}
			if (color != string.Empty) 
			{
				ret.BannerColor = Color.FromName(color);
			}
			if (alarm != string.Empty)
			{
				ret.IsAlarmed = bool.Parse(alarm);
			}
			if (alarmlead != string.Empty)
			{
				ret.LeadMinutes = int.Parse(alarmlead);
			}
			if (nonworkday != string.Empty)
			{
				// The attribute says whether non-working days may be used and the item stores the
				// opposite: nonworkday="true" gives IsNoWeekends false.
				ret.IsNoWeekends = !bool.Parse(nonworkday);
			}
			if (offset != string.Empty)
			{
				ret.AnchorOffset = int.Parse(offset);
			}

			// Set on every item, so offset is always counted in days: offset="3" gives an
			// AnchorOffset of 3 days.
			ret.AnchorOffsetPeriod = AnchorOffsetPeriod.Days;

			return ret;
		}

	}
}
