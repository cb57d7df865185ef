/*
 * Two extension classes carry certificate types as raw bytes of TElSSLCertificateType. The
 * server-side class holds one type byte: setting CertType builds a one-byte array and passes it
 * through SetExtensionData, which caches the first byte, and GetExtensionData rebuilds a one-byte
 * array from that cache. The client-side class holds an ordered list of types without duplicates.
 * It serialises the list with a leading count byte and exposes it through an indexer and add,
 * delete, lookup and clear methods. Both classes report extension type 9 and ignore any attempt to
 * change it.
 */
using System;
using SBUtils;
using SBConstants;
using SBHashFunction;
using SBEncoding;
using SBTypes;
using SBCustomCertStorage;
using SBStrUtils;
using SBX509;
using SBASN1;
using SBASN1Tree;
using SBPKCS7;

namespace SBSSLCommon
{
	// -----------------------------------------------------------------------------
	//  SERVER CERT TYPE SSL EXTENSION
	// -----------------------------------------------------------------------------
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
	public class TElServerCertificateTypeSSLExtension : TElCustomSSLExtension
	{
		/// <summary>
		/// Cached single type byte; it is read and written only through the extension-data
		/// overrides.
		/// </summary>
		private byte FCertType;

		/// <summary>
		/// Goes through the virtual SetExtensionData so the base class receives the data and
		/// FCertType is updated in one place.
		/// </summary>
		private void SetCertType(SBSSLConstants.TElSSLCertificateType Value)
		{
			byte[] tmpData = null;

			SBUtils.__Global.SetLength(ref tmpData, 1);
			tmpData[0] = (byte)Value;
			SetExtensionData(tmpData);
			SBUtils.__Global.ReleaseArray(ref tmpData);
		}

		private SBSSLConstants.TElSSLCertificateType GetCertType()
		{
			SBSSLConstants.TElSSLCertificateType result;
			byte[] tmpData;

			tmpData = GetExtensionData();
			// GetExtensionData always returns one byte, so index 0 is always present.
			result = (SBSSLConstants.TElSSLCertificateType)tmpData[0];
			SBUtils.__Global.ReleaseArray(ref tmpData);
			return result;
		}

		/// <summary>
		/// Left empty so the type stays fixed at the value GetExtensionType returns.
		/// </summary>
		protected override void SetExtensionType(int Value)
		{
		}

		protected override int GetExtensionType()
		{
			int result;

			result = 9;
			return result;
		}

		protected override void SetExtensionData(byte[] Value)
		{
			base.SetExtensionData(Value);
			// An empty array still reaches the base class, but the cached type keeps its previous
			// value.
			if (SBUtils.__Global.Length(Value) < 1)
			{
				return;
			}

			FCertType = Value[0];
		}

		protected override byte[] GetExtensionData()
		{
			byte[] result = default;

			SBUtils.__Global.SetLength(ref result, 1);
			result[0] = FCertType;
			return result;
		}

		public TElServerCertificateTypeSSLExtension() : base()
		{
		}

		public override void Destroy()
		{
			Clear();
			base.Destroy();
		}

		public override void Assign(TElCustomSSLExtension Source)
		{
			if (!(Source is TElServerCertificateTypeSSLExtension))
			{
				throw new SBUtils.EConvertError("Invalid object type");
			}

			base.Assign(Source);
			// Copies through the property, so the base class's stored data is rewritten from the
			// copied type.
			CertType = (Source as TElServerCertificateTypeSSLExtension).CertType;
		}

		public SBSSLConstants.TElSSLCertificateType CertType
		{
			get
			{
				SBSSLConstants.TElSSLCertificateType result = this.GetCertType();
				return result;
			}

			set
			{
				this.SetCertType(value);
			}
		}

	} // class TElServerCertificateTypeSSLExtension
	// -----------------------------------------------------------------------------
	//  CLIENT CERT TYPE SSL EXTENSION
	// -----------------------------------------------------------------------------

	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
	public class TElClientCertificateTypeSSLExtension : TElCustomSSLExtension
	{
		/// <summary>
		/// Each element is one TElSSLCertificateType stored as a byte. The list keeps insertion
		/// order and, when built with AddCertType, holds no duplicates.
		/// </summary>
		private byte[] FCertTypes;

		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public SBSSLConstants.TElSSLCertificateType GetCertType(int Index)
		{
			// An index equal to or greater than the count throws; the message is shared with
			// SetCertType.
			if (Index >= SBUtils.__Global.Length(FCertTypes))
			{
				throw new SBUtils.ESecureBlackboxError("Certificate type number out of index!");
			}

			SBSSLConstants.TElSSLCertificateType result = (SBSSLConstants.TElSSLCertificateType)FCertTypes[Index];
			return result;
		}

		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public void SetCertType(int Index, SBSSLConstants.TElSSLCertificateType Value)
		{
			if (Index >= SBUtils.__Global.Length(FCertTypes))
			{
				throw new SBUtils.ESecureBlackboxError("Certificate type number out of index!");
			}

			FCertTypes[Index] = (byte)Value;
		}

