/*
 * Reads and writes a few public-key container structures by way of an ASN.1 tag tree.
 * TElPKCS7EnvelopedData keeps an ordered list of recipient objects next to an encrypted-content
 * object. TElPKCS8PrivateKeyInfo checks a private-key SEQUENCE field by field on load and rebuilds
 * the same layout on save. TElRSAOAEPEncryptionParameters extends RSA encryption parameters with
 * hash, label and mask-generation settings. TElSubjectKeyIdentifierExtension turns an extension
 * value into its key identifier bytes.
 */
using SBASN1;
using SBASN1Tree;
using SBUtils;
using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;

namespace SBPKCS12
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class Unit : __Global
	{
		public Unit()
		{
		}
	}
}

namespace SBPKCS7
{
	/// <summary>
	/// Owns its recipient list and encrypted content, and releases both in Dispose.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElPKCS7EnvelopedData : IDisposable
	{
		internal int FVersion;
		internal ArrayList FRecipientList;
		internal TElPKCS7EncryptedContent FEncryptedContent;
		internal int FContentEncryptionAlgorithm;
		internal bool FDisposed;
		/// <summary>
		/// An index at or past the count gives null rather than an exception: with two recipients,
		/// index 2 returns null.
		/// </summary>
		internal TElPKCS7Recipient GetRecipient(int Index)
		{
			if (Index < FRecipientList.Count)
			{
				return FRecipientList[Index] as TElPKCS7Recipient;
			}
			else
			{
				return null;
			}
		}

		internal int GetRecipientCount()
		{
			return FRecipientList.Count;
		}

		/// <summary>
		/// Empties the recipient list but keeps the list object and the encrypted content.
		/// </summary>
		internal void Clear()
		{
			FRecipientList.Clear();
		}

		public TElPKCS7EnvelopedData()
		{
			FEncryptedContent = new TElPKCS7EncryptedContent();
			FRecipientList = new ArrayList();
			FDisposed = false;
		}

		/// <summary>
		/// The FDisposed flag turns every call after the first into a no-op.
		/// </summary>
		public virtual void Dispose()
		{
			if (!FDisposed)
			{
				Clear();
				object TempObj;
				// FreeAndNil takes a ref object, so each field goes through a temporary and is
				// cast back after the call.
				TempObj = FRecipientList;
				SBUtils.__Global.FreeAndNil(ref TempObj);
				FRecipientList = TempObj as ArrayList;
				TempObj = FEncryptedContent;
				SBUtils.__Global.FreeAndNil(ref TempObj);
				FEncryptedContent = TempObj as TElPKCS7EncryptedContent;
				FDisposed = true;
			}
		}

		/// <summary>
		/// Returns the ArrayList position of the new empty recipient, so the first one gets 0; the
		/// caller then fills it in through the indexer.
		/// </summary>
		public int AddRecipient()
		{
			var result = 0;
			result = FRecipientList.Add(new TElPKCS7Recipient());
			return result;
		}

		/// <summary>
		/// Later recipients shift down by one: removing index 0 of three makes the old index 1 the
		/// new 0.
		/// </summary>
		public bool RemoveRecipient(int Index)
		{
			var result = false;
			if (Index < FRecipientList.Count)
			{
				FRecipientList.RemoveAt(Index);
				result = true;
			}
			else
			{
				result = false;
			}
			return result;
		}

		public int Version { get { return FVersion; } set { FVersion = value; } }
		[System.Runtime.CompilerServices.IndexerName("Recipients")]
		public TElPKCS7Recipient this[int Index] { get { return GetRecipient(Index); } }
		public int RecipientCount { get { return GetRecipientCount(); } }
		public TElPKCS7EncryptedContent EncryptedContent { get { return FEncryptedContent; } set { FEncryptedContent = value; } }
		public int ContentEncryptionAlgorithm { get { return FContentEncryptionAlgorithm; } set { FContentEncryptionAlgorithm = value; } }
	}
}

