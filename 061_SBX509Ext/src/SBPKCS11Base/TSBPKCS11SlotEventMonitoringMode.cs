namespace SBPKCS11Base
{
	/// <summary>
	/// How slot events (token inserted or removed) are watched: not at all, by polling
	/// C_WaitForSlotEvent with CKF_DONT_BLOCK, or by a C_WaitForSlotEvent call that blocks.
	/// </summary>
	public enum TSBPKCS11SlotEventMonitoringMode
	{
		smmDisabled,
		smmNonblocking,
		smmBlocking
	}
}
