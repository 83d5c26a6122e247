/*
 * Content descriptor for schema updates, built from an XML node and a resource manager; its
 * properties are typed as SchemaUpdatePropertyDescriptor.
 */
using System;
using System.Xml;
using System.Resources;

namespace Vertical.Framework.SchemaUpdate
{
	/// <summary>
	/// Summary description for SchemaUpdateDescriptor.
	/// </summary>
	internal class SchemaUpdateDescriptor : BaseContentDescriptor
	{
		public SchemaUpdateDescriptor (XmlNode node, ResourceManager manager) : base(node, manager)
		{
		}

		protected override Type PropertyDescriptorType
		{
			get{return typeof(SchemaUpdatePropertyDescriptor);}
		}
	}
}
