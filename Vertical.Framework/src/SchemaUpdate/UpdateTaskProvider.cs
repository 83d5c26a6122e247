/*
 * Provider for update-task content that reports a fixed name, names UpdateTaskDescriptor as its
 * descriptor type and hands out an UpdateTaskAdapter.
 */
using System;
using System.Xml;

using Act.Framework;
using Act.Framework.Exceptions;
using Act.Framework.Database;

using Act.Shared.Diagnostics;

using System.Resources;

namespace Vertical.Framework.SchemaUpdate
{
	internal class UpdateTaskProvider: BaseProvider
	{
		private BaseAdapter adapter;

		public UpdateTaskProvider(XmlDocument doc, ResourceManager manager)
			:base(doc, manager)
		{}

		public override string Name
		{
			get { return "Update Task Provider"; }
		}

		protected override Type DescriptorType
		{
			get { return typeof(UpdateTaskDescriptor); }
		}

		internal override BaseAdapter Adapter
		{
			get
			{
				// The adapter is created on first access and then reused, so every caller of this
				// provider shares one adapter instance.
				if(adapter == null)
				{
					adapter = new UpdateTaskAdapter();
				}
				return adapter;
			}
		}
	}
}