namespace SBPKCS8
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElPKCS8PrivateKeyInfo
	{
		private const int PKCS8_ERROR_INVALID_ASN_DATA = 8961;
		private const int PKCS8_ERROR_INVALID_FORMAT = 8962;
		private const int PKCS8_ERROR_UNKNOWN_VERSION = 8965;

		private const byte ASN1_INTEGER = 2;
		private const byte ASN1_OCTETSTRING = 4;
		private const byte ASN1_SEQUENCE = 0x30;

		protected internal byte[] FPrivateKeyAlgorithm;
		protected internal byte[] FPrivateKeyAlgorithmParams;
		protected internal byte[] FPrivateKey;
		/// <summary>
		/// Called at the start of every load so parsed values never mix with those of an earlier
		/// load.
		/// </summary>
		protected internal void Clear()
		{
			SBUtils.__Global.SetLength(ref FPrivateKeyAlgorithm, 0);
			SBUtils.__Global.SetLength(ref FPrivateKeyAlgorithmParams, 0);
			SBUtils.__Global.SetLength(ref FPrivateKey, 0);
		}

		public TElPKCS8PrivateKeyInfo()
		{
		}

		/// <summary>
		/// Returns 0 on success, otherwise an error code from the checks below.
		/// </summary>
		public int LoadFromBuffer(byte[] Buffer, int StartIndex, int Count)
		{
			SBUtils.__Global.CheckLicenseKey();
			return LoadFromBufferChecked(Buffer, StartIndex, Count);
		}

		/// <summary>
		/// Checks run in a fixed order and the first failure returns at once, so fields set before
		/// the failure keep their new values.
		/// </summary>
		internal int LoadFromBufferChecked(byte[] Buffer, int StartIndex, int Count)
		{
			Clear();
			var result = 0;
			var ASN1Tag = new TElASN1ConstrainedTag();
			try
			{
				if (!ASN1Tag.LoadFromBuffer(Buffer, StartIndex, Count))
				{
					result = PKCS8_ERROR_INVALID_ASN_DATA;
					return result;
				}
				// The buffer must hold exactly one top-level constructed SEQUENCE.
				if (ASN1Tag.Count != 1 || !ASN1Tag.GetField(0).IsConstrained || ASN1Tag.GetField(0).TagId != ASN1_SEQUENCE)
				{
					result = PKCS8_ERROR_INVALID_FORMAT;
					return result;
				}
				var PrivateKeyInfo = (TElASN1ConstrainedTag)(ASN1Tag.GetField(0));
				// A fourth field is accepted but never read.
				if (PrivateKeyInfo.Count < 3 || PrivateKeyInfo.Count > 4)
				{
					result = PKCS8_ERROR_INVALID_FORMAT;
					return result;
				}
				if (PrivateKeyInfo.GetField(0).IsConstrained || PrivateKeyInfo.GetField(0).TagId != ASN1_INTEGER)
				{
					result = PKCS8_ERROR_INVALID_FORMAT;
					return result;
				}
				var V = ((TElASN1SimpleTag)(PrivateKeyInfo.GetField(0))).Content;
				// The version must be one zero byte: content {0} passes, while {1} or {0,0} gives
				// PKCS8_ERROR_UNKNOWN_VERSION.
				if (V == null || V.Length != 1 || V[0] != 0)
				{
					result = PKCS8_ERROR_UNKNOWN_VERSION;
					return result;
				}
				// A nonzero code from ProcessAlgorithmIdentifier is returned unchanged, so callers
				// can see codes other than the three constants.
				result = SBPKCS7.__Global.ProcessAlgorithmIdentifier(PrivateKeyInfo.GetField(1), ref FPrivateKeyAlgorithm, ref FPrivateKeyAlgorithmParams, false);
				if (result != 0)
				{
					return result;
				}
				if (PrivateKeyInfo.GetField(2).IsConstrained || PrivateKeyInfo.GetField(2).TagId != ASN1_OCTETSTRING)
				{
					result = PKCS8_ERROR_INVALID_FORMAT;
					return result;
				}

				FPrivateKey = ((TElASN1SimpleTag)(PrivateKeyInfo.GetField(2))).Content;
			}
			finally
			{
				// Runs on every return path, early ones included, so the parsed tree is freed each
				// time.
				object TempObj = ASN1Tag;
				SBUtils.__Global.FreeAndNil(ref TempObj);
				ASN1Tag = (TElASN1ConstrainedTag)(TempObj);
			}
			return result;
		}

		public bool SaveToBuffer(byte[] Buffer, int StartIndex, ref int Count)
		{
			SBUtils.__Global.CheckLicenseKey();
			return SaveToBufferChecked(Buffer, StartIndex, ref Count);
		}

		/// <summary>
		/// Always writes version 0, the algorithm identifier and the key as an octet string; no
		/// fourth field is written.
		/// </summary>
		internal bool SaveToBufferChecked(byte[] Buffer, int StartIndex, ref int Count)
		{
			var ASN1Main = new TElASN1ConstrainedTag();
			ASN1Main.TagId = ASN1_SEQUENCE;
			var IntTag = (TElASN1SimpleTag)(ASN1Main.GetField(ASN1Main.AddField(false)));
			IntTag.TagId = ASN1_INTEGER;
			IntTag.Content = new byte[] {0};

			var AlgoTag = (TElASN1ConstrainedTag)(ASN1Main.GetField(ASN1Main.AddField(true)));
			SBPKCS7.__Global.SaveAlgorithmIdentifier(AlgoTag, FPrivateKeyAlgorithm, FPrivateKeyAlgorithmParams, 0);

			IntTag = (TElASN1SimpleTag)(ASN1Main.GetField(ASN1Main.AddField(false)));
			IntTag.TagId = ASN1_OCTETSTRING;
			IntTag.Content = FPrivateKey;
			byte[] Buf = null;
			var Idx = 0;
			bool result;
			// This first pass starts with a null buffer and index 0, and the resulting Idx is then
			// used as the encoded length.
			ASN1Main.SaveToBuffer(ref Buf, ref Idx);
			// A buffer that is too small gives false but still reports the needed size: Count 0
			// with a 120-byte encoding returns false with Count set to 120.
			if (Idx > Count)
			{
				result = false;
			}
			else
			{
				SBUtils.__Global.SetLength(ref Buf, Idx);
				ASN1Main.SaveToBuffer(ref Buf, ref Idx);
				SBUtils.__Global.Move(Buf, 0, Buffer, StartIndex, Idx);
				result = true;
			}

			Count = Idx;
			return result;
		}

		/// <summary>
		/// A Count of 0 means the whole Stream.Length, not just the bytes left after the current
		/// position; only the bytes actually read are parsed.
		/// </summary>
		public int LoadFromStream(Stream Stream, int Count = 0)
		{
			if (Count == 0)
			{
				Count = (int)(Stream.Length);
			}
			byte[] Buffer = null;
			SBUtils.__Global.SetLength(ref Buffer, Count);
			var Total = SBStreams.__Global.StreamRead(Stream, ref Buffer, 0, Count);
			return LoadFromBuffer(Buffer, 0, Total);
		}

		/// <summary>
		/// The first SaveToBuffer call, with a null buffer and Count 0, is only there to learn the
		/// size; the second call does the real encoding.
		/// </summary>
		public bool SaveToStream(Stream Stream)
		{
			byte[] Buffer = null;
			var Count = 0;
			SaveToBuffer(Buffer, 0, ref Count);
			SBUtils.__Global.SetLength(ref Buffer, Count);
			var result = SaveToBuffer(Buffer, 0, ref Count);
			if (!result)
			{
				return result;
			}
			Stream.Write(Buffer, 0, Count);
			return result;
		}
		public byte[] PrivateKeyAlgorithm { get { return FPrivateKeyAlgorithm; } set { FPrivateKeyAlgorithm = value; } }
		public byte[] PrivateKeyAlgorithmParams { get { return FPrivateKeyAlgorithmParams; } set { FPrivateKeyAlgorithmParams = value; } }
		public byte[] PrivateKey { get { return FPrivateKey; } set { FPrivateKey = value; } }
	}
}

