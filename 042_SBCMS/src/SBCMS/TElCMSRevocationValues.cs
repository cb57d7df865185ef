/*
 * Holds the revocation-values attribute of a CMS signature: lists of CRLs and OCSP responses, plus
 * an optional other revocation type and value. GetValue emits a SEQUENCE with up to three
 * context-tagged parts in the order [0] CRLs, [1] OCSP responses, [2] other, and SetValue reads
 * them back in that same order. Entries are created by AddCRL and AddOCSPResponse and fetched by
 * position through the indexer named CRLs and through get_OCSPResponses. GetObjectID supplies the
 * OID under which the attribute is stored.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Runtime.InteropServices;
using SBConstants;
using SBASN1Tree;
using SBTypes;
using SBUtils;
using SBCMSUtils;
using SBCRL;
using SBOCSPClient;

namespace SBCMS
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElCMSRevocationValues : TElCMSProperty {
		/// <summary>
		/// Content bytes of the other revocation type's OBJECT IDENTIFIER. A [2] part is written
		/// only when this is non-empty.
		/// </summary>
		protected internal byte[] FOtherRevType;
		/// <summary>
		/// Encoded other revocation values, written verbatim after the type OID.
		/// </summary>
		protected internal byte[] FOtherRevValues;
		
		/// <summary>
		/// Holds TElCertificateRevocationList instances, which GetCRL casts back with as.
		/// </summary>
		protected internal System.Collections.ArrayList FCRLs;
		protected internal System.Collections.ArrayList FOCSPResponses;
		
		protected internal override byte[] GetObjectID()
		{
			return (byte[])SBConstants.__Global.SB_OID_REVOCATION_VALUES;
		}

		protected override void Dispose( bool Disposing )
		{
			try 
			{
				if ( Disposing ) 
				{
					// The lists are emptied before their containers are freed.
					ClearCRLs();
					ClearOCSPResponses();
					object CRLs = this.FCRLs;
					SBUtils.__Global.FreeAndNil( ref CRLs );
					this.FCRLs = CRLs as System.Collections.ArrayList;
					object OCSPResponses = this.FOCSPResponses;
					SBUtils.__Global.FreeAndNil( ref OCSPResponses );
					this.FOCSPResponses = OCSPResponses as System.Collections.ArrayList;
				}
			}
			finally 
			{
				base.Dispose( Disposing );
			}
		}

		protected internal int GetCRLCount()
		{
			return FCRLs.Count;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public TElCertificateRevocationList GetCRL ( int Index )
		{
			// An index outside 0..Count-1 throws from the ArrayList.
			return  FCRLs[Index] as TElCertificateRevocationList;
		}
        
		protected internal int GetOCSPResponseCount()
		{
			return FOCSPResponses.Count;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public TElOCSPResponse GetOCSPResponse ( int Index )
		{
			return  FOCSPResponses[Index] as TElOCSPResponse;
		}
        
		protected internal override byte[] GetValue()
		{
			// Builds the structure in a temporary tree that the finally block frees even if
			// encoding fails.
			SBASN1Tree.TElASN1ConstrainedTag Tag = 
				new SBASN1Tree.TElASN1ConstrainedTag();
			try
			{
				Tag.TagId = 0x30;
				SBASN1Tree.TElASN1ConstrainedTag ChildTag, OuterTag;
				SBASN1Tree.TElASN1SimpleTag ValueTag;
				int i;

				int sr;
				byte[] ReferencedRaw = null;
				// Each non-empty list produces [n] { SEQUENCE { entries } }. With no CRLs, no
				// responses and no other type, the result is an empty SEQUENCE.
				if ( this.GetCRLCount() > 0 )
				{
					ChildTag = ( SBASN1Tree.TElASN1ConstrainedTag )Tag.GetField( Tag.AddField( true ) );
					ChildTag.TagId = 0xA0;
					OuterTag = ( SBASN1Tree.TElASN1ConstrainedTag)ChildTag.GetField( ChildTag.AddField( true ) );
					OuterTag.TagId = 0x30;
					for ( i = 0; i <= this.GetCRLCount() - 1; i++ )
					{
						ValueTag = ( SBASN1Tree.TElASN1SimpleTag )OuterTag.GetField( OuterTag.AddField( false ) );
						// With WriteHeader false the simple tag emits its Content as is, so each
						// CRL's complete encoding is embedded without an extra tag and length.
						ValueTag.WriteHeader = false;
						sr = 0;
						// Each CRL is encoded with two SaveToBuffer calls: the first reports the
						// size in sr, the second fills the resized buffer.
						this.GetCRL(i).SaveToBuffer( ref ReferencedRaw, ref sr );
						SBUtils.__Global.SetLength(ref ReferencedRaw, sr);
						this.GetCRL(i).SaveToBuffer( ref ReferencedRaw, ref sr );
						SBUtils.__Global.SetLength(ref ReferencedRaw, sr);
						ValueTag.Content = ReferencedRaw;
					}
				}

				if ( this.GetOCSPResponseCount() > 0 )
				{
					ChildTag = ( SBASN1Tree.TElASN1ConstrainedTag )Tag.GetField( Tag.AddField( true ) );
					ChildTag.TagId = 0xA1;
					OuterTag = ( SBASN1Tree.TElASN1ConstrainedTag)ChildTag.GetField( ChildTag.AddField( true ) );
					OuterTag.TagId = 0x30;
					for ( i = 0; i <= this.GetOCSPResponseCount() - 1; i++ )
					{
						ValueTag = ( SBASN1Tree.TElASN1SimpleTag )OuterTag.GetField( OuterTag.AddField( false ) );
						ValueTag.WriteHeader = false;
						sr = 0;
						this.GetOCSPResponse(i).Save( ref ReferencedRaw, 0, ref sr );
						SBUtils.__Global.SetLength(ref ReferencedRaw, sr);
						this.GetOCSPResponse(i).Save( ref ReferencedRaw, 0, ref sr );
						SBUtils.__Global.SetLength(ref ReferencedRaw, sr);
						ValueTag.Content = ReferencedRaw;
					}
				}

				if ( ((this.FOtherRevType == null) ? 0 : FOtherRevType.Length) > 0 )
				{
					ChildTag = ( SBASN1Tree.TElASN1ConstrainedTag )Tag.GetField( Tag.AddField( true ) );
					ChildTag.TagId = 0xA2;
					OuterTag = ( SBASN1Tree.TElASN1ConstrainedTag)ChildTag.GetField( ChildTag.AddField( true ) );
					OuterTag.TagId = 0x30;
					ValueTag = ( SBASN1Tree.TElASN1SimpleTag )OuterTag.GetField( OuterTag.AddField( false ) );
					// The type is written as an OBJECT IDENTIFIER (0x06) tag. The values follow
					// headerless because FOtherRevValues already holds a complete encoding.
					ValueTag.TagId = 0x06;
					ValueTag.Content = this.FOtherRevType;
					ValueTag = ( SBASN1Tree.TElASN1SimpleTag )OuterTag.GetField( OuterTag.AddField( false ) );
					ValueTag.WriteHeader = false;
					ValueTag.Content = this.FOtherRevValues;
				}
				sr = 0;
		        byte[] Result = null;
				// The final encoding uses the same two-pass sizing.
				Tag.SaveToBuffer( ref Result, ref sr );
				SBUtils.__Global.SetLength(ref Result, sr);
				Tag.SaveToBuffer( ref Result, ref sr );
				SBUtils.__Global.SetLength(ref Result, sr);
				return Result;
			}
			finally
			{
				object TagObj = Tag;
				SBUtils.__Global.FreeAndNil( ref TagObj );
			}
		}

		protected internal override void SetValue( byte[] Value )
		{
			// Clear empties only the CRL and OCSP lists before the new value is parsed.
			this.Clear();
	        
			SBASN1Tree.TElASN1ConstrainedTag RevValues = 
				new SBASN1Tree.TElASN1ConstrainedTag();
			try
			{	
				if ( !RevValues.LoadFromBuffer( Value ) )
					throw new EElCMSError( "Invalid revocation values" );
				// The buffer must parse to exactly one top-level element, and that element must be
				// a SEQUENCE; anything else raises EElCMSError.
				if ( RevValues.Count != 1 || 
					!RevValues.GetField( 0 ).CheckType( 0x30, true ) )
					throw new EElCMSError( "Invalid revocation values" );
				
				SBASN1Tree.TElASN1ConstrainedTag Tag = 
					RevValues.GetField( 0 ) as SBASN1Tree.TElASN1ConstrainedTag;
	 
				int i, j;
				SBASN1Tree.TElASN1ConstrainedTag asn1RevVals;		
				
				int sz;
				byte[] Raw = null;
				int ListIndex;

				// i walks the children in order. Each part is optional but is recognised only in
				// [0], [1], [2] order, and a child that does not match the tag expected at
				// position i is not consumed. For example, children ordered [1], [0] load the OCSP
				// responses and ignore the [0] part.
				i = 0;
				if ( i >= Tag.Count )
					return;
					
				if ( Tag.GetField( i ).CheckType( 0xA0, true ) )
				{
					asn1RevVals = Tag.GetField( i ) as SBASN1Tree.TElASN1ConstrainedTag;
					// A part whose content is not a single SEQUENCE is skipped, but it still
					// advances i.
					if ( asn1RevVals.Count == 1 )
						if ( asn1RevVals.GetField(0).CheckType( 0x30, true ) )
						{
							asn1RevVals = ( SBASN1Tree.TElASN1ConstrainedTag)asn1RevVals.GetField(0);
							bool Failed;
							for ( j = 0; j <= asn1RevVals.Count - 1; j++ )
							{
								sz = 0;
								// Each entry is re-encoded to raw bytes, using the same two-pass
								// sizing, so the CRL object can load it.
								asn1RevVals.GetField(j).SaveToBuffer( ref Raw, ref sz );
								SBUtils.__Global.SetLength(ref Raw, sz);
								asn1RevVals.GetField(j).SaveToBuffer( ref Raw, ref sz );
								SBUtils.__Global.SetLength(ref Raw, sz);
								// An entry is added first and then loaded. A nonzero result or an
								// exception removes it again, so undecodable CRLs are dropped and
								// the rest are kept; for example, three entries where the second
								// fails leave CRLCount at 2.
								ListIndex = this.AddCRL();
								try
								{
									Failed = this[ListIndex].LoadFromBuffer( Raw) != 0; 
								}
								catch
								{
									Failed = true;
								}								
								if ( Failed )
									this.RemoveCRL( ListIndex );
							}	
						}
					i++;
				}
				if ( i >= Tag.Count )
					return;
					
				if ( Tag.GetField( i ).CheckType( 0xA1, true ) )
				{
					asn1RevVals = Tag.GetField( i ) as SBASN1Tree.TElASN1ConstrainedTag;
					if ( asn1RevVals.Count == 1 )
						if ( asn1RevVals.GetField(0).CheckType( 0x30, true ) )
						{
							asn1RevVals = ( SBASN1Tree.TElASN1ConstrainedTag)asn1RevVals.GetField(0);
							for ( j = 0; j <= asn1RevVals.Count - 1; j++ )
							{
								sz = 0;
								asn1RevVals.GetField(j).SaveToBuffer( ref Raw, ref sz );
								SBUtils.__Global.SetLength(ref Raw, sz);
								asn1RevVals.GetField(j).SaveToBuffer( ref Raw, ref sz );
								SBUtils.__Global.SetLength(ref Raw, sz);
								// OCSP responses follow the same add-then-load pattern, but here
								// only an exception from Load removes the entry.
								ListIndex = this.AddOCSPResponse();
								try
								{
									this.get_OCSPResponses(ListIndex).Load( Raw, 0, sz );
								}
								catch
								{
									this.RemoveOCSPResponse( ListIndex );
								}	
							}	
						}
					i++;
				}
				if ( i >= Tag.Count )
					return;
					
				if ( Tag.GetField( i ).CheckType( 0xA2, true ) )
				{
					asn1RevVals = Tag.GetField( i ) as SBASN1Tree.TElASN1ConstrainedTag;
					if ( asn1RevVals.Count == 1 )
						if ( asn1RevVals.GetField(0).CheckType( 0x30, true ) )
						{
							asn1RevVals = ( SBASN1Tree.TElASN1ConstrainedTag)asn1RevVals.GetField(0);
							// The other part must be a SEQUENCE of exactly two children with an
							// OBJECT IDENTIFIER first. Its content becomes OtherRevType, and the
							// second child's full encoding becomes OtherRevValues.
							if ( asn1RevVals.Count == 2 &&
								asn1RevVals.GetField(0).CheckType( 0x06, false ) )
							{
								this.FOtherRevType = (asn1RevVals.GetField(0) as SBASN1Tree.TElASN1SimpleTag).Content;
								sz = 0;
								asn1RevVals.GetField( 1 ).SaveToBuffer( ref Raw, ref sz );
								SBUtils.__Global.SetLength(ref Raw, sz);
								asn1RevVals.GetField( 1 ).SaveToBuffer( ref Raw, ref sz );
								SBUtils.__Global.SetLength(ref Raw, sz);
								this.FOtherRevValues = Raw;
							}
						}
				}
			}
			finally
			{
				object RevValuesObj = RevValues;
				SBUtils.__Global.FreeAndNil( ref RevValuesObj );
			}
		}

		public TElCMSRevocationValues() : base()
		{
			this.FCRLs = new System.Collections.ArrayList();
			this.FOCSPResponses = new System.Collections.ArrayList();
		}

		public int AddCRL()
		{
			// A new empty CRL is appended and its index returned, so the caller can fill it
			// through the CRLs indexer.
			return FCRLs.Add( new SBCRL.TElCertificateRevocationList( (System.ComponentModel.Component)null ) );
		}
		
		public int AddOCSPResponse()
		{
			return FOCSPResponses.Add( new SBOCSPClient.TElOCSPResponse() );
		}
		
		public void RemoveCRL( int Index )
		{
			FCRLs.RemoveAt( Index );
		}
		
		public void RemoveOCSPResponse( int Index )
		{
			FOCSPResponses.RemoveAt( Index );
		}
		
		public void ClearCRLs()
		{
			FCRLs.Clear();
		}
		
		public void ClearOCSPResponses()
		{
			FOCSPResponses.Clear();
		}
		
		public void Clear()
		{
			ClearCRLs();
			ClearOCSPResponses();
		}

		[System.Runtime.CompilerServices.IndexerName("CRLs")]
		public TElCertificateRevocationList this[ int Index ] { get { return GetCRL( Index ); } }

		public int CRLCount { get { return GetCRLCount(); } }

		public TElOCSPResponse get_OCSPResponses( int Index )
		{
			return GetOCSPResponse( Index );
		}

		public int OCSPResponseCount { get { return GetOCSPResponseCount(); } }

		public byte[] OtherRevType { get { return FOtherRevType; } set { FOtherRevType = value; } }

		public byte[] OtherRevValues { get { return FOtherRevValues; } set { FOtherRevValues = value; } }

	}
}
