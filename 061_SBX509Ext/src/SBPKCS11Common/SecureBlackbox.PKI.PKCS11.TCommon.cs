using System;
using SBUtils;
using SBDynStruct;

namespace SBPKCS11Common 
{
	public static class Unit {
	}

	/// <summary>
	/// Two-byte version pair. Both fields are single bytes, so FMaxFieldLength is 1 whatever
	/// pointer or long size is given.
	/// </summary>
	public class TPKCS11Version : TElDynStruct 
	{
		public byte Major;
		public byte Minor;
		
		protected override void DoSerialize() 
		{
	        WriteByte(Major);
	        WriteByte(Minor);
		}

		protected override void DoDeserialize() 
		{
	        Major = ReadByte();
	        Minor = ReadByte();
		}

		public TPKCS11Version(int Alignment, int PointerSize, int LongIntSize) : 
			base(Alignment, PointerSize, LongIntSize)
		{
			FMaxFieldLength = 1;
		}
		
		public override void Destroy() 
		{
			base.Destroy();
		}
	}

	/// <summary>
	/// Initialization arguments: four callback pointers, a flags word and a reserved pointer, all
	/// null or zero by default.
	/// </summary>
	public class TPKCS11InitializeArgs : TElDynStruct 
	{
		public nint CreateMutex;
		public nint DestroyMutex;
		public nint LockMutex;
		public nint UnlockMutex;
		public uint flags;
		public nint pReserved;

		protected override void DoSerialize() 
		{
		    WritePtr(CreateMutex);
		    WritePtr(DestroyMutex);
		    WritePtr(LockMutex);
		    WritePtr(UnlockMutex);
		    // flags is held as uint but written as a C long of LongIntSize bytes, so the same
		    // object fits 4-byte and 8-byte long platforms.
		    WriteLongInt((long)flags);
		    WritePtr(pReserved);
		}

		protected override void DoDeserialize() 
		{
		    CreateMutex = ReadPtr();
		    DestroyMutex = ReadPtr();
		    LockMutex = ReadPtr();
		    UnlockMutex = ReadPtr();
		    // The long is cast back to uint, so a value read from an 8-byte field keeps only its
		    // low 32 bits.
		    flags = (uint)ReadLongInt();
		    pReserved = ReadPtr();
		}

		public TPKCS11InitializeArgs(int Alignment, int PointerSize, 
			int LongIntSize) : base(Alignment, PointerSize, LongIntSize)
		{
			CreateMutex = SBDynStruct.__Global.NullPtr();
			DestroyMutex = SBDynStruct.__Global.NullPtr();
			LockMutex = SBDynStruct.__Global.NullPtr();
			UnlockMutex = SBDynStruct.__Global.NullPtr();
			flags = 0;
			pReserved = SBDynStruct.__Global.NullPtr();
			FMaxFieldLength = PointerSize;
		}

		public override void Destroy() 
		{
			base.Destroy();
		}
	}

	/// <summary>
	/// Variant with one extra pointer, LibraryParams, between flags and pReserved. The extra field
	/// sits in the middle of the layout, so both overrides here list every field again instead of
	/// calling the base versions.
	/// </summary>
	public class TPKCS11InitializeArgsNSS : TPKCS11InitializeArgs 
	{
		public nint LibraryParams;
		
		protected override void DoSerialize() 
		{
		    WritePtr(CreateMutex);
		    WritePtr(DestroyMutex);
		    WritePtr(LockMutex);
		    WritePtr(UnlockMutex);
		    WriteLongInt((long)flags);
		    // LibraryParams must stay between flags and pReserved. Moving it would shift pReserved
		    // and mismatch the native structure.
		    WritePtr(LibraryParams);
		    WritePtr(pReserved);
		}

		protected override void DoDeserialize() 
		{
		    CreateMutex = ReadPtr();
		    DestroyMutex = ReadPtr();
		    LockMutex = ReadPtr();
		    UnlockMutex = ReadPtr();
		    flags = (uint)ReadLongInt();
		    LibraryParams = ReadPtr();
		    pReserved = ReadPtr();
		}

