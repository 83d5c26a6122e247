/*
 * Content descriptor built from an XML node and a resource manager, whose properties the base
 * class types as SupplementalFilePropertyDescriptor.
 */
using System;
using System.Xml;
using System.Resources;

namespace Vertical.Framework
{
	/// <summary>
	/// Summary description for SupplementalFileDescriptor.
	/// </summary>
	internal class SupplementalFileDescriptor : BaseContentDescriptor
	{
		public SupplementalFileDescriptor(XmlNode node, ResourceManager manager)
			: base(node, manager)
		{}

		protected override Type PropertyDescriptorType
		{
			get{return typeof(SupplementalFilePropertyDescriptor);}
		}
	}
}
