/*
 * Content descriptor for schema-update tasks that builds its properties with
 * UpdateTaskPropertyDescriptor.
 */
namespace Vertical.Framework.SchemaUpdate
{
  using System;
  using System.Resources;
  using System.Xml;

  internal class UpdateTaskDescriptor : BaseContentDescriptor
	{
		public UpdateTaskDescriptor(XmlNode node, ResourceManager manager)
			: base(node, manager)
		{
		}

		protected override Type PropertyDescriptorType
		{
			get
			{
				return typeof(UpdateTaskPropertyDescriptor);
			}
		}
	}
}
