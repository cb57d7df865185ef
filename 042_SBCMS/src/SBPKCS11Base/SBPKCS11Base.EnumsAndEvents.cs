using System;

using SBPKCS11Common;
using SBRandom;
using SBUtils;
using System.Runtime.InteropServices;
using SBAlgorithmIdentifier;
using SBASN1;
using SBDSA;
using SBPublicKeyCrypto;
using SBRSA;
using SBX509;
using SBASN1Tree;
using SBConstants;
using SBSymmetricCrypto;
using SBCryptoProv;
using SBCryptoProvPKCS11;

namespace SBPKCS11Base {
    public enum TElPKCS11CertificateCategory {  pccUnspecified, pccTokenUser, pccAuthority, pccOtherEntity }

    public enum TElPKCS11CertificateType {  pctX509, pctWTLS, pctAttribute, pctVendorDefined }

    public delegate void TElPKCSNotifyEvent(System.Object Sender, TElPKCS11SessionInfo SessionInfo, uint NotificationFlag, ref bool AbortOperation);

    public delegate uint TPKCS11NotifyCallback(uint hSession, uint aEvent, IntPtr pApplication);

#if KEPT_OUT_REPEAT // repeats of 061's TElPKCS11SessionInfo and flag holders, which are built
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class TElPKCS11SessionInfo {
        
        protected internal TElPKCS11Consumer FConsumer;
        protected internal TElPKCS11SlotInfo FSlot;
        protected internal uint FHandle;
        
        public TElPKCS11SessionInfo() : base() {
        }
        
        
        /// <summary>
        /// Returns false when the session was already closed. Errors from closing are swallowed so
        /// the handle is always reset to zero and a second call returns false.
        /// </summary>
        public bool Close() {
            if (Handle != 0) {
                try {
                    __Global.PKCS11CheckError(13, __Global.C_CloseSession(FSlot.FModule.HLib, FHandle));
                }
                catch (Exception) {
                }
                FHandle = 0;
                return true;
            }
            else return false;
        }
        
        /// <summary>
        /// Login is counted per slot: only the first call actually logs in to the token, later
        /// calls just raise the count, so each call needs a matching Logout.
        /// </summary>
        public void Login(int UserType, string PIN) {
            TPKCS11SessionInfo Info = default(TPKCS11SessionInfo);
            if (FSlot.FLoggedIn == 0) {
                string passwd;
                int passwdlen;
                // For a slot that needs no PIN an empty password of length zero is sent and the
                // PIN argument is ignored. A null PIN is sent with length zero.
                if (FSlot.PinNeeded()) {
                    passwd = PIN;
                    if ((PIN != null)) passwdlen = PIN.Length;
                    else passwdlen = 0;
                }
                else {
                    passwd = "";
                    passwdlen = 0;
                }
                __Global.PKCS11CheckError(18, __Global.C_Login(FSlot.FModule.HLib, FHandle, UserType, passwd, (uint)passwdlen));
                __Global.PKCS11CheckError(15, __Global.C_GetSessionInfo(FSlot.FModule.HLib, FHandle, ref Info));
                // After a real login every consumer of the slot rescans it, since private objects
                // may now be visible.
                for (var i = 0; i <= FSlot.FConsumers.Count - 1; i++) (FSlot.FConsumers[i] as TElPKCS11Consumer).RescanContents(this);
            }
            // The count is raised only after a successful login; a failing C_Login throws before
            // this line.
            FSlot.FLoggedIn = FSlot.FLoggedIn + 1;
        }
        
        /// <summary>
        /// The token is logged out only when the count drops to zero; extra calls at zero do
        /// nothing.
        /// </summary>
        public void Logout() {
            if (FSlot.FLoggedIn > 0) {
                FSlot.FLoggedIn = FSlot.FLoggedIn - 1;
                if (FSlot.FLoggedIn == 0) __Global.PKCS11CheckError(19, __Global.C_Logout(FSlot.FModule.HLib, FHandle));
            }
        }
        
        public TElPKCS11Consumer Consumer {
            get { return FConsumer; }
        }
        
        public TElPKCS11SlotInfo Slot {
            get { return FSlot; }
        }
        
        public uint Handle {
            get { return FHandle; }
        }
    }

    /// <summary>
    /// One-field holder classes that name a type alias and carry a single static value.
    /// </summary>
    internal static class TCKAttributes {
        public static TPKCS11Attribute[] Value;
    }

    internal static class TElPKCS11SessionState {
        public static short Value;
    }

    internal static class TElPKCS11NotificationFlag {
        public static uint Value;
    }
#endif
}
