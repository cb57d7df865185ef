/*
 * Data holders for an IMAP client: an error type, mailbox state and listing entries, FETCH results
 * grouped into per-message lines, and result containers for append, copy and idle updates. The
 * list-like classes grow their arrays by one slot on each Add. Their Clear frees every element
 * with FreeAndNil before emptying the array, so each container owns what is added to it.
 * TElIMAPFetchResponse.Append merges another response by message ID, and the append, copy and idle
 * result types build on it to accumulate results. Item values are stored as strings, and each
 * typed getter parses the string again on every read.
 */
using System;
using SBUtils;
using SBStrUtils;
using SBMessages;
using SBIMAPUtils;

namespace SBIMAPClient
{
	/// <summary>
	/// Adds no state of its own; each constructor forwards its arguments unchanged to the matching
	/// ESecureBlackboxError overload, and RaiseInvalidStateError in __Global throws it.
	/// </summary>
	public class EElIMAPError : ESecureBlackboxError
	{
		public EElIMAPError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1, string Param2)
			: base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
		}


		public EElIMAPError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, string Param2)
			: base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
		}


		public EElIMAPError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, int Param2)
			: base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
		}


		public EElIMAPError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1)
			: base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
		{
		}


		public EElIMAPError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1)
			: base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
		{
		}


		/// <summary>
		/// Overloads from here on take no supplementary code; the format string's placeholders are
		/// filled from the Param arguments in order.
		/// </summary>
		public EElIMAPError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3, int Param4)
			: base(AErrorCode, AMessageFormat, Param1, Param2, Param3, Param4)
		{
		}


		public EElIMAPError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3)
			: base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
		{
		}


		public EElIMAPError(int AErrorCode, string AMessageFormat, string Param1, int Param2, int Param3)
			: base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
		{
		}


		public EElIMAPError(int AErrorCode, string AMessageFormat, string Param1, string Param2)
			: base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}


		public EElIMAPError(int AErrorCode, string AMessageFormat, int Param1, int Param2)
			: base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}


		public EElIMAPError(int AErrorCode, string AMessageFormat, int Param1, string Param2)
			: base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}


		public EElIMAPError(int AErrorCode, string AMessageFormat, string Param1, int Param2)
			: base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}


		public EElIMAPError(int AErrorCode, string AMessageFormat, int Param1)
			: base(AErrorCode, AMessageFormat, Param1)
		{
		}


		public EElIMAPError(int AErrorCode, string AMessageFormat, string Param1)
			: base(AErrorCode, AMessageFormat, Param1)
		{
		}


		public EElIMAPError(int AErrorCode, string AMessage, bool AInsertErrorCodeToMessage) : base(AErrorCode, AMessage, AInsertErrorCodeToMessage)
		{
		}


		public EElIMAPError(int AErrorCode, string AMessage, System.Exception InnerException) : base(AErrorCode, AMessage, InnerException)
		{
		}


		public EElIMAPError(int AErrorCode, int ASupplErrorCode, string AMessage) : base(AErrorCode, ASupplErrorCode, AMessage)
		{
		}


		public EElIMAPError(int AErrorCode, string AMessage) : base(AErrorCode, AMessage)
		{
		}

		public EElIMAPError(string AMessage) : base(AMessage)
		{
		}
	}


	/// <summary>
	/// Pairs a line of text with a flag saying whether it is a literal; both are plain settable
	/// fields and nothing here derives one from the other.
	/// </summary>
	public class TElIMAPLiteralContext : TSBDisposableBase
	{
		protected internal string FLine;
		protected internal bool FIsLiteral;
		public TElIMAPLiteralContext(string Line)
		{
			FLine = Line;
		}

		/// <summary>
		/// Releases the held string before chaining to the base Destroy.
		/// </summary>
		public override void Destroy()
		{
			SBUtils.__Global.ReleaseString(ref FLine);
			base.Destroy();
		}

		public string Line
		{
			get
			{
				return FLine;
			}
			set
			{
				FLine = value;
			}
		}

		public bool IsLiteral
		{
			get
			{
				return FIsLiteral;
			}
			set
			{
				FIsLiteral = value;
			}
		}
	}

	public class TElIMAPMailBoxState : TSBDisposableBase
	{
		protected internal bool FReadWrite;
		protected internal int FTotalMessages;
		protected internal int FRecentMessages;
		protected internal int FUnseenMessages;
		protected internal short FFlags;
		protected internal short FPermanentFlags;
		protected internal int FNextUID;
		protected internal int FUIDValidity;
		protected internal bool FUIDNotSticky;

		/// <summary>
		/// Calling Clear here gives a new object the same defaults as a reset one.
		/// </summary>
		public TElIMAPMailBoxState()
		{
			Clear();
		}

		/// <summary>
		/// ReadWrite resets to true, not false; every count and UID field goes to zero.
		/// </summary>
		public void Clear()
		{
			FReadWrite = true;
			FTotalMessages = 0;
			FRecentMessages = 0;
			FUnseenMessages = 0;
			FFlags = 0;
			FPermanentFlags = 0;
			FNextUID = 0;
			FUIDNotSticky = false;
			FUIDValidity = 0;
		}

		/// <summary>
		/// Copies all nine fields, overwriting everything; Source must not be null. UIDNotSticky is
		/// read from the field directly, which holds the same value as the property.
		/// </summary>
		public void CopyFrom(TElIMAPMailBoxState Source)
		{
			FReadWrite = Source.ReadWrite;
			FTotalMessages = Source.TotalMessages;
			FRecentMessages = Source.RecentMessages;
			FUnseenMessages = Source.UnseenMessages;
			FFlags = Source.Flags;
			FPermanentFlags = Source.PermanentFlags;
			FNextUID = Source.NextUID;
			FUIDNotSticky = Source.FUIDNotSticky;
			FUIDValidity = Source.UIDValidity;
		}

		public bool ReadWrite
		{
			get
			{
				return FReadWrite;
			}
			set
			{
				FReadWrite = value;
			}
		}

		public int TotalMessages
		{
			get
			{
				return FTotalMessages;
			}
			set
			{
				FTotalMessages = value;
			}
		}

		public int RecentMessages
		{
			get
			{
				return FRecentMessages;
			}
			set
			{
				FRecentMessages = value;
			}
		}

		public int UnseenMessages
		{
			get
			{
				return FUnseenMessages;
			}
			set
			{
				FUnseenMessages = value;
			}
		}

		public short Flags
		{
			get
			{
				return FFlags;
			}
			set
			{
				FFlags = value;
			}
		}

		public short PermanentFlags
		{
			get
			{
				return FPermanentFlags;
			}
			set
			{
				FPermanentFlags = value;
			}
		}

		public int NextUID
		{
			get
			{
				return FNextUID;
			}
			set
			{
				FNextUID = value;
			}
		}

		public bool UIDNotSticky
		{
			get
			{
				return FUIDNotSticky;
			}
			set
			{
				FUIDNotSticky = value;
			}
		}

		public int UIDValidity
		{
			get
			{
				return FUIDValidity;
			}
			set
			{
				FUIDValidity = value;
			}
		}
	}

	/// <summary>
	/// Read-only once built: the attribute mask, hierarchy delimiter and name are set only by the
	/// constructor.
	/// </summary>
	public class TElIMAPMailBoxInfo : TSBDisposableBase
	{
		protected internal short FAttributes;
		protected internal string FDelimiter;
		protected internal string FName;
		public TElIMAPMailBoxInfo(short AAttributes, string ADelimiter, string AName)
		{
			FAttributes = AAttributes;
			FDelimiter = ADelimiter;
			FName = AName;
		}

		public override void Destroy()
		{
			SBUtils.__Global.ReleaseString(ref FDelimiter);
			SBUtils.__Global.ReleaseString(ref FName);
		}

		public short Attributes
		{
			get
			{
				return FAttributes;
			}
		}

		public string Delimiter
		{
			get
			{
				return FDelimiter;
			}
		}

		public string Name
		{
			get
			{
				return FName;
			}
		}
	}

	/// <summary>
	/// Owns its entries: Clear and Destroy free every TElIMAPMailBoxInfo that was added.
	/// </summary>
	public class TElIMAPMailBoxesList : TSBDisposableBase
	{
		protected internal TElIMAPMailBoxInfo[] FItems;
		/// <summary>
		/// A null array counts as empty, so Count is 0 rather than throwing.
		/// </summary>
		protected internal int GetCount()
		{
			TElIMAPMailBoxInfo[] Items = FItems;
			return (Items == null ? 0 : Items.Length);
		}

		public TElIMAPMailBoxesList()
		{
			FItems = new TElIMAPMailBoxInfo[0];
		}

		public override void Destroy()
		{
			Clear();
			base.Destroy();
		}

		/// <summary>
		/// Resizes the array to one more than its length and stores the item in the new last slot;
		/// with 2 entries, the length becomes 3 and the item lands at index 2. Duplicates are not
		/// checked.
		/// </summary>
		public void Add(TElIMAPMailBoxInfo Item)
		{
			int Index;
			TElIMAPMailBoxInfo[] Items;
			Items = FItems;
			Index = (Items == null ? 0 : Items.Length);
			object tempObject = FItems;
			SBUtils.__Global.SetLength(ref tempObject, Index + 1);
			FItems = (TElIMAPMailBoxInfo[])tempObject;
			FItems[Index] = Item;
		}

		/// <summary>
		/// Plain array indexing; an index outside 0..Count-1 throws IndexOutOfRangeException.
		/// </summary>
		public TElIMAPMailBoxInfo Get(int Index)
		{
			return FItems[Index];
		}

		/// <summary>
		/// Frees each entry, then truncates the array to zero length; references obtained earlier
		/// through Get point to freed objects afterwards.
		/// </summary>
		public void Clear()
		{
			int I;
			int stop = (FItems == null ? 0 : FItems.Length) - 1;
			for (I = 0; I <= stop; I++)
			{
				object itemObject = FItems[I];
				SBUtils.__Global.FreeAndNil(ref itemObject);
				FItems[I] = (TElIMAPMailBoxInfo)itemObject;
			}
			object tempObject = FItems;
			SBUtils.__Global.SetLength(ref tempObject, 0);
			FItems = (TElIMAPMailBoxInfo[])tempObject;
		}

		// properties
		public int Count
		{
			get
			{
				return GetCount();
			}
		}
	}

	/// <summary>
	/// One name/value pair from a FETCH line. The value is kept as the raw string, and DateTime,
	/// Flags and Number each parse it again on every access.
	/// </summary>
	public class TElIMAPFetchResponseItem : TSBDisposableBase
	{
		protected internal TElIMAPFetchResponseItemType FItemType;
		protected internal string FName;
		protected internal string FValue;
		protected internal bool FStreamed;
		protected internal int FStartPosition;
		protected internal int FLength;
		/// <summary>
		/// Result starts at the current time and is passed by ref to the parser. First, dashes at
		/// positions 2 and 6 become spaces, so "DD-Mon-YYYY hh:mm:ss +zzzz" reaches the parser as
		/// "DD Mon YYYY hh:mm:ss +zzzz".
		/// </summary>
		protected internal System.DateTime GetAsDateTime()
		{
			string Value;
			System.DateTime Result = SBUtils.__Global.DateTimeNow();
			Value = __Global.ChangeTimeString(FValue, '-', ' ');
			SBUtils.__Global.ParseRFC822TimeString(Value, ref Result);
			SBUtils.__Global.ReleaseString(ref Value);
			return Result;
		}
		
		/// <summary>
		/// Delegates the flag-string parsing to TElIMAPClient.StringToMessageFlags.
		/// </summary>
		protected internal short GetAsFlags()
		{
			return TElIMAPClient.StringToMessageFlags(FValue);
		}
		
		/// <summary>
		/// Passes 0 as the fallback value, so an empty or non-numeric value and a literal 0 both
		/// read as 0.
		/// </summary>
		protected internal long GetAsNumber()
		{
			return SBStrUtils.__Global.StrToInt64Def(FValue, 0);
		}
		
		protected internal string GetAsString()
		{
			// ParseFetch has already unquoted the value, so Value gives the text as RawValue does.
			return FValue;
		}

		public TElIMAPFetchResponseItem(string AName, string AValue)
		{
			SetData(AName, AValue);
		}

		public override void Destroy()
		{
			SBUtils.__Global.ReleaseString(ref FName);
			SBUtils.__Global.ReleaseString(ref FValue);
		}

		/// <summary>
		/// Overwrites only the name and value; the item type, streamed flag, start position and
		/// length are left as they are.
		/// </summary>
		public void SetData(string AName, string AValue)
		{
			FName = AName;
			FValue = AValue;
		}

		public TElIMAPFetchResponseItemType ItemType
		{
			get
			{
				return FItemType;
			}
		}

		public string Name
		{
			get
			{
				return FName;
			}
		}

		/// <summary>
		/// Returns the stored string as is; Value currently yields the same string.
		/// </summary>
		public string RawValue
		{
			get
			{
				return FValue;
			}
		}

		public string Value
		{
			get
			{
				return GetAsString();
			}
		}

		public System.DateTime DateTime
		{
			get
			{
				return GetAsDateTime();
			}
		}

		public short Flags
		{
			get
			{
				return GetAsFlags();
			}
		}

		public long Number
		{
			get
			{
				return GetAsNumber();
			}
		}

		public bool Streamed
		{
			get
			{
				return FStreamed;
			}
		}
	}

	/// <summary>
	/// Groups the items fetched for one message ID; the items are owned and freed by Clear.
	/// </summary>
	public class TElIMAPFetchResponseLine : TSBDisposableBase
	{
		protected internal int FID;
		protected internal TElIMAPFetchResponseItem[] FItems;
		protected internal int GetCount()
		{
			TElIMAPFetchResponseItem[] Items = FItems;
			return (Items == null ? 0 : Items.Length);
		}

		public TElIMAPFetchResponseLine(int ID)
		{
			FID = ID;
			FItems = new TElIMAPFetchResponseItem[0];
		}

		public override void Destroy()
		{
			Clear();
			base.Destroy();
		}

		public void Add(TElIMAPFetchResponseItem Item)
		{
			int Index;
			TElIMAPFetchResponseItem[] Items;
			Items = FItems;
			Index = (Items == null ? 0 : Items.Length);
			object tempObject = FItems;
			SBUtils.__Global.SetLength(ref tempObject, Index + 1);
			FItems = (TElIMAPFetchResponseItem[])tempObject;
			FItems[Index] = Item;
		}

		public TElIMAPFetchResponseItem Get(int Index)
		{
			return FItems[Index];
		}

		/// <summary>
		/// Scans linearly and returns the first item whose name matches, so with duplicate names
		/// later items are never found. Returns null when nothing matches or the list is empty.
		/// </summary>
		public TElIMAPFetchResponseItem GetByName(string Name)
		{
			int I;
			TElIMAPFetchResponseItem Result = null;
			int stop = (FItems == null ? 0 : FItems.Length) - 1;
			for (I = 0; I <= stop; I++)
			{
				if (SBStrUtils.__Global.StringEquals(Name, FItems[I].Name, true))
				{
					Result = FItems[I];
					break;
				}
			}
			return Result;
		}

		/// <summary>
		/// Clears, which frees the current items, then builds new items from each source item's
		/// Name and RawValue. Source keeps its own items, and no other item field is carried over.
		/// Passing the line itself as Source empties it, because Clear runs before Source.Count is
		/// read.
		/// </summary>
		public void CopyFrom(TElIMAPFetchResponseLine Source)
		{
			Clear();
			FID = Source.ID;
			int I;
			TElIMAPFetchResponseItem Item;
			int stop = Source.Count - 1;
			for (I = 0; I <= stop; I++)
			{
				Item = Source.Get(I);
				Add(new TElIMAPFetchResponseItem(Item.Name, Item.RawValue));
			}
		}

		public void Clear()
		{
			int I;
			int stop = (FItems == null ? 0 : FItems.Length) - 1;
			for (I = 0; I <= stop; I++)
			{
				object tempObject = FItems[I];
				SBUtils.__Global.FreeAndNil(ref tempObject);
				FItems[I] = (TElIMAPFetchResponseItem)tempObject;
			}
			object listObject = FItems;
			SBUtils.__Global.SetLength(ref listObject, 0);
			FItems = (TElIMAPFetchResponseItem[])listObject;
		}

		// properties
		public int Count
		{
			get
			{
				return GetCount();
			}
		}

		public int ID
		{
			get
			{
				return FID;
			}
		}


		/// <summary>
		/// Looks up by item name through GetByName, so a missing name yields null rather than an
		/// exception.
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("Items")]
    public TElIMAPFetchResponseItem this[string Name]
		{
			get
			{
				return GetByName(Name);
			}
		}

	}

	/// <summary>
	/// An ordered list of per-message lines plus a UID flag fixed at construction; Append uses that
	/// flag to decide between merging and resetting.
	/// </summary>
	public class TElIMAPFetchResponse : TSBDisposableBase
	{
		protected internal bool FUID;
		protected internal TElIMAPFetchResponseLine[] FLines;
		protected internal int GetCount()
		{
			TElIMAPFetchResponseLine[] Lines = FLines;
			return (Lines == null ? 0 : Lines.Length);
		}

		public TElIMAPFetchResponse(bool UID)
		{
			FUID = UID;
			FLines = new TElIMAPFetchResponseLine[0];
		}

		public override void Destroy()
		{
			Clear();
			base.Destroy();
		}

		public void Add(TElIMAPFetchResponseLine Line)
		{
			int Index;
			TElIMAPFetchResponseLine[] Lines;
			Lines = FLines;
			Index = (Lines == null ? 0 : Lines.Length);
			object tempObject = FLines;
			SBUtils.__Global.SetLength(ref tempObject, Index + 1);
			FLines = (TElIMAPFetchResponseLine[])tempObject;
			FLines[Index] = Line;
		}

		/// <summary>
		/// Appends an empty line for ID without checking whether a line with that ID already
		/// exists.
		/// </summary>
		public void AddID(int ID)
		{
			Add(new TElIMAPFetchResponseLine(ID));
		}

		public TElIMAPFetchResponseLine Get(int Index)
		{
			return FLines[Index];
		}

		/// <summary>
		/// Linear search on the line ID; returns the first match, or null if none.
		/// </summary>
		public TElIMAPFetchResponseLine GetByID(int ID)
		{
			int I;
			TElIMAPFetchResponseLine Result = null;
			int stop = Count - 1;
			for (I = 0; I <= stop; I++)
			{
				if (FLines[I].FID == ID)
				{
					Result = FLines[I];
					break;
				}
			}
			return Result;
		}

		public void Append(TElIMAPFetchResponse Source)
		{
			if (FUID != Source.UID)
			{
				Clear();
				FUID = Source.UID;
			}
			int I;
			TElIMAPFetchResponseLine Client, Line;
			int stop = Source.Count - 1;
			for (I = 0; I <= stop; I++)
			{
				Client = Source[I];
				Line = GetByID(Client.ID);
				if (Line == null)
				{
					Line = new TElIMAPFetchResponseLine(Client.ID);
					Add(Line);
				}
				Line.CopyFrom(Client);
			}
		}

		/// <summary>
		/// Frees every line (and through each line's Destroy, its items), then empties the array.
		/// </summary>
		public void Clear()
		{
			int I;
			int stop = (FLines == null ? 0 : FLines.Length) - 1;
			for (I = 0; I <= stop; I++)
			{
				object tempObject = FLines[I];
				SBUtils.__Global.FreeAndNil(ref tempObject);
				FLines[I] = (TElIMAPFetchResponseLine)tempObject;
			}
			object listObject = FLines;
			SBUtils.__Global.SetLength(ref listObject, 0);
			FLines = (TElIMAPFetchResponseLine[])listObject;
		}

		// properties
		public int Count
		{
			get
			{
				return GetCount();
			}
		}

		public bool UID
		{
			get
			{
				return FUID;
			}
		}


		/// <summary>
		/// Positional access through Get; an out-of-range index throws.
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("Lines")]
    public TElIMAPFetchResponseLine this[int Index]
		{
			get
			{
				return Get(Index);
			}
		}

	}

	/// <summary>
	/// The UID list is created in UID mode and owned here, so Destroy frees it.
	/// </summary>
	public class TElIMAPAppendResult : TSBDisposableBase
	{
		protected internal TElIMAPFetchResponse FUIDs;
		protected internal int FUIDValidity;

		public TElIMAPAppendResult()
		{
			FUIDs = new TElIMAPFetchResponse(true);
			FUIDValidity = 0;
		}

		public override void Destroy()
		{
			object tempObject;
			tempObject = FUIDs;
			SBUtils.__Global.FreeAndNil(ref tempObject);
			FUIDs = (TElIMAPFetchResponse)tempObject;
			base.Destroy();
		}

		public void Clear()
		{
			FUIDValidity = 0;
			FUIDs.Clear();
		}

		/// <summary>
		/// After Clear the UID list is empty, so Append copies every source line. It also adopts
		/// Source's UID mode if that differs.
		/// </summary>
		public void CopyFrom(TElIMAPAppendResult Source)
		{
			Clear();
			FUIDValidity = Source.UIDValidity;
			FUIDs.Append(Source.UIDs);
		}

		public int UIDValidity
		{
			get
			{
				return FUIDValidity;
			}
			set
			{
				FUIDValidity = value;
			}
		}

		public TElIMAPFetchResponse UIDs
		{
			get
			{
				return FUIDs;
			}
		}
	}

	/// <summary>
	/// Holds the source and destination UID lists, both created in UID mode and freed by Destroy.
	/// </summary>
	public class TElIMAPCopyResult : TSBDisposableBase
	{
		protected internal TElIMAPFetchResponse FDstUIDs;
		protected internal TElIMAPFetchResponse FSrcUIDs;
		protected internal int FUIDValidity;

		public TElIMAPCopyResult()
		{
			FSrcUIDs = new TElIMAPFetchResponse(true);
			FDstUIDs = new TElIMAPFetchResponse(true);
			FUIDValidity = 0;
		}

		public override void Destroy()
		{
			object tempObject;
			tempObject = FSrcUIDs;
			SBUtils.__Global.FreeAndNil(ref tempObject);
			FSrcUIDs = (TElIMAPFetchResponse)tempObject;
			tempObject = FDstUIDs;
			SBUtils.__Global.FreeAndNil(ref tempObject);
			FDstUIDs = (TElIMAPFetchResponse)tempObject;
			base.Destroy();
		}

		public void Clear()
		{
			FUIDValidity = 0;
			FSrcUIDs.Clear();
			FDstUIDs.Clear();
		}

		/// <summary>
		/// Both lists are emptied and then filled by Append, so the result mirrors Source rather
		/// than merging with earlier contents.
		/// </summary>
		public void CopyFrom(TElIMAPCopyResult Source)
		{
			Clear();
			FUIDValidity = Source.UIDValidity;
			FSrcUIDs.Append(Source.SourceUIDs);
			FDstUIDs.Append(Source.DestinationUIDs);
		}

		public int UIDValidity
		{
			get
			{
				return FUIDValidity;
			}
			set
			{
				FUIDValidity = value;
			}
		}

		public TElIMAPFetchResponse SourceUIDs
		{
			get
			{
				return FSrcUIDs;
			}
		}

		public TElIMAPFetchResponse DestinationUIDs
		{
			get
			{
				return FDstUIDs;
			}
		}
	}

	/// <summary>
	/// Changed messages are kept in UID mode and expunged messages in non-UID mode; all three owned
	/// objects are freed by Destroy.
	/// </summary>
	public class TElIMAPIdleUpdate : TSBDisposableBase
	{
		protected internal TSBIMAPToken FToken;
		protected internal TElIMAPMailBoxState FMailBoxState;
		protected internal TElIMAPFetchResponse FChangedMessages;
		protected internal TElIMAPFetchResponse FExpungedMessages;

		public TElIMAPIdleUpdate()
		{
			FMailBoxState = new TElIMAPMailBoxState();
			FChangedMessages = new TElIMAPFetchResponse(true);
			FExpungedMessages = new TElIMAPFetchResponse(false);
		}

		public override void Destroy()
		{
			object tempObject;
			tempObject = FMailBoxState;
			SBUtils.__Global.FreeAndNil(ref tempObject);
			FMailBoxState = (TElIMAPMailBoxState)tempObject;
			tempObject = FChangedMessages;
			SBUtils.__Global.FreeAndNil(ref tempObject);
			FChangedMessages = (TElIMAPFetchResponse)tempObject;
			tempObject = FExpungedMessages;
			SBUtils.__Global.FreeAndNil(ref tempObject);
			FExpungedMessages = (TElIMAPFetchResponse)tempObject;
			base.Destroy();
		}

		/// <summary>
		/// Merging several updates keeps only the latest token and mailbox state. Changed and
		/// expunged lines accumulate, merged by message ID through Append.
		/// </summary>
		public void Add(TElIMAPIdleUpdate Update)
		{
			FToken = Update.Token;
			FMailBoxState.CopyFrom(Update.MailBoxState);
			FChangedMessages.Append(Update.ChangedMessages);
			FExpungedMessages.Append(Update.ExpungedMessages);
		}

		/// <summary>
		/// Resets the mailbox state and empties both message lists; Token is left unchanged.
		/// </summary>
		public void Clear()
		{
			FMailBoxState.Clear();
			FChangedMessages.Clear();
			FExpungedMessages.Clear();
		}

		public TSBIMAPToken Token
		{
			get
			{
				return FToken;
			}
			set
			{
				FToken = value;
			}
		}

		public TElIMAPMailBoxState MailBoxState
		{
			get
			{
				return FMailBoxState;
			}
		}

		public TElIMAPFetchResponse ChangedMessages
		{
			get
			{
				return FChangedMessages;
			}
		}

		public TElIMAPFetchResponse ExpungedMessages
		{
			get
			{
				return FExpungedMessages;
			}
		}
	}

}
