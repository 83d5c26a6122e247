/*
 * Base for database content providers whose descriptors are built as ActivitySeriesDescriptor,
 * with the XML document and resources passed straight to DBContentProvider.
 */
using System;
using System.Xml;
using System.Resources;
using Vertical.Framework.SchemaUpdate;

namespace Vertical.Framework
{
	abstract class ActivitySeriesProvider : DBContentProvider
	{
		public ActivitySeriesProvider(XmlDocument doc, ResourceManager manager)
			: base(doc, manager)
		{
		}

		protected override Type DescriptorType
		{
			get { return typeof(ActivitySeriesDescriptor); }
		}
	}
}
