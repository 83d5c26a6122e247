/*
 * Content descriptor for a table, built from an XML node and resources, whose property descriptors
 * are TablePropertyDescriptor instances.
 */
using System;
using System.Xml;
using System.Resources;
using Vertical.Framework.SchemaUpdate;

namespace Vertical.Framework
{
	class TableDescriptor : BaseContentDescriptor
	{
		public TableDescriptor(XmlNode node, ResourceManager manager) : base(node, manager)
		{
		}

		protected override Type PropertyDescriptorType
		{
			get	{ return typeof(TablePropertyDescriptor); }
		}
	}
}
