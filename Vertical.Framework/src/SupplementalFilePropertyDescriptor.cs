/*
 * Property descriptor bound to SupplementalFileDescriptor through ComponentType; its constructor
 * forwards a name and an XML node type to the base class.
 */
using System;

namespace Vertical.Framework
{
	internal class SupplementalFilePropertyDescriptor : BasePropertyDescriptor
	{
		public SupplementalFilePropertyDescriptor(string name, Type xmlNodeType)
			: base(name, xmlNodeType){}

		public override Type ComponentType
		{
			get{return typeof(SupplementalFileDescriptor);}
		}
	}
}
