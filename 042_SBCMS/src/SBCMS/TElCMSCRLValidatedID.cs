/*
 * Pairs a CMS hash of an encoded CRL with an optional CRL identifier, loading and saving them as a
 * SEQUENCE of one or two elements. Import fills both parts from a CRL object: it hashes the CRL's
 * encoded form with the chosen algorithm and copies the issuer and ThisUpdate time. CRLMatches
 * later re-hashes a CRL with the stored algorithm to test whether it is the same one. The hash and
 * identifier objects belong to this instance; they are created in the constructor and freed in
 * Dispose.
 */
using System;
using System.Runtime.InteropServices;
using SBUtils;
using SBCRL;
using SBASN1Tree;
using SBHashFunction;

namespace SBCMS
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElCMSCRLValidatedID : TSBDisposableBase {
		
		protected internal TElCMSHash FCRLHash;
		protected internal TElCMSCRLIdentifier FCRLIdentifier;
		
		protected internal void LoadFromTag( TElASN1ConstrainedTag Tag )
		{
			// The first child must be constructed, since it is read as the hash. A second child is
			// read as the identifier only when it is a SEQUENCE; otherwise it is skipped and the
			// identifier keeps its previous contents.
			if ( (Tag.TagId != 0x30) ||
				(Tag.Count < 1) || (Tag.Count > 2) ||
				(!Tag.GetField(0).IsConstrained) )
				throw new EElCMSError( "Invalid CRL validated ID" );

			this.FCRLHash.LoadFromTag( Tag.GetField(0) as TElASN1ConstrainedTag );
			
			if ( (Tag.Count > 1 ) && Tag.GetField(1).CheckType( 0x30, true ) )
				this.FCRLIdentifier.LoadFromTag( Tag.GetField(1) as TElASN1ConstrainedTag );
		}

		protected internal void SaveToTag( TElASN1ConstrainedTag Tag )
		{
			Tag.TagId = 0x30;

			TElASN1ConstrainedTag HashTag = Tag.GetField( Tag.AddField( true ) ) as TElASN1ConstrainedTag;
			this.FCRLHash.SaveToTag( HashTag );

			// The identifier is written only when its issuer holds at least one entry. An
			// identifier with an empty issuer therefore yields a one-element SEQUENCE.
			if (FCRLIdentifier.FIssuer.Count > 0)
			{
				TElASN1ConstrainedTag IDTag = Tag.GetField( Tag.AddField( true ) ) as TElASN1ConstrainedTag;
				this.FCRLIdentifier.SaveToTag( IDTag );
			}
		}

		protected override void Dispose( bool Disposing )
		{
			try 
			{
				if ( Disposing ) 
				{
					object Hash = this.FCRLHash;
					SBUtils.__Global.FreeAndNil( ref Hash );
					this.FCRLHash = Hash as TElCMSHash;
					object Identifier = this.FCRLIdentifier;
					SBUtils.__Global.FreeAndNil( ref Identifier );
					this.FCRLIdentifier = Identifier as TElCMSCRLIdentifier;
				}
			}
			finally 
			{
				base.Dispose( Disposing );
			}
		}

		public TElCMSCRLValidatedID() : base()
		{
			this.FCRLHash = new TElCMSHash();
			this.FCRLIdentifier = new TElCMSCRLIdentifier();
		}

		public void Import( TElCertificateRevocationList CRL, 
			[DefaultParameterValue(28929)] [Optional] [In] int HashAlgorithm )
		{		
			int HashAlgCopy = HashAlgorithm;
			this.FCRLHash.FHashAlgorithm = HashAlgCopy;
			this.FCRLHash.FHashAlgorithmParams = SBUtils.__Global.EmptyBuffer;
			int sz = 0;
			byte[] buf = null;
			// The first call, with a null buffer, reports the required size in sz. The buffer is
			// then sized and the call repeated to fill it.
			CRL.SaveToBuffer( ref buf, ref sz );
			SBUtils.__Global.SetLength(ref buf, sz);		
			CRL.SaveToBuffer( ref buf, ref sz );

			SBHashFunction.TElHashFunction function = 
				new SBHashFunction.TElHashFunction( HashAlgCopy, (SBCryptoProv.TElCustomCryptoProvider)null ) ;
			try
			{
				function.Update( buf, 0, sz);
				this.FCRLHash.FHashValue = function.Finish();
			}
			finally
			{
				object FunctionObj = function;
				SBUtils.__Global.FreeAndNil( ref FunctionObj );
			}

			this.FCRLIdentifier.FIssuer.Assign( CRL.Issuer );
			this.FCRLIdentifier.FTime = CRL.ThisUpdate;
			// Number -1 keeps SaveToTag from writing a CRL number.
			this.FCRLIdentifier.FNumber = -1;
		}

		public bool CRLMatches( TElCertificateRevocationList CRL )
		{
			// Result starts false and is set only after every step succeeds. Any exception, for
			// example from encoding or from the hash function, is caught and yields false.
			bool Result = false;
			SBHashFunction.TElHashFunction function;
			try
			{
				int sz = 0;
				byte[] buf = null;
				CRL.SaveToBuffer( ref buf, ref sz );
				SBUtils.__Global.SetLength(ref buf, sz);		
				CRL.SaveToBuffer( ref buf, ref sz );

				function = 
					new SBHashFunction.TElHashFunction( this.FCRLHash.FHashAlgorithm, (SBCryptoProv.TElCustomCryptoProvider)null );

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

				// A match needs both equal hash bytes and an equal ThisUpdate time; the issuer is
				// not compared here.
				Result = SBUtils.__Global.CompareContent( HashValue, this.FCRLHash.FHashValue ) &&  
					this.FCRLIdentifier.FTime == CRL.ThisUpdate;
			}
			catch
			{}
			
			return Result;
		}

		public TElCMSHash CRLHash { get { return FCRLHash; } }
		public TElCMSCRLIdentifier CRLIdentifier { get { return FCRLIdentifier; } }
	}
}
