/*
 * Provider that builds SchemaUpdateDescriptor objects from the XML document and hands out one
 * SchemaUpdateAdapter, created on first Adapter access and reused afterward.
 */
using System;
using System.Resources;
using System.Xml;

namespace Vertical.Framework.SchemaUpdate
{
	internal class SchemaUpdateProvider : BaseProvider
	{
		public SchemaUpdateProvider(XmlDocument doc, ResourceManager manager) : base(doc, manager)
		{
		}
		public override string Name
		{
			get { return "Schema Update Provider"; }
		}

		protected override Type DescriptorType
		{
			get { return typeof(SchemaUpdateDescriptor); }
		}

		internal override BaseAdapter Adapter
		{
			get
			{
				if(adapter == null)
				{
					adapter = new SchemaUpdateAdapter();
				}
				
				return adapter;
			}
		}
		BaseAdapter adapter;
	}
}
