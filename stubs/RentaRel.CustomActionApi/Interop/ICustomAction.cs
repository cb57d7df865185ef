// Stand-in for the host's plug-in API (RentaRel.CustomActionApi.Interop): the interfaces an action implements.
namespace RentaRel.CustomActionApi.Interop
{
	/// <summary>An action the host validates, runs and may abort.</summary>
	public interface ICustomAction
	{
		bool OnExecute(ICustomActionExecuteContext Context);

		/// <summary>Returns false when the action's settings are not valid; the host then does not run it.</summary>
		bool OnValidate(ICustomActionValidateContext Context);

		void AbortAction(ICustomActionExecuteContext Context);

		bool SupportsAbort();
	}

	/// <summary>An action that holds project objects and frees them when the host removes it at design time.</summary>
	public interface ICustomActionDesignTimeCleanup
	{
		void Cleanup(ICustomActionDesignTimeContext context);
	}
}
