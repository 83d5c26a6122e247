/*
 * Turns activity descriptors from vertical content into activity types in the database, together
 * with each type's regarding picklist. CreateContent hands the descriptor to the private
 * CreateActivityType. That method reads the properties named by XmlPropertyKeys and fills in
 * defaults for the description, icon and active flag. It inserts the type only when no type with
 * that name exists, ignoring case, and then looks the type up by name. If the descriptor carries
 * picklist items, they replace the items of the type's regarding picklist. Failures go to the
 * trace and end work on that descriptor without being rethrown.
 */
using System;
using System.Collections;
using System.Diagnostics;
using Trace = System.Diagnostics.Trace;
using System.Drawing;

using Act.Framework;
using Act.Framework.Activities;
using Act.Framework.Database;
using Act.Framework.PickLists;
using Act.Shared.Diagnostics;
using Vertical.Framework;

namespace Vertical.Framework
{
	/// <summary>
	/// Summary description for ActivityAdapter.
	/// </summary>
	internal abstract class ActivityAdapter : BaseAdapter
	{
		public override void CreateContent(BaseContentDescriptor typeDescriptor)
		{
			// The descriptor is cast with as, so a descriptor of another type arrives as null and
			// its failure is handled by the catch in CreateActivityType.
			CreateActivityType(typeDescriptor as ActivityDescriptor);
		}

		/// <summary>
		/// Only these four keys are read by CreateActivityType below; an override can add keys to
		/// the collection.
		/// </summary>
		protected virtual string[] XmlPropertyKeys
		{
			get { return new string[]{"name", "description", "icon", "active"}; }
		}

		/// <summary>
		/// Method to create ActivityType
		/// </summary>
		/// <param name="typeDescriptor"></param>
		private void CreateActivityType(ActivityDescriptor typeDescriptor)
		{
			// Created before the try so the catch block can read the name; if
			// CreatePropertyCollection throws, this empty table yields a null name and the message
			// carries only the exception text.
			Hashtable attribCol = new Hashtable();
			try
			{
				
				//Get Node Attributes
				attribCol = typeDescriptor.CreatePropertyCollection(XmlPropertyKeys);

				// A missing description becomes an empty string.
				string desc = string.Empty;
				if(attribCol["description"]!=null)
				{
					desc = (string)attribCol["description"];
				}

				// A missing icon, or a value that is not an Icon, is replaced by a blank 16 by 16
				// bitmap icon, so the insert always receives an icon.
				Icon icon = attribCol["icon"] as Icon;
				if (icon == null)
				{
					Bitmap temp = new Bitmap(16,16);
					icon = Icon.FromHandle(temp.GetHicon());
				}

				// Active defaults to true, and only text that bool.TryParse accepts changes it:
				// "false" or "FALSE" gives false, while "no" or "0" leaves it true.
				bool activeValue = true;
				if((attribCol["active"] != null) && (attribCol["active"].ToString() != string.Empty))
				{
					try
					{
						string activeString = attribCol["active"].ToString();
						if(!bool.TryParse(activeString,out activeValue))
						{
							activeValue = true;
						}
					}
					catch(Exception ex)
					{
						// If this block throws, the method returns before the type is created; the
						// trace names the type, or gives the exception text when there is no name.
						string traceMessage = "Error creating activitytype";
						if(attribCol["name"]!=null)
						{
							traceMessage += ": " + attribCol["name"].ToString();
						}
						else
						{
							traceMessage += ": " + ex.Message;
						}
						Trace.WriteLine(traceMessage);
						return;
					}
				}

				//Create the activity type
				ActivityType type = CreateActivityType((string)attribCol["name"],
					desc,
					icon,
					activeValue,
					typeDescriptor.GetResultTypes());
				// Null means the insert failed; the method returns inside the try, so the success
				// trace below is not written.
				if (type == null)
				{
					return;
				}

				PickList list = ContentManager.ActFramework.Activities.GetRegardingPicklist(type);

				PickListItem[] children = typeDescriptor.GetPicklistItems();
				// With no items in the descriptor, the existing picklist is left unchanged.
				if(children.Length!=0)
				{
					// Removing the first item until none remain empties the list. The cleared list
					// is saved, then the descriptor's items are added and it is saved again, so
					// the list ends up holding just those items.
					while (list.Items.Count > 0)
					{
						list.Items.Remove(list.Items[0]);
					}
					ContentManager.ActFramework.PickLists.UpdatePickList(list);
					foreach(PickListItem item in children)
					{
						list.Items.Add(item);
					}
					ContentManager.ActFramework.PickLists.UpdatePickList(list);
				}
			}

			catch(Exception ex)
			{
				// Any failure in the steps above ends here; it is traced and not rethrown to the
				// caller.
				string traceMessage = "Error creating activitytype";
				if(attribCol["name"]!=null)
				{
					traceMessage += ": " + attribCol["name"].ToString();
				}
				traceMessage += " : " + ex.Message;
				Trace.WriteLine(traceMessage);
				return;
			}
			// Reached only when no step returned early or threw.
			Trace.WriteLine("Added Activity Type: " + attribCol["name"].ToString(), TraceCategory.Init.ToString());
		}

		/// <summary>
		/// Creates the activity type when its name is not yet used and returns the type with that name
		/// </summary>
		/// <param name="strTypeName"></param>
		/// <param name="strTypeDescription"></param>
		/// <param name="typeImage"></param>
		/// <param name="isActive"></param>
		/// <param name="histTypes"></param>
		/// <returns></returns>
		private ActivityType CreateActivityType(string strTypeName, string strTypeDescription, Icon typeImage, bool isActive, BareCustomHistoryType[] histTypes)
		{
			//Try to create the ActivityType
			ActFramework frame = ContentManager.ActFramework;
			// The database-level manager is used for the insert, while the lookups go through
			// frame.Activities.
			ActivityManagerDB actManagerDB = new ActivityManagerDB(frame);

			// When the name is already taken, the insert is skipped and the existing type with
			// that name is returned below, so processing the same content again reuses that type.
			if(IsActivityTypeNameUnique(strTypeName))
			{
			try
			{
				actManagerDB.InsertCustomActivityType(strTypeName,strTypeDescription,typeImage,isActive,histTypes);
			}
			catch(Exception ex)
			{
				// The insert error is written only when the switch's error level is on; either way
				// null is returned, so the caller stops.
				if(VerticalTraceListener.TraceSwitch.TraceError)
					Trace.WriteLine(ex);
				return null;
				}
			}

			// Looks up by name, returning either the type just inserted or the one that already
			// existed.
			return frame.Activities.GetActivityType(strTypeName);
		}

		/// <summary>
		/// Validates that the activityType name is unique
		/// </summary>
		/// <param name="strTypeName"></param>
		/// <returns></returns>
		protected bool IsActivityTypeNameUnique(string strTypeName)
		{
			// The comparison below lowercases both sides, so "Call" and "call" count as the same
			// name.
			ActivityType[] types = ContentManager.ActFramework.Activities.GetActivityTypes(true);
			foreach (ActivityType type in types)
			{
				if(type.Name.ToLower().Equals(strTypeName.ToLower()))
					return false;
			}
			return true;
		}
	}
}
