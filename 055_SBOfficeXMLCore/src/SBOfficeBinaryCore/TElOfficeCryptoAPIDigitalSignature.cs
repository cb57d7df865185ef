/*
 * Holds a signature block made of an intermediate certificate store and a list of
 * TElOfficeCertificateInfo records, all owned by this object. The layout is a 32-bit store length
 * (0 means no store), the store bytes, a reserved zero, then records each prefixed by a 32-bit
 * length and ended by a zero length. LoadFromStream clears existing content first. It checks that
 * each part consumed exactly its prefixed length. SaveToStream writes placeholder lengths and
 * seeks back to patch them, so it needs a seekable stream.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

using SBUtils;
using System.Collections;


using System.Net.Sockets;
using SBStrUtils;
using SBWinCertStorage;
using SBSocket;

using SBRandom;

using SBConstants;

using SBX509Ext;

using SBMessages;
using SBOfficeCommon;
using SBOfficeBinaryCore;
namespace SBOfficeBinaryCore
{
	#pragma warning disable 1591

	public class TElOfficeCryptoAPIDigitalSignature: TElOfficeBinaryObject
	{
		  /// <summary>
		  /// Records in this list are owned here: Clear and DeleteCertificateInfo free them, and
		  /// added records are taken over without copying.
		  /// </summary>
		  private System.Collections.ArrayList FCertificateInfoList;

		  private TElOfficeDocSigSerializedCertStore FIntermediateCertificatesStore;

		private int GetCertificateInfoCount()
		{
			return FCertificateInfoList.Count;
		}

		private TElOfficeCertificateInfo GetCertificateInfo(int Index)
		{
			if ( (Index >= 0) && (Index < FCertificateInfoList.Count) )
			{
				return FCertificateInfoList[Index] as TElOfficeCertificateInfo;
			}
			else
				throw new EElOfficeError(733187, "Index out of bounds ({0})", Index);
		}

		public TElOfficeCryptoAPIDigitalSignature(): base()
		{
			FCertificateInfoList = new System.Collections.ArrayList();
			FIntermediateCertificatesStore = new TElOfficeDocSigSerializedCertStore();
		}

		public override void Destroy()
		{
			Clear();
			object Obj = FIntermediateCertificatesStore;
			SBUtils.__Global.FreeAndNil( ref Obj );
			FIntermediateCertificatesStore = (TElOfficeDocSigSerializedCertStore) Obj;
			Obj = FCertificateInfoList;
			SBUtils.__Global.FreeAndNil( ref Obj );
			FCertificateInfoList = (System.Collections.ArrayList) Obj;
			base.Destroy();
		}

		public override void LoadFromStream(Stream Stream)
		{
			TElOfficeCryptoAPIDigitalSignature _; _ = this;
			_.Clear();
			if (Stream == null) throw new EElOfficeReadError(733956, "No Stream Available");
			
			TElOfficeCertificateInfo cert;

			long Size;
			uint HeaderLength = _.ReadUInt32(Stream);
			// A zero length means no store; the store keeps the empty state left by Clear.
			if (HeaderLength > 0U)
			{
				 long Position = Stream.Position;
				FIntermediateCertificatesStore.LoadFromStream(Stream);
				Size = Stream.Position - Position;
				// The bytes the store consumed must equal the prefix exactly, e.g. prefix 100 with
				// 96 consumed throws.
				if ((Size != HeaderLength) || (Size < 0))
					throw new EElOfficeReadError(733973, "Invalid IntermediateCertificatesStore size");
			}
			
			if (_.ReadUInt32(Stream) != 0U) throw new EElOfficeReadError(733957, "Invalid reserved value");
			
			HeaderLength = _.ReadUInt32(Stream);
			// Records continue until a zero length prefix, which is the terminator.
			while (HeaderLength != 0U)
			{
				 long Position = Stream.Position;
				cert = new TElOfficeCertificateInfo();
				try
				{
					cert.LoadFromStream(Stream);
					Size = Stream.Position - Position;
					if ((Size != HeaderLength) || (Size < 0))
						throw new EElOfficeReadError(733967, "Invalid CertificateInfo size");
					FCertificateInfoList.Add( cert );
				}
				catch (Exception) 
				{
					// A record that failed to load or had the wrong size is freed before
					// rethrowing. Records added earlier in the loop stay in the list.
					object CertObj = cert;
					SBUtils.__Global.FreeAndNil( ref CertObj );
					cert = (TElOfficeCertificateInfo) CertObj;
					throw;
				}

				HeaderLength = _.ReadUInt32(Stream);
			}
		}

		public override void SaveToStream(Stream Stream)
		{
			TElOfficeCryptoAPIDigitalSignature _; _ = this;
			if (Stream == null) throw new EElOfficeWriteError(733956, "No Stream Available");
			long Position, HeaderLengthPos, HeaderEndPos;
			Position = Stream.Position;
			// The zero is a placeholder that is overwritten with the store size, excluding the
			// 4-byte prefix itself. For example, starting at 0 with 40 store bytes, HeaderEndPos
			// is 44 and 40 is written. The store is always saved, so this length is never zero on
			// save.
			_.GetBytes32(Stream, 0U);
			FIntermediateCertificatesStore.SaveToStream(Stream);
			HeaderEndPos = Stream.Position;
			Stream.Position = Position;
			_.GetBytes32(Stream, (uint) (HeaderEndPos - Position - 4));
			Stream.Position = HeaderEndPos;
			_.GetBytes32(Stream, 0U);
			HeaderLengthPos = Stream.Position;
			// Each record's slot is written as zero first and patched after the record is saved.
			// The zero written after the last record stays as the terminator, so with no records
			// only that one zero follows the reserved field.
			_.GetBytes32(Stream, 0U);
			for (int i = 0; i <= _.CertificateInfoCount - 1; i++)
			{
				 long HeaderLength;
				_[i].SaveToStream(Stream);
				Position = Stream.Position;
				Stream.Position = HeaderLengthPos;
				HeaderLength = Position - HeaderLengthPos - 4;
				_.GetBytes32(Stream, (uint) HeaderLength);
				Stream.Position = Position;
				HeaderLengthPos = Position;
				_.GetBytes32(Stream, 0U);
			}
		}

		/// <summary>
		/// Also clears the intermediate store's certificates, not only the records.
		/// </summary>
		public void Clear()
		{
			for (int i = 0; i <= FCertificateInfoList.Count - 1; i++)
			{
				(FCertificateInfoList[i] as TElOfficeCertificateInfo).Free();
				FCertificateInfoList[i] = null;
			}
			FCertificateInfoList.Clear();
			FIntermediateCertificatesStore.Clear();
		}

		/// <summary>
		/// Returns the new index, or -1 without adding when CertInfo is null.
		/// </summary>
		public int AddCertificateInfo(TElOfficeCertificateInfo CertInfo)
		{
			if ( CertInfo != null )
				return FCertificateInfoList.Add( CertInfo );
			else
				return -1;
		}

		/// <summary>
		/// A null record is ignored silently; an out-of-range index makes ArrayList.Insert throw
		/// ArgumentOutOfRangeException.
		/// </summary>
		public void InsertCertificateInfo(int Index, TElOfficeCertificateInfo CertInfo)
		{
			if ( CertInfo != null )
			{
				FCertificateInfoList.Insert( Index, CertInfo );
			}
		}

		/// <summary>
		/// The record is freed before it is removed, so a reference the caller still holds becomes
		/// unusable.
		/// </summary>
		public void DeleteCertificateInfo(int Index)
		{
			if ( (Index >= 0) && (Index < FCertificateInfoList.Count) )
			{
				(FCertificateInfoList[Index] as TElOfficeCertificateInfo).Free();
				FCertificateInfoList.RemoveAt(Index);
			}
			else
				throw new EElOfficeError(733187, "Index out of bounds ({0})", Index);
		}

		public int CertificateInfoCount
		{
			get { TElOfficeCryptoAPIDigitalSignature _; _ = this; return _.GetCertificateInfoCount(); }
		}

		[System.Runtime.CompilerServices.IndexerName("CertificateInfos")]
		public TElOfficeCertificateInfo this[int Index]
		{
			get { TElOfficeCryptoAPIDigitalSignature _; _ = this; return _.GetCertificateInfo(Index); }
		}

		public TElOfficeDocSigSerializedCertStore IntermediateCertificatesStore
		{
			get { return FIntermediateCertificatesStore; }
		}
	}

	#pragma warning restore 1591
}
