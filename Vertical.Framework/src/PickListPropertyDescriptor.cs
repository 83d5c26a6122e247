/*
 * Property descriptor bound to PickListDescriptor, with constructors that forward a name, an XML
 * node type and an optional index to the base class.
 */
using System;

namespace Vertical.Framework
{
	internal class PickListPropertyDescriptor : BasePropertyDescriptor
	{
		public PickListPropertyDescriptor(string name, Type xmlNodeType)
			: base(name, xmlNodeType){}

		public PickListPropertyDescriptor(string name, Type xmlNodeType, int index)
			: base(name, xmlNodeType, index){}

		public override Type ComponentType
		{
			get { return typeof(PickListDescriptor);}
		}
	}
}
