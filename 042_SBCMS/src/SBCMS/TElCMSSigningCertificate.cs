/*
 * Encodes and decodes a CMS signing-certificate attribute value as a list of certificate
 * identifiers held in FCertIDs. GetValue writes an outer SEQUENCE wrapping an inner SEQUENCE of
 * identifier encodings, and SetValue parses that shape back, adding one identifier per element.
 * The shared FSigningCertificateType decides, on save, which identifier form every entry is
 * written in. On load it is set from the form of the last identifier that loaded.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using SBUtils;
using SBConstants;
using SBPKCS7Utils;
using SBX509;
using SBRDN;
using SBASN1Tree;
using SBPGPKeys;
using SBPGPUtils;
using SBCustomCertStorage;
using SBCRL;
using SBTSPCommon;
using SBTSPClient;
using SBPGPKeys;
using SBCryptoProv;
using SBCryptoProvUtils;
using SBHashFunction;
using static SBUtils.__Global;
using static SBConstants.__Global;
using static SBASN1Tree.__Global;




namespace SBCMS
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElCMSSigningCertificate : TElCMSProperty
	{
		protected internal ArrayList FCertIDs;
		
		protected internal TSBCMSSigningCertificateType FSigningCertificateType;
		
		protected internal override byte[] GetObjectID()
		{
			return SB_OID_SIGNING_CERTIFICATE;
		}
		
		protected internal override byte[] GetValue()
		{
			TElASN1ConstrainedTag Tag = new TElASN1ConstrainedTag();
			byte[] SignerInfo = null;
			try
			{
				Tag.TagId = SB_ASN1_SEQUENCE;
				TElASN1ConstrainedTag SeqTag = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
				SeqTag.TagId = SB_ASN1_SEQUENCE;
				int Idx;
				
                // Runs Idx from 0 to CertIDCount - 1, and stop__1 is raised by one so the do-while
                // ends after the last index: 3 IDs give stop 3 and passes for 0, 1 and 2. An empty
                // list skips the loop and yields an empty inner SEQUENCE.
                int stop__1 = CertIDCount - 1;
                Idx = 0;
				if (Idx <= stop__1)
				{
                    stop__1++;
					do
					{
						// Overwrites each stored identifier's type, so after GetValue its
						// SignerIdentifierType shows the form chosen here, not the one it was
						// loaded with.
						this[Idx].SignerIdentifierType = FSigningCertificateType == TSBCMSSigningCertificateType.sctESSSigningCertificate ? TSBCMSSignerIdentifierType.sitESSCertID : TSBCMSSignerIdentifierType.sitOtherCertID;
						byte[] SignerIdentifier = this[Idx].Save();
						TElASN1SimpleTag TagFinal = SeqTag.GetField(SeqTag.AddField(false)) as TElASN1SimpleTag;
						// With WriteHeader off, the tag adds no header of its own and the Save
						// output is written as it stands.
						TagFinal.WriteHeader = false;
						TagFinal.Content = SignerIdentifier;
						Idx++;
					} while(Idx != stop__1);
				}
				int Ptr = 0;
				Tag.SaveToBuffer(ref SignerInfo, ref Ptr);
				SetLength(ref SignerInfo, Ptr);
				Tag.SaveToBuffer(ref SignerInfo, ref Ptr);
				SetLength(ref SignerInfo, Ptr);
			}
			finally
			{
				object _T2;
				 _T2 = Tag;
				FreeAndNil(ref _T2);
				Tag  = _T2 as TElASN1ConstrainedTag;
			}
			return SignerInfo;
		}
		
		protected internal override void SetValue(byte[] Value)
		{
			TElASN1ConstrainedTag Tag = new TElASN1ConstrainedTag();
			TElASN1ConstrainedTag SeqTag;
			int Idx, LastIdx;
			byte[] SignerIdentifier = null;
			try
			{
				if (!Tag.LoadFromBuffer(Value))
					throw new EElCMSError("Invalid signing certificate");
				if ( (Tag.Count != 1) || !Tag.GetField(0).CheckType(SB_ASN1_SEQUENCE,true) )
					throw new EElCMSError("Invalid signing certificate");
				SeqTag = Tag.GetField(0) as TElASN1ConstrainedTag;
				// Accepts only one top-level SEQUENCE whose content has one or two elements, the
				// first a SEQUENCE; any other shape raises EElCMSError. Only that first element,
				// the identifier list, is read, and a second element is ignored.
				if ((SeqTag.Count < 1) || (SeqTag.Count > 2) || !SeqTag.GetField(0).CheckType(SB_ASN1_SEQUENCE,true) )
					throw new EElCMSError("Invalid signing certificate");
				SeqTag = SeqTag.GetField(0) as TElASN1ConstrainedTag;
				int stop__1 = SeqTag.Count - 1;
                Idx = 0;
				if (Idx <= stop__1)
				{
                    stop__1++;
					do
					{
						int Ptr = 0;
						SeqTag.GetField(Idx).SaveToBuffer(ref SignerIdentifier,ref Ptr);
						SetLength(ref SignerIdentifier,Ptr);
						SeqTag.GetField(Idx).SaveToBuffer(ref SignerIdentifier,ref Ptr);
						SetLength(ref SignerIdentifier,Ptr);
						// Entries are appended to whatever FCertIDs already holds; call
						// ClearCertIDs first to replace them.
						LastIdx = AddCertID();
						try
						{
							this[LastIdx].Load(SignerIdentifier);
						}
						catch
						{
							// A failed Load is swallowed and the new entry removed, dropping the
							// count back to LastIdx, so the check below fails. With 2 entries
							// loaded, a failing third gets index 2, is removed, and 2 < 2 is
							// false.
							RemoveCertID(LastIdx);
						}
						if (LastIdx < CertIDCount)
						{
							// Each loaded entry overwrites the type, so the final value follows
							// the last entry that loaded.
							if (this[LastIdx].SignerIdentifierType == TSBCMSSignerIdentifierType.sitESSCertID)
								SigningCertificateType = TSBCMSSigningCertificateType.sctESSSigningCertificate;
							else
								SigningCertificateType = TSBCMSSigningCertificateType.sctOtherSigningCertificate;
						}
						Idx++;
					} while(Idx != stop__1);
				}
			}
			finally
			{
				object _T1;
				 _T1 = Tag;
				FreeAndNil(ref _T1);
				Tag  = _T1 as TElASN1ConstrainedTag;
			}
		}
		
		protected internal int GetCertIDCount()
		{
			return FCertIDs.Count;
		}
		
		protected override void Dispose(bool Disposing)
		{
			if (!Disposed)
			{
				try
				{
					if (Disposing)
					{
						Clear();
						object _T1;
						 _T1 = FCertIDs;
						FreeAndNil(ref _T1);
						FCertIDs  = _T1 as ArrayList;
					}
				}
				finally
				{
					base.Dispose(Disposing);
				}
			}
		}
		
		
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public TElCMSSignerIdentifier GetCertID(int Index)
		{
			return FCertIDs[Index] as TElCMSSignerIdentifier;
		}
		
		public TElCMSSigningCertificate() : base()
		{
			FCertIDs = new ArrayList();
			FSigningCertificateType = TSBCMSSigningCertificateType.sctESSSigningCertificate;
		}
		
		public void Clear()
		{
			FCertIDs.Clear();
		}
		
		public int AddCertID()
		{
			return FCertIDs.Add(new TElCMSSignerIdentifier());
		}
		
		public void RemoveCertID(int Index)
		{
			FCertIDs.RemoveAt(Index);
		}
		
		public void ClearCertIDs()
		{
			FCertIDs.Clear();
		}
		
		protected internal TSBCMSSigningCertificateType SigningCertificateType
		{
			get
			{
				return FSigningCertificateType;
			}
			
			set
			{
				FSigningCertificateType  = value;
			}
		}
		
		[System.Runtime.CompilerServices.IndexerName("CertIDs")]
		public TElCMSSignerIdentifier this[int Index]
		{
			get
			{
				return GetCertID(Index);
			}
		}
		
		public int CertIDCount
		{
			get
			{
				return GetCertIDCount();
			}
		}
	}
}
