/*
 * Abstract DBContentProvider whose DescriptorType tells the base class to build ActivityDescriptor
 * objects for the content it reads.
 */
using System;
using System.Resources;
using System.Xml;

namespace Vertical.Framework
{
	/// <summary>
	/// Summary description for ActivityProvider.
	/// </summary>
	internal abstract class ActivityProvider : DBContentProvider
	{

		public ActivityProvider(XmlDocument doc, ResourceManager manager) : base(doc, manager)
		{}

		protected override Type DescriptorType
		{
			get { return typeof(ActivityDescriptor); }
		}
	}
}