		public TPKCS11InitializeArgsNSS(int Alignment, int PointerSize, int LongIntSize) : 
			base(Alignment, PointerSize, LongIntSize)
		{
			// The base constructor has already nulled the shared fields and set FMaxFieldLength,
			// so only the added pointer needs initialising.
			LibraryParams = SBDynStruct.__Global.NullPtr();
		}
		
		public override void Destroy() 
		{
			base.Destroy();
		}
	}

	/// <summary>
	/// Library information: a nested version, a 32-byte manufacturer ID, flags, a 32-byte
	/// description and a second nested version.
	/// </summary>
	public class TPKCS11Info : TElDynStruct 
	{
		public TPKCS11Version cryptokiVersion;
		public byte[] manufacturerID;
		public uint flags;
		public byte[] libraryDescription;
		public TPKCS11Version libraryVersion;
		
		protected override void DoSerialize() 
		{
	        // WriteStruct serialises the nested version in place, so the two version bytes sit
	        // inline between the other fields.
	        WriteStruct(cryptokiVersion);
	        WriteArray(manufacturerID);
	        WriteLongInt((long)flags);
	        WriteArray(libraryDescription);
	        WriteStruct(libraryVersion);
		}

		protected override void DoDeserialize() 
		{
	        // ReadStruct fills the existing nested object, which is why the constructor must
	        // create both versions before any deserialisation.
	        ReadStruct(cryptokiVersion);
	        // ReadArray returns a new array of the stated length and replaces the one allocated in
	        // the constructor. The lengths here must equal those in the constructor and the native
	        // fixed-size fields.
	        manufacturerID = ReadArray(32);
	        flags = (uint)ReadLongInt();
	        libraryDescription = ReadArray(32);
	        ReadStruct(libraryVersion);
		}

		public TPKCS11Info(int Alignment, int PointerSize, int LongIntSize) : 
			base(Alignment, PointerSize, LongIntSize)
		{
	        cryptokiVersion = new TPKCS11Version(Alignment, PointerSize, LongIntSize);
	        libraryVersion = new TPKCS11Version(Alignment, PointerSize, LongIntSize);
	        SBUtils.__Global.SetLength(ref manufacturerID, 32);
	        SBUtils.__Global.SetLength(ref libraryDescription, 32);
	        flags = 0;
	        FMaxFieldLength = LongIntSize;
		}

		public override void Destroy() 
		{
			// FreeAndNil takes an object by reference, so each nested version goes through an
			// object local and the null result is cast back into the field.
			object Obj = cryptokiVersion;
	        SBUtils.__Global.FreeAndNil(ref Obj);
			cryptokiVersion = (TPKCS11Version)Obj;
			Obj = libraryVersion;
	        SBUtils.__Global.FreeAndNil(ref Obj);
			libraryVersion = (TPKCS11Version)Obj;
			// ReleaseArrays clears both byte arrays in one call before the base cleanup runs.
			SBUtils.__Global.ReleaseArrays(ref manufacturerID, ref libraryDescription);
			base.Destroy();
		}
	}

	/// <summary>
	/// Slot information: a 64-byte description, a 32-byte manufacturer ID, flags, and hardware and
	/// firmware versions.
	/// </summary>
	public class TPKCS11SlotInfo : TElDynStruct 
	{
		public byte[] slotDescription;
		public byte[] manufacturerID;
		public uint flags;
		public TPKCS11Version hardwareVersion;
		public TPKCS11Version firmwareVersion;
		
		protected override void DoSerialize() 
		{
		    WriteArray(slotDescription);
		    WriteArray(manufacturerID);
		    WriteLongInt((long)flags);
		    WriteStruct(hardwareVersion);
		    WriteStruct(firmwareVersion);
		}

		protected override void DoDeserialize() 
		{
		    // The description is 64 bytes, twice the manufacturer ID's 32, matching the
		    // constructor's SetLength calls.
		    slotDescription = ReadArray(64);
		    manufacturerID = ReadArray(32);
		    flags = (uint)ReadLongInt();
		    ReadStruct(hardwareVersion);
		    ReadStruct(firmwareVersion);
		}

		public TPKCS11SlotInfo(int Alignment, int PointerSize, int LongIntSize) : 
			base(Alignment, PointerSize, LongIntSize)
		{
	        hardwareVersion = new TPKCS11Version(Alignment, PointerSize, LongIntSize);
	        firmwareVersion = new TPKCS11Version(Alignment, PointerSize, LongIntSize);
	        SBUtils.__Global.SetLength(ref slotDescription, 64);
	        SBUtils.__Global.SetLength(ref manufacturerID, 32);
	        flags = 0;
	        FMaxFieldLength = LongIntSize;
		}

