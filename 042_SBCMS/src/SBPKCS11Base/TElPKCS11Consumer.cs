/*
 * Defines the abstract callbacks a PKCS#11 consumer implements: closing a slot's sessions,
 * handling session notifications, reporting a unique ID and rescanning a session's contents.
 * UpdateContents defaults to a full rescan, and UniqueID exposes GetUniqueID.
 */
using System;
using System.Runtime.InteropServices;

using SBTypes;
using SBASN1;
using SBUtils;
using SBPKCS11Base;
using SBPKCS11CertStorage;

namespace SBPKCS11Base {
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public abstract class TElPKCS11Consumer : Object {
		public TElPKCS11Consumer() 
		{
		}

		protected internal abstract void CloseAllSessions( TElPKCS11SlotInfo Slot );

		protected internal abstract byte[] GetUniqueID();

		protected internal abstract uint HandleNotification( uint hSession, uint aEvent );

		protected internal abstract void RescanContents( TElPKCS11SessionInfo Session );

		/// <summary>
		/// Called when an on-demand session has been opened and logged in again.
		/// </summary>
		protected internal virtual void UpdateContents( TElPKCS11SessionInfo Session )
		{
			RescanContents( Session );
		}

		public byte[] UniqueID { get{ return this.GetUniqueID(); } }
	}
} // namespace SBPKCS11Base
