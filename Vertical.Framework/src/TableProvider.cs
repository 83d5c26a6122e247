/*
 * Provider whose items are TableDescriptor objects. An unset priority reads as int.MaxValue - 1
 * instead of int.MaxValue. The getter also stores that value, so it differs from providers left at
 * the base default.
 */
using System;
using System.Xml;
using System.Resources;

using Act.Framework;
using Act.Framework.Opportunities;

namespace Vertical.Framework
{
	/// <summary>
	/// Summary description for TableProvider.
	/// </summary>
	internal abstract class TableProvider : DBContentProvider
	{
		public TableProvider(XmlDocument doc, ResourceManager manager) : base(doc, manager)
		{ }

		protected override Type DescriptorType
		{
			get
			{
				return typeof(TableDescriptor);
			}
		}

		public override int Priority
		{
			get
			{
				if (this.priority == int.MaxValue)
				{
					this.priority = int.MaxValue - 1;
				}
				return this.priority; 
			}
		} 
	}
}
