/*
 * Reads and writes a serialized certificate store and owns its certificate group elements. The
 * layout is a zero version field, the file type value 0x54524543, a run of elements parsed by
 * TElOfficeCertStoreCertificateGroup, and an end marker of three zero 32-bit values. Loading peeks
 * at each element's first field and rewinds, so it needs a seekable stream. Saving writes elements
 * in list order and appends the end marker.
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
using System.Collections.Generic;
using SBOfficeCommon;
using SBOfficeBinaryCore;
namespace SBOfficeBinaryCore
{
	#pragma warning disable 1591

	public class TElOfficeDocSigSerializedCertStore: TElOfficeBinaryObject
	{
		  private System.Collections.ArrayList FCertificateList;

		private int GetCertificateCount()
		{
			return FCertificateList.Count;
		}

		private TElOfficeCertStoreCertificateGroup GetCertificate(int Index)
		{
			if ( (Index >= 0) && (Index < FCertificateList.Count) )
			{
				return FCertificateList[Index] as TElOfficeCertStoreCertificateGroup;
			}
			else
				throw new EElOfficeError(733187, "Index out of bounds ({0})", Index);
		}

		public TElOfficeDocSigSerializedCertStore(): base()
		{
			FCertificateList = new System.Collections.ArrayList();
		}

		public override void Destroy()
		{
			Clear();
			object List = FCertificateList;
			SBUtils.__Global.FreeAndNil( ref List );
			FCertificateList = (System.Collections.ArrayList) List;
			base.Destroy();
		}

		public override void LoadFromStream(Stream Stream)
		{
			TElOfficeDocSigSerializedCertStore _; _ = this;
			_.Clear();
			if (Stream == null) throw new EElOfficeReadError(733956, "No Stream Available");
			if (_.ReadUInt32(Stream) != 0U) throw new EElOfficeReadError(733971, "Invalid DocSigSerializedCertStore version");
			if (_.ReadUInt32(Stream) != 0x54524543U) throw new EElOfficeReadError(733972, "Invalid DocSigSerializedCertStore file type");
			TElOfficeCertStoreCertificateGroup cert;
			long Position = Stream.Position;
			// A nonzero first field means another element, so the position is rewound and the
			// group parses its own header. A zero is the first field of the end marker.
			while (_.ReadUInt32(Stream) != 0U)
			{
				Stream.Position = Position;
				cert = new TElOfficeCertStoreCertificateGroup();
				try
				{
					cert.LoadFromStream(Stream);
					FCertificateList.Add( cert );
				}
				catch (Exception) 
				{
					object CertObj = cert;
					SBUtils.__Global.FreeAndNil( ref CertObj );
					cert = (TElOfficeCertStoreCertificateGroup) CertObj;
					throw;
				}
				// When a group stopped at a zero ElementLength it rewound to that header, so the
				// next peek reads the zero and ends the loop; such a group is still added.
				Position = Stream.Position;
			}
			// The two remaining end-marker fields must both be zero; the first one was consumed by
			// the loop test.
			if (_.ReadUInt32(Stream) != 0U || _.ReadUInt32(Stream) != 0U) throw new EElOfficeReadError(733974, "Invalid EndElementMarkerEntry");
		}

		public override void SaveToStream(Stream Stream)
		{
			TElOfficeDocSigSerializedCertStore _; _ = this;
			if (Stream == null) throw new EElOfficeWriteError(733956, "No Stream Available");
			
			_.GetBytes32(Stream, 0U);
			_.GetBytes32(Stream, 0x54524543U);
			// Each element writes ElementLength 32, so none of them is skipped when the store is
			// loaded again.
			for (int i = 0; i <= _.Count - 1; i++)
			{
				_[i].SaveToStream(Stream);
			}
			// The three zeros match LoadFromStream: the first ends the element loop and the other
			// two are checked as the end marker.
			_.GetBytes32(Stream, 0U);
			_.GetBytes32(Stream, 0U);
			_.GetBytes32(Stream, 0U);
		}

		/// <summary>
		/// Frees every element before emptying the list, so elements handed out earlier must not be
		/// used afterwards.
		/// </summary>
		public void Clear()
		{
			for (int i = 0; i <= FCertificateList.Count - 1; i++)
			{
				(FCertificateList[i] as TElOfficeCertStoreCertificateGroup).Free();
				FCertificateList[i] = null;
			}
			FCertificateList.Clear();
		}

		/// <summary>
		/// Wraps the bytes in a new group with EncodingType 1. A null or empty buffer adds nothing
		/// and returns -1.
		/// </summary>
		public int AddCertificate(byte[] Buf)
		{
			if ( (Buf != null ? (uint)Buf.Length : 0) > 0 )
			{
				TElOfficeCertStoreCertificateGroup o = new TElOfficeCertStoreCertificateGroup();
				o.EncodingType = 1U;
				o.CertificateData = Buf;
				return FCertificateList.Add( o );
			}
			else
				return -1;
		}

		public int AddCertificate(TElOfficeCertStoreCertificateGroup Cert)
		{
			if ( Cert != null )
				return FCertificateList.Add( Cert );
			else
				return -1;
		}

		/// <summary>
		/// A null group is ignored; an out-of-range index makes ArrayList.Insert throw.
		/// </summary>
		public void InsertCertificate(int Index, TElOfficeCertStoreCertificateGroup Cert)
		{
			if ( Cert != null )
			{
				FCertificateList.Insert( Index, Cert );
			}
		}

		public void DeleteCertificate(int Index)
		{
			if ( (Index >= 0) && (Index < FCertificateList.Count) )
			{
				(FCertificateList[Index] as TElOfficeCertStoreCertificateGroup).Free();
				FCertificateList.RemoveAt(Index);
			}
			else
				throw new EElOfficeError(733187, "Index out of bounds ({0})", Index);
		}

		public int Count
		{
			get { TElOfficeDocSigSerializedCertStore _; _ = this; return _.GetCertificateCount(); }
		}

		[System.Runtime.CompilerServices.IndexerName("Certificates")]
		public TElOfficeCertStoreCertificateGroup this[int Index]
		{
			get { TElOfficeDocSigSerializedCertStore _; _ = this; return _.GetCertificate(Index); }
		}
	}

	#pragma warning restore 1591
}
