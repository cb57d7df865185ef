/*
 * Keeps a CRL extension's number as a 32-bit integer, with a fixed extension OID. SetValue reads
 * the number from a DER INTEGER that has tag 2 and a single length byte. GetValue writes it back
 * as a six-byte INTEGER that always carries four content bytes. Clear resets the number to zero.
 */
using SBUtils;
using System;
using SBConstants;
using SBTypes;
using SBX509;
using SBStrUtils;
using SBASN1Tree;
using SBASN1;
using SBRDN;
using SBSocket;
using SBStringList;
using SBHTTPSClient;
using SBX509Ext;
using System.Net.Sockets;

namespace SBCRL
{
	/// <summary>
	/// The class implements TElCRLNumberCRLExtension
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
	public class TElCRLNumberCRLExtension : SBX509Ext.TElCustomExtension
	{
	
	  private int FNumber; // integer
	
	
	  /// <summary>
	  /// Resets the number to zero, which is also the value GetValue writes if SetValue never
	  /// accepts input.
	  /// </summary>
	  protected internal override void Clear(){
	  	FNumber = 0;
	  }
	
	
	  protected internal override byte[] GetOID(){
	  	return (byte[])__Global.SB_OID_EXT_CRLNUMBER;
	  }
	
	
	  protected internal override void SetOID(byte[] Value){
	  	// value is fixed for this type of extension
	  }
	
	
	  /// <summary>
	  /// Returns without changing FNumber when the input is shorter than 2 bytes, the tag is not 2,
	  /// or the length byte claims more bytes than follow. Example: {2,2,0x01,0x00} gives Temp
	  /// {0x01,0x00}; the loop reads 0x00 shifted by 0, then 0x01 shifted by 8, so FNumber becomes
	  /// 256.
	  /// </summary>
	  protected internal override void SetValue(byte[] Value){
	  	int I, J;
		int N;
		byte[] Temp = null;
		int ValueLen = (((Value) != null) ? ((System.Array)Value).Length : 0);
		if (ValueLen < 2)
			return;
		if (Value[0] != 2)
			return;
		N = Value[1];
		if (N > ValueLen - 2)
			return;
		SBUtils.__Global.SetLength(ref Temp, N);
		SBUtils.__Global.Move(Value, 2, Temp, 0, N);
		// FNumber is cleared only after the input passes every check, so rejected input keeps the
		// earlier number.
		FNumber = 0;
		J = 0;
	
	    I = (((Temp) != null) ? ((System.Array)Temp).Length : 0);
		
		while (I > 0 && J < 32)
		{
			// Bytes are read big-endian from the end; with more than four content bytes only the
			// low four are read.
			FNumber |= (int)(((byte)(Temp[I - 1])) << J);
			J += 8;
			I--;
		}
	  }
	
	
	  /// <summary>
	  /// The output has four content bytes even for small numbers, so 256 becomes 02 04 00 00 01
	  /// 00.
	  /// </summary>
	  protected internal override byte[] GetValue(){
	  	byte[] Result = null;
		SBUtils.__Global.SetLength(ref Result, 6);
		Result[0] = 2; // INTEGER
		Result[1] = 4; // length 4
		Result[2] = (byte)((FNumber >> 24));
		Result[3] = (byte)(((FNumber >> 16)) & 255);
		Result[4] = (byte)(((FNumber >> 8)) & 255);
		Result[5] = (byte)((FNumber & 255));
		return Result;
	  }
	  public TElCRLNumberCRLExtension()
	  {
	  }
	
	
	  public int Number{
	  	get{return FNumber;} 
		set{FNumber = value;} 
	  }
	}
}
