/*
 * Reads an ASN.1-encoded key popped from a shared ArrayList stack and pushes values taken from its
 * elements back onto that same stack. Process registers one handler per tag path on a
 * TElASN1SmartStreamProcessor, pops the buffer into FSource and hands the stack to the processor
 * as UserData so each handler can reach it, then runs ProcessBuffer. Handlers push integers or
 * byte copies in the order the processor visits elements, and they raise or set the FCount fields.
 * After parsing, Process pushes the sixteen counters and a checksum of FSource and FLN, and then
 * returns a status code. FSource, FLN and the counters are per-instance fields written during a
 * call, so one instance cannot run two Process calls at the same time.
 */
using System;
using System.IO;
using System.Collections;
using SBConstants;
using System.Runtime.InteropServices;
using static SBUtils.__Global;
using static SBStrUtils.__Global;

namespace SBUtils
{
	using SBStrUtils;
	using SBASN1;
	using SBASN1Tree;
	using SBUtils;


	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	internal class TElSwSPlainLicenseKeyProcessingUnit : TElSwSBaseProcessingUnit
	{
		/// <summary>
		/// Holds the buffer Process popped from the stack while it is being parsed; handlers slice
		/// element contents out of it using TagInfo offsets, and Process releases it in its finally
		/// block.
		/// </summary>
		protected internal Byte[] FSource;

		/// <summary>
		/// FCount1 to FCount16 are zeroed at the start of each Process call and pushed in numeric
		/// order after parsing; some are tallies of visited elements, others are set to a fixed
		/// value only when a NULL alternative appears and otherwise stay 0.
		/// </summary>
		protected internal int FCount1 ;
		protected internal int FCount2 ;
		protected internal int FCount3 ;
		protected internal int FCount4 ;
		protected internal int FCount5 ;
		protected internal int FCount6 ;
		protected internal int FCount7 ;
		protected internal int FCount8 ;
		protected internal int FCount9 ;
		protected internal int FCount10 ;
		protected internal int FCount11 ;
		protected internal int FCount12 ;
		protected internal int FCount13 ;
		protected internal int FCount14 ;
		protected internal int FCount15 ;
		protected internal int FCount16 ;
		/// <summary>
		/// Set from the UTF-8 licensee name element and passed to SwSCalculateInnerChecksum;
		/// Process does not reset it, so a key without that element leaves whatever an earlier call
		/// stored.
		/// </summary>
		protected internal string FLN;
		/// <summary>
		/// Runs for the outermost SEQUENCE, so the first value pushed after the tick count is that
		/// element's offset in FSource.
		/// </summary>
		protected internal void HandleSPRoot(object Sender,  TElASN1TagPath Path,  TElASN1TagInfo TagInfo,  ref TSBASN1TagPathAction Action)
		{
			SwSPushInteger((Sender as TElASN1SmartStreamProcessor).UserData as ArrayList, TagInfo.Offset);
			Action = TSBASN1TagPathAction.tpaContinue;
		}
		
		/// <summary>
		/// A one-byte INTEGER pushes its content byte as 0..255 (for example 02 01 03 pushes 3);
		/// any other length pushes the element's saved encoding as a string instead.
		/// </summary>
		protected internal void HandleSPKeyVersion(object Sender,  TElASN1TagPath Path,  TElASN1TagInfo TagInfo,  ref TSBASN1TagPathAction Action)
		{
			if (TagInfo.ContentSize == 1)
			{
				SwSPushInteger((Sender as TElASN1SmartStreamProcessor).UserData as ArrayList, FSource[TagInfo.ContentOffset]);
			}
			else
			{
				SwSPushString((Sender as TElASN1SmartStreamProcessor).UserData as ArrayList, TagInfo.SaveToString());
			}
			Action = TSBASN1TagPathAction.tpaContinue;
		}
		
		/// <summary>
		/// Pushes a copy of the OCTET STRING contents, so later release of FSource does not affect
		/// the pushed bytes; the next two handlers with the same body behave alike.
		/// </summary>
		protected internal void HandleSPKeyMagic(object Sender,  TElASN1TagPath Path,  TElASN1TagInfo TagInfo,  ref TSBASN1TagPathAction Action)
		{
			SwSPushByteArray((Sender as TElASN1SmartStreamProcessor).UserData as ArrayList, CloneArray(FSource, (int)TagInfo.ContentOffset, (int)TagInfo.ContentSize));
			Action = TSBASN1TagPathAction.tpaContinue;
		}
		
		protected internal void HandleSPKeyCreated(object Sender,  TElASN1TagPath Path,  TElASN1TagInfo TagInfo,  ref TSBASN1TagPathAction Action)
		{
			SwSPushByteArray((Sender as TElASN1SmartStreamProcessor).UserData as ArrayList, CloneArray(FSource, (int)TagInfo.ContentOffset, (int)TagInfo.ContentSize));
			Action = TSBASN1TagPathAction.tpaContinue;
		}
		
		/// <summary>
		/// Pushes TagID XORed with a fixed constant and with G_SwSID; if TagID were 48, 48 ^ 33334
		/// gives 33286 before the G_SwSID XOR. The other Root handlers use the same pattern with
		/// their own constants.
		/// </summary>
		protected internal void HandleSPLicenseeRoot(object Sender,  TElASN1TagPath Path,  TElASN1TagInfo TagInfo,  ref TSBASN1TagPathAction Action)
		{
			SwSPushInteger((Sender as TElASN1SmartStreamProcessor).UserData as ArrayList, (UInt32)((TagInfo.TagID ^ 33334) ^ (int)(G_SwSID)));
			Action = TSBASN1TagPathAction.tpaContinue;
		}
		
		protected internal void HandleSPLicenseeSerial(object Sender,  TElASN1TagPath Path,  TElASN1TagInfo TagInfo,  ref TSBASN1TagPathAction Action)
		{
			SwSPushByteArray((Sender as TElASN1SmartStreamProcessor).UserData as ArrayList, CloneArray(FSource, (int)TagInfo.ContentOffset, (int)TagInfo.ContentSize));
			Action = TSBASN1TagPathAction.tpaContinue;
		}
		
		/// <summary>
		/// Besides pushing the raw bytes, decodes them as UTF-8 into FLN, which feeds the checksum
		/// pushed at the end of Process.
		/// </summary>
		protected internal void HandleSPLicenseeName(object Sender,  TElASN1TagPath Path,  TElASN1TagInfo TagInfo,  ref TSBASN1TagPathAction Action)
		{
			SwSPushByteArray((Sender as TElASN1SmartStreamProcessor).UserData as ArrayList, CloneArray(FSource, (int)TagInfo.ContentOffset, (int)TagInfo.ContentSize));
			FLN = UTF8ToStr(CloneArray(FSource, (int)TagInfo.ContentOffset, (int)TagInfo.ContentSize));
			Action = TSBASN1TagPathAction.tpaContinue;
		}
		
		protected internal void HandleSPScopeRoot(object Sender,  TElASN1TagPath Path,  TElASN1TagInfo TagInfo,  ref TSBASN1TagPathAction Action)
		{
			SwSPushInteger((Sender as TElASN1SmartStreamProcessor).UserData as ArrayList, (UInt32)((TagInfo.TagID ^ 634) ^ (int)(G_SwSID)));
			Action = TSBASN1TagPathAction.tpaContinue;
		}

		
		/// <summary>
		/// Matched only so the path counts as known and its children are reached; it pushes nothing
		/// and changes no counter.
		/// </summary>
		protected internal void HandleSPScopeVersionsRoot(object Sender,  TElASN1TagPath Path,  TElASN1TagInfo TagInfo,  ref TSBASN1TagPathAction Action)
		{
			Action = TSBASN1TagPathAction.tpaContinue;
		}
		
		protected internal void HandleSPScopeVersionsRangesRoot(object Sender,  TElASN1TagPath Path,  TElASN1TagInfo TagInfo,  ref TSBASN1TagPathAction Action)
		{
			Action = TSBASN1TagPathAction.tpaContinue;
		}

		/// <summary>
		/// Counts each range SEQUENCE, so FCount1 ends as the number of ranges seen.
		/// </summary>
		protected internal void HandleSPScopeVersionsRange(object Sender,  TElASN1TagPath Path,  TElASN1TagInfo TagInfo,  ref TSBASN1TagPathAction Action)
		{
			 FCount1 ++ ;
			Action = TSBASN1TagPathAction.tpaContinue;
		}

		
		/// <summary>
		/// A one-byte INTEGER pushes its byte; any longer one pushes 127, so multi-byte values are
		/// not decoded here.
		/// </summary>
		protected internal void HandleSPScopeVersionsRangeEarliestDef(object Sender,  TElASN1TagPath Path,  TElASN1TagInfo TagInfo,  ref TSBASN1TagPathAction Action)
		{
			if (TagInfo.ContentSize == 1)
			{
				SwSPushInteger((Sender as TElASN1SmartStreamProcessor).UserData as ArrayList, FSource[TagInfo.ContentOffset]);
			}
			else
			{
				SwSPushInteger((Sender as TElASN1SmartStreamProcessor).UserData as ArrayList, 127);
			}
			Action = TSBASN1TagPathAction.tpaContinue;
		}
	
		/// <summary>
		/// Pushes the NULL's content length, which is 0 for a well-formed DER NULL, so one value is
		/// pushed whichever alternative the range uses.
		/// </summary>
		protected internal void HandleSPScopeVersionsRangeEarliestUndef(object Sender,  TElASN1TagPath Path,  TElASN1TagInfo TagInfo,  ref TSBASN1TagPathAction Action)
		{
			SwSPushInteger((Sender as TElASN1SmartStreamProcessor).UserData as ArrayList, TagInfo.ContentSize);
			Action = TSBASN1TagPathAction.tpaContinue;
		}
		
		/// <summary>
		/// Same shape as the earliest-version handler, but the fallback for a content length other
		/// than one is 1 instead of 127.
		/// </summary>
		protected internal void HandleSPScopeVersionsRangeLatestDef(object Sender,  TElASN1TagPath Path,  TElASN1TagInfo TagInfo,  ref TSBASN1TagPathAction Action)
		{
			if (TagInfo.ContentSize == 1)
			{
				SwSPushInteger((Sender as TElASN1SmartStreamProcessor).UserData as ArrayList, FSource[TagInfo.ContentOffset]);
			}
			else
			{
				SwSPushInteger((Sender as TElASN1SmartStreamProcessor).UserData as ArrayList, 1);
			}
			Action = TSBASN1TagPathAction.tpaContinue;
		}
	
		/// <summary>
		/// Like the earliest NULL handler, pushes the content length, normally 0.
		/// </summary>
		protected internal void HandleSPScopeVersionsRangeLatestUndef(object Sender,  TElASN1TagPath Path,  TElASN1TagInfo TagInfo,  ref TSBASN1TagPathAction Action)
		{
			SwSPushInteger((Sender as TElASN1SmartStreamProcessor).UserData as ArrayList, TagInfo.ContentSize);
			Action = TSBASN1TagPathAction.tpaContinue;
		}
		
		/// <summary>
		/// Tag 160 is identifier octet 0xA0, context-specific constructed [0]; this wrapper adds
		/// one to FCount2 on top of the per-version increments below.
		/// </summary>
		protected internal void HandleSPScopeVersionsRangeIncludedA0(object Sender,  TElASN1TagPath Path,  TElASN1TagInfo TagInfo,  ref TSBASN1TagPathAction Action)
		{
			 FCount2 ++ ;
			Action = TSBASN1TagPathAction.tpaContinue;
		}
		
		/// <summary>
		/// Pushes the byte for one-byte INTEGERs, or else the header size; FCount2 also counts each
		/// version, so a [0] wrapper holding three versions leaves FCount2 at 4.
		/// </summary>
		protected internal void HandleSPScopeVersionsRangeIncludedVersion(object Sender,  TElASN1TagPath Path,  TElASN1TagInfo TagInfo,  ref TSBASN1TagPathAction Action)
		{
			if (TagInfo.ContentSize == 1)
			{
				SwSPushInteger((Sender as TElASN1SmartStreamProcessor).UserData as ArrayList, FSource[TagInfo.ContentOffset]);
			}
			else
			{
				SwSPushInteger((Sender as TElASN1SmartStreamProcessor).UserData as ArrayList, TagInfo.HeaderSize);
			}
			FCount2 ++;
			Action = TSBASN1TagPathAction.tpaContinue;
		}

		/// <summary>
		/// Tag 161 is 0xA1, context-specific constructed [1]; counts the wrapper into FCount3 in
		/// the same way as FCount2 above.
		/// </summary>
		protected internal void HandleSPScopeVersionsRangeExcludedA1(object Sender,  TElASN1TagPath Path,  TElASN1TagInfo TagInfo,  ref TSBASN1TagPathAction Action)
		{
			 FCount3 ++ ;
			Action = TSBASN1TagPathAction.tpaContinue;
		}

		
		/// <summary>
		/// Mirrors the included-version handler but adds to FCount3; two excluded versions inside
		/// one [1] wrapper give FCount3 = 3.
		/// </summary>
		protected internal void HandleSPScopeVersionsRangeExcludedVersion(object Sender,  TElASN1TagPath Path,  TElASN1TagInfo TagInfo,  ref TSBASN1TagPathAction Action)
		{
			if (TagInfo.ContentSize == 1)
			{
				SwSPushInteger((Sender as TElASN1SmartStreamProcessor).UserData as ArrayList, FSource[TagInfo.ContentOffset]);
			}
			else
			{
				SwSPushInteger((Sender as TElASN1SmartStreamProcessor).UserData as ArrayList, TagInfo.HeaderSize);
			}
			FCount3 ++;
			Action = TSBASN1TagPathAction.tpaContinue;
		}
		
		/// <summary>
		/// Pushes the time-scope SEQUENCE's TagID mixed with its own constant and G_SwSID, like the
		/// other Root handlers.
		/// </summary>
		protected internal void HandleSPScopeTimeRoot(object Sender,  TElASN1TagPath Path,  TElASN1TagInfo TagInfo,  ref TSBASN1TagPathAction Action)
		{
			SwSPushInteger((Sender as TElASN1SmartStreamProcessor).UserData as ArrayList, (UInt32)((TagInfo.TagID ^ 35601) ^ (int)(G_SwSID)));
			Action = TSBASN1TagPathAction.tpaContinue;
		}
		
		/// <summary>
		/// Pushes nothing; it registers the use-period SEQUENCE as a known path so its From and To
		/// children are dispatched.
		/// </summary>
		protected internal void HandleSPScopeTimeUsePeriodRoot(object Sender,  TElASN1TagPath Path,  TElASN1TagInfo TagInfo,  ref TSBASN1TagPathAction Action)
		{
			Action = TSBASN1TagPathAction.tpaContinue;
		}
		
		/// <summary>
		/// The From and To slots each take either an OCTET STRING or a NULL at the same position,
		/// so exactly one of a Def/Undef pair is expected to run and push one byte array.
		/// </summary>
		protected internal void HandleSPScopeTimeUsePeriodFromDef(object Sender,  TElASN1TagPath Path,  TElASN1TagInfo TagInfo,  ref TSBASN1TagPathAction Action)
		{
			SwSPushByteArray((Sender as TElASN1SmartStreamProcessor).UserData as ArrayList, CloneArray(FSource, (int)TagInfo.ContentOffset, (int)TagInfo.ContentSize));
	    	Action = TSBASN1TagPathAction.tpaContinue;
		}
		
		/// <summary>
		/// The NULL alternative pushes an empty array to keep the stack layout the same as the
		/// OCTET STRING case, and marks FCount4 with a constant XOR G_SwSID; if no NULL appears
		/// FCount4 stays 0.
		/// </summary>
		protected internal void HandleSPScopeTimeUsePeriodFromUndef(object Sender,  TElASN1TagPath Path,  TElASN1TagInfo TagInfo,  ref TSBASN1TagPathAction Action)
		{
			SwSPushByteArray((Sender as TElASN1SmartStreamProcessor).UserData as ArrayList, EmptyArray());
			FCount4 = 12079 ^ (int)G_SwSID;
			Action = TSBASN1TagPathAction.tpaContinue;
		}

		/// <summary>
		/// Copies the To time bytes as given; no date parsing happens here.
		/// </summary>
		protected internal void HandleSPScopeTimeUsePeriodToDef(object Sender,  TElASN1TagPath Path,  TElASN1TagInfo TagInfo,  ref TSBASN1TagPathAction Action)
		{
			SwSPushByteArray((Sender as TElASN1SmartStreamProcessor).UserData as ArrayList, CloneArray(FSource, (int)TagInfo.ContentOffset, (int)TagInfo.ContentSize));
			Action = TSBASN1TagPathAction.tpaContinue;
		}
		
		/// <summary>
		/// Same as the From NULL case but records its marker in FCount5.
		/// </summary>
		protected internal void HandleSPScopeTimeUsePeriodToUndef(object Sender,  TElASN1TagPath Path,  TElASN1TagInfo TagInfo,  ref TSBASN1TagPathAction Action)
		{
			SwSPushByteArray((Sender as TElASN1SmartStreamProcessor).UserData as ArrayList, EmptyArray());
			FCount5 = 35228 ^ (int)G_SwSID;
			Action = TSBASN1TagPathAction.tpaContinue;
		}
		
		/// <summary>
		/// Pushes nothing; only makes the built-period SEQUENCE a known path.
		/// </summary>
		protected internal void HandleSPScopeTimeBuiltPeriodRoot(object Sender,  TElASN1TagPath Path,  TElASN1TagInfo TagInfo,  ref TSBASN1TagPathAction Action)
		{
			Action = TSBASN1TagPathAction.tpaContinue;
		}

		
		/// <summary>
		/// Copies the raw From bytes of the built period.
		/// </summary>
		protected internal void HandleSPScopeTimeBuiltPeriodFromDef(object Sender,  TElASN1TagPath Path,  TElASN1TagInfo TagInfo,  ref TSBASN1TagPathAction Action)
		{
			SwSPushByteArray((Sender as TElASN1SmartStreamProcessor).UserData as ArrayList, CloneArray(FSource, (int)TagInfo.ContentOffset, (int)TagInfo.ContentSize));
			Action = TSBASN1TagPathAction.tpaContinue;
		}

		
		/// <summary>
		/// Pushes an empty array in place of the date and sets FCount6 to its constant XOR G_SwSID.
		/// </summary>
		protected internal void HandleSPScopeTimeBuiltPeriodFromUndef(object Sender,  TElASN1TagPath Path,  TElASN1TagInfo TagInfo,  ref TSBASN1TagPathAction Action)
		{
			SwSPushByteArray((Sender as TElASN1SmartStreamProcessor).UserData as ArrayList, EmptyArray());
			FCount6 = 12318 ^ (int)G_SwSID;
			Action = TSBASN1TagPathAction.tpaContinue;
		}
		
		/// <summary>
		/// Copies the raw To bytes of the built period.
		/// </summary>
		protected internal void HandleSPScopeTimeBuiltPeriodToDef(object Sender,  TElASN1TagPath Path,  TElASN1TagInfo TagInfo,  ref TSBASN1TagPathAction Action)
		{
			SwSPushByteArray((Sender as TElASN1SmartStreamProcessor).UserData as ArrayList, CloneArray(FSource, (int)TagInfo.ContentOffset, (int)TagInfo.ContentSize));
	    	Action = TSBASN1TagPathAction.tpaContinue;
		}
		
		/// <summary>
		/// Pushes an empty array and sets FCount7 to its constant XOR G_SwSID.
		/// </summary>
		protected internal void HandleSPScopeTimeBuiltPeriodToUndef(object Sender,  TElASN1TagPath Path,  TElASN1TagInfo TagInfo,  ref TSBASN1TagPathAction Action)
		{
			SwSPushByteArray((Sender as TElASN1SmartStreamProcessor).UserData as ArrayList, EmptyArray());
			FCount7 = 55578 ^ (int)G_SwSID;
			Action = TSBASN1TagPathAction.tpaContinue;
		}
		
		/// <summary>
		/// Pushes the editions SEQUENCE's TagID mixed with its own constant and G_SwSID.
		/// </summary>
		protected internal void HandleSPScopeEditionsRoot(object Sender,  TElASN1TagPath Path,  TElASN1TagInfo TagInfo,  ref TSBASN1TagPathAction Action)
		{
			SwSPushInteger((Sender as TElASN1SmartStreamProcessor).UserData as ArrayList, (UInt32)((TagInfo.TagID ^ 34828) ^ (int)(G_SwSID)));
			Action = TSBASN1TagPathAction.tpaContinue;
		}
		
		/// <summary>
		/// A NULL in the included slot pushes its TagID, not a list, and sets FCount8 to a fixed
		/// value XOR G_SwSID.
		/// </summary>
		protected internal void HandleSPScopeEditionsIncludedUndef(object Sender,  TElASN1TagPath Path,  TElASN1TagInfo TagInfo,  ref TSBASN1TagPathAction Action)
		{
			SwSPushInteger((Sender as TElASN1SmartStreamProcessor).UserData as ArrayList, TagInfo.TagID);
			FCount8 = 61448 ^ (int)G_SwSID;
			Action = TSBASN1TagPathAction.tpaContinue;
		}

		
		/// <summary>
		/// Adds one for the included-editions SEQUENCE itself; its elements add more below.
		/// </summary>
		protected internal void HandleSPScopeEditionsIncludedDef(object Sender,  TElASN1TagPath Path,  TElASN1TagInfo TagInfo,  ref TSBASN1TagPathAction Action)
		{
			 FCount9 ++ ;
			Action = TSBASN1TagPathAction.tpaContinue;
		}

		
		/// <summary>
		/// Each element pushes its byte when one byte long and 0 otherwise, so values of 128 and
		/// above, which take two DER bytes, push 0; FCount9 ends as one plus the element count.
		/// </summary>
		protected internal void HandleSPScopeEditionsIncludedDefElem(object Sender,  TElASN1TagPath Path,  TElASN1TagInfo TagInfo,  ref TSBASN1TagPathAction Action)
		{
			if (TagInfo.ContentSize == 1)
			{
				SwSPushInteger((Sender as TElASN1SmartStreamProcessor).UserData as ArrayList, FSource[TagInfo.ContentOffset]);
			}
			else
			{
				SwSPushInteger((Sender as TElASN1SmartStreamProcessor).UserData as ArrayList, 0);
			}
			FCount9 ++;
			Action = TSBASN1TagPathAction.tpaContinue;
		}
		
		/// <summary>
		/// Same as the included NULL case, recorded in FCount10.
		/// </summary>
		protected internal void HandleSPScopeEditionsExcludedUndef(object Sender,  TElASN1TagPath Path,  TElASN1TagInfo TagInfo,  ref TSBASN1TagPathAction Action)
		{
			SwSPushInteger((Sender as TElASN1SmartStreamProcessor).UserData as ArrayList, TagInfo.TagID);
			FCount10 = 44663 ^ (int)G_SwSID;
			Action = TSBASN1TagPathAction.tpaContinue;
		}

		
		/// <summary>
		/// Adds one to FCount11 for the excluded-editions SEQUENCE.
		/// </summary>
		protected internal void HandleSPScopeEditionsExcludedDef(object Sender,  TElASN1TagPath Path,  TElASN1TagInfo TagInfo,  ref TSBASN1TagPathAction Action)
		{
			 FCount11 ++ ;
			Action = TSBASN1TagPathAction.tpaContinue;
		}

		
		/// <summary>
		/// Same rule as the included elements, tallied in FCount11.
		/// </summary>
		protected internal void HandleSPScopeEditionsExcludedDefElem(object Sender,  TElASN1TagPath Path,  TElASN1TagInfo TagInfo,  ref TSBASN1TagPathAction Action)
		{
			if (TagInfo.ContentSize == 1)
			{
				SwSPushInteger((Sender as TElASN1SmartStreamProcessor).UserData as ArrayList, FSource[TagInfo.ContentOffset]);
			}
			else
			{
				SwSPushInteger((Sender as TElASN1SmartStreamProcessor).UserData as ArrayList, 0);
			}
			FCount11 ++;
			Action = TSBASN1TagPathAction.tpaContinue;
		}
		
		/// <summary>
		/// Pushes the packages SEQUENCE's TagID mixed with its own constant and G_SwSID.
		/// </summary>
		protected internal void HandleSPScopePackagesRoot(object Sender,  TElASN1TagPath Path,  TElASN1TagInfo TagInfo,  ref TSBASN1TagPathAction Action)
		{
			SwSPushInteger((Sender as TElASN1SmartStreamProcessor).UserData as ArrayList, (UInt32)((TagInfo.TagID ^ 37153) ^ (int)(G_SwSID)));
			Action = TSBASN1TagPathAction.tpaContinue;
		}
		
		/// <summary>
		/// NULL in the included packages slot: pushes its TagID and sets FCount12.
		/// </summary>
		protected internal void HandleSPScopePackagesIncludedUndef(object Sender,  TElASN1TagPath Path,  TElASN1TagInfo TagInfo,  ref TSBASN1TagPathAction Action)
		{
			SwSPushInteger((Sender as TElASN1SmartStreamProcessor).UserData as ArrayList, TagInfo.TagID);
			FCount12 = 32256 ^ (int)G_SwSID;
			Action = TSBASN1TagPathAction.tpaContinue;
		}

		
		/// <summary>
		/// Adds one to FCount13 for the included-packages SEQUENCE.
		/// </summary>
		protected internal void HandleSPScopePackagesIncludedDef(object Sender,  TElASN1TagPath Path,  TElASN1TagInfo TagInfo,  ref TSBASN1TagPathAction Action)
		{
			 FCount13 ++ ;
			Action = TSBASN1TagPathAction.tpaContinue;
		}

		
		/// <summary>
		/// Pushes one-byte values as they are and 0 for any other length; FCount13 ends as one plus
		/// the element count.
		/// </summary>
		protected internal void HandleSPScopePackagesIncludedDefElem(object Sender,  TElASN1TagPath Path,  TElASN1TagInfo TagInfo,  ref TSBASN1TagPathAction Action)
		{
			if (TagInfo.ContentSize == 1)
			{
				SwSPushInteger((Sender as TElASN1SmartStreamProcessor).UserData as ArrayList, FSource[TagInfo.ContentOffset]);
			}
			else
			{
				SwSPushInteger((Sender as TElASN1SmartStreamProcessor).UserData as ArrayList, 0);
			}
			FCount13 ++;
			Action = TSBASN1TagPathAction.tpaContinue;
		}
		
		/// <summary>
		/// NULL in the excluded packages slot: pushes its TagID and sets FCount14.
		/// </summary>
		protected internal void HandleSPScopePackagesExcludedUndef(object Sender,  TElASN1TagPath Path,  TElASN1TagInfo TagInfo,  ref TSBASN1TagPathAction Action)
		{
			SwSPushInteger((Sender as TElASN1SmartStreamProcessor).UserData as ArrayList, TagInfo.TagID);
			FCount14 = 13328 ^ (int)G_SwSID;
			Action = TSBASN1TagPathAction.tpaContinue;
		}

		
		/// <summary>
		/// Adds one to FCount15 for the excluded-packages SEQUENCE.
		/// </summary>
		protected internal void HandleSPScopePackagesExcludedDef(object Sender,  TElASN1TagPath Path,  TElASN1TagInfo TagInfo,  ref TSBASN1TagPathAction Action)
		{
			 FCount15 ++ ;
			Action = TSBASN1TagPathAction.tpaContinue;
		}

		
		/// <summary>
		/// Same element rule, tallied in FCount15.
		/// </summary>
		protected internal void HandleSPScopePackagesExcludedDefElem(object Sender,  TElASN1TagPath Path,  TElASN1TagInfo TagInfo,  ref TSBASN1TagPathAction Action)
		{
			if (TagInfo.ContentSize == 1)
			{
				SwSPushInteger((Sender as TElASN1SmartStreamProcessor).UserData as ArrayList, FSource[TagInfo.ContentOffset]);
			}
			else
			{
				SwSPushInteger((Sender as TElASN1SmartStreamProcessor).UserData as ArrayList, 0);
			}
			FCount15 ++;
			Action = TSBASN1TagPathAction.tpaContinue;
		}
		
		/// <summary>
		/// Pushes the executables SEQUENCE's TagID mixed with its own constant and G_SwSID.
		/// </summary>
		protected internal void HandleSPScopeExecutablesRoot(object Sender,  TElASN1TagPath Path,  TElASN1TagInfo TagInfo,  ref TSBASN1TagPathAction Action)
		{
			SwSPushInteger((Sender as TElASN1SmartStreamProcessor).UserData as ArrayList, (UInt32)((TagInfo.TagID ^ 39863) ^ (int)(G_SwSID)));
			Action = TSBASN1TagPathAction.tpaContinue;
		}
		
		/// <summary>
		/// Copies each executable entry's bytes and counts entries in FCount16; there is no wrapper
		/// increment here, so FCount16 equals the number of entries.
		/// </summary>
		protected internal void HandleSPScopeExecutablesExecutable(object Sender,  TElASN1TagPath Path,  TElASN1TagInfo TagInfo,  ref TSBASN1TagPathAction Action)
		{
			SwSPushByteArray((Sender as TElASN1SmartStreamProcessor).UserData as ArrayList, CloneArray(FSource, (int)TagInfo.ContentOffset, (int)TagInfo.ContentSize));
			FCount16 ++ ;
			Action = TSBASN1TagPathAction.tpaContinue;
		}

		
		/// <summary>
		/// Runs for any element whose path was not registered; with TolerateUnknownPaths set,
		/// parsing goes on. Constrained elements push their offset, and others push two values,
		/// TagID then Size, so unexpected content changes how many values land on the stack.
		/// </summary>
		protected internal void HandleSPUnknownPath(object Sender,  TElASN1TagPath Path,  TElASN1TagInfo TagInfo,  ref TSBASN1TagPathAction Action)
		{
			if (TagInfo.Constrained)
				SwSPushInteger((Sender as TElASN1SmartStreamProcessor).UserData as ArrayList, TagInfo.Offset);
			else
			{
				SwSPushInteger((Sender as TElASN1SmartStreamProcessor).UserData as ArrayList, TagInfo.TagID);
				SwSPushInteger((Sender as TElASN1SmartStreamProcessor).UserData as ArrayList, TagInfo.Size);
			}
			Action = TSBASN1TagPathAction.tpaContinue;
		}

		/// <summary>
		/// Expects a byte array on top of Stack and leaves, on top of what was below it, a tick
		/// count, the handlers' pushes in visit order, sixteen counters and a checksum. Returns 7
		/// when ProcessBuffer reports a positive result, 43 otherwise, and 20 if anything throws,
		/// in which case partial pushes may remain.
		/// </summary>
		public override int Process(ArrayList Stack)
		{
			int Result;
			try
			{
			 // Counters are instance fields, so they must be cleared here or values from a
			 // previous call would leak into this one's output.
			 FCount1 = 0 ;
			 FCount2 = 0 ;
			 FCount3 = 0 ;
			 FCount4 = 0 ;
			 FCount5 = 0 ;
			 FCount6 = 0 ;
			 FCount7 = 0 ;
			 FCount8 = 0 ;
			 FCount9 = 0 ;
			 FCount10 = 0 ;
			 FCount11 = 0 ;
			 FCount12 = 0 ;
			 FCount13 = 0 ;
			 FCount14 = 0 ;
			 FCount15 = 0 ;
			 FCount16 = 0 ;

			TElASN1SmartStreamProcessor SProcessor = new TElASN1SmartStreamProcessor();
			try
			{
			// Paths are colon-separated segments from the outermost element inward; each handler
			// fires only when the element sits at exactly that path, and the Def/Undef pairs share
			// a position but differ in type.
			SProcessor.AddKnownPath("SEQUENCE,true,0,0", new TSBASN1TagPathHandler(HandleSPRoot));
			SProcessor.AddKnownPath("SEQUENCE,true,0,0:INTEGER,false,0,0", new TSBASN1TagPathHandler(HandleSPKeyVersion));
			SProcessor.AddKnownPath("SEQUENCE,true,0,0:OCTET STRING,false,1,1", new TSBASN1TagPathHandler(HandleSPKeyMagic));
			SProcessor.AddKnownPath("SEQUENCE,true,0,0:OCTET STRING,false,2,2", new TSBASN1TagPathHandler(HandleSPKeyCreated));
			SProcessor.AddKnownPath("SEQUENCE,true,0,0:SEQUENCE,true,3,3", new TSBASN1TagPathHandler(HandleSPLicenseeRoot));
			SProcessor.AddKnownPath("SEQUENCE,true,0,0:SEQUENCE,true,3,3:OCTET STRING,false,0,0", new TSBASN1TagPathHandler(HandleSPLicenseeSerial));
			SProcessor.AddKnownPath("SEQUENCE,true,0,0:SEQUENCE,true,3,3:UTF8STRING,false,1,1", new TSBASN1TagPathHandler(HandleSPLicenseeName));
			SProcessor.AddKnownPath("SEQUENCE,true,0,0:SEQUENCE,true,4,4", new TSBASN1TagPathHandler(HandleSPScopeRoot));
			SProcessor.AddKnownPath("SEQUENCE,true,0,0:SEQUENCE,true,4,4:SEQUENCE,true,0,0", new TSBASN1TagPathHandler(HandleSPScopeVersionsRoot));
			SProcessor.AddKnownPath("SEQUENCE,true,0,0:SEQUENCE,true,4,4:SEQUENCE,true,0,0:SEQUENCE,true,0,0", new TSBASN1TagPathHandler(HandleSPScopeVersionsRangesRoot));
			SProcessor.AddKnownPath("SEQUENCE,true,0,0:SEQUENCE,true,4,4:SEQUENCE,true,0,0:SEQUENCE,true,0,0:SEQUENCE,true,0,15", new TSBASN1TagPathHandler(HandleSPScopeVersionsRange));
			SProcessor.AddKnownPath("SEQUENCE,true,0,0:SEQUENCE,true,4,4:SEQUENCE,true,0,0:SEQUENCE,true,0,0:SEQUENCE,true,0,15:INTEGER,false,0,0", new TSBASN1TagPathHandler(HandleSPScopeVersionsRangeEarliestDef));
			SProcessor.AddKnownPath("SEQUENCE,true,0,0:SEQUENCE,true,4,4:SEQUENCE,true,0,0:SEQUENCE,true,0,0:SEQUENCE,true,0,15:NULL,false,0,0", new TSBASN1TagPathHandler(HandleSPScopeVersionsRangeEarliestUndef));
			SProcessor.AddKnownPath("SEQUENCE,true,0,0:SEQUENCE,true,4,4:SEQUENCE,true,0,0:SEQUENCE,true,0,0:SEQUENCE,true,0,15:INTEGER,false,1,1", new TSBASN1TagPathHandler(HandleSPScopeVersionsRangeLatestDef));
			SProcessor.AddKnownPath("SEQUENCE,true,0,0:SEQUENCE,true,4,4:SEQUENCE,true,0,0:SEQUENCE,true,0,0:SEQUENCE,true,0,15:NULL,false,1,1", new TSBASN1TagPathHandler(HandleSPScopeVersionsRangeLatestUndef));
			SProcessor.AddKnownPath("SEQUENCE,true,0,0:SEQUENCE,true,4,4:SEQUENCE,true,0,0:SEQUENCE,true,0,0:SEQUENCE,true,0,15:160,true,2,2", new TSBASN1TagPathHandler(HandleSPScopeVersionsRangeIncludedA0));
			SProcessor.AddKnownPath("SEQUENCE,true,0,0:SEQUENCE,true,4,4:SEQUENCE,true,0,0:SEQUENCE,true,0,0:SEQUENCE,true,0,15:160,true,2,2:INTEGER,false,0,255", new TSBASN1TagPathHandler(HandleSPScopeVersionsRangeIncludedVersion));
			SProcessor.AddKnownPath("SEQUENCE,true,0,0:SEQUENCE,true,4,4:SEQUENCE,true,0,0:SEQUENCE,true,0,0:SEQUENCE,true,0,15:161,true,2,3", new TSBASN1TagPathHandler(HandleSPScopeVersionsRangeExcludedA1));
			SProcessor.AddKnownPath("SEQUENCE,true,0,0:SEQUENCE,true,4,4:SEQUENCE,true,0,0:SEQUENCE,true,0,0:SEQUENCE,true,0,15:161,true,2,3:INTEGER,false,0,255", new TSBASN1TagPathHandler(HandleSPScopeVersionsRangeExcludedVersion));
			SProcessor.AddKnownPath("SEQUENCE,true,0,0:SEQUENCE,true,4,4:SEQUENCE,true,1,1", new TSBASN1TagPathHandler(HandleSPScopeTimeRoot));
			SProcessor.AddKnownPath("SEQUENCE,true,0,0:SEQUENCE,true,4,4:SEQUENCE,true,1,1:SEQUENCE,true,0,0", new TSBASN1TagPathHandler(HandleSPScopeTimeUsePeriodRoot));
			SProcessor.AddKnownPath("SEQUENCE,true,0,0:SEQUENCE,true,4,4:SEQUENCE,true,1,1:SEQUENCE,true,0,0:OCTET STRING,false,0,0", new TSBASN1TagPathHandler(HandleSPScopeTimeUsePeriodFromDef));
			SProcessor.AddKnownPath("SEQUENCE,true,0,0:SEQUENCE,true,4,4:SEQUENCE,true,1,1:SEQUENCE,true,0,0:NULL,false,0,0", new TSBASN1TagPathHandler(HandleSPScopeTimeUsePeriodFromUndef));
			SProcessor.AddKnownPath("SEQUENCE,true,0,0:SEQUENCE,true,4,4:SEQUENCE,true,1,1:SEQUENCE,true,0,0:OCTET STRING,false,1,1", new TSBASN1TagPathHandler(HandleSPScopeTimeUsePeriodToDef));
			SProcessor.AddKnownPath("SEQUENCE,true,0,0:SEQUENCE,true,4,4:SEQUENCE,true,1,1:SEQUENCE,true,0,0:NULL,false,1,1", new TSBASN1TagPathHandler(HandleSPScopeTimeUsePeriodToUndef));
			SProcessor.AddKnownPath("SEQUENCE,true,0,0:SEQUENCE,true,4,4:SEQUENCE,true,1,1:SEQUENCE,true,1,1", new TSBASN1TagPathHandler(HandleSPScopeTimeBuiltPeriodRoot));
			SProcessor.AddKnownPath("SEQUENCE,true,0,0:SEQUENCE,true,4,4:SEQUENCE,true,1,1:SEQUENCE,true,1,1:OCTET STRING,false,0,0", new TSBASN1TagPathHandler(HandleSPScopeTimeBuiltPeriodFromDef));
			SProcessor.AddKnownPath("SEQUENCE,true,0,0:SEQUENCE,true,4,4:SEQUENCE,true,1,1:SEQUENCE,true,1,1:NULL,false,0,0", new TSBASN1TagPathHandler(HandleSPScopeTimeBuiltPeriodFromUndef));
			SProcessor.AddKnownPath("SEQUENCE,true,0,0:SEQUENCE,true,4,4:SEQUENCE,true,1,1:SEQUENCE,true,1,1:OCTET STRING,false,1,1", new TSBASN1TagPathHandler(HandleSPScopeTimeBuiltPeriodToDef));
			SProcessor.AddKnownPath("SEQUENCE,true,0,0:SEQUENCE,true,4,4:SEQUENCE,true,1,1:SEQUENCE,true,1,1:NULL,false,1,1", new TSBASN1TagPathHandler(HandleSPScopeTimeBuiltPeriodToUndef));
			SProcessor.AddKnownPath("SEQUENCE,true,0,0:SEQUENCE,true,4,4:SEQUENCE,true,2,2", new TSBASN1TagPathHandler(HandleSPScopeEditionsRoot));
			SProcessor.AddKnownPath("SEQUENCE,true,0,0:SEQUENCE,true,4,4:SEQUENCE,true,2,2:NULL,false,0,0", new TSBASN1TagPathHandler(HandleSPScopeEditionsIncludedUndef));
			SProcessor.AddKnownPath("SEQUENCE,true,0,0:SEQUENCE,true,4,4:SEQUENCE,true,2,2:SEQUENCE,true,0,0", new TSBASN1TagPathHandler(HandleSPScopeEditionsIncludedDef));
			SProcessor.AddKnownPath("SEQUENCE,true,0,0:SEQUENCE,true,4,4:SEQUENCE,true,2,2:SEQUENCE,true,0,0:INTEGER,false,0,65535", new TSBASN1TagPathHandler(HandleSPScopeEditionsIncludedDefElem));
			SProcessor.AddKnownPath("SEQUENCE,true,0,0:SEQUENCE,true,4,4:SEQUENCE,true,2,2:NULL,false,1,1", new TSBASN1TagPathHandler(HandleSPScopeEditionsExcludedUndef));
			SProcessor.AddKnownPath("SEQUENCE,true,0,0:SEQUENCE,true,4,4:SEQUENCE,true,2,2:SEQUENCE,true,1,1", new TSBASN1TagPathHandler(HandleSPScopeEditionsExcludedDef));
			SProcessor.AddKnownPath("SEQUENCE,true,0,0:SEQUENCE,true,4,4:SEQUENCE,true,2,2:SEQUENCE,true,1,1:INTEGER,false,0,65535", new TSBASN1TagPathHandler(HandleSPScopeEditionsExcludedDefElem));
			SProcessor.AddKnownPath("SEQUENCE,true,0,0:SEQUENCE,true,4,4:SEQUENCE,true,3,3", new TSBASN1TagPathHandler(HandleSPScopePackagesRoot));
			SProcessor.AddKnownPath("SEQUENCE,true,0,0:SEQUENCE,true,4,4:SEQUENCE,true,3,3:NULL,false,0,0", new TSBASN1TagPathHandler(HandleSPScopePackagesIncludedUndef));
			SProcessor.AddKnownPath("SEQUENCE,true,0,0:SEQUENCE,true,4,4:SEQUENCE,true,3,3:SEQUENCE,true,0,0", new TSBASN1TagPathHandler(HandleSPScopePackagesIncludedDef));
			SProcessor.AddKnownPath("SEQUENCE,true,0,0:SEQUENCE,true,4,4:SEQUENCE,true,3,3:SEQUENCE,true,0,0:INTEGER,false,0,65535", new TSBASN1TagPathHandler(HandleSPScopePackagesIncludedDefElem));
			SProcessor.AddKnownPath("SEQUENCE,true,0,0:SEQUENCE,true,4,4:SEQUENCE,true,3,3:NULL,false,1,1", new TSBASN1TagPathHandler(HandleSPScopePackagesExcludedUndef));
			SProcessor.AddKnownPath("SEQUENCE,true,0,0:SEQUENCE,true,4,4:SEQUENCE,true,3,3:SEQUENCE,true,1,1", new TSBASN1TagPathHandler(HandleSPScopePackagesExcludedDef));
			SProcessor.AddKnownPath("SEQUENCE,true,0,0:SEQUENCE,true,4,4:SEQUENCE,true,3,3:SEQUENCE,true,1,1:INTEGER,false,0,65535", new TSBASN1TagPathHandler(HandleSPScopePackagesExcludedDefElem));
			SProcessor.AddKnownPath("SEQUENCE,true,0,0:SEQUENCE,true,4,4:SEQUENCE,true,4,4", new TSBASN1TagPathHandler(HandleSPScopeExecutablesRoot));
			SProcessor.AddKnownPath("SEQUENCE,true,0,0:SEQUENCE,true,4,4:SEQUENCE,true,4,4:OCTET STRING,false,0,0", new TSBASN1TagPathHandler(HandleSPScopeExecutablesExecutable));
			// Unknown elements go to HandleSPUnknownPath instead of stopping the parse.
			SProcessor.OnUnknownPath += HandleSPUnknownPath;
			SProcessor.TolerateUnknownPaths = true;
			// The buffer must be popped before the stack is used as UserData, otherwise handlers
			// would push above the key still on the stack.
			FSource = SwSPopByteArray(Stack);
			SProcessor.UserData = Stack;
			// Pushed before parsing, so it sits below everything the handlers add during this
			// call.
			SwSPushInteger(Stack, GetTickCount());
			// A null buffer is passed with length 0 instead of being dereferenced; the result sign
			// alone decides the return code below.
			int Res = SProcessor.ProcessBuffer(FSource, 0, FSource != null ? FSource.Length : 0, true);
			SwSPushInteger(Stack, FCount1);
			SwSPushInteger(Stack, FCount2);
			SwSPushInteger(Stack, FCount3);
			SwSPushInteger(Stack, FCount4);
			SwSPushInteger(Stack, FCount5);
			SwSPushInteger(Stack, FCount6);
			SwSPushInteger(Stack, FCount7);
			SwSPushInteger(Stack, FCount8);
			SwSPushInteger(Stack, FCount9);
			SwSPushInteger(Stack, FCount10);
			SwSPushInteger(Stack, FCount11);
			SwSPushInteger(Stack, FCount12);
			SwSPushInteger(Stack, FCount13);
			SwSPushInteger(Stack, FCount14);
			SwSPushInteger(Stack, FCount15);
			SwSPushInteger(Stack, FCount16);
			// Computed before the finally block releases FSource, and after parsing, so FLN holds
			// the name from this key when the key has one.
			SwSPushByteArray(Stack, SwSCalculateInnerChecksum(FSource, FLN));

			if (Res > 0)
				Result = 7;
			else
				Result = 43;
			}
			finally
			{
					// FreeAndNil takes an object by reference, so the processor goes through a
					// local object variable and the cleared value is copied back.
					object ProcessorObj = SProcessor;
					FreeAndNil(ref ProcessorObj);
					SProcessor = (TElASN1SmartStreamProcessor)ProcessorObj;
					// Releases the buffer on every path, including when parsing throws, so FSource
					// is not kept between calls.
					ReleaseArray(ref FSource);
			}
			}
			catch (Exception E)
			{
				// Any exception from setup, parsing or the pushes ends here; the stack is left as
				// it was at the failure point.
				Result = 20;
			}
			return Result;
		}
		
		
		#region MetaClass
		/// <summary>
		/// Factory for this unit: exposes one shared instance that reports the concrete type and
		/// builds new units without a direct constructor call.
		/// </summary>
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public class MetaClass : TElSwSBaseProcessingUnit.MetaClass
		{
			/// <summary>
			/// Created once with the class, so Instance and GetMetaClass return the same object.
			/// </summary>
			internal static readonly MetaClass fInstance = new MetaClass();
			public MetaClass():base()
			{
			}
			
			public static MetaClass Instance
			{
				get
				{
					return fInstance;
				}
			}

            public override System.Type ActualType
            {
                get
                {
                    return typeof(TElSwSPlainLicenseKeyProcessingUnit);
                }
            }

            /// <summary>
            /// Each call creates a fresh unit with zeroed counters and no buffer; Process fills
            /// them.
            /// </summary>
            public override Object @new()
			{
				return new TElSwSPlainLicenseKeyProcessingUnit();
			}
			
		}
		#endregion

		/// <summary>
		/// Lets code holding a base-typed reference reach this unit's factory without knowing the
		/// concrete class.
		/// </summary>
		public override TElSwSBaseProcessingUnit.MetaClass GetMetaClass()
		{
			return MetaClass.fInstance;
		}
	}
}
