// Stand-in for the host's plug-in API (RentaRel.CustomActionApi.Interop): objects that actions of one project share.
namespace RentaRel.CustomActionApi.Interop
{
	/// <summary>A named object of a category (e.g. a connection) that one action registers and others acquire.</summary>
	public interface IProjectObject
	{
		string Name { get; set; }

		string Category { get; }
	}

	public interface IProjectObjectService
	{
		/// <summary>The registered object of that name and category, or null.</summary>
		object AquireProjectObject(string name, string category);

		void ReleaseObject(object projectObject);

		void RegisterObject(object projectObject);

		void UnRegisterObject(object projectObject);

		bool IsDuplicateObject(string name, string category);
	}
}
