// Stand-in for the CRM's SDK (Act.Framework.Lookups and MetaData): criteria lookups over the contacts of the
// in-memory CRM (see Framework.cs), evaluated with brackets, And before Or, case-insensitively.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Act.Framework.Contacts;
using Act.Framework.MetaData;
using Act.Framework.MutableEntities;

namespace Act.Framework.MetaData
{
	public enum DomainEnum { String }

	public class DataType
	{
		public DomainEnum DomainEnum { get; internal set; }
	}

	public class Column
	{
		public string Name { get; internal set; }
		public DataType DataType { get; } = new DataType();
	}
}

namespace Act.Framework.Lookups
{
	public enum LogicalOperator { And, Or, End }
	public enum OperatorEnum { EqualTo, Contains, ContainsData }
	public enum ValueEnum { ContainsData }

	public interface IFilterCriteria { }

	public class StaticTextFilterCriteria : IFilterCriteria
	{
		readonly string text;
		public StaticTextFilterCriteria(string text) { this.text = text; }
		public override string ToString() => this.text;
	}

	/// <summary>A contact column; ANY_ADDRESS stands for every e-mail field.</summary>
	public class CriteriaColumn
	{
		internal CriteriaColumn(string column) { this.Column = new Column { Name = column.ToUpperInvariant() }; }
		public Column Column { get; }

		internal IEnumerable<string> Values(Contact contact) => this.Column.Name == "ANY_ADDRESS"
			? contact.Element.Attributes().Where(a => a.Name.LocalName.Contains("EMAIL")).Select(a => a.Value)
			: new[] { contact.Get(this.Column.Name) };
	}

	public class Criteria
	{
		public Criteria(LogicalOperator logicalOperator, int openParens, int closeParens, CriteriaColumn column, OperatorEnum op, object value)
		{
			this.LogicalOperator = logicalOperator;
			this.OpenParens = openParens;
			this.CloseParens = closeParens;
			this.Column = column;
			this.Operator = op;
			this.Value = value;
		}

		public LogicalOperator LogicalOperator { get; set; }
		public int OpenParens { get; }
		public int CloseParens { get; }
		public CriteriaColumn Column { get; }
		public OperatorEnum Operator { get; }
		public object Value { get; }

		public void Validate()
		{
			if (this.Column == null)
				throw new ArgumentException("The criteria has no column.");
			if ((this.Operator == OperatorEnum.ContainsData) != (this.Value is ValueEnum))
				throw new ArgumentException("The criteria's value does not fit its operator.");
		}

