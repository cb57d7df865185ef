// Stand-in for the host's plug-in API (RentaRel.CustomActionApi): the managed base class of an action.
using System;
using RentaRel.CustomActionApi.Interop;

namespace RentaRel.CustomActionApi
{
	/// <summary>
	/// Base of an action written against the managed API: the host calls it through <see cref="ICustomAction"/>,
	/// and it hands on to <see cref="Execute"/>, <see cref="Validate"/>, <see cref="Loaded"/>.
	/// </summary>
	public abstract class StandardAction : ICustomAction
	{
		private ICustomActionContext _current;
		private bool _validationFailed;
		private int _groupDepth;

		public ICustomActionExecuteContext Context { get; private set; }

		public ICustomActionValidateContext ValidateContext { get; private set; }

		public ICustomActionDesignTimeContext DesignTimeContext { get; private set; }

		/// <summary>The properties of the context the host called the action in.</summary>
		public IPropertyStore Properties => _current.Properties;

		/// <summary>Raised when the host aborts the running action.</summary>
		public event EventHandler OnTerminate;

		public virtual bool Execute() => true;

		public virtual void Validate()
		{
		}

		/// <summary>Called at design time when the project that holds the action is loaded.</summary>
		public virtual void Loaded()
		{
		}

		/// <summary>Called at design time after the action's properties were edited.</summary>
		public virtual void PropertiesChanged()
		{
		}

		bool ICustomAction.OnExecute(ICustomActionExecuteContext context)
		{
			_current = Context = context;
			return Execute();
		}

		bool ICustomAction.OnValidate(ICustomActionValidateContext context)
		{
			_current = ValidateContext = context;
			_validationFailed = false;
			Validate();
			return !_validationFailed;
		}

		void ICustomAction.AbortAction(ICustomActionExecuteContext context) => OnTerminate?.Invoke(this, EventArgs.Empty);

		bool ICustomAction.SupportsAbort() => true;

		/// <summary>The host's design-time entry: loads the action into <paramref name="context"/>.</summary>
		public void OnLoaded(ICustomActionDesignTimeContext context)
		{
			_current = DesignTimeContext = context;
			Loaded();
		}

		public object GetProperty(string name) => Properties.PropertyAsObject[name];

		public void SetProperty(string name, object value) => Properties.PropertyAsObject[name] = value;

		/// <summary>The property's text as stored, without expanding it.</summary>
		public string GetString(string name) => Properties.PropertyAsString[name];

		public string ExpandExpression(string expression) => _current.ExpandExpression(expression);

		/// <summary>The property's text with the host's expressions expanded; a required one may not come out empty.</summary>
		public string ExpandProperty(string name, bool required = false)
		{
			var value = ExpandExpression(GetString(name));
			if (required && string.IsNullOrEmpty(value))
				throw new ActionException("The property " + name + " must have a value.");
			return value;
		}

		/// <summary>The properties of the options page <paramref name="name"/> of <paramref name="category"/>.</summary>
		public IPropertyStore GetOptions(string category, string name) => _current.GetOptionsObject(category, name).Properties;

		public string GetOptionString(string category, string name, string property) => GetOptions(category, name).PropertyAsString[property];

		public IFileSet GetFileSet(string name) => Context.GetFileSet(name);

		public void SendMessage(string message) => SendMessage(message, MessageType.Normal);

		public void SendMessage(string message, MessageType type)
		{
			StatusType status;
			switch (type)
			{
				case MessageType.Error:
					status = StatusType.Error;
					break;
				case MessageType.Warning:
					status = StatusType.Warning;
					break;
				case MessageType.Success:
					status = StatusType.Success;
					break;
				default:
					status = StatusType.Information;
					break;
			}
			Context.SendLogMessage(new string(' ', 2 * _groupDepth) + message, status);
		}

		/// <summary>Indents the messages that follow until <see cref="EndMessageGroup"/>.</summary>
		public void StartMessageGroup(string name)
		{
			SendMessage(name);
			_groupDepth++;
		}

		public void EndMessageGroup()
		{
			if (_groupDepth > 0)
				_groupDepth--;
		}

		/// <summary>Reports that <paramref name="property"/> is not valid; the host then won't run the action.</summary>
		public void SendValidationError(string property, string message)
		{
			_validationFailed = true;
			ValidateContext.SendValidationErrorMessage(property, message);
		}

		/// <summary>Reports that the global options the action needs are not valid.</summary>
		public void SendOptionsValidationError(string message) => SendValidationError("Options", message);
	}
}
