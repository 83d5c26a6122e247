/*
 * Attribute used as a filter, whose Match accepts a PropertyDescriptor whose PropertyType equals
 * the subclass's aType.
 */
using System;
using System.ComponentModel;
namespace Vertical.Framework
{
	/// <summary>
	/// Summary description for FrameworkType.
	/// </summary>
	internal abstract class FrameworkType : System.Attribute	
	{
		public override bool Match(object obj)
		{
			return ((PropertyDescriptor)obj).PropertyType.Equals(aType);
		}
		protected abstract Type aType
		{
			get;
		}
		
	}
}