namespace SBX509
{
	/// <summary>
	/// Fields start with fixed default codes and are copied over by Assign.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElRSAOAEPEncryptionParameters : TElRSAEncryptionParameters
	{
		internal int FHashAlgorithm = 0x7101;
		internal string FStrLabel = "";
		internal int FMGFHashAlgorithm = 0x7101;
		internal int FMGF = 0x0201;

		/// <summary>
		/// Base fields are always copied, but the OAEP fields only when Source is also OAEP
		/// parameters; otherwise they keep their current values.
		/// </summary>
		public override void Assign(TElEncryptionParameters Source)
		{
			base.Assign(Source);
			if (Source is TElRSAOAEPEncryptionParameters)
			{
				FHashAlgorithm = ((TElRSAOAEPEncryptionParameters)(Source)).FHashAlgorithm;
				FStrLabel = ((TElRSAOAEPEncryptionParameters)(Source)).FStrLabel;
				FMGFHashAlgorithm = ((TElRSAOAEPEncryptionParameters)(Source)).FMGFHashAlgorithm;
				FMGF = ((TElRSAOAEPEncryptionParameters)(Source)).FMGF;
			}
		}
		public int HashAlgorithm { get { return FHashAlgorithm; } set { FHashAlgorithm = value; } }
		public int MGF { get { return FMGF; } set { FMGF = value; } }
		public int MGFHashAlgorithm { get { return FMGFHashAlgorithm; } set { FMGFHashAlgorithm = value; } }
		public string StrLabel { get { return FStrLabel; } set { FStrLabel = value; } }
	}
}

