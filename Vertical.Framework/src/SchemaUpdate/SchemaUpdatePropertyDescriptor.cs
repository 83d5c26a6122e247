/*
 * Property descriptor bound to SchemaUpdateDescriptor through ComponentType; both constructors
 * forward a name, an XML node type and optionally an index to the base class.
 */
using System;

namespace Vertical.Framework.SchemaUpdate
{
	internal class SchemaUpdatePropertyDescriptor : BasePropertyDescriptor
	{
		public SchemaUpdatePropertyDescriptor(string name, Type xmlNodeType)
			: base(name, xmlNodeType){}

		public SchemaUpdatePropertyDescriptor(string name, Type xmlNodeType, int index)
			: base(name, xmlNodeType, index){}

		public override Type ComponentType
		{
			get{return typeof(SchemaUpdateDescriptor);}
		}
	}
}
