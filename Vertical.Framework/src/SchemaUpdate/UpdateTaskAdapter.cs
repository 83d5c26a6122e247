/*
 * Schema-update adapter whose CreateContent throws for every descriptor it is given.
 */
namespace Vertical.Framework.SchemaUpdate
{
  using System;

  using Act.Shared;

  internal class UpdateTaskAdapter : BaseAdapter
	{
		#region ContentProvider Implementation

		public override void CreateContent(BaseContentDescriptor typeDescriptor)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		#endregion

	}
}