namespace SBX509Ext
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public partial class TElNetscapeCARevokeURL : TElNetscapeString
	{
	}

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public partial class TElSubjectKeyIdentifierExtension : TElCustomExtension
	{
		private const byte ASN1_OCTETSTRING = 4;

		protected internal byte[] FKeyIdentifier;

		protected internal override void Clear()
		{
			SBUtils.__Global.SetLength(ref FKeyIdentifier, 0);
		}

		/// <summary>
		/// Returns a fixed OID, and SetOID ignores its argument, so the OID cannot be changed.
		/// </summary>
		protected internal override byte[] GetOID()
		{
			return new byte[] {85, 29, 14};
		}

		protected internal override void SetOID(byte[] Value)
		{
		}

		/// <summary>
		/// The base class stores the raw value first; the value must then parse to exactly one
		/// primitive octet string, or RaiseInvalidExtensionError is called and FKeyIdentifier is
		/// left unchanged.
		/// </summary>
		protected internal override void SetValue(byte[] Value)
		{
			base.SetValue(Value);
			var ASN1Tag = new SBASN1Tree.TElASN1ConstrainedTag();
			try
			{
				if (ASN1Tag.LoadFromBuffer(Value))
				{
					if (ASN1Tag.Count == 1 && ASN1Tag.GetField(0).CheckType(ASN1_OCTETSTRING, false))
					{
						FKeyIdentifier = ((SBASN1Tree.TElASN1SimpleTag)(ASN1Tag.GetField(0))).Content;
					}
					else
					{
						RaiseInvalidExtensionError();
					}
				}
				else
				{
					RaiseInvalidExtensionError();
				}
			}
			finally
			{
				// The parse tree is freed even when the invalid-extension path is taken.
				object TempObj = ASN1Tag;
				SBUtils.__Global.FreeAndNil(ref TempObj);
				ASN1Tag = (SBASN1Tree.TElASN1ConstrainedTag)(TempObj);
			}
		}

		public byte[] KeyIdentifier { get { return FKeyIdentifier; } set { FKeyIdentifier = value; } }
	}
}
