/*
 * Abstract database content provider that names OpportunityProcessDescriptor as the descriptor
 * type for its content and inherits everything else.
 */
using System;
using System.Xml;

using Act.Framework;

using System.Resources;

namespace Vertical.Framework
{
	internal abstract class OpportunityProcessProvider: DBContentProvider
	{
		public OpportunityProcessProvider(XmlDocument doc, ResourceManager manager)
			:base(doc, manager){}

		protected override Type DescriptorType
		{
			get { return typeof(OpportunityProcessDescriptor); }
		}
	}
}
