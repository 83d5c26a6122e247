/*
 * Creates or updates an Act pick list from each pick-list descriptor. CreateContent reads name,
 * description, type, addtolist and editlist from the descriptor, reuses an existing list of that
 * name or creates a new one, and sets its flags. It then adds any items not already present and
 * saves the list through UpdatePickList. Errors are written to the trace instead of being
 * rethrown. EndProcessing reloads the field metadata before the base class finishes.
 */
using System;
using System.Collections;
using System.Diagnostics;

using Act.Framework;

using Act.Framework.PickLists;

namespace Vertical.Framework
{
	internal abstract class PickListAdapter : BaseAdapter
	{
		public PickListAdapter(){}

		public override void CreateContent(BaseContentDescriptor typeDescriptor)
		{
			// A descriptor of another type becomes null here; the resulting failure is caught and
			// traced inside the private overload.
			this.CreateContent(typeDescriptor as PickListDescriptor);
		}

		protected virtual string[] XmlPropertyKeys
		{
			get
			{
				// These keys are requested from the descriptor; a derived adapter can override the
				// property to read other attributes.
				return new string[]{"name", "description", "type", "addtolist", "editlist"}; 
			}
		}

		public override void BeforeProcessing()
		{
			base.BeforeProcessing ();
		}

		public override void EndProcessing()
		{
			this.ContentManager.ActFramework.DefineFieldsMetaData.Reload(false);
			base.EndProcessing ();
		}

		private void CreateContent(PickListDescriptor pickListDescriptor)
		{
			// It is declared outside the try so the catch can name the list whenever the name was
			// already read.
			string newPickListName = string.Empty;
			try
			{
                Hashtable pickListProperties = pickListDescriptor.CreatePropertyCollection(this.XmlPropertyKeys);
				//need name of new pick list to display 
                newPickListName = (string)pickListProperties["name"];

				// The type text is parsed case-insensitively. A missing type gives null, so
				// Enum.Parse throws ArgumentNullException, which is caught below, and no list is
				// created.
				PickListType Type = (PickListType)Enum.Parse(typeof(PickListType),(string)pickListProperties["type"], true);
                string Description = (string)pickListProperties["description"];

                // An existing list with this name is returned instead, so running the same content
                // again updates that list rather than creating a second one.
                Act.Framework.PickLists.PickList pickList = this.CreateEditPickList(newPickListName, Type, Description);
                if (pickListProperties["addtolist"] != null)
                {
                    bool autoinsert = true;
                    string addtolist = pickListProperties["addtolist"].ToString();
                    // TryParse always overwrites autoinsert and sets it to false when the text is
                    // not True or False, so for example "yes" turns auto-insert off.
                    bool.TryParse(addtolist, out autoinsert);
                    pickList.IsAutoInsert = autoinsert;
                }
                if (pickListProperties["editlist"] != null)
                {
                    bool editable = true;
                    string editlist = pickListProperties["editlist"].ToString();
                    // The same rule applies as for addtolist: unparsable text makes the list
                    // non-editable.
                    bool.TryParse(editlist, out editable);
                    pickList.IsEditable = editable;
                }

                if (pickList != null)
                {
                    // Adding items and saving are caught separately, so the list is still saved
                    // when item adding fails, and the success line at the end is still written.
                    try
                    {
                        this.AddPickListItems(pickListDescriptor.GetPickListItems(), pickList);
                    }
                    catch (Exception ex)
                    {
                        if (VerticalTraceListener.TraceSwitch.TraceError)
                        {
                            Trace.WriteLine("Error adding items to Picklist " + newPickListName + ": " + ex.Message);
                        }
                    }
                    try
                    {
                        this.AddPickListToDB(pickList);
                    }
                    catch (Exception ex)
                    {
                        if (VerticalTraceListener.TraceSwitch.TraceError)
                        {
                            Trace.WriteLine("Error adding Picklist " + newPickListName + " to the database: " + ex.Message);
                        }
                    }
                }
			}
			catch(Exception e)
			{
				string msg = "Error creating Picklist";
				// The name is appended only if it was read before the failure.
				if(newPickListName != string.Empty)
				{
					msg += ": " + newPickListName;
				}
				msg += " : " + e.Message;
				Trace.WriteLine(msg);
				// Returning here skips the success trace.
				return;
			}

			Trace.WriteLine("Added Picklist: " + newPickListName, Act.Shared.Diagnostics.TraceCategory.Information.ToString());
		}

		private Act.Framework.PickLists.PickList CreateEditPickList(string PickListName, PickListType PickListType, string Description)
		{
			// A null description becomes an empty string before creation.
			string _description = string.Empty;
			if(Description != null)
			{
				_description = Description;
			}
            // The lookup is by name only; an existing list keeps its own type and description,
            // because those values are used only when a new list is created.
            Act.Framework.PickLists.PickList pickList = this.ContentManager.ActFramework.PickLists.GetPickList(PickListName);
            if (pickList == null)
            {
                pickList = this.ContentManager.ActFramework.PickLists.CreatePickList(PickListType, PickListName, _description);
            }
            return pickList;
		}

		private void AddPickListItems(PickListItem[] items, PickList pickList)
		{
			// Each item is tried on its own, so one failure is traced and the loop continues;
			// items the collection already reports as contained are skipped.
			foreach(PickListItem item in items)
			{
				try
				{
                    if (!pickList.Items.Contains(item))
                    {
                        pickList.Items.Add(item);
                    }
				}
				catch(Exception e)
				{
					if(VerticalTraceListener.TraceSwitch.TraceError)
					{
						Trace.WriteLine("Error items, " + item.Value + " to Picklist "+ pickList.Name + ": " + e.Message);
					}
				}
			}
		}

		private void AddPickListToDB(PickList pickList)
		{
            // Both newly created and existing lists are saved through UpdatePickList.
            this.ContentManager.ActFramework.PickLists.UpdatePickList(pickList);
		}
	}
}
