using System.Xml;
using System.Resources;

namespace Vertical.Framework
{
	/// <summary>
	/// Summary description for DBContentProvider.
	/// </summary>
	internal abstract class DBContentProvider : BaseProvider
	{
		/// <summary>
		/// Shared base for providers whose content is applied to the database.
		/// </summary>
		public DBContentProvider(XmlDocument doc, ResourceManager manager) : base(doc,manager)
		{

		}
	}
}