		public override void Destroy() 
		{
			object Obj = hardwareVersion;
	        SBUtils.__Global.FreeAndNil(ref Obj);
			hardwareVersion = (TPKCS11Version)Obj;
			Obj = firmwareVersion;
	        SBUtils.__Global.FreeAndNil(ref Obj);
			firmwareVersion = (TPKCS11Version)Obj;
			SBUtils.__Global.ReleaseArrays(ref slotDescription, ref manufacturerID);
			base.Destroy();
		}
	}

	/// <summary>
	/// Token information: four fixed-length text fields, eleven long counters and flags, two nested
	/// versions, and a 16-byte time field last.
	/// </summary>
	public class TPKCS11TokenInfo : TElDynStruct 
	{
		public byte[] _label;
		public byte[] manufacturerID;
		public byte[] model;
		public byte[] serialNumber;
		public uint flags;
		public uint ulMaxSessionCount;
		public uint ulSessionCount;
		public uint ulMaxRwSessionCount;
		public uint ulRwSessionCount;
		public uint ulMaxPinLen;
		public uint ulMinPinLen;
		public uint ulTotalPublicMemory;
		public uint ulFreePublicMemory;
		public uint ulTotalPrivateMemory;
		public uint ulFreePrivateMemory;
		public TPKCS11Version hardwareVersion;
		
		public TPKCS11Version firmwareVersion;
		public byte[] utcTime;
		
		protected override void DoSerialize() 
		{
		    WriteArray(_label);
		    WriteArray(manufacturerID);
		    WriteArray(model);
		    WriteArray(serialNumber);
		    // Counters are written one after another as longs. With LongIntSize 8 the eleven
		    // values from flags to ulFreePrivateMemory take 88 bytes, and with 4 they take 44.
		    WriteLongInt((long)flags);
		    WriteLongInt((long)ulMaxSessionCount);
		    WriteLongInt((long)ulSessionCount);
		    WriteLongInt((long)ulMaxRwSessionCount);
		    WriteLongInt((long)ulRwSessionCount);
		    WriteLongInt((long)ulMaxPinLen);
		    WriteLongInt((long)ulMinPinLen);
		    WriteLongInt((long)ulTotalPublicMemory);
		    WriteLongInt((long)ulFreePublicMemory);
		    WriteLongInt((long)ulTotalPrivateMemory);
		    WriteLongInt((long)ulFreePrivateMemory);
		    WriteStruct(hardwareVersion);
		    WriteStruct(firmwareVersion);
		    WriteArray(utcTime);
		}

		protected override void DoDeserialize() 
		{
		    // Array lengths 32, 32, 16, 16 and the final 16 for utcTime must agree with the
		    // constructor and with the order in DoSerialize.
		    _label = ReadArray(32);
		    manufacturerID = ReadArray(32);
		    model = ReadArray(16);
		    serialNumber = ReadArray(16);
		    flags = (uint)ReadLongInt();
		    ulMaxSessionCount = (uint)ReadLongInt();
		    ulSessionCount = (uint)ReadLongInt();
		    ulMaxRwSessionCount = (uint)ReadLongInt();
		    ulRwSessionCount = (uint)ReadLongInt();
		    ulMaxPinLen = (uint)ReadLongInt();
		    ulMinPinLen = (uint)ReadLongInt();
		    ulTotalPublicMemory = (uint)ReadLongInt();
		    ulFreePublicMemory = (uint)ReadLongInt();
		    ulTotalPrivateMemory = (uint)ReadLongInt();
		    ulFreePrivateMemory = (uint)ReadLongInt();
		    ReadStruct(hardwareVersion);
		    ReadStruct(firmwareVersion);
		    utcTime = ReadArray(16);
		}

