/*
 * Property descriptor for schema-update tasks that forwards a name, an XML node type and an
 * optional index to its base, and reports UpdateTaskDescriptor as its component type.
 */
namespace Vertical.Framework.SchemaUpdate
{
  using System;

  internal class UpdateTaskPropertyDescriptor : BasePropertyDescriptor
	{
		public UpdateTaskPropertyDescriptor(string name, Type xmlNodeType)
			: base(name, xmlNodeType)
		{
		}

		public UpdateTaskPropertyDescriptor(string name, Type xmlNodeType, int index)
			: base(name, xmlNodeType, index)
		{
		}

		public override Type ComponentType
		{
			get
			{
				return typeof(UpdateTaskDescriptor);
			}
		}
	}
}
