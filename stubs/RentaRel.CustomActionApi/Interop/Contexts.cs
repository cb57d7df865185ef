// Stand-in for the host's plug-in API (RentaRel.CustomActionApi.Interop): what the host hands an action.
namespace RentaRel.CustomActionApi.Interop
{
	/// <summary>What every context gives: the action's properties, the global options and the host's expressions.</summary>
	public interface ICustomActionContext
	{
		IPropertyStore Properties { get; }

		/// <summary>The global options page <paramref name="name"/> of <paramref name="category"/>.</summary>
		IOptionsObject GetOptionsObject(string category, string name);

		/// <summary>Replaces the host's variable references in <paramref name="expression"/>; throws when one is unknown.</summary>
		string ExpandExpression(string expression, bool applyReplacements = true);
	}

	/// <summary>The action as the host lists it.</summary>
	public interface IActionInfo
	{
		string Description { get; }
	}

	public interface ICustomActionExecuteContext : ICustomActionContext
	{
		IActionInfo Action { get; }

		bool IsStopSignalled { get; }

		IProjectObjectService ProjectObjectService { get; }

		void SendLogMessage(string message);

		void SendLogMessage(string message, StatusType status);

		void SendProgressMessage(string message, int percent);

		/// <summary>Expands <paramref name="expression"/> (the value of <paramref name="name"/>); false when it can't.</summary>
		bool TryExpandExpression(string name, string expression, bool applyReplacements, out string result);

		void SetVariable(string name, object value);

		/// <summary>Decrypts a value the host stored encrypted (passwords, tokens).</summary>
		string DecryptString(string value);

		void SendStringMetric(string category, string name, string value);

		void SendIntegerMetric(string category, string name, int value);

		/// <summary>The named file set of the project, or null.</summary>
		IFileSet GetFileSet(string name);
	}

	public interface ICustomActionValidateContext : ICustomActionContext
	{
		void SendValidationErrorMessage(string property, string message);
	}

	public interface ICustomActionDesignTimeContext : ICustomActionContext
	{
		IProjectObjectService ProjectObjectService { get; }
	}
}
