/*
 * Implements the binary decryption transform. It looks for EncryptedData elements under the node
 * or nodes it is given and decrypts each one with a TElXMLDecryptor. The decrypted bytes from
 * every element are joined, in the order found, into FTransformedData. The configured key data is
 * tried first. If that fails and an OnKeyData callback is set, the callback is asked for other
 * keys until decryption succeeds or the callback declines. The nested MetaClass is a single shared
 * instance that reports the algorithm URI and creates new instances, and the static methods pass
 * their calls on to it.
 */
using System;
using SBUtils;
using SBXMLDefs;
using SBXMLEnc;
using SBXMLCore;
using SBXMLSec;
using SBXMLTransform;

namespace SBXMLEnc
{
	public  class TElXMLBinaryDecryptionTransform : TElXMLCustomDecryptionTransform
	{
		public class MetaClass : TElXMLCustomDecryptionTransform.MetaClass
		{
			/// <summary>
			/// Set once in the static constructor and shared by all callers.
			/// </summary>
			internal new static readonly TElXMLBinaryDecryptionTransform.MetaClass fInstance;
			public MetaClass() {}
			public static new TElXMLBinaryDecryptionTransform.MetaClass Instance
			{
				get
				{
					return fInstance;
				}
			}

			public override Type ActualType
			{
				get
				{
					return typeof(TElXMLBinaryDecryptionTransform);
				}
			}

		    static MetaClass()
			{
				fInstance = new TElXMLBinaryDecryptionTransform.MetaClass();
			}

			public override String GetDefaultTransformAlgorithmURI()
			{
				return "http://www.w3.org/2002/07/decrypt#Binary";
			}

			public override Boolean IsTransformAlgorithmSupported(String Algorithm)
			{
				// Uses an exact, case-sensitive string comparison, so a URI that differs in any
				// character is not supported.
				return 
		       (  Algorithm == "http://www.w3.org/2002/07/decrypt#Binary");
			}
			
			
			public override object @new()
			{
    			return new TElXMLBinaryDecryptionTransform();
			}
		}
		
		/// <summary>
		/// The copy is a TElXMLBinaryDecryptionTransform, carrying the URI, key data,
		/// callback and every exception entry.
		/// </summary>
		protected internal override TElXMLTransform Clone()
		    {
				TElXMLBinaryDecryptionTransform  _this = this;
		        int i = 0;
                TElXMLTransform  res = new TElXMLBinaryDecryptionTransform();
                res.TransformAlgorithmURI = FTransformAlgorithmURI;
		        ((TElXMLCustomDecryptionTransform) res).FKeyData = FKeyData;
		        ((TElXMLCustomDecryptionTransform) res).FOnKeyData = FOnKeyData;
		        // Entries are read through the indexer up to FExcepts.Count, and each one is
		        // cloned on its own.
		        int i1    = FExcepts.Count;
    			for (i = 0; i <= i1 - 1; i++)
    			{
			        ((TElXMLCustomDecryptionTransform) res).Add(_this[i].Clone());
			    }
		    
		        return res;
       }


		
		/// <summary>
		/// Returns the bytes from one EncryptedData element, or throws EElXMLTransformError if no
		/// key leads to a result code of 0 or 34050.
		/// </summary>
		protected internal byte[] DecryptBinary(TElXMLDOMElement EncryptedData)
		{
			TElXMLDecryptor decryptor = null;
		    TElXMLKeyInfoData keyData = null;
			Int32 rv = 0;
		    Byte[] tmpData = null;
			SBUtils.__Global.SetLength(ref tmpData, 0);
		    
		    decryptor = new TElXMLDecryptor(null);
			try
			{
                decryptor.Load(EncryptedData);
		        
		        if (this.FKeyData != null)
		        {
		            // Whether the key goes into KeyEncryptionKeyData or KeyData depends on the
		            // decryptor's EncryptKey flag after Load.
		            if (decryptor.EncryptKey)
		                decryptor.KeyEncryptionKeyData = this.FKeyData;
		            else
		                decryptor.KeyData = this.FKeyData;
		                
		            rv = decryptor.Decrypt(EncryptedData.OwnerDocument);
		        }
		        else
		        {
                    // With no preset key, this gives rv a value other than 0 or 34050. The
                    // callback loop below then runs if a callback exists; if not, the method
                    // throws.
                    rv = 34303;
		        }
		        
		        if (this.FOnKeyData != null)
		        {
					// keyData is not reset between passes. If the callback returns true but leaves
					// it null, the next attempt reuses whatever key was set before.
					while (rv != 0 && rv != 34050)
					{
		                if (this.FOnKeyData(this, EncryptedData, decryptor, rv, ref keyData) == false)
		                    break;

		                if (keyData != null)
		                {
				            if (decryptor.EncryptKey)
		                        decryptor.KeyEncryptionKeyData = keyData;
		    		        else
		                        decryptor.KeyData = keyData;
		                }
		                
		                rv = decryptor.Decrypt(EncryptedData.OwnerDocument);
                    }
                }
                    
		        // Only these two codes count as success; any other code is put into the exception
		        // message in hex.
		        if (rv == 0 || rv == 34050)
		        {
		            tmpData = decryptor.DecryptedData;
		        }
		        else
				    throw new EElXMLTransformError(725516, "Binary decryption transform failed. Error code: 0x{0:x}", rv);
            }
			finally
			{
				// The decryptor is freed even when Decrypt or the callback throws.
				object _temp1 = decryptor; SBUtils.__Global.FreeAndNil(ref _temp1); decryptor = (TElXMLDecryptor)_temp1;
			}
		    return tmpData;
		}

		
		public static String GetDefaultTransformAlgorithmURI()
		{
    		return MetaClass.fInstance.GetDefaultTransformAlgorithmURI();
		}
		
		
		public static Boolean IsTransformAlgorithmSupported(String Algorithm)
		{
    		return MetaClass.fInstance.IsTransformAlgorithmSupported(Algorithm);
		}
		
		
		public override Int16 TransformData(Byte[] Data)
		{
		    // Clears any earlier output and then always throws, because this transform cannot take
		    // raw bytes.
		    ClearData();

            throw new EElXMLTransformError(725514, "Cann't apply {0} transform to binary data. ({1})", "Binary Decryption", "");
		}
		
