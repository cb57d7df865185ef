/*
 * Provides a component base class for timestamp protocol classes, with a one-time Dispose and a
 * check that a DER-encoded message imprint matches a hash and its algorithm. ValidateImprint
 * expects a single constructed element holding an algorithm identifier and an octet string. It
 * compares the identifier's OID with the one for the given algorithm, and the octet string with
 * HashedData. It returns false rather than throwing when the structure does not parse. The nested
 * TElTSPClassClass singleton acts as a class reference that creates instances.
 */
using System;
using System.ComponentModel;
using SBASN1Tree;
using SBUtils;
using static SBUtils.__Global;
using static SBConstants.__Global;


namespace SBTSPCommon
{
	[ToolboxItem(false)]
	public class TElTSPClass : System.ComponentModel.Component
	{
		/// <summary>
		/// Universal ASN.1 tag numbers: 6 is OBJECT IDENTIFIER and 4 is OCTET STRING.
		/// </summary>
		private const int Asn1ObjectTagId = 6;
		private const int Asn1OctetStringTagId = 4;

		protected bool FDisposed;

		protected override void Dispose(bool Disposing)
		{
			// FDisposed makes repeated Dispose calls do nothing; base.Dispose runs in finally, so
			// it runs even if the body throws.
			if (!FDisposed)
			{
				try
				{
					if (Disposing)
						GC.SuppressFinalize(this);
					FDisposed = true;
				}
				finally
				{
					base.Dispose(Disposing);
				}
			}
		}

		/// <summary>
		/// Owner is accepted but not stored.
		/// </summary>
		public TElTSPClass(System.ComponentModel.Component Owner)
		{
		}

		public TElTSPClass() : this(null)
		{
		}
		// Checks if the imprint in timestamp request corresponds with hashed data
		public bool ValidateImprint(int Algorithm, byte[] HashedData, byte[] Imprint)
		{
			var Imp = new TElASN1ConstrainedTag();
			try
			{
				// Both a false result and an exception from parsing are reported as a mismatch,
				// not passed to the caller.
				if (!Imp.LoadFromBuffer(Imprint))
					return false;
			}
			catch
			{
				return false;
			}

			if (Imp.Count != 1) return false;
			var Tag = Imp.GetField(0) as TElASN1ConstrainedTag;
			if (!(Tag?.IsConstrained ?? false)) return false;
			if (Tag.Count < 2) return false;	// expect Algo Id and data

			// Checking AlgoId
			var AlgoIdTag = Tag.GetField(0) as TElASN1ConstrainedTag;
			if (!(AlgoIdTag?.IsConstrained ?? false)) return false;
			// An algorithm identifier holds the OID and may add one parameters field, so only one
			// or two fields are accepted.
			if (AlgoIdTag.Count != 1 && AlgoIdTag.Count != 2) return false;
			var OIDTag = AlgoIdTag.GetField(0) as TElASN1SimpleTag;
			if (OIDTag.TagId != Asn1ObjectTagId)
				return false;
			var OID = GetOIDByHashAlgorithm(Algorithm);
			// An algorithm without a known OID, or one that returns an empty OID, never validates.
			if (OID == null || OID.Length == 0 || !CompareMem(OIDTag.Content, OID))
				return false;

			var OctetTag = Tag.GetField(1) as TElASN1SimpleTag;
			if (OctetTag.TagId != Asn1OctetStringTagId)
				return false;
			int ContentLen = OctetTag.Content != null ? OctetTag.Content.Length : 0;
			int HashedLen = HashedData != null ? HashedData.Length : 0;
			// A null HashedData counts as length 0, and lengths are compared before the content,
			// e.g. a 20-byte hash against a 32-byte octet string fails here.
			if (ContentLen != HashedLen)
				return false;
			if (!CompareMem(HashedData, OctetTag.Content))
				return false;

			return true;
		}

		/// <summary>
		/// The class-reference record of TElTSPClass, parent of the TSP servers' and clients'
		/// records.
		/// </summary>
		[System.Runtime.InteropServices.ComVisible(false)]
		[CLSCompliant(false)]
		public class TElTSPClassClass : SecureBlackbox.System.TClassReference
		{
			internal static new TElTSPClassClass Instance;

			public TElTSPClassClass()
			{
				FInstanceTypeHandle = typeof(TElTSPClass).TypeHandle;
			}

			static TElTSPClassClass()
			{
				Instance = new TElTSPClass.TElTSPClassClass();
				// Forces TElTSPClass's static initialization when this singleton is created.
				System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElTSPClass).TypeHandle);
			}

			public virtual object CreateInstance(System.ComponentModel.Component Owner)
			{
				return new TElTSPClass(Owner);
			}

			public virtual object CreateInstance()
			{
				return new TElTSPClass();
			}
		}
	}
}
