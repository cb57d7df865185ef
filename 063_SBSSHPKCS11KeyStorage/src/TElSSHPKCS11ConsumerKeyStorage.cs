/*
 * Passes a PKCS#11 session's events on to the owning SSH key storage, which also supplies the
 * unique ID and handles session closing and notifications.
 */
using System.Security;

using SBUtils;
using SBSSHKeyStorage;


namespace SBSSHPKCS11KeyStorage
{
    public class TElSSHPKCS11ConsumerKeyStorage : SBPKCS11Base.TElPKCS11Consumer
    {
        protected internal TElSSHPKCS11KeyStorage FOwner;

        protected internal override void RescanContents(SBPKCS11Base.TElPKCS11SessionInfo Session)
        {
            // Cached instances are dropped before the list is refreshed, so the owner rebuilds its
            // key contexts from the token's current objects.
            Session.ClearObjectInstances();
            Session.RefreshObjectList();
            FOwner.RefreshKeyContexts(Session);
        }

        protected internal override void UpdateContents(SBPKCS11Base.TElPKCS11SessionInfo Session)
        {
        }

        protected internal override byte[] GetUniqueID()
        {
            return FOwner.UniqueID;
        }

        protected internal override void CloseAllSessions(SBPKCS11Base.TElPKCS11SlotInfo Slot)
        {
            FOwner.CloseAllSessions(Slot);
        }

        protected internal override uint HandleNotification(uint hSession, uint aEvent)
        {
            return FOwner.HandleNotification(hSession, aEvent);
        }
    }
}
