/*
 * Reads and writes an ASN.1 CRL identifier: an issuer name SEQUENCE, a UTCTime and an optional
 * INTEGER number. LoadFromTag resets state with Clear and then fills the fields, and SaveToTag
 * emits them in the same order. The issuer object is created once in the constructor and reused,
 * so loading overwrites it in place instead of replacing it.
 */
using System;
using System.Runtime.InteropServices;

using SBUtils;
using SBASN1Tree;

namespace SBCMS
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElCMSCRLIdentifier : TSBDisposableBase {
		
		protected internal SBRDN.TElRelativeDistinguishedName FIssuer;
		protected internal System.DateTime FTime;
		protected internal int FNumber;
		
		protected internal void LoadFromTag( TElASN1ConstrainedTag Tag )
		{
			this.Clear();

			// Accepts only a SEQUENCE (0x30) with two or three children whose first is a
			// constructed SEQUENCE and whose second is a primitive UTCTime (0x17); anything else
			// raises EElCMSError.
			if ( (Tag.TagId != 0x30) ||
				(Tag.Count < 2) || (Tag.Count > 3) ||
				(!Tag.GetField(0).CheckType( 0x30, true )) || 
				(!Tag.GetField(1).CheckType( 0x17, false )))
				throw new EElCMSError( "Invalid CRL Identifier" );

			this.FIssuer.LoadFromTag( Tag.GetField(0) as TElASN1ConstrainedTag, false );
			this.FTime = SBUtils.__Global.UTCTimeToDateTime( SBUtils.__Global.StringOfBytes( (Tag.GetField(1) as TElASN1SimpleTag).Content ), false );

			// A third field that is not an INTEGER is silently ignored, and the number stays at -1
			// from Clear.
			if ( (Tag.Count == 3) && Tag.GetField(2).CheckType( 0x02, false ) )
				this.FNumber = SBASN1Tree.__Global.ASN1ReadInteger( Tag.GetField(2) as TElASN1SimpleTag );
		}

		protected internal void SaveToTag( TElASN1ConstrainedTag Tag )
		{
			Tag.TagId = 0x30;

			TElASN1ConstrainedTag IssuerTag = Tag.GetField( Tag.AddField( true ) ) as TElASN1ConstrainedTag;
			IssuerTag.TagId = 0x30;
			this.FIssuer.SaveToTag( IssuerTag );
			
			TElASN1SimpleTag TimeTag = Tag.GetField( Tag.AddField( false ) ) as TElASN1SimpleTag;
			TimeTag.TagId = 0x17;
			TimeTag.Content = SBUtils.__Global.BytesOfString( SBUtils.__Global.DateTimeToUTCTime( this.FTime, false ) );

			// A negative number means absent. Clear sets -1, so a cleared identifier saves two
			// fields, while a fresh instance starts at 0 and saves three.
			if (this.FNumber >= 0)
			{
				TElASN1SimpleTag asn1Number = Tag.GetField( Tag.AddField( false ) ) as TElASN1SimpleTag;
				asn1Number.TagId = 0x02;
				SBASN1Tree.__Global.ASN1WriteInteger( asn1Number, this.FNumber );
			}
		}

		protected override void Dispose( bool Disposing )
		{
			try 
			{
				if ( Disposing ) 
				{
					// FreeAndNil takes an object by reference, so the field is copied into a local
					// and the result is cast back into the field.
					object Issuer = this.FIssuer;
					SBUtils.__Global.FreeAndNil( ref Issuer );
					this.FIssuer = Issuer as SBRDN.TElRelativeDistinguishedName;
				}
			}
			finally 
			{
				base.Dispose( Disposing );
			}
		}

		public TElCMSCRLIdentifier() : base()
		{
			this.FIssuer = new SBRDN.TElRelativeDistinguishedName();
			this.FTime = System.DateTime.FromOADate( 0 );
			this.FNumber = 0;
		}

		public void Clear()
		{
			this.FIssuer.Clear();
			this.FTime = System.DateTime.FromOADate( 0 );
			// -1 marks "no CRL number", which SaveToTag checks for.
			this.FNumber = -1;
		}

		public SBRDN.TElRelativeDistinguishedName Issuer { get { return FIssuer; } }
		public System.DateTime Time { get { return FTime; } set { FTime = value; } }
		public int Number { get { return FNumber; } set { FNumber = value; } }
	}
}
