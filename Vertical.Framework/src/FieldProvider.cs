/*
 * Abstract DBContentProvider that has the base class build FieldDescriptor objects and returns the
 * inherited priority field as its Priority.
 */
using System;
using System.Resources;
using System.Xml;

namespace Vertical.Framework
{
	/// <summary>
	/// Summary description for FieldProvider.
	/// </summary>
	internal abstract class FieldProvider : DBContentProvider
	{
		public FieldProvider(XmlDocument doc, ResourceManager manager) : base(doc, manager)
		{}

		protected override Type DescriptorType
		{
			get { return typeof(FieldDescriptor); }
		}

		public override int Priority
		{
			get { return priority; }
		}
	}
}
