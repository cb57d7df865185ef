/*
 * Private TElSSHKey helpers for handling private key material. One reads FKeyBlob and FAlgorithm
 * and turns the key into a flat byte blob, decoding the RSA or DSA components in two passes and
 * concatenating them in a fixed order. The others stand alone: an in-place AES-CBC encryption, a
 * whole-buffer 3DES-CBC decryption, a wrapper that splits a long header value into quoted,
 * backslash-continued lines, and a normaliser for big-integer byte strings. None of them calls
 * another here, and none writes to a field.
 */
using System;
using SBUtils;
using SBStrUtils;
using SBCryptoProv;
using SBPublicKeyCrypto;
using SBSymmetricCrypto;
using static SBUtils.__Global;
using static SBStrUtils.__Global;

namespace SBSSHKeyStorage
{
    public partial class TElSSHKey : TSBDisposableBase
    {
	    #region Private methods

	    /// <summary>
	    /// Returns an empty array in four cases: FKeyBlob is empty, FAlgorithm is neither 0 nor 1,
	    /// any component comes back with zero length, or the second decode fails. Callers cannot
	    /// tell these cases apart.
	    /// </summary>
	    private byte[] Tel_ssh_write_encrypted_private_key()
	    {
	    	byte[] blob;
	    	int nlen;
	    	int elen;
	    	int dlen;
	    	int plen;
	    	int qlen;
	    	int dplen;
	    	int dqlen;
	    	int ilen;
	    	int plen1;
	    	int qlen1;
	    	int glen;
	    	int ylen;
	    	int xlen;
	    	byte[] nptr = null;
	    	byte[] eptr = null;
	    	byte[] dptr = null;
	    	byte[] pptr1 = null;
	    	byte[] pptr = null;
	    	byte[] qptr = null;
	    	byte[] dpptr = null;
	    	byte[] dqptr = null;
	    	byte[] iptr = null;
	    	byte[] tmpblob = null;
	    	byte[] qptr1 = null;
	    	byte[] gptr = null;
	    	byte[] xptr = null;
	    	byte[] yptr = null;
	    	TElRSAKeyMaterial rmaterial;
	    	TElDSAKeyMaterial dmaterial;
	    	
	    	blob = null;
	    	
	    	try 
	    	{
		    	SetLength(ref blob, 0);
		    	if ((FKeyBlob != null ? FKeyBlob.Length : 0) > 0)
		    	{
		    		if (FAlgorithm == 0)
		    		{
		    			nlen = 0;
		    			elen = 0;
		    			dlen = 0;
		    			plen = 0;
		    			qlen = 0;
		    			dplen = 0;
		    			dqlen = 0;
		    			ilen = 0;
		    			rmaterial = new TElRSAKeyMaterial();

		    			try {
		    				// First pass: the output buffers are still null, and only the lengths
		    				// this call writes are used; its return value is ignored.
		    				rmaterial.DecodePrivateKey(FKeyBlob, 0, (FKeyBlob != null ? FKeyBlob.Length : 0), ref nptr, 0, ref nlen, ref eptr, 0, ref elen, ref dptr, 0, ref dlen, ref pptr, 0, ref plen, ref qptr, 0, ref qlen, ref dpptr, 0, ref dplen, ref dqptr, 0, ref dqlen, ref iptr, 0, ref ilen);
		    				// Every one of the eight RSA components must be present, or the result
		    				// is empty.
		    				if (!((nlen > 0) && (elen > 0) && (dlen > 0) && (plen > 0) && (qlen > 0) && (dplen > 0) && (dqlen > 0) && (ilen > 0)))
		    				{
			    				return blob;
			    			}

		    				SetLength(ref nptr, nlen);
		    				SetLength(ref eptr, elen);
		    				SetLength(ref dptr, dlen);
		    				SetLength(ref pptr, plen);
		    				SetLength(ref qptr, qlen);
		    				SetLength(ref dpptr, dplen);
		    				SetLength(ref dqptr, dqlen);
		    				SetLength(ref iptr, ilen);
		    				// Second pass fills the sized buffers and writes the lengths again;
		    				// the arrays are then trimmed to those lengths.
		    				if (rmaterial.DecodePrivateKey(FKeyBlob, 0, (FKeyBlob != null ? FKeyBlob.Length : 0), ref nptr, 0, ref nlen, ref eptr, 0, ref elen, ref dptr, 0, ref dlen, ref pptr, 0, ref plen, ref qptr, 0, ref qlen, ref dpptr, 0, ref dplen, ref dqptr, 0, ref dqlen, ref iptr, 0, ref ilen)) 
		    				{
		    					SetLength(ref nptr, nlen);
		    					SetLength(ref eptr, elen);
		    					SetLength(ref dptr, dlen);
		    					SetLength(ref pptr, plen);
		    					SetLength(ref qptr, qlen);
		    					SetLength(ref iptr, ilen);
		    					
		    					// The order is e, d, n, the value decoded into iptr, p, q, each
		    					// passed through Remove0; dp and dq are decoded but left out of
		    					// the blob.
		    					tmpblob = SBConcatMultipleArrays(new byte[][]{this.Remove0(eptr), this.Remove0(dptr), this.Remove0(nptr), this.Remove0(iptr), this.Remove0(pptr), this.Remove0(qptr)});
		    					
		    					SetLength(ref blob, (tmpblob != null ? tmpblob.Length : 0));
		    					// blob is a separate array from tmpblob, so releasing tmpblob in
		    					// the outer finally leaves the result intact.
		    					SBMove(tmpblob, 0, blob, 0, (blob != null ? blob.Length : 0));
		    				}
		    			} finally {
		    				// Frees the key material on every path, including the early return
		    				// above.
		    				object TempObject = rmaterial;
		    				FreeAndNil(ref TempObject);
		    				rmaterial = (TElRSAKeyMaterial)TempObject;
		    			}
		    		} else if (FAlgorithm == 1) {

		    			SetLength(ref tmpblob, 0);

		    			dmaterial = new TElDSAKeyMaterial();

		    			try 
		    			{
		    				plen1 = 0;
		    				qlen1 = 0;
		    				glen = 0;
		    				ylen = 0;
		    				xlen = 0;

		    				// Uses the same two-pass pattern as the RSA branch: lengths first,
		    				// then a decode into buffers of those sizes.
		    				dmaterial.DecodePrivateKey(FKeyBlob, 0, (FKeyBlob != null ? FKeyBlob.Length : 0), ref pptr1, 0, ref plen1, ref qptr1, 0, ref qlen1, ref gptr, 0, ref glen, ref yptr, 0, ref ylen, ref xptr, 0, ref xlen);

		    				if (!((plen1 > 0) && (qlen1 > 0) && (glen > 0) && (ylen > 0) && (xlen > 0)))
			    			{
			    				return blob;
			    			}

		    				SetLength(ref pptr1, plen1);
		    				SetLength(ref qptr1, qlen1);
		    				SetLength(ref gptr, glen);
		    				SetLength(ref xptr, xlen);
		    				SetLength(ref yptr, ylen);
		    				if (dmaterial.DecodePrivateKey(FKeyBlob, 0, (FKeyBlob != null ? FKeyBlob.Length : 0), ref pptr1, 0, ref plen1, ref qptr1, 0, ref qlen1, ref gptr, 0, ref glen, ref yptr, 0, ref ylen, ref xptr, 0, ref xlen)) 
		    				{
		    					SetLength(ref pptr1, plen1);
		    					SetLength(ref qptr1, qlen1);
		    					SetLength(ref gptr, glen);
		    					SetLength(ref xptr, xlen);
		    					SetLength(ref yptr, ylen);
		    					// The output order p, g, q, y, x differs from the decode order p,
		    					// q, g, y, x.
		    					tmpblob = SBConcatMultipleArrays(new byte[][]{
								Remove0(pptr1), 
								Remove0(gptr), 
								Remove0(qptr1), 
								Remove0(yptr), 
								Remove0(xptr) } );
		    					
		    					SetLength(ref blob, (tmpblob != null ? tmpblob.Length : 0));
		    					SBMove(tmpblob, 0, blob, 0, (blob != null ? blob.Length : 0));
		    				}
		    			} finally {
		    				object TempObject = dmaterial;
		    				FreeAndNil(ref TempObject);
		    				dmaterial = (TElDSAKeyMaterial)TempObject;
		    			}
		    		}
		    	}
		    	return blob;

	    	}  finally {
	    		// Runs after the return value is taken and releases every temporary component
	    		// array, but not blob.
	    		ReleaseArray(ref nptr);
	    		ReleaseArray(ref eptr);
	    		ReleaseArray(ref dptr);
	    		ReleaseArray(ref pptr1);
	    		ReleaseArray(ref pptr);
	    		ReleaseArray(ref qptr);
	    		ReleaseArray(ref dpptr);
	    		ReleaseArray(ref dqptr);
	    		ReleaseArray(ref iptr);
	    		ReleaseArray(ref tmpblob);
	    		ReleaseArray(ref qptr1);
	    		ReleaseArray(ref gptr);
	    		ReleaseArray(ref xptr);
	    		ReleaseArray(ref yptr);
	    	}
	    }

