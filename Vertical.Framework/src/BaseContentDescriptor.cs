/*
 * Presents one XML node as a dynamic object through ICustomTypeDescriptor. Its properties are the
 * node's attributes followed by its child nodes. Each is wrapped in a descriptor of the subclass's
 * PropertyDescriptorType, built by reflection on first use and then cached. Callers read values by
 * name with RetrieveProperty, CreatePropertyCollection or AllPropertiesHaveValues. The property
 * descriptors call back into GetResource, which tries a branding-suffixed key, then the plain key,
 * and falls back to the text itself.
 */
using System;
using System.Collections;
using System.ComponentModel;
using Microsoft.Win32;
using System.Resources;

using System.Xml;

using Act.Shared.Win32;

namespace Vertical.Framework
{

	/// <summary>
	/// Summary description for BaseContentDescriptor.
	/// </summary>
	internal abstract class BaseContentDescriptor : ICustomTypeDescriptor
	{
		private XmlNode node;
		private ResourceManager manager;
		private object sdkEntity;

		/// <summary>
		/// So that we don't have to build the PropertyDescriptorCollection more than once
		/// </summary>
		private PropertyDescriptorCollection collection; 
 
		public BaseContentDescriptor(XmlNode node, ResourceManager manager)
		{
			this.node = node;
			this.manager = manager;
		}

		protected internal XmlNode Node
		{
			get
			{
				return node;
			}
		}

		protected internal ResourceManager ResourceManager
		{
			get
			{
				return manager;
			}
		}

		protected abstract Type PropertyDescriptorType	{	get;	}

		public virtual object SDKEntity
		{
			get
			{
				return sdkEntity;
			}
			set
			{
				sdkEntity = value;
			}
		}

		/// <summary>
		/// Yields null both for an unknown name and for any exception from the property, which is
		/// only traced, so null does not tell these apart from a missing value.
		/// </summary>
		public virtual object RetrieveProperty(string strPropName)
		{
			PropertyDescriptor propDesc = this.GetProperties()[strPropName];
			object retval = null;
			try
			{
				if ( null != propDesc )
				{
					retval = propDesc.GetValue( this );
				}
			}
			catch ( Exception ex )
			{
				if (VerticalTraceListener.TraceSwitch.TraceError)
					System.Diagnostics.Trace.WriteLine( ex );
			}
			if (VerticalTraceListener.TraceSwitch.TraceVerbose)
				System.Diagnostics.Trace.WriteLine( "Descriptor.RetrieveProperty: " + strPropName + " -> " + retval );
			return retval;
		}

		public Hashtable CreatePropertyCollection(string[] keys)
		{
			// Hashtable.Add throws ArgumentException if keys holds the same name twice.
			Hashtable keyVals = new Hashtable(keys.Length);
			foreach(string propKey in keys)
			{
				keyVals.Add(propKey, this.RetrieveProperty(propKey));
			}

			return keyVals;
		}

		private object GetTieredResource(string key)
		{
			object strVal = null;
			try
			{
				// The suffix is the Type value under HKLM Software\ACT\Install, with an empty
				// default; for key K and a value B the lookups are K_B, then K.
				string brandingString = Act.Shared.Win32.Registry.GetRegistryValue(RegistryHive.LocalMachine, @"Software\ACT\Install", "Type", string.Empty).ToString();
				strVal = this.ResourceManager.GetObject(key + "_"+brandingString);
				if (strVal == null)
				{
					strVal = this.ResourceManager.GetObject(key);
				}
			}
			catch
			{}

			// Any failure, whether from the registry or the resource manager, returns null, which
			// GetResource treats as no resource.
			return strVal;
		}
		
		public object GetResource(string key)
		{
			object rsrcVal = this.GetTieredResource(key);
			if ( null == rsrcVal )
			{
				if (VerticalTraceListener.TraceSwitch.TraceWarning)
					System.Diagnostics.Trace.WriteLine( "no resource value for key: " + key );
				// Returning the key lets plain text in the XML be used as is: an attribute
				// "Orders" with no resource entry resolves to "Orders".
				return key;
			}
			if (VerticalTraceListener.TraceSwitch.TraceVerbose)
				System.Diagnostics.Trace.WriteLine( "Descriptor.GetResource key " + key + " -> " + rsrcVal );
			return rsrcVal;
		}