		protected override void SetExtensionType(int Value)
		{
		}

		protected override int GetExtensionType()
		{
			int result;

			result = 9;
			return result;
		}

		protected override void SetExtensionData(byte[] Value)
		{
			base.SetExtensionData(Value);
			// The given array becomes the type list as it is, with no count byte removed.
			FCertTypes = Value;
		}

		protected override byte[] GetExtensionData()
		{
			byte[] result = default;
			int len;

			len = SBUtils.__Global.Length(FCertTypes);
			// Output is one count byte followed by the types. For example, two types [a, b] give
			// [2, a, b].
			SBUtils.__Global.SetLength(ref result, len + 1);
			SBUtils.__Global.SBMove(FCertTypes, 0, result, 1, len);
			result[0] = (byte)len;
			return result;
		}

		public TElClientCertificateTypeSSLExtension() : base()
		{
			SBUtils.__Global.SetLength(ref FCertTypes, 0);
		}

		public override void Destroy()
		{
			SBUtils.__Global.ReleaseArray(ref FCertTypes);
			Clear();
			base.Destroy();
		}

		public override void Assign(TElCustomSSLExtension Source)
		{
			if (!(Source is TElClientCertificateTypeSSLExtension))
			{
				throw new SBUtils.EConvertError("Invalid object type");
			}

			base.Assign(Source);
			// Sizes the list to the source's count first, so SetCertType's bound check passes for
			// every index in the copy loop.
			SBUtils.__Global.SetLength(ref FCertTypes, (Source as TElClientCertificateTypeSSLExtension).GetCertTypesCount());
			int i = 0;
			// If the source is empty, stop is -1 and the loop body never runs.
			int stop = SBUtils.__Global.Length(FCertTypes) - 1;
			if (i <= stop)
			{
				stop++;
				do
				{
					SetCertType(i, (Source as TElClientCertificateTypeSSLExtension)[i]);
					i++;
				} while (i != stop);
			}
		}

		public void AddCertType(SBSSLConstants.TElSSLCertificateType Value)
		{
			// A type that is already present is not added again, which keeps the list free of
			// duplicates.
			if (CheckCertType(Value))
			{
				return;
			}

			SBUtils.__Global.SetLength(ref FCertTypes, SBUtils.__Global.Length(FCertTypes) + 1);
			FCertTypes[SBUtils.__Global.Length(FCertTypes) - 1] = (byte)Value;
		}

		public void DelCertType(SBSSLConstants.TElSSLCertificateType Value)
		{
			// Because the value is known to be present here, the search below stops at its first
			// match.
			if (!CheckCertType(Value))
			{
				return;
			}

			int i = 0;
			while (((byte)Value != FCertTypes[i]) && (i < SBUtils.__Global.Length(FCertTypes)))
			{
				i++;
			}

			// Shifts the later entries left over the match before trimming the last slot. For
			// example, deleting b from [a, b, c] stops i at 1, copies c into slot 1 and trims to
			// [a, c].
			while (i < (SBUtils.__Global.Length(FCertTypes) - 1))
			{
				FCertTypes[i] = FCertTypes[i + 1];
				i++;
			}

			SBUtils.__Global.SetLength(ref FCertTypes, SBUtils.__Global.Length(FCertTypes) - 1);
		}

		public int GetCertTypesCount()
		{
			int result;

			result = SBUtils.__Global.Length(FCertTypes);
			return result;
		}

		public void ClearCertTypes()
		{
			SBUtils.__Global.SetLength(ref FCertTypes, 0);
		}

		public bool CheckCertType(SBSSLConstants.TElSSLCertificateType Value)
		{
			bool result;
			int i;
			int cnt;

			cnt = SBUtils.__Global.Length(FCertTypes);
			i = 0;
			while ((i < cnt) && (FCertTypes[i] != (byte)Value))
			{
				i++;
			}

			// i reaches cnt only when no element matched, so true means the type was found.
			result = i < cnt;
			return result;
		}

		public SBSSLConstants.TElSSLCertificateType GetBaseCertType()
		{
			SBSSLConstants.TElSSLCertificateType result;

			// A disabled extension or an empty list falls back to ctX509; otherwise the first type
			// in the list is the base type.
			if ((!Enabled) || (SBUtils.__Global.Length(FCertTypes) == 0))
			{
				return SBSSLConstants.TElSSLCertificateType.ctX509;
			}

			result = (SBSSLConstants.TElSSLCertificateType)FCertTypes[0];
			return result;
		}

		/// <summary>
		/// The indexer goes through GetCertType and SetCertType, so out-of-range indexes throw the
		/// same error as those methods.
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("CertTypes")]
		public SBSSLConstants.TElSSLCertificateType this[int Index]
		{
			get
			{
				SBSSLConstants.TElSSLCertificateType result = this.GetCertType(Index);
				return result;
			}

			set
			{
				this.SetCertType(Index, value);
			}
		}

	}
}
