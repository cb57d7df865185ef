/*
 * Implements the binary form of the decryption transform. For a node, or for each node in a list,
 * it collects the xenc:EncryptedData elements through the base class, decrypts each with its own
 * TElXMLDecryptor, and appends the plaintext bytes to FTransformedData. The configured key data is
 * tried first. If that does not end in an accepted code, the OnKeyData handler is asked for new
 * key data until decryption succeeds or the handler returns false. Byte input is rejected. The
 * nested MetaClass binds the class to its algorithm URI and creates new instances.
 */
using System;
using SBUtils;
using SBXMLCore;
using SBXMLDefs;
using SBXMLSec;
using SBXMLTransform;

namespace SBXMLEnc

{
	public class TElXMLBinaryDecryptionTransform : TElXMLCustomDecryptionTransform
	{

		/// <summary>
		/// Algorithm URI, key data and handler are assigned directly to the copy. Each Except entry
		/// is added as the result of its own Clone, so the copy gets its own list.
		/// </summary>
		protected internal override SBXMLTransform.TElXMLTransform Clone()
		{
			TElXMLBinaryDecryptionTransform Result;
			int i;

			Result = new TElXMLBinaryDecryptionTransform();
			Result.TransformAlgorithmURI = FTransformAlgorithmURI;
			Result.FKeyData = FKeyData;
			Result.FOnKeyData = FOnKeyData;

			for (i = 0; i <= (FExcepts.Count - 1); i++)
				Result.Add(this[i].Clone());

			return Result;
		}

		/// <summary>
		/// Returns the plaintext bytes of one EncryptedData element. A final code other than 0x8500
		/// or 0x8502 raises EElXMLTransformError with the code in hex. A new decryptor is made for
		/// each call and freed in finally, also when an exception is thrown.
		/// </summary>
		protected internal byte[] DecryptBinary(TElXMLDOMElement EncryptedData)
		{
			byte[] Result;
			TElXMLDecryptor Decryptor;
			TElXMLKeyInfoData KeyData = null;
			int Err;

			Result = new byte[0];

			Decryptor = new TElXMLDecryptor(null);
			try
			{
				Decryptor.Load(EncryptedData);

				// Load must come first: EncryptKey, read from the loaded element, decides whether
				// the key is set as the key-encryption key or as the data key. Without FKeyData
				// the code starts as one that is not accepted, so the loop below runs.
				if (FKeyData != null)
				{
					if (Decryptor.EncryptKey)
						Decryptor.KeyEncryptionKeyData = FKeyData;
					else Decryptor.KeyData = FKeyData;
					Err = Decryptor.Decrypt(EncryptedData.OwnerDocument);
				}
				else
					Err = 0x85FF;

				// The handler gets the last error code and may return new key data through
				// KeyData. A null KeyData keeps the current key and retries. The loop ends only on
				// an accepted code or when the handler returns false; returning false leads to the
				// exception below.
				if (FOnKeyData != null)
					while (true)
					{
						if ((Err == 0x8500) || 
							(Err == 0x8502))
							break;
						if (!FOnKeyData(this, EncryptedData, Decryptor, Err, ref KeyData))
							break;
						if (KeyData != null)
						{
							if (Decryptor.EncryptKey)
								Decryptor.KeyEncryptionKeyData = KeyData;
							else Decryptor.KeyData = KeyData;
						}
						Err = Decryptor.Decrypt(EncryptedData.OwnerDocument);
					}

				if ((Err == 0x8500) || 
					(Err == 0x8502))
					Result = Decryptor.DecryptedData;
				else throw new EElXMLTransformError(String.Format("Binary decryption transform failed. Error code: 0x{0:x}",
					new object[] {Err}));
			}
			finally
			{
				object Temp = Decryptor;
				SBUtils.__Global.FreeAndNil(ref Temp);
				Decryptor = Temp as TElXMLDecryptor;
			}
			return Result;
		}

