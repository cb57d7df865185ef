// Stand-in host for the plug-in API: what the host program does for its actions, kept in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using RentaRel.CustomActionApi.Interop;

namespace RentaRel.CustomActionApi.Host
{
	/// <summary>
	/// One project of the host: its variables (<c>%NAME%</c> in expressions), global options, file sets and shared
	/// project objects, and the log of the actions it ran. Secrets are kept as given, so decrypting returns them.
	/// </summary>
	public class ActionHost : IProjectObjectService
	{
		private static readonly Regex Reference = new Regex("%([A-Za-z_][A-Za-z0-9_.]*)%|%%");
		private static readonly string[] StatusNames = { "Information", "Success", "Warning", "Error" };
		private readonly List<IProjectObject> _objects = new List<IProjectObject>();

		public Dictionary<string, object> Variables { get; } = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

		/// <summary>Options pages by "category/name".</summary>
		public Dictionary<string, PropertyStore> Options { get; } = new Dictionary<string, PropertyStore>();

		public Dictionary<string, IFileSet> FileSets { get; } = new Dictionary<string, IFileSet>();

		/// <summary>Every log line, validation error and metric, in order, as "Status: text".</summary>
		public List<string> Log { get; } = new List<string>();

		/// <summary>Where log lines are also written as they come (the runner's console), or null.</summary>
		public TextWriter Output { get; set; }

		public bool StopSignalled { get; set; }

		public PropertyStore GetOptions(string category, string name)
		{
			PropertyStore page;
			if (!Options.TryGetValue(category + "/" + name, out page))
				Options[category + "/" + name] = page = new PropertyStore();
			return page;
		}

		/// <summary>Loads (at design time), validates and runs an action, as the host does when it runs a project.</summary>
		public bool Run(ICustomAction action, PropertyStore properties, string description = null)
		{
			var context = new Context(this, properties, description ?? action.GetType().Name);
			(action as StandardAction)?.OnLoaded(context);
			if (!Validate(action, context))
			{
				Write("Not valid: " + context.Action.Description);
				return false;
			}
			bool result;
			try
			{
				result = action.OnExecute(context);
			}
			catch (Exception e)
			{
				// What escapes an action fails its step.
				context.SendLogMessage(e.Message, StatusType.Error);
				result = false;
			}
			Write((result ? "Finished: " : "Failed: ") + context.Action.Description);
			return result;
		}

		/// <summary>Validates an action alone; the errors go to the log.</summary>
		public bool Validate(ICustomAction action, PropertyStore properties) => Validate(action, new Context(this, properties, action.GetType().Name));

		/// <summary>Not valid when the action says so or sent a validation error.</summary>
		private static bool Validate(ICustomAction action, Context context) => action.OnValidate(context) && !context.ValidationFailed;

		public string Expand(string expression, bool applyReplacements)
		{
			if (expression == null)
				return null;
			return Reference.Replace(expression, m =>
			{
				if (m.Value == "%%")
					return applyReplacements ? "%" : m.Value;
				object value;
				if (!Variables.TryGetValue(m.Groups[1].Value, out value))
					throw new ActionException("Unknown variable " + m.Groups[1].Value + " in expression " + expression);
				return Convert.ToString(value);
			});
		}

		internal void Write(string line)
		{
			lock (Log)
			{
				Log.Add(line);
				Output?.WriteLine(line);
			}
		}

		public object AquireProjectObject(string name, string category) => _objects.FirstOrDefault(o => o.Name == name && o.Category == category);

		public void ReleaseObject(object projectObject)
		{
		}

		public void RegisterObject(object projectObject) => _objects.Add((IProjectObject)projectObject);

		public void UnRegisterObject(object projectObject) => _objects.Remove((IProjectObject)projectObject);

		public bool IsDuplicateObject(string name, string category) => AquireProjectObject(name, category) != null;

		/// <summary>The context the host hands one action, for design time, validation and execution alike.</summary>
		private class Context : ICustomActionExecuteContext, ICustomActionValidateContext, ICustomActionDesignTimeContext, IActionInfo
		{
			private readonly ActionHost _host;

			public Context(ActionHost host, PropertyStore properties, string description)
			{
				_host = host;
				Properties = properties;
				Description = description;
			}

			public IPropertyStore Properties { get; }

			public string Description { get; }

			public IActionInfo Action => this;

			public bool IsStopSignalled => _host.StopSignalled;

			public IProjectObjectService ProjectObjectService => _host;

			public IOptionsObject GetOptionsObject(string category, string name) => _host.GetOptions(category, name);

			public string ExpandExpression(string expression, bool applyReplacements = true) => _host.Expand(expression, applyReplacements);

			public bool TryExpandExpression(string name, string expression, bool applyReplacements, out string result)
			{
				try
				{
					result = _host.Expand(expression, applyReplacements);
					return true;
				}
				catch (ActionException)
				{
					result = expression;
					return false;
				}
			}

			public void SendLogMessage(string message) => SendLogMessage(message, StatusType.Information);

			public void SendLogMessage(string message, StatusType status) => _host.Write(StatusNames[(int)status] + ": " + message);

			public void SendProgressMessage(string message, int percent) => _host.Write("Progress " + percent + "%: " + message);

			public bool ValidationFailed { get; private set; }

			public void SendValidationErrorMessage(string property, string message)
			{
				ValidationFailed = true;
				_host.Write("Invalid " + property + ": " + message);
			}

			public void SetVariable(string name, object value) => _host.Variables[name] = value;

			public string DecryptString(string value) => value;

			public void SendStringMetric(string category, string name, string value) => _host.Write("Metric " + category + "/" + name + " = " + value);

			public void SendIntegerMetric(string category, string name, int value) => _host.Write("Metric " + category + "/" + name + " = " + value);

			public IFileSet GetFileSet(string name)
			{
				IFileSet set;
				return _host.FileSets.TryGetValue(name, out set) ? set : null;
			}
		}
	}
}
