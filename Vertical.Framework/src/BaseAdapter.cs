/*
 * Base for adapters that turn one content descriptor into framework content through CreateContent.
 * BeforeProcessing and EndProcessing are empty hooks for subclasses. ContentManager must be
 * assigned before any subclass that uses it runs.
 */
using Act.Framework;
namespace Vertical.Framework
{
	/// <summary>
	/// Summary description for BaseAdapter.
	/// </summary>
	internal abstract class BaseAdapter
	{
		private Vertical.Framework.ContentManager contentManager;
		public abstract void CreateContent(BaseContentDescriptor typeDescriptor);
		
		internal Vertical.Framework.ContentManager ContentManager
		{
			get
			{
				return contentManager;
			}
			set
			{
				contentManager = value;
			}
		}
		
		public virtual void BeforeProcessing()
		{
		}
		public virtual void EndProcessing()
		{
		}
	}
}
