/*
 * Reads and writes a fixed 32-byte base block: seven 16-bit fields, one 32-bit field, two 8-bit
 * fields and three 32-bit fields. SaveToStream writes the fields in exactly the order
 * LoadFromStream reads them, so a loaded block saves back to the same 32 bytes. No field is
 * validated on load. FUnused, FEnvr and the three reserved fields have no properties and are only
 * carried through a load and save round trip.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

using SBUtils;


using System.Net.Sockets;
using SBStrUtils;
using SBWinCertStorage;
using SBSocket;

using SBRandom;

using SBConstants;
using SBX509;

using SBX509Ext;

using SBMessages;
using SBOfficeCommon;
using SBOfficeBinaryCore;
namespace SBOfficeBinaryCore
{
	#pragma warning disable 1591

	public class TElOfficeWordFIBBase: TElOfficeBinaryObject
	{
		  private ushort FIdent;

		  private ushort FFIB;

		  /// <summary>
		  /// There is no property for this field; its value only survives by being loaded and saved
		  /// again.
		  /// </summary>
		  private ushort FUnused;

		  private ushort FLID;

		  private ushort FNext;

		  private ushort FFlags;

		  private ushort FFibBack;

		  private uint FKey;

		  private byte FEnvr;

		  private byte FFlags2;

		  private uint FReserved3;

		  private uint FReserved5;

		  private uint FReserved6;

		/// <summary>
		/// Fields are read in declaration order with no range or value checks, so any 32 bytes are
		/// accepted.
		/// </summary>
		public override void LoadFromStream(Stream Stream)
		{
			TElOfficeWordFIBBase _; _ = this;
			if (Stream == null) throw new EElOfficeReadError(733956, "No Stream Available");
			FIdent = _.ReadUInt16(Stream);
			FFIB = _.ReadUInt16(Stream);
			FUnused = _.ReadUInt16(Stream);
			FLID = _.ReadUInt16(Stream);
			FNext = _.ReadUInt16(Stream);
			FFlags = _.ReadUInt16(Stream);
			FFibBack = _.ReadUInt16(Stream);
			FKey = _.ReadUInt32(Stream);
			FEnvr = _.ReadUInt8(Stream);
			FFlags2 = _.ReadUInt8(Stream);
			FReserved3 = _.ReadUInt32(Stream);
			FReserved5 = _.ReadUInt32(Stream);
			FReserved6 = _.ReadUInt32(Stream);
		}

		/// <summary>
		/// A new object that was never loaded writes all 32 bytes as zeros, because every field
		/// keeps its default.
		/// </summary>
		public override void SaveToStream(Stream Stream)
		{
			TElOfficeWordFIBBase _; _ = this;
			if (Stream == null) throw new EElOfficeWriteError(733956, "No Stream Available");
			_.GetBytes16(Stream, FIdent);
			_.GetBytes16(Stream, FFIB);
			_.GetBytes16(Stream, FUnused);
			_.GetBytes16(Stream, FLID);
			_.GetBytes16(Stream, FNext);
			_.GetBytes16(Stream, FFlags);
			_.GetBytes16(Stream, FFibBack);
			_.GetBytes32(Stream, FKey);
			_.GetBytes8(Stream, FEnvr);
			_.GetBytes8(Stream, FFlags2);
			_.GetBytes32(Stream, FReserved3);
			_.GetBytes32(Stream, FReserved5);
			_.GetBytes32(Stream, FReserved6);
		}

		public ushort Ident
		{
			get { return FIdent; }
			set { FIdent = value; }
		}

		public ushort FIB
		{
			get { return FFIB; }
			set { FFIB = value; }
		}

		public ushort LID
		{
			get { return FLID; }
			set { FLID = value; }
		}

		public ushort Next
		{
			get { return FNext; }
			set { FNext = value; }
		}

		public ushort Flags
		{
			get { return FFlags; }
			set { FFlags = value; }
		}

		public ushort FibBack
		{
			get { return FFibBack; }
			set { FFibBack = value; }
		}

		public uint Key
		{
			get { return FKey; }
			set { FKey = value; }
		}

		public byte Flags2
		{
			get { return FFlags2; }
			set { FFlags2 = value; }
		}
	}

	#pragma warning restore 1591
}