		public TPKCS11TokenInfo(int Alignment, int PointerSize, int LongIntSize) : 
			base(Alignment, PointerSize, LongIntSize)
		{
	        // The nested versions must exist before ReadStruct fills them in DoDeserialize.
	        hardwareVersion = new TPKCS11Version(Alignment, PointerSize, LongIntSize);
	        firmwareVersion = new TPKCS11Version(Alignment, PointerSize, LongIntSize);
	        SBUtils.__Global.SetLength(ref _label, 32);
	        SBUtils.__Global.SetLength(ref manufacturerID, 32);
	        SBUtils.__Global.SetLength(ref model, 16);
	        SBUtils.__Global.SetLength(ref serialNumber, 16);
	        SBUtils.__Global.SetLength(ref utcTime, 16);
	        flags = 0;
	        FMaxFieldLength = LongIntSize;
		}

		public override void Destroy() 
		{
			object Obj = hardwareVersion;
	        SBUtils.__Global.FreeAndNil(ref Obj);
			hardwareVersion = (TPKCS11Version)Obj;
			Obj = firmwareVersion;
	        SBUtils.__Global.FreeAndNil(ref Obj);
			firmwareVersion = (TPKCS11Version)Obj;
	        // Each array is released on its own here, unlike the paired ReleaseArrays calls in the
	        // other classes.
	        SBUtils.__Global.ReleaseArray(ref _label);
	        SBUtils.__Global.ReleaseArray(ref manufacturerID);
	        SBUtils.__Global.ReleaseArray(ref model);
	        SBUtils.__Global.ReleaseArray(ref serialNumber);
	        SBUtils.__Global.ReleaseArray(ref utcTime);
			base.Destroy();
		}
	}

	/// <summary>
	/// Session information made of four C longs: slot ID, state, flags and device error.
	/// </summary>
	public class TPKCS11SessionInfo : TElDynStruct 
	{
		public uint slotID;
		public uint state;
		public uint flags;
		public uint ulDeviceError;
		
		protected override void DoSerialize() 
		{
		    WriteLongInt((long)slotID);
		    WriteLongInt((long)state);
		    WriteLongInt((long)flags);
		    WriteLongInt((long)ulDeviceError);
		}

		protected override void DoDeserialize() 
		{
		    slotID = (uint)ReadLongInt();
		    state = (uint)ReadLongInt();
		    flags = (uint)ReadLongInt();
		    ulDeviceError = (uint)ReadLongInt();
		}

		public TPKCS11SessionInfo(int Alignment, int PointerSize, int LongIntSize) : 
			base(Alignment, PointerSize, LongIntSize)
		{
	        FMaxFieldLength = LongIntSize;
		}
		
		public override void Destroy() 
		{
			base.Destroy();
		}
	}

	/// <summary>
	/// Object attribute: a type code, a pointer to the value buffer and that buffer's length in
	/// bytes.
	/// </summary>
	public class TPKCS11Attribute : TElDynStruct 
	{
		public uint _type;
		public nint pValue;
		public uint ulValueLen;
		
		protected override void DoSerialize() 
		{
		    WriteLongInt((long)_type);
		    WritePtr(pValue);
		    WriteLongInt((long)ulValueLen);
		}

		protected override void DoDeserialize() 
		{
		    _type = (uint)ReadLongInt();
		    // This read passes the current pValue to the ReadPtr overload, unlike the
		    // parameterless ReadPtr used in the initialization arguments.
		    pValue = ReadPtr(pValue);
		    ulValueLen = (uint)ReadLongInt();
		}

		public TPKCS11Attribute(int Alignment, int PointerSize, int LongIntSize) : 
			base(Alignment, PointerSize, LongIntSize)
		{
	        pValue = SBDynStruct.__Global.NullPtr();
	        // The widest field is either the pointer or the long. For example, PointerSize 8 with
	        // LongIntSize 4 gives 8.
	        FMaxFieldLength = (int)SBUtils.__Global.Max((long)LongIntSize, (long)PointerSize);
		}   

		public override void Destroy() 
		{
			base.Destroy();
		}
	}

	/// <summary>
	/// Mechanism descriptor: a mechanism code plus a parameter pointer and its length, laid out
	/// like the attribute struct.
	/// </summary>
	public class SB_CK_MECHANISM : TElDynStruct 
	{
		public uint mechanism;
		public nint pParameter;
		public uint ulParameterLen;
		
		protected override void DoSerialize() 
		{
		    WriteLongInt((long)mechanism);
		    WritePtr(pParameter);
		    WriteLongInt((long)ulParameterLen);
		}

