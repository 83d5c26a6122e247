/*
 * Matcher that accepts an ActivityPropertyDescriptor only when its name is HistoryType and its
 * property type is XmlElement.
 */
using System;
using System.Xml;
using System.Xml.XPath;

namespace Vertical.Framework
{
	internal class ActivityHistoryType: FrameworkType
	{
		protected override Type aType
		{
			get { return typeof(XmlElement);	}
		}

		public override bool Match(object obj)
		{
			ActivityPropertyDescriptor ap = obj as ActivityPropertyDescriptor; 
			if(ap.PropertyType == aType && ap.Name == "HistoryType")
			{
				return true;
			}
			return false;
		}
	}
}
