/*
 * Creates Act custom sub-entities from content descriptors. CreateContent requires five keys,
 * checks that no existing sub-entity already has the name or display name, and then calls
 * CreateCustomSubEntity. A missing value, a parse error or a clash is traced, and that descriptor
 * is skipped. BeforeProcessing suspends descriptor notifications, and EndProcessing reloads schema
 * metadata, refreshes fields and resumes the notifications, so the two calls belong together
 * around the creations.
 */
using System;
using System.Collections;

using Act.Framework;
using Act.Framework.Database;
using Act.Framework.CustomEntities;
using Act.Shared.Diagnostics;

namespace Vertical.Framework
{
	internal abstract class SubEntityAdapter : BaseAdapter
	{
		public SubEntityAdapter(){}

		protected virtual string[] XmlPropertyKeys
		{
			get
			{
				return new string[]{"name", "displayname", "description", "parententity", "isdefinefields"}; 
			}
		}

		public override void BeforeProcessing()
		{
			DescriptorBaseManager.SuspendNotification();
			base.BeforeProcessing ();
		}

		public override void EndProcessing()
		{
			this.ContentManager.ActFramework.SchemaMetaData.Reload(false);
			this.ContentManager.ActFramework.Fields.RefreshSchema(false);
			DescriptorBaseManager.ResumeNotification();
			base.EndProcessing ();
		}

		public override void CreateContent(BaseContentDescriptor typeDescriptor)
		{
			try
			{
                Hashtable entityProperties = typeDescriptor.CreatePropertyCollection(this.XmlPropertyKeys);
            
				// Every key, description included, is required; null or empty text throws
				// ArgumentNullException, which the catch below handles.
				string name = null;
				if(entityProperties["name"] == null ||entityProperties["name"].ToString() == String.Empty)
				{
					throw new ArgumentNullException("name");
				}
				name = entityProperties["name"].ToString();
				
				string displayName = null;
				if(entityProperties["displayname"] == null || entityProperties["displayname"].ToString() == string.Empty)
				{
					throw new ArgumentNullException("displayname");
				}
				displayName = entityProperties["displayname"].ToString();

				if(entityProperties["parententity"] == null || entityProperties["parententity"].ToString() == string.Empty)
				{
					throw new ArgumentNullException("parententity");
				}
				// This parse is case-sensitive, unlike the pick-list type, so the text must match
				// a ParentEntity member name exactly.
				ParentEntity parentEntity = (ParentEntity) Enum.Parse(typeof(ParentEntity), entityProperties["parententity"].ToString());

				bool isDefineFields = false;
				if(entityProperties["isdefinefields"] == null || entityProperties["isdefinefields"].ToString() == String.Empty)
				{
					throw new ArgumentNullException("isdefinefields");
				}
				// bool.Parse accepts True or False in any casing; any other text throws
				// FormatException.
				isDefineFields = bool.Parse(entityProperties["isdefinefields"].ToString());

				string description = null;
				if(entityProperties["description"] == null || entityProperties["description"].ToString() == String.Empty)
				{
					throw new ArgumentNullException("description");
				}
				description = entityProperties["description"].ToString();

				// Both names must be new. Within each existing entry the display name is checked
				// first, so a clash on both reports the display-name message.
				CustomEntityDescriptor[] currentSub = ContentManager.ActFramework.CustomEntities.GetCustomSubEntities();
				foreach(CustomEntityDescriptor cd in currentSub)
				{
					if(cd.DisplayName == displayName)
					{
						throw new Exception("Custom Sub Entity display name must be unique");
					}
					if(cd.Name == name)
					{
						throw new Exception("Custom Sub Entity name must be unique");
					}
				}
				this.ContentManager.ActFramework.CustomEntities.CreateCustomSubEntity(name, displayName, parentEntity, isDefineFields, description);
			}
			catch(Exception e)
			{
				// Every failure above ends up here and is traced without a TraceSwitch check;
				// nothing is rethrown.
				System.Diagnostics.Trace.WriteLine("Error adding Sub Entity : " + e.Message);
			}
			
		}
	}
}
