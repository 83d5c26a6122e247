/*
 * Creates one opportunity process from a descriptor by reading name, description and status and
 * parsing status into ProcessStatus. It takes the stages from the OpportunityProcessDescriptor and
 * passes everything to the StageManager. Any failure is traced, with the process name when known,
 * and swallowed.
 */
using System;
using System.Collections;

using Act.Framework.Opportunities;
namespace Vertical.Framework
{
	/// <summary>
	/// Summary description for OpportunityProcessAdapter.
	/// </summary>
	internal abstract class OpportunityProcessAdapter : BaseAdapter
	{
		protected OpportunityProcessAdapter()
		{
		}

		public override void CreateContent(BaseContentDescriptor typeDescriptor)
		{
			string processName = string.Empty;
			try
			{
				Hashtable processProperties = typeDescriptor.CreatePropertyCollection(XmlPropertyKeys);
				processName = processProperties["name"] as string;
				string description = processProperties["description"] as string;
				// Enum.Parse here is case-sensitive and throws on a missing or unknown status,
				// which the catch turns into a trace.
				ProcessStatus status = (ProcessStatus) Enum.Parse(typeof(ProcessStatus), processProperties["status"] as string);

				// A descriptor of another type makes this null, and the next line throws into the
				// catch.
				OpportunityProcessDescriptor processDescriptor = typeDescriptor as OpportunityProcessDescriptor;
				StageInfo[] stages = processDescriptor.GetStages();
				ContentManager.ActFramework.StageManager.CreateProcess(processName, description, status, stages);
			}
			catch (Exception ex)
			{
				string message = "Error creating Opportunity Process";
				if (processName != string.Empty)
				{
					message += ": " + processName;
				}
				message += " : " + ex.Message;
				System.Diagnostics.Trace.WriteLine( message );
				return;
			}
			System.Diagnostics.Trace.WriteLine("Added Opportunity Process: " + processName, Act.Shared.Diagnostics.TraceCategory.Configuration.ToString());
		}

		protected virtual string[] XmlPropertyKeys
		{
			get
			{
				return new string[3] { "name", "description", "status" };
			}
		}
	}
}