	    /// <summary>
	    /// Encrypts Blob from Index for Size bytes in place with AES-CBC, using KeyStr as the key,
	    /// a 16-byte zero IV and no padding. A Size of 40 returns false without touching Blob,
	    /// since 40 % 16 = 8; a Size of 0 passes the check. If Encrypt throws, both objects are
	    /// still freed.
	    /// </summary>
	    private bool TransformBlobCBC(byte[] Blob, int Index, int Size, byte[] KeyStr)
	    {
	    	TElAESSymmetricCrypto obj;
	    	TElSymmetricKeyMaterial kmat;
	    	int tmp;
	    	bool result = false;
	    	if (Size % 16 > 0)
	    		return result;
	    	
	    	obj = new TElAESSymmetricCrypto(28679, TSBSymmetricCryptoMode.cmCBC, (TElCustomCryptoProvider)null);
	    	
	    	obj.Padding = TSBSymmetricCipherPadding.cpNone;
	    	
	    	kmat = new TElSymmetricKeyMaterial((TElCustomCryptoProvider)null);

	    	try 
	    	{
		    	kmat.Key = KeyStr;
		    	kmat.IV = SBUtils.__Global.ZeroArray(16);
		    	
		    	obj.KeyMaterial = kmat;
		    	tmp = Size;
		    	// Source and destination are the same array and offset, so the plaintext is
		    	// overwritten. tmp goes in as Size and receives the output length.
		    	obj.Encrypt(Blob, Index, Size, ref Blob, Index, ref tmp);
		    	result = true;
	    	}  finally {
                object TempObject = (object)obj;
	    		FreeAndNil(ref TempObject);
                obj = (TElAESSymmetricCrypto)TempObject;
                TempObject = (object)kmat;
	    		FreeAndNil(ref TempObject);
                kmat = (TElSymmetricKeyMaterial)TempObject;
	    	}
	    	return result;
	    }

