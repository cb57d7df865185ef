/*
 * Links an OCSP response to a CMS reference: an OCSP identifier (responder ID and produced-at
 * time) followed by an optional hash of the encoded response. LoadFromTag and SaveToTag convert
 * between this pair and an ASN.1 SEQUENCE of one or two elements. Import derives both parts from a
 * live response. OCSPResponseMatches compares a response against them, checking the identity
 * fields before it encodes and hashes anything. Both parts are created in the constructor, reset
 * by Clear and freed in Dispose.
 */
using System;
using System.Runtime.InteropServices;
using SBUtils;
using SBOCSPClient;
using SBASN1Tree;
using SBHashFunction;

namespace SBCMS
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElCMSOCSPResponsesID : TSBDisposableBase {
		protected internal void LoadFromTag( TElASN1ConstrainedTag Tag )
		{ 
			this.Clear();

			// Only a SEQUENCE with one or two children, the first a constructed SEQUENCE, is
			// accepted. Otherwise EElCMSError is thrown, after the state has already been cleared.
			if ( (Tag.TagId != 0x30) ||
				(Tag.Count < 1) || (Tag.Count > 2) ||
				(!Tag.GetField(0).CheckType( 0x30, true )) )
				throw new EElCMSError( "Invalid OCSP responses ID" );

			this.FOCSPIdentifier.LoadFromTag( Tag.GetField(0) as TElASN1ConstrainedTag );

			// The hash is loaded only if present and a SEQUENCE, otherwise it stays cleared, and
			// SaveToTag writes it back only when a hash value is set.
			if ( (Tag.Count == 2) && Tag.GetField(1).CheckType( 0x30, true ) )
				this.FOCSPHash.LoadFromTag( Tag.GetField(1) as TElASN1ConstrainedTag );

		}

		protected internal void SaveToTag( TElASN1ConstrainedTag Tag )
		{ 
			Tag.TagId = 0x30;

			TElASN1ConstrainedTag IDTag = 
				Tag.GetField( Tag.AddField( true ) ) as TElASN1ConstrainedTag;
			this.FOCSPIdentifier.SaveToTag( IDTag );

			// A null or empty hash value means no hash, so a cleared or freshly created instance
			// saves just the identifier.
			if ( (this.FOCSPHash.FHashValue != null) && (this.FOCSPHash.FHashValue.Length > 0) )
			{
				TElASN1ConstrainedTag HashTag = 
					Tag.GetField( Tag.AddField( true ) ) as TElASN1ConstrainedTag;
				this.FOCSPHash.SaveToTag( HashTag );
			}
		}

		protected override void Dispose( bool Disposing )
		{
			try 
			{
				if ( Disposing ) 
				{
					object Identifier = this.FOCSPIdentifier;
					SBUtils.__Global.FreeAndNil( ref Identifier );
					this.FOCSPIdentifier = Identifier as TElCMSOCSPIdentifier;
					object Hash = this.FOCSPHash;
					SBUtils.__Global.FreeAndNil( ref Hash );
					this.FOCSPHash = Hash as TElCMSHash;
				}
			}
			finally 
			{
				base.Dispose( Disposing );
			}
		}

		protected internal TElCMSOCSPIdentifier FOCSPIdentifier;
		protected internal TElCMSHash FOCSPHash;

		public TElCMSOCSPResponsesID() : base()
		{
			this.FOCSPIdentifier = new TElCMSOCSPIdentifier();
			this.FOCSPHash = new TElCMSHash();
		}

		public void Import( SBOCSPClient.TElOCSPResponse Response, 
			[DefaultParameterValue(28929)] [Optional] [In] int HashAlgorithm )
		{
			// The name is copied with Assign into the existing object and the key hash buffer is
			// cloned.
			this.FOCSPIdentifier.FResponderID.Name.Assign( Response.ResponderID.Name );
			this.FOCSPIdentifier.FResponderID.SHA1KeyHash = 
				SBUtils.__Global.CloneBuffer( Response.ResponderID.SHA1KeyHash );
			this.FOCSPIdentifier.FTime = Response.ProducedAt;

			int sz = 0;
			byte[] buf = null;
			// Save is called twice: the first call, with a null buffer, reports the size in sz,
			// and the second fills the sized buffer.
			Response.Save( ref buf, 0, ref sz );
			SBUtils.__Global.SetLength(ref buf, sz);		
			Response.Save( ref buf, 0, ref sz );

			int HashAlgCopy = HashAlgorithm;
			TElHashFunction function = new TElHashFunction( HashAlgCopy, (SBCryptoProv.TElCustomCryptoProvider)null);
			try
			{
				function.Update( buf, 0, sz);
				this.FOCSPHash.FHashValue = function.Finish();
			}
			finally
			{
				object FunctionObj = function;
				SBUtils.__Global.FreeAndNil( ref FunctionObj );
			}
			// The algorithm and empty parameters are recorded only after hashing finishes. If
			// Update or Finish throws, none of the hash fields are changed.
			this.FOCSPHash.FHashAlgorithm = HashAlgCopy;
			this.FOCSPHash.FHashAlgorithmParams = SBUtils.__Global.EmptyBuffer;
		}

		public void Clear()
		{
			this.FOCSPIdentifier.Clear();
			this.FOCSPHash.Clear();
		}

		public bool OCSPResponseMatches( SBOCSPClient.TElOCSPResponse Response )
		{
			// All three identity checks must pass before the response is encoded, and && stops at
			// the first mismatch, which returns false without hashing. Exceptions from encoding or
			// hashing are not caught here and reach the caller.
			if ( 
				SBMessages.__Global.CompareRDN( Response.ResponderID.Name, 
					FOCSPIdentifier.FResponderID.Name ) && 
				SBUtils.__Global.CompareContent( Response.ResponderID.SHA1KeyHash, 
					FOCSPIdentifier.FResponderID.SHA1KeyHash ) && 
				FOCSPIdentifier.FTime == Response.ProducedAt )
			{
				int sz = 0;
				byte[] buf = null;
				Response.Save( ref buf, 0, ref sz );
				SBUtils.__Global.SetLength(ref buf, sz);		
				Response.Save( ref buf, 0, ref sz );

				TElHashFunction function = 
					new TElHashFunction( FOCSPHash.FHashAlgorithm, (SBCryptoProv.TElCustomCryptoProvider)null );
				byte[] HashValue;
				try
				{
					function.Update( buf, 0, sz);
					HashValue = function.Finish();
				}
				finally
				{
					object FunctionObj = function;
					SBUtils.__Global.FreeAndNil( ref FunctionObj );
				}
				return SBUtils.__Global.CompareContent( this.FOCSPHash.FHashValue, HashValue );
			}
			else 
				return false;
		}

		public TElCMSOCSPIdentifier OCSPIdentifier { get { return FOCSPIdentifier; } }
		public TElCMSHash OCSPHash { get { return FOCSPHash; } }
	}
}
