/*
 * Adapts a PKCS#11 certificate storage to the consumer callbacks by forwarding each call to the
 * storage held in FOwner, which must be set before any call.
 */
using System;
using System.Runtime.InteropServices;

using SBUtils;
using SBPKCS11Base;
using SBPKCS11CertStorage;

namespace SBPKCS11CertStorage {
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElPKCS11ConsumerCertStorage : TElPKCS11Consumer
	{
		protected internal TElPKCS11CertStorage FOwner;

		protected internal override void RescanContents(TElPKCS11SessionInfo Session)
		{
			// A rescan drops the session's certificates and then reloads handles for the session's
			// position in the owner's session list.
			FOwner.ClearCerts(Session);
			FOwner.RefreshSlotCertHandles(FOwner.FSessionList.IndexOf(Session));
		}

		protected internal override byte[] GetUniqueID() { return this.FOwner.UniqueID; }

		protected internal override void CloseAllSessions(TElPKCS11SlotInfo Slot) { this.FOwner.CloseAllSessions( Slot ); }

		protected internal override uint HandleNotification(uint hSession, uint aEvent) { return this.FOwner.HandleNotification( hSession, aEvent ); }
	}
} // namespace SBPKCS11CertStorage
