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
		ppaSystemModule,
		/// <summary>Reached as ppaAuto; C_Initialize lets the module use the system's locks (CKF_OS_LOCKING_OK).</summary>
		paAppLocks,
		/// <summary>Reached as ppaAuto; C_Initialize asks for no locking (the caller does not call it from several threads at once).</summary>
		paNoLocks
	}
}