	    /// <summary>
	    /// Returns name plus value plus CRLF, or an empty string for an empty value. A value of at
	    /// least 70 - l characters is quoted and wrapped. For a 10-character name and a
	    /// 100-character value, the first line holds 58 characters after the quote and J becomes
	    /// 58. The remaining 42 fail the &gt; 69 test, so they go on the last line before the
	    /// closing quote.
	    /// </summary>
	    private string get_save_item(string ItemName, string ItemValue)
	    {
	    	int itemLength;
	    	int l;
	    	int J;
	    	string result = "";

	    	itemLength = (ItemValue != null ? ItemValue.Length : 0);
	    	l = (ItemName != null ? ItemName.Length : 0);
	    	
	    	if (itemLength > 0)
	    	{
	    		if (itemLength < 70 - l)
	    			result = ItemName + ItemValue;
	    		else 
	    		{
	    			J = 0;
	    			result = ItemName + "\"" + StringSubstring(ItemValue, J, 70 - l - 2) + "\\" + "\r\n";
	    			
	    			J = 70 - l - 2;
	    			
	    			// Middle lines carry 69 characters plus a backslash. The first line also
	    			// totals 70 characters: name, quote, 68 - l characters and the backslash.
	    			while (itemLength - J > 69)
	    			{
	    				result = result + StringSubstring(ItemValue, J, 69) + "\\" + "\r\n";
	    				J = J + 70 - 1;
	    			}
	    			
	    			result = result + StringSubstring(ItemValue, J, itemLength - J) + "\"";
	    		}
	    		result += "\r\n";
	    	}
	    	return result;
	    }