		/// <summary>
		/// Raw byte input is not supported. Earlier output is cleared, then this method always
		/// throws.
		/// </summary>
		public override short TransformData(byte[] Data)
		{
			ClearData();

			throw new EElXMLTransformError(String.Format("Cann't apply {0} transform to binary data. ({1})", new object[] {"Binary Decryption", FTransformAlgorithmURI}));
		}

		/// <summary>
		/// Returns 1 on every path that does not throw. A null Node returns at once with the output
		/// already cleared and left empty.
		/// </summary>
		public override short TransformData(TElXMLDOMNode Node,
			                                           TElXMLDOMNode Reference)
		{
			ClearData();

			short Result = 1;
			TElXMLNodeSet EncryptedData;
			int i;

			if (Node == null)
				return Result;

			EncryptedData = GetEncryptedDataElements(Node);
			try
			{
				// Only element nodes (NodeType 1) are decrypted. Results are concatenated, so
				// elements with 3 and 5 plaintext bytes give 8 bytes of output.
				for (i = 0; i <= (EncryptedData.Count - 1); i++)
					if (EncryptedData[i].NodeType == 1)
						FTransformedData = SBUtils.__Global.SBConcatBuffers(FTransformedData, DecryptBinary(EncryptedData[i] as TElXMLDOMElement));
			}
			finally
			{
				object Temp = EncryptedData;
				SBUtils.__Global.FreeAndNil(ref Temp);
				EncryptedData = Temp as TElXMLNodeSet;
			}
			return Result;
		}

		/// <summary>
		/// ClearData runs once before the loop, so the plaintext of every node in the list
		/// accumulates in one buffer.
		/// </summary>
		public override short TransformData(TElXMLDOMNodeList Nodes,
			                                           TElXMLDOMNode[] Reference)
		{
			ClearData();

			TElXMLNodeSet EncryptedData;
			int i, j;
			short Result = 1;

			if (Nodes == null)
				return Result;

			for (i = 0; i <= (Nodes.Length - 1); i++)
			{
				EncryptedData = GetEncryptedDataElements(Nodes[i]);
				try
				{
					for (j = 0; j <= (EncryptedData.Count - 1); j++)
						if (EncryptedData[j].NodeType == 1)
							FTransformedData = SBUtils.__Global.SBConcatBuffers(FTransformedData, DecryptBinary(EncryptedData[j] as TElXMLDOMElement));
				}
				finally
				{
					object Temp = EncryptedData;
					SBUtils.__Global.FreeAndNil(ref Temp);
					EncryptedData = Temp as TElXMLNodeSet;
				}
			}
			return Result;
		}

		public override TElXMLTransform.MetaClass GetMetaClass()
		{
			return MetaClass.instance;
		}

		public static bool IsTransformAlgorithmSupported(string Algorithm)
		{
			return MetaClass.instance.IsTransformAlgorithmSupported(Algorithm);
		}

		public static string GetDefaultTransformAlgorithmURI()
		{
			return MetaClass.instance.GetDefaultTransformAlgorithmURI();
		}

		public TElXMLBinaryDecryptionTransform()  : base()
		{

		}

		public new class MetaClass:TElXMLCustomDecryptionTransform.MetaClass
        {
			internal new static readonly MetaClass instance = new MetaClass();
            protected internal MetaClass()
            {
            }

	        public new static MetaClass Instance
	        { 
				get { 
					return instance;
				}
	        }

            public override Type ActualType
            { 
				get { 
					return typeof(TElXMLBinaryDecryptionTransform);
				}
            }
			public override bool IsTransformAlgorithmSupported(string Algorithm)
			{
				return Algorithm == "http://www.w3.org/2002/07/decrypt#Binary";
			}

			public override string GetDefaultTransformAlgorithmURI()
			{
				return "http://www.w3.org/2002/07/decrypt#Binary";
			}
			public override Object @new()
			{
				return new TElXMLBinaryDecryptionTransform();
			}
        }
	}
}
