/*
 * Wraps a dialog content node and reads its DialogId property as text, converting that text to a
 * Guid.
 */
using System;
using System.Xml;
using System.Resources;

namespace Vertical.Framework
{
	internal class DialogDescriptor : BaseContentDescriptor
	{
		public DialogDescriptor(XmlNode node, ResourceManager manager)
			: base(node, manager)
		{

		}

		public Guid DialogId
		{
			get
			{
				string guidString = (string)GetProperties()["DialogId"].GetValue(this);
				// Text that is not in a GUID format throws FormatException.
				return new Guid(guidString);
			}
		
		}


		protected override Type PropertyDescriptorType
		{
			get { return typeof(DialogPropertyDescriptor); }
		}
	}
}