	    /// <summary>
	    /// Decrypts Blob with 3DES-CBC, using Key, a zero 8-byte IV and no padding, and writes the
	    /// result back into Blob.
	    /// </summary>
	    private void RecodeBlob(byte[] Key, ref byte[] Blob)
	    {
	    	TEl3DESSymmetricCrypto tdesCrypto;
	    	TElSymmetricKeyMaterial kmat;
	    	int tmpSize;
	    	byte[] tmpArray = null;
	    	
	    	tdesCrypto = new TEl3DESSymmetricCrypto(TSBSymmetricCryptoMode.cmCBC, (TElCustomCryptoProvider)null);
	    	tdesCrypto.Padding = TSBSymmetricCipherPadding.cpNone;
	    	kmat = new TElSymmetricKeyMaterial((TElCustomCryptoProvider)null);

	    	try 
	    	{
		    	kmat.Key = Key;
		    	kmat.IV = SBUtils.__Global.ZeroArray(8);
		    	
		    	tdesCrypto.KeyMaterial = kmat;
		    	
		    	// The ciphertext is copied first because Decrypt's output buffer is Blob itself;
		    	// tmpSize goes in as the input length and comes back as the output length.
		    	tmpSize = (Blob != null ? Blob.Length : 0);
		    	SetLength(ref tmpArray, tmpSize);
		    	SBMove(Blob, 0, tmpArray, 0, tmpSize);
		    	
		    	tdesCrypto.Decrypt(tmpArray, 0, tmpSize, ref Blob, 0, ref tmpSize);
		    	ReleaseArray(ref tmpArray);
	    	}  finally {
                object TempObject = (object)tdesCrypto;
	    		FreeAndNil(ref TempObject);
                tdesCrypto = (TEl3DESSymmetricCrypto)TempObject;
                TempObject = (object)kmat;
	    		FreeAndNil(ref TempObject);
                kmat = (TElSymmetricKeyMaterial)TempObject;
	    	}
	    }

	    /// <summary>
	    /// Drops leading zero bytes, then prepends one zero when the first byte has its top bit set
	    /// or nothing is left. So {0,0,0x80,1} becomes {0,0x80,1}, {0,0} becomes {0} and {0,0x7F}
	    /// becomes {0x7F}. Null or empty input is left as is.
	    /// </summary>
	    private void FixMPInt(ref byte[] Value)
	    {
	    	if ((Value != null ? Value.Length: 0) == 0)
	    		return;
	    	int J;
	    	
	    	J = 0;
	    	while ((J < Value.Length) && (Value[J] == 0))
	    		J++;
	    	
	    	if (J > 0)
	    	{
	    		// Shifts the significant bytes to the front, then cuts J bytes off the end.
	    		SBMove(Value, J, Value, 0, (Value != null ? Value.Length: 0) - J);
	    		SetLength(ref Value, (Value != null ? Value.Length: 0) - J + 0);
	    	}
	    	
	    	if (((Value != null ? Value.Length: 0) == 0) || (Value[0] >= 128))
	    		Value = SBConcatArrays((byte)0, Value);
	    }
    	#endregion
    }
}
