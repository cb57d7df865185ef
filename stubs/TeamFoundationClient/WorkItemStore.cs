// Stand-in for the work-item tracking client library: the store, projects, types and queries.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.TeamFoundation.Client;

namespace Microsoft.TeamFoundation.WorkItemTracking.Client
{
	public class WorkItemStore
	{
		private readonly ServerData _data;

		public WorkItemStore(TeamFoundationServer server)
		{
			_data = server.Data;
			Projects = new ProjectCollection(_data.Projects);
		}

		public ProjectCollection Projects { get; }

		/// <summary>Runs a WIQL query; @name in it stands for <paramref name="context"/>[name].</summary>
		public WorkItemCollection Query(string wiql, IDictionary context)
		{
			lock (_data)
				return new WorkItemCollection(Wiql.Run(wiql, context, _data.Items.Select(r => new WorkItem(r, r.Revisions.Count))));
		}

		/// <summary>Reads the items (at the revisions) the parameters name; the query's columns are not checked.</summary>
		public WorkItemCollection Query(BatchReadParameterCollection parameters, string wiql)
		{
			var items = new List<WorkItem>();
			lock (_data)
				foreach (var p in parameters)
				{
					var record = Find(p.Id);
					var revision = p.Revision == int.MaxValue ? record?.Revisions.Count : p.Revision;
					if (record != null && revision >= 1 && revision <= record.Revisions.Count)
						items.Add(new WorkItem(record, revision.Value));
				}
			return new WorkItemCollection(items);
		}

		public int QueryCount(string wiql, IDictionary context) => Query(wiql, context).Count;

		public WorkItem GetWorkItem(int id)
		{
			lock (_data)
			{
				var record = Find(id) ?? throw new ArgumentException("TF26198: The work item does not exist, or you do not have permission to access it.", nameof(id));
				return new WorkItem(record, record.Revisions.Count);
			}
		}

		/// <summary>The item as it was at <paramref name="asOf"/>, or null when it didn't exist yet.</summary>
		public WorkItem GetWorkItem(int id, DateTime asOf)
		{
			lock (_data)
			{
				var record = Find(id) ?? throw new ArgumentException("TF26198: The work item does not exist, or you do not have permission to access it.", nameof(id));
				var revision = record.Revisions.Count(r => (DateTime)r["System.ChangedDate"] <= asOf);
				return revision == 0 ? null : new WorkItem(record, revision);
			}
		}

		private WorkItemRecord Find(int id) => _data.Items.FirstOrDefault(r => r.Id == id);
	}

	public class ProjectCollection : IEnumerable<Project>
	{
		private readonly List<Project> _projects;

		internal ProjectCollection(List<Project> projects)
		{
			_projects = projects;
		}

		/// <summary>The project of that name, or null.</summary>
		public Project this[string name] => _projects.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));

		public IEnumerator<Project> GetEnumerator() => _projects.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public class Project
	{
		internal Project(ServerData data, string name, bool writable)
		{
			Data = data;
			Name = name;
			HasWorkItemWriteRights = writable;
		}

		internal ServerData Data { get; }

		public string Name { get; }

		public bool HasWorkItemWriteRights { get; }

		public WorkItemTypeCollection WorkItemTypes { get; } = new WorkItemTypeCollection();
	}

	public class WorkItemTypeCollection : IEnumerable<WorkItemType>
	{
		private readonly List<WorkItemType> _types = new List<WorkItemType>();

		internal void Add(WorkItemType type) => _types.Add(type);

		/// <summary>The type of that name, or null.</summary>
		public WorkItemType this[string name] => _types.FirstOrDefault(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase));

		public IEnumerator<WorkItemType> GetEnumerator() => _types.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public class WorkItemType
	{
		private static readonly FieldDefinition[] SystemFields =
		{
			new FieldDefinition("System.Id", "ID", FieldType.Integer, false, true),
			new FieldDefinition("System.Title", "Title", FieldType.String, true),
			new FieldDefinition("System.State", "State", FieldType.String, false),
			new FieldDefinition("System.WorkItemType", "Work Item Type", FieldType.String, false, true),
			new FieldDefinition("System.TeamProject", "Team Project", FieldType.String, false, true),
			new FieldDefinition("System.AreaPath", "Area Path", FieldType.TreePath, false),
			new FieldDefinition("System.IterationPath", "Iteration Path", FieldType.TreePath, false),
			new FieldDefinition("System.Description", "Description", FieldType.Html, false),
			new FieldDefinition("System.History", "History", FieldType.History, false),
			new FieldDefinition("System.CreatedDate", "Created Date", FieldType.DateTime, false, true),
			new FieldDefinition("System.ChangedDate", "Changed Date", FieldType.DateTime, false, true),
		};

		internal WorkItemType(Project project, string name, IEnumerable<FieldDefinition> fields)
		{
			Project = project;
			Name = name;
			FieldDefinitions = SystemFields.Concat(fields).ToList();
		}

		public Project Project { get; }

		public string Name { get; }

		internal List<FieldDefinition> FieldDefinitions { get; }
	}

	public class WorkItemCollection : IEnumerable
	{
		private readonly List<WorkItem> _items;

		internal WorkItemCollection(IEnumerable<WorkItem> items)
		{
			_items = items.ToList();
		}

		public int Count => _items.Count;

		public WorkItem this[int index] => _items[index];

		public IEnumerator GetEnumerator() => _items.GetEnumerator();
	}

	/// <summary>Names one work item to read, at its latest revision or at the given one.</summary>
	public class BatchReadParameter
	{
		public BatchReadParameter(int id) : this(id, int.MaxValue)
		{
		}

		public BatchReadParameter(int id, int revision)
		{
			if (id <= 0)
				throw new ArgumentException("id");
			Id = id;
			Revision = revision;
		}

		public int Id { get; }

		public int Revision { get; }
	}

	public class BatchReadParameterCollection : List<BatchReadParameter>
	{
	}
}
