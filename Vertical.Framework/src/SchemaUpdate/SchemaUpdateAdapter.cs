/*
 * Adapter in the schema-update set whose CreateContent throws an Exception for every descriptor it
 * receives.
 */
using System;

namespace Vertical.Framework.SchemaUpdate
{
	internal class SchemaUpdateAdapter : BaseAdapter
	{
		#region IAdapter Members

		public override void CreateContent(BaseContentDescriptor typeDescriptor)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		#endregion
	}
}
