namespace SBPKCS11Base
{
	/// <summary>
	/// How the functions of a PKCS#11 module are reached and whether the module locks for itself.
	/// </summary>
	public enum TSBPKCS11ProcAccess
	{
		ppaAuto,
		ppaGetProcAddr,
		ppaManual,
		ppaSystemModule
	}
}
