/*
 * Property descriptor tied to DialogDescriptor through ComponentType; its constructor passes
 * straight to the base class.
 */
using System;

namespace Vertical.Framework
{
	internal class DialogPropertyDescriptor : BasePropertyDescriptor
	{
		public DialogPropertyDescriptor(string name, Type xmlNodeType)
			: base(name, xmlNodeType){}

		public override Type ComponentType
		{
			get{return typeof(DialogDescriptor);}
		}
	}
}