		public override Int16 TransformData(TElXMLDOMNode Node, TElXMLDOMNode Reference)
		{
			TElXMLBinaryDecryptionTransform _this = this;
		    ClearData();

            // rv is never changed, so this overload always returns 1, including when Node is null
            // and the output stays cleared.
            Int16 rv = 1;
		    if (Node == null)
		        return rv;
		        
		    TElXMLNodeSet n = _this.GetEncryptedDataElements(Node);
			try
			{
                for (Int32 i = 0; i <= n.Count - 1; i++)
                {
			        // Only element nodes (type 1) are decrypted; other node kinds in the set are
			        // skipped.
			        if (n[i].NodeType == 1)
					    FTransformedData = SBUtils.__Global.SBConcatArrays(FTransformedData, _this.DecryptBinary(n[i] as TElXMLDOMElement));
				}
            }
			finally
			{
				// The node set is freed even if DecryptBinary throws. In that case
				// FTransformedData keeps the parts decrypted before the failure.
				object _temp2 = n; SBUtils.__Global.FreeAndNil(ref _temp2); n = (TElXMLNodeSet)_temp2;
			}
		        
		    return rv;
		}
		
		public override Int16 TransformData(TElXMLDOMNodeList Nodes, TElXMLDOMNode[] Reference)
		{
			TElXMLBinaryDecryptionTransform _this = this;
		    ClearData();

            Int16 rv = 1;
		    if (Nodes == null)
		        return rv;
		        
		    // Each node is searched on its own, so the output is the results for the first node,
		    // then the second, and so on. For example, nodes holding 2 and 1 elements give three
		    // decrypted parts in that order.
		    for (Int32 i = 0; i <= Nodes.Length - 1; i++)
		    {
				TElXMLNodeSet n = _this.GetEncryptedDataElements(Nodes[i]);
				try
				{
                	for (Int32 j = 0; j <= n.Count - 1; j++)
                	{
			            if (n[j].NodeType == 1)
						    FTransformedData = SBUtils.__Global.SBConcatArrays(FTransformedData, _this.DecryptBinary(n[j] as TElXMLDOMElement));
                    }
				}
					
				finally
				{
					object _temp3 = n; SBUtils.__Global.FreeAndNil(ref _temp3); n = (TElXMLNodeSet)_temp3;
				}
			}
            
		    return rv;
		}

	    /// <summary>
	    /// Returns the shared singleton, not a new MetaClass.
	    /// </summary>
	    public override TElXMLTransform.MetaClass GetMetaClass()
		{
			return MetaClass.fInstance;
		}
		
		public TElXMLBinaryDecryptionTransform() : base()
	    {

		}
	}
}
