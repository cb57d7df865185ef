/*
 * Holds an other-name entry as two raw byte arrays, an OID and a value, which the properties read
 * and write directly without copying or checking.
 */
namespace SBX509Ext {
using System;
using SBUtils;
using SBASN1;
using SBASN1Tree;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
public partial class TElOtherName: System.MarshalByRefObject
{
	internal byte[] FOID;
	internal byte[] FValue;
	public TElOtherName()
	{
	}
	
	public byte[] OID
	{
		get
		{
			return FOID;
		}
		set
		{
			FOID = value;
		}
	}
	
	public byte[] Value
	{
		get
		{
			return FValue;
		}
		set
		{
			FValue = value;
		}
	}
}
}
