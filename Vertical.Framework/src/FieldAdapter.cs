/*
 * Adds custom fields to the database schema from field descriptors. BeforeProcessing suspends
 * descriptor notifications and records the existing table names, and tableList is then used by
 * CreateFieldDescriptor. EndProcessing resumes notifications and refreshes the field and template
 * schemas, so the calls must run in the order Before, Create and End. Address and phone data types
 * become templates saved through Templates. Other types either create a new database field with
 * its column name, flags, mask, default, size, precision and bound picklist, or, for an existing
 * field asked to become a Note, change its type. Each field's errors are traced in CreateContent
 * and not rethrown.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Diagnostics;
using Trace = System.Diagnostics.Trace;
using System.Text.RegularExpressions;
using Act.Framework.Database;
using Act.Framework;
using Act.Framework.Exceptions;
using Act.Framework.PickLists;
using Act.Shared.Diagnostics;
using Vertical.Framework;

namespace Vertical.Framework
{
	internal abstract class FieldAdapter : BaseAdapter
	{
		private const int USER_NAME_MAX_LENGTH = 32;
		/// <summary>
		/// Filled in BeforeProcessing and null until then; CreateFieldDescriptor reads it to
		/// resolve table names.
		/// </summary>
		private StringCollection tableList;

		/// <summary>
		/// These keys make up the hashtable read by CreateContent and CreateFieldDescriptor; mask,
		/// default value, size and precision are read separately in CreateDBField.
		/// </summary>
		protected virtual string[] XmlPropertyKeys
		{
			get
			{
				return new string[]{"name",
									"recordtype",
									"fielddatatype",
									"tablename",
									"isreadonly",
									"allowempty",
									"istracked",
									"isprimary",
									"displayname"};
			}
		}

		public override void BeforeProcessing()
		{
			base.BeforeProcessing ();

			// Suspended for the whole batch; EndProcessing resumes it, so the two calls must stay
			// paired.
			DescriptorBaseManager.SuspendNotification();

			this.tableList = new StringCollection();

			foreach(DictionaryEntry tableByNameItem in ContentManager.ActFramework.SchemaMetaData.TableByName)
			{
				this.tableList.Add(tableByNameItem.Key.ToString());
			}
		}

		public override void EndProcessing()
		{
			base.EndProcessing();

			DescriptorBaseManager.ResumeNotification();

			// The refresh runs once, after every field and template in the batch has been saved.
			ContentManager.ActFramework.Fields.RefreshSchema();
			ContentManager.ActFramework.Templates.RefreshSchema();
		}

		public override void CreateContent(BaseContentDescriptor typeDescriptor)
		{
			string Datatype = string.Empty;
			string fieldName = string.Empty;
			string recordtype = string.Empty;

			try
			{
				Hashtable attribCol = typeDescriptor.CreatePropertyCollection(XmlPropertyKeys);

				// A missing fielddatatype leaves Datatype null, and ToLower then throws; the catch
				// below reports it as "Error Adding Field".
				Datatype = (string) attribCol["fielddatatype"];
				fieldName = (string) attribCol["name"];
				recordtype = (string) attribCol["recordtype"];

				// Lowercasing makes the match case-insensitive, so "Address" and "ADDRESS" both
				// take the template path.
				if (Datatype.ToLower().Equals("address"))
				{
					// Enum.Parse is case-sensitive here, so recordtype must match a RecordType
					// name exactly.
					TemplateBase address = CreateAddressTemplate(fieldName, (RecordType) Enum.Parse(typeof(RecordType), recordtype));
					CreateTemplateField(address);
				}
				else if(Datatype.ToLower().Equals("phone"))
				{
					TemplateBase phone = CreatePhoneTemplate(fieldName, (RecordType) Enum.Parse(typeof(RecordType),recordtype));
					CreateTemplateField(phone);
				}
				else
				{
					CreateFieldDescriptor(typeDescriptor as FieldDescriptor, attribCol);
				}

				// Reached only when no exception was thrown.
				Trace.WriteLine("Added Field: " + fieldName, TraceCategory.Init.ToString());

			}
			catch(System.Exception ex)
			{
				string message = "Error Adding Field";
				// fieldName is still empty if the failure came before the name was read, and then
				// the name is left out of the message.
				if(fieldName != string.Empty)
					message += ": " + fieldName;
				
				message += " : " + ex.Message;
				Trace.WriteLine(message);
			}
		}

		private void CreateFieldDescriptor(FieldDescriptor fieldDescriptor, Hashtable values)
		{
			string tablename = string.Empty;
			string displayName = string.Empty;
			string fieldname = string.Empty;

			// All four properties are required; otherwise nothing is created and only a trace line
			// is written.
			if (fieldDescriptor.AllPropertiesHaveValues("name", "recordtype", "fielddatatype", "tablename"))
			{
				string recordType = (string) values["recordtype"];
				// Parsing ignores case, so "character" gives FieldDataType.Character, while the
				// RecordType parse below is case-sensitive.
				FieldDataType dataType = (FieldDataType) Enum.Parse(typeof (FieldDataType), (string) values["fielddatatype"], true);
				tablename = (string) values["tablename"];
				fieldname = (string) values["name"];

				// QFC: Pick up change for old custom fields that had custom table names.
				if (!tableList.Contains(tablename) && tableList.Contains("CUST_" + tablename))
					tablename = "CUST_" + tablename;
				
				// The display name falls back to the field name.
				if (values["displayname"] != null)
				{
					displayName = values["displayname"].ToString();
				}
				else
				{
					displayName = fieldname;
				}

				RecordType enumRecordType = (RecordType) Enum.Parse(typeof (RecordType), recordType);
				Act.Framework.Database.FieldDescriptor field = ContentManager.ActFramework.Fields.GetField(enumRecordType, FieldDescriptorAccess.None, fieldname);

				// A new field is created only when none with this name exists for the record type.
				if(field==null)
				{
					field = CreateDBField(fieldDescriptor, fieldname, displayName, tablename, recordType, dataType, 
						values["isreadonly"], values["allowempty"], values["istracked"], values["isprimary"]);
				}
				else
				{
					// For an existing field, only a request for Note changes anything. Character,
					// LongString, TinyInteger and MemoCharacter fields are converted, fields of
					// other types are saved as modified with their type unchanged, and any other
					// requested type leaves the field alone.
					string parsedDataType = (string) values["fielddatatype"];
					FieldDataType newDataType = (FieldDataType) Enum.Parse(typeof(FieldDataType), parsedDataType, true);
					if(newDataType == FieldDataType.Note)
					{
						if(field.FieldDataType == FieldDataType.Character
							|| field.FieldDataType == FieldDataType.LongString
							|| field.FieldDataType == FieldDataType.TinyInteger
							|| field.FieldDataType == FieldDataType.MemoCharacter)
						{
							field.SetFieldType(newDataType);
						}
						field.SetEntityState(EntityState.Modified);
						ContentManager.ActFramework.Fields.Save(field);
					}
				}
			}
			else
			{
				if(VerticalTraceListener.TraceSwitch.TraceError)
					Trace.WriteLine("Field was not added to a table");
			}
		}

		/// <summary>
		/// Every data type except Note, Relationship and URI takes a mask.
		/// </summary>
		private bool SupportsMaskAttribute(FieldDataType fieldDataType)
		{
			return !(fieldDataType == FieldDataType.Note || 
				fieldDataType == FieldDataType.Relationship || 
				fieldDataType == FieldDataType.URI);
		}

		private void SetDecimalPrecision(Act.Framework.Database.FieldDescriptor fd, object lftPrecision, object rtPrecision)
		{
			// These defaults stay for any value that is not a string: "10" and "2" give precision
			// 10,2, while a non-string left value keeps 13. Text that is not a number makes
			// int.Parse throw.
			int leftPrecision = 13;
			int rightPrecision = 5;

			if (lftPrecision is string)
				leftPrecision = int.Parse(lftPrecision as string);

			if (rtPrecision is string)
				rightPrecision = int.Parse(rtPrecision as string);

			DecimalPrecisionAttribute precision = new DecimalPrecisionAttribute(leftPrecision, rightPrecision);
			fd.Attributes[FieldProperty.Precision] = precision;
		}

		private void SetFieldSize(Act.Framework.Database.FieldDescriptor fd, object size)
		{
			// A missing size, a non-string size or "0" sets no length; Integer, Decimal and
			// Currency never get one.
			if (size != null && fd != null)
			{
				//It doesn't harm for the Length to exist for Int, Decimal, 
				//Currency fieldtype, but we will avoid this here just to be cleaner.
				if (fd.FieldDataType != FieldDataType.Integer &&
					fd.FieldDataType != FieldDataType.Decimal &&
					fd.FieldDataType != FieldDataType.Currency)
				{
					int length = 0;

					if (size is string)
						length = int.Parse((string) size);

					if (length != 0)
					{
						LengthAttribute sizeAttribute = new LengthAttribute(length);
						fd.Attributes[FieldProperty.Length] = sizeAttribute;
					}
				}
			}
		}

		private void AddMaskValue(Act.Framework.Database.FieldDescriptor fd, object maskValue)
		{
			// Only a non-empty string sets a mask.
			if (maskValue != null && maskValue is string && maskValue.ToString() != string.Empty)
			{
				MaskAttribute mask = new MaskAttribute(maskValue.ToString());
				fd.Attributes[FieldProperty.Mask] = mask;
			}
		}

		private void AddDefaultValue(Act.Framework.Database.FieldDescriptor fd, object defaultValue)
		{
			string value = string.Empty;

			// A default that is not a string is traced and skipped.
			if (defaultValue is string)
				value = defaultValue as string;
			else
			{
				if(VerticalTraceListener.TraceSwitch.TraceError)
					Trace.WriteLine("The default value is not of type string for fieldDescriptor: " + fd.Name);
				return;
			}

			DefaultValueAttribute defaultAttrib = null;

			// Only Boolean, Integer, Decimal, DateTime and Character get a default; for other
			// types the value is ignored. Text that does not parse throws, and the exception goes
			// up to CreateContent.
			if (fd.FieldDataType == FieldDataType.Boolean)
				defaultAttrib = new DefaultValueAttribute(bool.Parse(value));

			else if (fd.FieldDataType == FieldDataType.Integer)
				defaultAttrib = new DefaultValueAttribute(int.Parse(value));

			else if (fd.FieldDataType == FieldDataType.Decimal)
				defaultAttrib = new DefaultValueAttribute(decimal.Parse(value));

			else if (fd.FieldDataType == FieldDataType.DateTime)
				defaultAttrib = new DefaultValueAttribute(DateTime.Parse(value));

			else if (fd.FieldDataType == FieldDataType.Character)
				defaultAttrib = new DefaultValueAttribute(value);

			if (defaultAttrib != null)
				fd.Attributes[FieldProperty.DefaultValue] = defaultAttrib;
		}

		private bool IsCustomEntity(string recordType)
		{
			string[] recordTypeNames = Enum.GetNames(typeof (RecordType));
			foreach (string recordTypeName in recordTypeNames)
			{
				if (recordTypeName == recordType)
					return false;
			}
			return true;
		}
		/// <summary>
		/// If building the descriptor fails, the error is traced and rethrown to the caller, so
		/// the field is not saved.
		/// </summary>
		private Act.Framework.Database.FieldDescriptor CreateDBField(FieldDescriptor fieldDescriptor, string strFieldName, string strDisplayName, string strTableName, string recordtype, FieldDataType dataType, object isReadOnly, object allowEmpty, object isTracked, object isPrimary)
		{
			Act.Framework.Database.FieldDescriptor fd = null;
			try
			{
				RecordType enumrecordtype= (RecordType)Enum.Parse(typeof(RecordType),recordtype);
				//Create the Field
				fd = new Act.Framework.Database.FieldDescriptor(strFieldName, enumrecordtype, dataType);

				//Prefix the column name of fields placed in custom tables
				if(strTableName.StartsWith("CUST_") && !strFieldName.StartsWith("CUST_") && !strFieldName.StartsWith("Vertical"))
				{
					 // The FieldDescriptor already holds the unprefixed name, so the prefix
					 // affects only the column name. With table "CUST_Orders" and field "Rating",
					 // the column becomes "Vertical_Rating"; names that start with "CUST_" or
					 // "Vertical" are kept as they are.
					 strFieldName = "Vertical_" + strFieldName;
					}

				// "Vertical_Due Date!" becomes "Vertical_DueDate"; the underscore counts as a word
				// character and survives.
				strFieldName = ScrubFieldName(strFieldName);

				fd.SetColumnName(strFieldName);
				fd.SetTableName(strTableName);
				// Name holds the display name, while the column name comes from the field name.
				fd.Name = strDisplayName;

				// Each flag is set only when given as a string, and bool.Parse throws on text
				// other than true or false, which the catch below rethrows.
				if (isPrimary != null && isPrimary is string)
					fd.IsPrimary	= bool.Parse((string)isPrimary);

				if (isReadOnly != null && isReadOnly is string)
					fd.IsReadOnly	= bool.Parse((string)isReadOnly);

				if (allowEmpty != null && allowEmpty is string)
					fd.AllowEmpty	= bool.Parse((string)allowEmpty );

				if (isTracked != null && isTracked is string)
					fd.IsTracked	= bool.Parse((string)isTracked);
			}
			catch (Exception ex)
			{
				if(VerticalTraceListener.TraceSwitch.TraceError)
					Trace.WriteLine("error creating Act.FieldDescriptor: " + ex);
				// Failures in this first block are rethrown, while failures in the attribute steps
				// below propagate without a trace here; either way the field is not saved.
				throw;
			}

			//Determine if the data-type supports "Mask" attribute
			if (SupportsMaskAttribute(dataType))
			{
				//Retrieve the mask value
				object mask = fieldDescriptor.RetrieveProperty("mask");

				//Determine if mask is defined
				if (mask != null)
					AddMaskValue(fd, mask);
			}

			//Retrieve the default value
			object defaultValue = fieldDescriptor.RetrieveProperty("defaultvalue");

			//Determine if default value is defined
			if (defaultValue != null)
				AddDefaultValue(fd, defaultValue);

			//Retrieve the size of value
			object size = fieldDescriptor.RetrieveProperty("size");

			//Determine if size is defined
			if (size != null)
				SetFieldSize(fd, size);

			// Precision is set only for Decimal fields, and only when both sides are present.
			if (dataType.Equals (FieldDataType.Decimal))
			{
				//Retrieve the Decimal Precision
				object lftPrecision = fieldDescriptor.RetrieveProperty("lftprecision");
				object rtPrecision = fieldDescriptor.RetrieveProperty("rtprecision");

				//Determine if decimal precision is defined
				if (lftPrecision != null && rtPrecision != null)
					SetDecimalPrecision(fd, lftPrecision, rtPrecision);
			}

			//Determine if BoundPickList object is defined
			BoundPickListType boundList = fieldDescriptor.GetBoundPickList();
			if (boundList != null)
				BindToPickList(fd, boundList);

			fd.NeedsResize = false;
			// Saved under the column name set above, which may differ from the display name.
			ContentManager.ActFramework.Fields.Save(fd, fd.ColumnName);

			return fd;
		}

		/// <summary>
		/// Scrub the field name of all special characters.
		/// </summary>
		/// <remarks>
		/// Make this a virtual method so that field adapters can partially scrub field names,
		/// leaving ones to be used as column field names the way the verticals need them without
		/// affecting the actual field name as can occur in a code generation vertical.
		/// </remarks>
		/// <param name="displayName"></param>
		/// <returns></returns>
		protected virtual string ScrubFieldName(string displayName)
		{
			// Strips whitespace and every non-word character, keeping letters, digits and
			// underscores.
			return Regex.Replace(displayName, @"[\s\W]", string.Empty);
		}

		private void BindToPickList(Act.Framework.Database.FieldDescriptor field, BoundPickListType boundPickList)
		{
			try
			{
				// A picklist that is not found, or one whose type the field cannot bind to, leaves
				// the field unbound without an error; exceptions are wrapped in an
				// ApplicationException.
				PickList pickList = ContentManager.ActFramework.PickLists.GetPickList(boundPickList.Name);
				if (pickList != null && field.CanBindTo(pickList.Type))
					field.Attributes[FieldProperty.BoundPickList] = new PickListAttribute(pickList,boundPickList.LimitToList,boundPickList.MultiSelect,boundPickList.TypeAhead,boundPickList.ShowDescription);
			}
			catch (Exception ex)
			{
				if(VerticalTraceListener.TraceSwitch.TraceError)
					Trace.WriteLine("Failed to bind picklist to field. FieldAdapter.BindToPickList() exception: " + ex);
				throw new ApplicationException("Failed to bind picklist to field. FieldAdapter.BindToPickList() exception: ", ex);
			}
		}

		private void CreateTemplateField(TemplateBase template)
		{
			try
			{
				// A null template from a failed create throws here; it is traced and rethrown, so the
				// field is not reported as added.
				ContentManager.ActFramework.Templates.Save(template);
			}
			catch(System.Exception ex)
			{
				if(VerticalTraceListener.TraceSwitch.TraceError)
					Trace.WriteLine ("CreateTemplateField error: " + ex);
				throw;
			}
		}

		/// <summary>
		/// This method used to create a AddressTemplate Field
		/// </summary>
		/// <param name="strFieldName"></param>
		/// <param name="recordType"></param>
		/// <returns></returns>
		private TemplateBase CreateAddressTemplate(string strFieldName, RecordType recordType)
		{
			// On failure the error is traced and null is returned, which CreateTemplateField then
			// receives.
			AddressTemplate addTemplate = null;
			try
			{
				//Create the address template
				addTemplate = new AddressTemplate(strFieldName, recordType);

			}
			catch(System.Exception exp)
			{
				if(VerticalTraceListener.TraceSwitch.TraceError)
					Trace.WriteLine ("CreateAddressTemplate: " + strFieldName + " error: " + exp);
			}

			return addTemplate;
		}

		private TemplateBase CreatePhoneTemplate(string strFieldName, RecordType recordType)
		{
			// Like CreateAddressTemplate, returns null after tracing when construction fails.
			PhoneTemplate phoneTemplate = null;
			try
			{
				//Create the phone template
				phoneTemplate = new PhoneTemplate(strFieldName, recordType);
			}
			catch(System.Exception exp)
			{
				if(VerticalTraceListener.TraceSwitch.TraceError)
					Trace.WriteLine ("CreatePhoneTemplate: " + strFieldName + " error: " + exp);
			}

			return phoneTemplate;
		}
	}
}
