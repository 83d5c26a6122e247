/*
 * Creates custom tables from descriptors holding name and recordtype. BeforeProcessing suspends
 * descriptor notifications, and EndProcessing resumes them and refreshes the field schema, so
 * CreateContent calls between the two run with notifications suspended. CreateContent parses the
 * record type. CreateTable then reuses a table of that record type whose name matches ignoring
 * case, or saves a new one. Failures are traced, not thrown.
 */
using System;
using System.Collections;

using Act.Framework.Database;


namespace Vertical.Framework
{
	/// <summary>
	/// Summary description for TableAdapter.
	/// </summary>
	internal abstract class TableAdapter : BaseAdapter
	{
		public TableAdapter()
		{
		}

		protected virtual string[] XmlPropertyKeys
		{
			get
			{
				return new string[2]{"name","recordtype"};
			}
		}
		
		public override void BeforeProcessing()
		{
			Act.Framework.Database.DescriptorBaseManager.SuspendNotification();
			base.BeforeProcessing ();
		}
		
		public override void EndProcessing()
		{
			Act.Framework.Database.DescriptorBaseManager.ResumeNotification();
			// The schema is refreshed once here, after notifications resume.
			ContentManager.ActFramework.Fields.RefreshSchema();
			base.EndProcessing ();
		}

		public override void CreateContent(BaseContentDescriptor typeDescriptor)
		{
			Hashtable tableProperties = null;
			try
			{
				tableProperties = typeDescriptor.CreatePropertyCollection(XmlPropertyKeys);
				
				// Both values must be present; a missing attribute has no property and
				// RetrieveProperty yields null for it, so this takes the else branch and nothing
				// is created.
				if ( null != tableProperties["recordtype"] && null != tableProperties["name"] )
				{
					// The record type text is matched to the enum ignoring case; an unknown name
					// throws and is traced by the catch.
					Act.Framework.RecordType recType = ( Act.Framework.RecordType ) Enum.Parse( typeof(Act.Framework.RecordType), ( string ) tableProperties["recordtype" ], true );
					string tableName = ( string ) tableProperties[ "name" ];
					
					this.CreateTable(tableName, recType);
					
					System.Diagnostics.Trace.WriteLine("Added Table: " + tableName, Act.Shared.Diagnostics.TraceCategory.Configuration.ToString());
				}
				else
				{
					if (VerticalTraceListener.TraceSwitch.TraceError)
						System.Diagnostics.Trace.WriteLine( "Error Adding Table:" + ( string ) tableProperties[ "name" ] + "Name and/or record type was null; table was not created", Act.Shared.Diagnostics.TraceCategory.Configuration.ToString() );
					return;
				}
			}
			catch (Exception ex)
			{
				string message = "Error adding Table";
				// If CreatePropertyCollection itself threw, tableProperties is still null here.
				if (tableProperties != null && tableProperties[ "name" ] != null)
				{
					message += ": " + tableProperties[ "name" ].ToString();
				}
				message += " : " + ex.Message;
				System.Diagnostics.Trace.WriteLine( message );
				return;
			}
			System.Diagnostics.Trace.WriteLine("Added Table: " + tableProperties[ "name" ].ToString(), Act.Shared.Diagnostics.TraceCategory.Configuration.ToString());
		}

		private Act.Framework.Database.TableDescriptor CreateTable(string strTableName, Act.Framework.RecordType recordType)
		{
			// The prefix is stripped before the search, as the table is saved without it. For
			// example "CUST_Orders" is saved and found as "Orders".
			if (strTableName.StartsWith("CUST_"))
			{
				strTableName = strTableName.Replace("CUST_", string.Empty);
			}

			TableDescriptorCollection tableDescCol = ContentManager.ActFramework.Tables.GetTables(recordType);
			Act.Framework.Database.TableDescriptor existingTable = null;

			// Only tables of the same record type are searched, and the first name equal ignoring
			// case is reused, so "orders" finds an existing "Orders".
			foreach (Act.Framework.Database.TableDescriptor td in tableDescCol)
			{
				if (td.Name.ToLower().Equals(strTableName.ToLower()))
				{
					existingTable = td;
					if (VerticalTraceListener.TraceSwitch.TraceInfo)
						System.Diagnostics.Trace.WriteLine("TableAdapter.CreateTable(): " + td.Name + " already existed in DB");
					break;
				}
			}
			
			if (existingTable == null)
			{
				// Saved under the stripped name.
				existingTable = new Act.Framework.Database.TableDescriptor(strTableName, recordType);
				ContentManager.ActFramework.Tables.Save(existingTable, strTableName);
			}

			return existingTable;
		}
	}
}
