namespace SBPKCS11Base
{
	/// <summary>
	/// Whether token objects are read through the session (compatible) or kept in a local list.
	/// </summary>
	public enum TSBPKCS11TokenAccessMode
	{
		tamCompatible,
		tamLocal
	}
}
