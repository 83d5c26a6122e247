/*
 * Enumerates the children of an XML document's root element and wraps each in a content descriptor
 * of the subclass's DescriptorType. Each descriptor is created by reflection from the node and the
 * resource manager on first access, then cached by index. The provider is its own enumerator, so
 * all enumerations share one cursor. Name and Priority are set after construction, with priority
 * defaulting to int.MaxValue, and subclasses supply the BaseAdapter for the descriptors.
 */
using System;
using System.Collections;

using System.Xml;
using System.Resources;

namespace Vertical.Framework
{
	/// <summary>
	/// BaseProvider provides access to the underlying content in this provider and also, allows access to elements in the content.
	/// </summary>
	public  abstract class BaseProvider : IEnumerator, IEnumerable
	{
		private XmlNode root;
		protected int current;
		protected int priority;
		protected string name;
		protected XmlDocument document;
		protected ResourceManager resourceManager;
		private BaseContentDescriptor[] contentDescriptors;

		public BaseProvider(XmlDocument XMLDocument, ResourceManager rscManager)
		{
			// The resource manager is checked before the document, so when both are null the
			// reported parameter is resourceManager.
			if (rscManager == null)
			{
				throw new ArgumentNullException("resourceManager");
			}
			this.resourceManager = rscManager ;

			if ( XMLDocument == null )
			{
				throw new ArgumentNullException("XMLDocument");
			}
			this.document = XMLDocument;

			this.current = -1;
			this.priority = int.MaxValue;

		}
		public void SetPriority(int Value)
		{
			this.priority = Value;
		}

		public void SetName ( string providername)
		{
			this.name = providername;
		}
		public XmlDocument Document
		{
			get
			{
				return document;
			}

		}

		public ResourceManager ResourceManager
		{
			get { return this.resourceManager; }
		}

		public virtual string Name
		{
			get
			{
				return this.name;
			}
		}

		public virtual int Priority
		{
			get
			{
				return this.priority;
			}
		}

		internal BaseContentDescriptor[] ContentDescriptors
		{
			get
			{
				if (this.contentDescriptors == null)
				{
					// Sized from the child count at first access, with one slot per child filled
					// lazily by Current.
					this.contentDescriptors = new BaseContentDescriptor[this.Root.ChildNodes.Count];
				}
				return this.contentDescriptors;
			}
		}

		internal abstract BaseAdapter Adapter
		{
			get;
		}
		

		protected XmlNode Root
		{
			get
			{
				if ( null == this.root )
				{
					this.root = this.Document.DocumentElement ;
				}
				return this.root;
			}
		}

		public virtual void Reset()
		{
			this.current = -1;
		}

		public virtual int Count
		{
			get
			{
				// Counts every child node, not only elements, so text or comment nodes also get
				// descriptors.
				return this.Root.ChildNodes.Count;
			}
		}
		
		/// <summary>
		/// The provider is its own enumerator, so there is one shared cursor; call Reset before
		/// enumerating again with MoveNext. GetEnumerator resets it.
		/// </summary>
		public virtual bool MoveNext()
		{
			// From the reset value -1, a root with three children gives true for 0, 1 and 2, then
			// false at 3.
			this.current++;
			return ( this.current < this.Count );
		}
		
		object IEnumerator.Current
		{
			get
			{
				return this.Current;
			}
		}

		protected virtual Type DescriptorType { get { return null;} }

		internal virtual BaseContentDescriptor Current
		{
			get
			{
				try
				{
					if ( null == ContentDescriptors[this.current] )
					{
						XmlNode n = this.Root.ChildNodes[this.current];
						// DescriptorType must name a type with a public (XmlNode, ResourceManager)
						// constructor.
						this.ContentDescriptors[this.current] = System.Reflection.Assembly.GetAssembly(this.DescriptorType).CreateInstance(this.DescriptorType.FullName,false,System.Reflection.BindingFlags.CreateInstance, null, new System.Object[2] { n, this.ResourceManager } , null , null) as BaseContentDescriptor;
					}
					return this.ContentDescriptors[this.current];
				}
				catch (Exception ex)
				{

					// Any failure, including a null DescriptorType or an out-of-range cursor,
					// becomes InvalidOperationException with its cause inside.
					throw new InvalidOperationException(ex.Message, ex);
				}
			}
		}

		public virtual IEnumerator GetEnumerator()
		{
			// Because of this Reset, a nested foreach over the same provider also moves the outer
			// loop's cursor.
			this.Reset();
			return this;
		}
	}
}