		internal bool Matches(Contact contact)
		{
			string value = this.Value as string;
			return this.Column.Values(contact).Any(v =>
				this.Operator == OperatorEnum.ContainsData ? !string.IsNullOrEmpty(v)
				: this.Operator == OperatorEnum.Contains ? value != null && (v ?? "").IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0
				: string.Equals(v ?? "", value ?? "", StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>Whether the contact passes the criteria joined by their operators up to the one marked End.</summary>
		internal static bool Evaluate(Criteria[] criteria, Contact contact)
		{
			List<object> tokens = new List<object>();
			foreach (Criteria c in criteria)
			{
				tokens.AddRange(Enumerable.Repeat<object>('(', c.OpenParens));
				tokens.Add(c.Matches(contact));
				tokens.AddRange(Enumerable.Repeat<object>(')', c.CloseParens));
				if (c.LogicalOperator == LogicalOperator.End)
					break;
				tokens.Add(c.LogicalOperator);
			}
			int pos = 0;
			return Or(tokens, ref pos);
		}

		static bool Or(List<object> tokens, ref int pos)
		{
			bool result = And(tokens, ref pos);
			while (pos < tokens.Count && LogicalOperator.Or.Equals(tokens[pos]))
			{
				pos++;
				result |= And(tokens, ref pos);
			}
			return result;
		}

		static bool And(List<object> tokens, ref int pos)
		{
			bool result = Operand(tokens, ref pos);
			while (pos < tokens.Count && LogicalOperator.And.Equals(tokens[pos]))
			{
				pos++;
				result &= Operand(tokens, ref pos);
			}
			return result;
		}

		static bool Operand(List<object> tokens, ref int pos)
		{
			if (pos >= tokens.Count)
				return false;
			if ('('.Equals(tokens[pos]))
			{
				pos++;
				bool result = Or(tokens, ref pos);
				if (pos < tokens.Count && ')'.Equals(tokens[pos]))
					pos++;
				return result;
			}
			bool value = (bool)tokens[pos++];
			return value;
		}
	}

	public class SortCriteria
	{
		readonly MutableEntityFieldDescriptor field;
		readonly ListSortDirection direction;

		public SortCriteria(MutableEntityFieldDescriptor field, ListSortDirection direction)
		{
			this.field = field;
			this.direction = direction;
		}

		internal static ContactList Sort(IEnumerable<Contact> contacts, SortCriteria[] sortCriteria)
		{
			IOrderedEnumerable<Contact> sorted = null;
			foreach (SortCriteria sort in sortCriteria ?? new SortCriteria[0])
			{
				Func<Contact, string> key = c => (string)sort.field.GetValue(c) ?? "";
				bool descending = sort.direction == ListSortDirection.Descending;
				sorted = sorted == null
					? (descending ? contacts.OrderByDescending(key, StringComparer.OrdinalIgnoreCase) : contacts.OrderBy(key, StringComparer.OrdinalIgnoreCase))
					: (descending ? sorted.ThenByDescending(key, StringComparer.OrdinalIgnoreCase) : sorted.ThenBy(key, StringComparer.OrdinalIgnoreCase));
			}
			return new ContactList(sorted ?? contacts);
		}
	}

	public class ContactLookup
	{
		internal readonly List<Contact> Contacts;
		internal ContactLookup(IEnumerable<Contact> contacts) { this.Contacts = contacts.ToList(); }
		public ContactList GetContacts(SortCriteria[] sortCriteria) => SortCriteria.Sort(this.Contacts, sortCriteria);
	}

	public class LookupManager
	{
		readonly ActFramework framework;
		internal LookupManager(ActFramework framework) { this.framework = framework; }

		public CriteriaColumn GetCriteriaColumn(string fullColumnName, bool includeHidden)
		{
			int dot = fullColumnName.IndexOf('.');
			return dot < 0 ? null : this.GetCriteriaColumn(fullColumnName.Substring(0, dot), fullColumnName.Substring(dot + 1), includeHidden);
		}

		/// <summary>A column of the contact table; null for another table.</summary>
		public CriteriaColumn GetCriteriaColumn(string tableName, string columnName, bool includeHidden) =>
			string.Equals(tableName, "TBL_CONTACT", StringComparison.OrdinalIgnoreCase) ? new CriteriaColumn(columnName) : null;

		static Criteria[] Single(string value, OperatorEnum op, ContactFieldDescriptor field) =>
			new[] { new Criteria(LogicalOperator.End, 0, 0, new CriteriaColumn(field.ColumnName), op, value) };

		public ContactLookup LookupContactsReplace(Criteria[] criteria, bool includePrivate, bool includeUsers) =>
			new ContactLookup(this.framework.Contacts.All().Where(c => Criteria.Evaluate(criteria, c)));

		public ContactLookup LookupContactsReplace(string value, OperatorEnum op, ContactFieldDescriptor field, bool includePrivate, bool includeUsers) =>
			this.LookupContactsReplace(Single(value, op, field), includePrivate, includeUsers);

		public ContactLookup LookupContactsNarrow(Criteria[] criteria, ContactLookup lookup) =>
			new ContactLookup(lookup.Contacts.Where(c => Criteria.Evaluate(criteria, c)));

		public ContactLookup LookupContactsNarrow(string value, OperatorEnum op, ContactFieldDescriptor field, ContactLookup lookup) =>
			this.LookupContactsNarrow(Single(value, op, field), lookup);
	}
}
