/*
 * Read-only property that resolves its value from the component's XML node on the first GetValue
 * and keeps it in the descriptor. Attribute values go through the component's GetResource, and
 * element properties return the child node at the stored index. Properties named Image or Icon, in
 * any case, are then turned into an Image or Icon through ImageManager.
 */
using System;
using System.ComponentModel;

using Vertical.Images;

using System.Xml;
using System.Drawing;

namespace Vertical.Framework
{
	/// <summary>
	/// Summary description for BasePropertyDescriptor.
	/// </summary>

	internal abstract class BasePropertyDescriptor : PropertyDescriptor
	{
		protected string name;
		private Type xmlNodeType;
		protected int index;
		private object propVal;
		
	 
		/// <summary>
		/// Index 0 matters only for element properties, since attribute properties look themselves
		/// up by name.
		/// </summary>
		public BasePropertyDescriptor(string name, Type xmlNodeType)
			: this(name,xmlNodeType, 0)
		{
		}

		public BasePropertyDescriptor(string name,Type xmlNodeType, int index) : base(name, null)
		{
			this.xmlNodeType = xmlNodeType;
			this.name = name;
			this.index = index;
		}


		public override bool IsReadOnly
		{
			get
			{
				return true;
			}
		}		
 
		public override bool CanResetValue(object component)
		{
			return false;
		}

		public override void ResetValue(object component)
		{
		}

		public override bool ShouldSerializeValue(object component)
		{
			return false;
		}
 
		public override Type PropertyType
		{
			get {return this.xmlNodeType;}
		}
		
		private object PropVal
		{
			get {return propVal;}
			set {propVal = value;}
		}


		/// <summary>
		/// Replaces the cached value even though IsReadOnly is true; the next GetValue returns it
		/// after any Image or Icon conversion.
		/// </summary>
		public override void SetValue(object component, object value)
		{
			PropVal = value;
		}	
 

		public override object GetValue( object component )
		{
			if ( null == PropVal )
			{
				if (this.PropertyType.Equals(typeof(System.Xml.XmlAttribute)) )
				{
					PropVal = this.GetAttributeValue(component);
				}
				else
				{
					PropVal = this.GetElementValue(component);
				}
			}
			
			if (name.ToUpper() == "IMAGE" && !(PropVal is System.Drawing.Image)) 
			{
				// A .ico name in any case, such as "logo.ICO", is loaded as an icon and stored as
				// a bitmap; any other text is looked up as an image by name.
				if (PropVal is string && ((string)PropVal).ToLower().EndsWith(".ico"))
				{
					Icon ico = ImageManager.GetIcon(PropVal.ToString());
					PropVal = ico.ToBitmap();
				}
				else
				{
					PropVal = ImageManager.GetImageByName(PropVal.ToString());
				}
			}
			else if ((name.ToUpper() == "ICON" && !(PropVal is System.Drawing.Icon)))
			{
				PropVal = ImageManager.GetIcon(PropVal.ToString());
			}


			return this.PropVal;
		}
 
		protected virtual object GetAttributeValue(object component)
		{
			BaseContentDescriptor descriptor = component as BaseContentDescriptor;
			string strVal = descriptor.Node.Attributes[name].Value;
			object resourceVal = descriptor.GetResource(strVal);
			// An empty resource falls back to the raw attribute text.
			if ( resourceVal != null && resourceVal.ToString() != string.Empty)
				return resourceVal;
			return strVal;
		}

		protected virtual object GetElementValue(object component)
		{
			BaseContentDescriptor descriptor = component as BaseContentDescriptor;
			return descriptor.Node.ChildNodes[this.index];
		}
	}
}
