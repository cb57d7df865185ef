namespace SBPKCS11Base
{
	/// <summary>
	/// The slot ID that C_WaitForSlotEvent reported.
	/// </summary>
	public delegate void TElSlotEventMonitoringThreadEvent(object Sender, uint SlotID);
}