		protected override void DoDeserialize() 
		{
		    mechanism = (uint)ReadLongInt();
		    // pParameter and ulParameterLen describe one buffer together, so they are written and
		    // read as an adjacent pair.
		    pParameter = ReadPtr(pParameter);
		    ulParameterLen = (uint)ReadLongInt();
		}

		public SB_CK_MECHANISM(int Alignment, int PointerSize, int LongIntSize) : 
			base(Alignment, PointerSize, LongIntSize)
		{
	        pParameter = SBDynStruct.__Global.NullPtr();
	        FMaxFieldLength = (int)SBUtils.__Global.Max((long)LongIntSize, (long)PointerSize);
		}   

		public override void Destroy() 
		{
			base.Destroy();
		}
	}

	/// <summary>
	/// Mechanism limits: minimum and maximum key size and flags, each a C long.
	/// </summary>
	public class TPKCS11MechanismInfo : TElDynStruct 
	{
		public uint ulMinKeySize;
		public uint ulMaxKeySize;
		public uint flags;
		
		protected override void DoSerialize() 
		{
		    WriteLongInt((long)ulMinKeySize);
		    WriteLongInt((long)ulMaxKeySize);
		    WriteLongInt((long)flags);
		}

		protected override void DoDeserialize() 
		{
		    ulMinKeySize = (uint)ReadLongInt();
		    ulMaxKeySize = (uint)ReadLongInt();
		    flags = (uint)ReadLongInt();
		}

		public TPKCS11MechanismInfo(int Alignment, int PointerSize, int LongIntSize) : 
			base(Alignment, PointerSize, LongIntSize)
		{
	        // FMaxFieldLength still takes PointerSize into account even though every field here is
	        // a long.
	        FMaxFieldLength = (int)SBUtils.__Global.Max((long)LongIntSize, (long)PointerSize);
		}   

		public override void Destroy() 
		{
			base.Destroy();
		}
	}

	/// <summary>
	/// Array of C unsigned longs whose element width follows LongIntSize. It is fixed at
	/// construction, and the count cannot change afterwards.
	/// </summary>
	public class TElUlongArray : TElDynStruct 
	{
		/// <summary>
		/// True only when LongIntSize is 8. It decides which of the two buffers is read and
		/// written.
		/// </summary>
		protected bool FIs64;
		protected int FCount;

		public uint[] Buf32;
		public ulong[] Buf64;
		
		/// <summary>
		/// Writes FCount elements from the buffer chosen by FIs64. With Count 0 the loop body never
		/// runs and nothing is written.
		/// </summary>
		protected override void DoSerialize() 
		{	
			int I;
			
		    for (I = 0; I <= FCount - 1; I++)
		    {
		        if (FIs64)
		        {
		            WriteLongInt((long)Buf64[I]);
		        }
		        else
		        {
		            WriteLongInt((long)Buf32[I]);
		        }
		    }
		}

		protected override void DoDeserialize() 
		{

			int I;
			
		    for (I = 0; I <= FCount - 1; I++)
		    {
		        if (FIs64)
		        {
		            // Deserialising fills the existing buffer in place, so it relies on the buffer
		            // sized by the constructor.
		            Buf64[I] = (ulong)ReadLongInt();
		        }
		        else
		        {
		            Buf32[I] = (uint)ReadLongInt();
		        }
		    }
		}

		public TElUlongArray(int Alignment, int PointerSize, int LongIntSize, int Count) : 
			base(Alignment, PointerSize, LongIntSize)
		{
	        FCount = Count;
	        // For example, LongIntSize 4 with Count 3 selects Buf32, and the three elements go out
	        // as 4-byte longs. Any other size than 8 also selects Buf32.
	        FIs64 = (LongIntSize == 8);
	        // Both buffers get Count elements, but only the one selected by FIs64 is serialised.
	        // Callers must fill and read that one.
	        SBUtils.__Global.SetLength(ref Buf32, FCount);
	        SBUtils.__Global.SetLength(ref Buf64, FCount);
		}

		public override void Destroy() 
		{
			base.Destroy();
		}

		public bool Is64
		{
			get { return FIs64; }
		}

		public int Count
		{
			get { return FCount; }
		}
	}
}
