/*
 * Property descriptor for activity series nodes whose reported type comes from its name alone. A
 * name of activitytype, in any case, reports XmlElement. Every other name reports XmlAttribute,
 * whatever node type the constructor received.
 */
using System;

using System.Xml;

namespace Vertical.Framework
{
	/// <summary>
	/// Summary description for ActivitySeriesPropertyDescriptor.
	/// </summary>
	internal class ActivitySeriesPropertyDescriptor : BasePropertyDescriptor
	{
		public ActivitySeriesPropertyDescriptor(string name, System.Type xmlNodeType) : base(name,xmlNodeType)
		{

		}

		public ActivitySeriesPropertyDescriptor(string name, System.Type xmlNodeType, int index) : base(name,xmlNodeType,index)
		{

		}

		public override Type ComponentType
		{
			get
			{
				return typeof(ActivityDescriptor);
			}
		}            
	
		public override Type PropertyType
		{
			get
			{
				if ("activitytype".Equals(this.name.ToLower()))
				{
					return typeof(System.Xml.XmlElement);
				}

				return typeof(System.Xml.XmlAttribute);
			}
		}
        

	}
}
