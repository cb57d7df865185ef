namespace SBPKCS11Base
{
	/// <summary>
	/// A slot event of a module's slot: a token was inserted or removed.
	/// </summary>
	public delegate void TElPKCSSlotEventEvent(object Sender, TElPKCS11SlotInfo Slot);
}
