/*
 * Abstract DBContentProvider that has the base class build PickListDescriptor objects and returns
 * the inherited priority field as its Priority.
 */
using System;
using System.Resources;
using System.Xml;

namespace Vertical.Framework
{
	/// <summary>
	/// Summary description for PickListProvider.
	/// </summary>
	internal abstract class PickListProvider : DBContentProvider
	{
		public PickListProvider(XmlDocument doc, ResourceManager manager) : base(doc, manager)
		{}

		protected override Type DescriptorType
		{
			get { return typeof(PickListDescriptor); }
		}

		public override int Priority
		{
			get { return priority; }
		}
	}
}
