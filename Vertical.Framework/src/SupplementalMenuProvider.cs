/*
 * Abstract MenuProvider that reads its content as SupplementalFileDescriptor objects and returns
 * the inherited priority field as its Priority.
 */
using System;
using System.Resources;
using System.Xml;

namespace Vertical.Framework
{
	/// <summary>
	/// Summary description for SupplementalMenuProvider.
	/// </summary>
	internal abstract class SupplementalMenuProvider : MenuProvider
	{
		public SupplementalMenuProvider(XmlDocument doc, ResourceManager manager) : base(doc, manager)
		{}

		public override int Priority
		{
			get { return priority; }
		}		

		protected override Type DescriptorType
		{
			get { return typeof(SupplementalFileDescriptor); }
		}
	}

}
