/*
 * Content descriptor built from an XML node and a resource manager, whose properties the base
 * class types as SubEntityPropertyDescriptor.
 */
using System;
using System.Xml;
using System.Resources;

namespace Vertical.Framework
{
	/// <summary>
	/// Summary description for SubEntityDescriptor.
	/// </summary>
	internal class SubEntityDescriptor : BaseContentDescriptor
	{
		public SubEntityDescriptor(XmlNode node, ResourceManager manager) : base(node, manager)
		{}

		protected override Type PropertyDescriptorType
		{
			get{return typeof(SubEntityPropertyDescriptor);}
		}
	}
}
