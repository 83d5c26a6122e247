/*
 * Menu content descriptor that only names MenuPropertyDescriptor as its property-descriptor type;
 * all reading is inherited.
 */
using System;
using System.Xml;
using System.Resources;

namespace Vertical.Framework
{
	internal class MenuDescriptor : BaseContentDescriptor
	{
		public MenuDescriptor(XmlNode node, ResourceManager manager)
			:base(node, manager){}
		protected override Type PropertyDescriptorType
		{
			get {return typeof(MenuPropertyDescriptor);}
		}
	}
}
