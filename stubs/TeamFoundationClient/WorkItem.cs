// Stand-in for the work-item tracking client library: work items and their fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Microsoft.TeamFoundation.WorkItemTracking.Client
{
	/// <summary>A work item on the server: its revisions, each the field values (by reference name) it was saved with.</summary>
	internal class WorkItemRecord
	{
		public int Id;
		public WorkItemType Type;
		public readonly List<Dictionary<string, object>> Revisions = new List<Dictionary<string, object>>();
	}

	/// <summary>
	/// A work item read from the store (at its latest or an older revision) or new. Edits stay in this object
	/// until <see cref="Save"/>; a saved item must be opened first, and an older revision can't be edited.
	/// </summary>
	public class WorkItem
	{
		private readonly Dictionary<string, object> _values;
		private WorkItemRecord _record;
		private bool _open;

		public WorkItem(WorkItemType type)
		{
			Type = type;
			_values = new Dictionary<string, object>
			{
				["System.WorkItemType"] = type.Name,
				["System.TeamProject"] = type.Project.Name,
				["System.AreaPath"] = type.Project.Name,
				["System.IterationPath"] = type.Project.Name,
				["System.State"] = "New",
			};
		}

		internal WorkItem(WorkItemRecord record, int revision)
		{
			_record = record;
			Type = record.Type;
			Revision = revision;
			_values = new Dictionary<string, object>(record.Revisions[revision - 1]);
		}

		public WorkItemType Type { get; }

		public int Id => _record?.Id ?? 0;

		public int Revision { get; private set; }

		public string Title
		{
			get { return (string)Fields["System.Title"].Value; }
			set { Fields["System.Title"].Value = value; }
		}

		public string State => (string)Fields["System.State"].Value;

		public FieldCollection Fields => new FieldCollection(this);

		private bool IsLatest => _record == null || Revision == _record.Revisions.Count;

		internal object GetValue(string referenceName) => _values.TryGetValue(referenceName, out var value) ? value : null;

		internal void SetValue(string referenceName, object value) => _values[referenceName] = value;

		public void Open()
		{
			if (!IsLatest)
				throw new InvalidOperationException("Revision " + Revision + " of work item " + Id + " is not its latest and can't be edited.");
			_open = true;
		}

		/// <summary>The fields whose values can't be saved: required and empty, or not of the field's type.</summary>
		public ArrayList Validate() => new ArrayList(Fields.Cast<Field>().Where(f => !f.IsValid).ToList());

		public void Save()
		{
			if (!Type.Project.HasWorkItemWriteRights)
				throw new UnauthorizedAccessException("You do not have write permissions for project " + Type.Project.Name + ".");
			if (_record != null && !(_open && IsLatest))
				throw new InvalidOperationException("Work item " + Id + " is not open for editing.");
			if (Validate().Count > 0)
				throw new InvalidOperationException("TF237124: Work Item is not ready to save: " + string.Join(", ", Validate().Cast<Field>().Select(f => f.Name)));

			var data = Type.Project.Data;
			lock (data)
			{
				var now = DateTime.Now;
				if (_record == null)
				{
					_record = new WorkItemRecord { Id = data.Items.Count + 1, Type = Type };
					data.Items.Add(_record);
					_values["System.CreatedDate"] = now;
				}
				_values["System.Id"] = _record.Id;
				_values["System.ChangedDate"] = now;
				foreach (var field in Fields.Cast<Field>())
					_values[field.ReferenceName] = field.FieldDefinition.Convert(field.Value);
				_record.Revisions.Add(new Dictionary<string, object>(_values));
				Revision = _record.Revisions.Count;
			}
		}

		public WorkItem Copy() => Copy(Type);

		/// <summary>A new item of <paramref name="type"/> with this one's values of the fields both types have.</summary>
		public WorkItem Copy(WorkItemType type)
		{
			var copy = new WorkItem(type);
			foreach (var field in copy.Fields.Cast<Field>().Where(f => !f.FieldDefinition.IsReadOnly && f.FieldDefinition.FieldType != FieldType.History))
				if (_values.ContainsKey(field.ReferenceName))
					field.Value = _values[field.ReferenceName];
			return copy;
		}
	}

	public class FieldCollection : IEnumerable
	{
		private readonly WorkItem _item;

		internal FieldCollection(WorkItem item)
		{
			_item = item;
		}

		/// <summary>The field of that name or reference name.</summary>
		public Field this[string name]
		{
			get
			{
				var definition = _item.Type.FieldDefinitions.FirstOrDefault(d => string.Equals(d.Name, name, StringComparison.OrdinalIgnoreCase) || string.Equals(d.ReferenceName, name, StringComparison.OrdinalIgnoreCase));
				if (definition == null)
					throw new FieldDefinitionNotExistException("TF26027: A field definition " + name + " in the work item type definition file does not exist.");
				return new Field(_item, definition);
			}
		}

		public IEnumerator GetEnumerator() => _item.Type.FieldDefinitions.Select(d => new Field(_item, d)).GetEnumerator();
	}

	public class Field
	{
		private readonly WorkItem _item;

		internal Field(WorkItem item, FieldDefinition definition)
		{
			_item = item;
			FieldDefinition = definition;
		}

		public FieldDefinition FieldDefinition { get; }

		public string Name => FieldDefinition.Name;

		public string ReferenceName => FieldDefinition.ReferenceName;

		public object Value
		{
			get { return _item.GetValue(ReferenceName); }
			set
			{
				if (FieldDefinition.IsReadOnly)
					throw new InvalidOperationException("The field " + Name + " is read-only.");
				_item.SetValue(ReferenceName, value);
			}
		}

		internal bool IsValid
		{
			get
			{
				try
				{
					return FieldDefinition.Convert(Value) != null || !FieldDefinition.IsRequired;
				}
				catch (Exception e) when (e is FormatException || e is OverflowException || e is InvalidCastException)
				{
					return false;
				}
			}
		}
	}

	public class FieldDefinition
	{
		internal FieldDefinition(string referenceName, string name, FieldType type, bool required, bool readOnly = false)
		{
			ReferenceName = referenceName;
			Name = name ?? referenceName;
			FieldType = type;
			IsRequired = required;
			IsReadOnly = readOnly;
		}

		public string Name { get; }

		public string ReferenceName { get; }

		public FieldType FieldType { get; }

		public bool IsRequired { get; }

		public bool IsReadOnly { get; }

		/// <summary>The value as this field stores it (null for empty); a FormatException when it doesn't fit.</summary>
		internal object Convert(object value)
		{
			if (value == null || value as string == "")
				return null;
			switch (FieldType)
			{
				case FieldType.Integer:
					return System.Convert.ToInt32(value, CultureInfo.InvariantCulture);
				case FieldType.Double:
					return System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
				case FieldType.DateTime:
					return System.Convert.ToDateTime(value, CultureInfo.InvariantCulture);
				default:
					return System.Convert.ToString(value, CultureInfo.InvariantCulture);
			}
		}
	}

	public enum FieldType
	{
		String,
		Integer,
		DateTime,
		PlainText,
		Html,
		TreePath,
		History,
		Double
	}

	public class FieldDefinitionNotExistException : Exception
	{
		public FieldDefinitionNotExistException(string message) : base(message)
		{
		}
	}
}