		public bool AllPropertiesHaveValues(params string[] PropertyNames)
		{
			bool result = true;
			foreach (string propertyName in PropertyNames)
			{
				object value = RetrieveProperty(propertyName);

				// An empty name list gives true; the loop stops at the first property that is
				// null.
				if (value == null) 
				{
					result = false;
					break;
				}
			}
			return result;
		}
 
		/// <summary>
		/// Below are the methods that select a subset of properties, based updon an attribute
		/// We need this since we are defining a synthetic dynamic object.
		/// </summary>
		public virtual AttributeCollection GetAttributes() 
		{
			return AttributeCollection.Empty;
		}
 
		public virtual string GetClassName()
		{
			return null;
		}
 
		public virtual string GetComponentName()
		{
			return null;
		}
 
		public virtual TypeConverter GetConverter()
		{
			return null;
		}

		public virtual object GetEditor(Type t)
		{
			return null;
		}

		public virtual EventDescriptor GetDefaultEvent()
		{
			return null;
		}

		public virtual EventDescriptorCollection GetEvents( Attribute[] a )
		{
			return GetEvents();
		}

		public virtual EventDescriptorCollection GetEvents()
		{
			return EventDescriptorCollection.Empty;
		}
 
		public virtual object GetPropertyOwner( PropertyDescriptor pd ) 
		{
			return null;
		}
 
		public virtual PropertyDescriptor GetDefaultProperty()
		{
			return null;
		}

		/// <summary>
		/// Only the first attribute is consulted, so callers must pass at least one.
		/// </summary>
		public virtual PropertyDescriptorCollection GetProperties( Attribute[] a )
		{
			PropertyDescriptorCollection pdc = this.GetProperties();
			System.Collections.Generic.List<PropertyDescriptor> keepers = new System.Collections.Generic.List<PropertyDescriptor>(); 
			foreach( PropertyDescriptor pd in pdc ) 
 		{
				if ( a[0].Match( pd ) ) keepers.Add( pd ); 
			} 
			return new PropertyDescriptorCollection(keepers.ToArray()); 
		}

		public PropertyDescriptorCollection GetProperties()
		{
			return this.Collection;
		}

		protected virtual PropertyDescriptorCollection Collection
		{
			get
			{
				if (collection == null)
				{
					Type xmlElType = typeof(System.Xml.XmlElement);
					Type xmlAttrType = typeof(System.Xml.XmlAttribute);

					// Child nodes include text and comment nodes, and each of these also gets a
					// property named after it, such as #text.
					PropertyDescriptor[] props = new PropertyDescriptor[ Node.Attributes.Count + Node.ChildNodes.Count]; 
					int i=0;
					for ( i=0; i< this.Node.Attributes.Count; i++)
					{
						// Attribute descriptors use the two-argument constructor and element
						// descriptors the three-argument one with the child index; the subclass
						// type needs both as public constructors, and a type that is not a
						// PropertyDescriptor leaves the slot null.
						props[i] = System.Reflection.Assembly.GetAssembly(this.PropertyDescriptorType).CreateInstance(this.PropertyDescriptorType.FullName,false,System.Reflection.BindingFlags.CreateInstance, null, new System.Object[2] { Node.Attributes[i].Name, xmlAttrType } , null , null) as PropertyDescriptor; 
 			}
					for (int cn=0; cn < this.Node.ChildNodes.Count; cn++)
					{
						props[i+cn] = System.Reflection.Assembly.GetAssembly(this.PropertyDescriptorType).CreateInstance(this.PropertyDescriptorType.FullName,false, System.Reflection.BindingFlags.CreateInstance, null, new System.Object[3] { Node.ChildNodes[cn].Name, xmlElType, cn } , null , null) as PropertyDescriptor; 

					}
			
				// Built once per descriptor, so nodes added to Node afterwards never appear, and
				// values cached inside these property descriptors stay tied to this instance.
				collection =  new PropertyDescriptorCollection(props );
				}
				return collection ;
			}
		}
	}
}
