/*
 * Wraps the Request bytes in three nested ASN.1 layers to form a timestamp request. The bytes go
 * into an OCTET STRING inside a [0] tag, which is paired with the PKCS#7 data OID in a SEQUENCE.
 * That SEQUENCE is then paired with the timestamp-request OID in an outer SEQUENCE.
 */
using System.ComponentModel;
using SBAuthenticode;
using SBUtils;
using SBASN1;
using SBConstants;
using System.Runtime.InteropServices;

namespace SBAuthenticode
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[ToolboxItem(false)]
	public class TElAuthenticodeProcessor : TSBDisposableBase
	{
		protected byte[] CreateTSPRequest(byte[] Request)
		{
			{
				byte[][] parts = null;
				byte[] content;
				
				try
				{
					SBUtils.__Global.SetLength(ref parts, 1);
					parts[0] = SBASN1.__Global.WriteOctetString(SBUtils.__Global.StringOfBytes(Request));
					content = SBASN1.__Global.WriteA0(parts);
					
					// The array is reused with two slots: in each SEQUENCE, slot 0 holds an OID
					// and slot 1 holds the previous layer's encoding.
					SBUtils.__Global.SetLength(ref parts, 2);

					parts[0] = SBASN1.__Global.WriteOID(SBConstants.__Global.SB_OID_PKCS7_DATA);
					parts[1] = content;
					content = SBASN1.__Global.WriteArraySequence(parts);
					
					parts[0] = SBASN1.__Global.WriteOID(__Global.SB_OID_TIMESTAMP_REQUEST);
					parts[1] = content;
					return SBASN1.__Global.WriteArraySequence(parts);
				}
				finally
				{
				
					parts = null;
					content = null;
				}
			}
		}
	}
}
