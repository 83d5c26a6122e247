using System;
using System.Xml;
namespace Vertical.Framework
{
	/// <summary>
	/// Summary description for ActivitySeriesType.
	/// </summary>
	internal class ActivitySeriesType : FrameworkType
	{
		/// <summary>
		/// Selects element-typed properties for the filtered GetProperties.
		/// </summary>
		protected override Type aType
		{
			get { return typeof(System.Xml.XmlElement); }
		}
	}
}
