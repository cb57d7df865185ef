using System;
using System.Collections;
using System.Runtime.InteropServices;
using SBUtils;
using SBASN1Tree;

namespace SBRDN
{
	/// <summary>
	/// A list of attribute type / value pairs: an X.500 name (each pair with its string tag and the
	/// group, i.e. the RDN set, it belongs to), or a list of property IDs and values.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public partial class TElRelativeDistinguishedName : TSBDisposableBase
	{
		private const byte SB_ASN1_SEQUENCE = 0x30;
		private const byte SB_ASN1_SET = 0x31;
		private const byte SB_ASN1_OBJECT = 0x06;
		private const byte SB_ASN1_UTF8STRING = 0x0C;

		protected ArrayList FOIDs;
		protected ArrayList FValues;
		protected ArrayList FTags;
		protected ArrayList FGroups;

		public TElRelativeDistinguishedName() : base()
		{
			FOIDs = new ArrayList();
			FValues = new ArrayList();
			FTags = new ArrayList();
			FGroups = new ArrayList();
		}

		protected int GetCount()
		{
			return FOIDs.Count;
		}

		/// <summary>
		/// Growing the list adds empty pairs, each in a group of its own; shrinking drops the last.
		/// </summary>
		protected void SetCount(int Value)
		{
			while (FOIDs.Count > Value)
				Remove(FOIDs.Count - 1);
			while (FOIDs.Count < Value)
				Add(SBUtils.__Global.EmptyArray(), SBUtils.__Global.EmptyArray(), 0);
		}

		public int Add(byte[] OID, byte[] Value, byte Tag = 0)
		{
			FOIDs.Add(SBUtils.__Global.CloneArray(OID));
			FValues.Add(SBUtils.__Global.CloneArray(Value));
			FTags.Add(Tag);
			int Group = 0;
			if (FGroups.Count > 0)
				Group = (int)FGroups[FGroups.Count - 1] + 1;
			FGroups.Add(Group);
			return FOIDs.Count - 1;
		}

		public void Remove(int Index)
		{
			FOIDs.RemoveAt(Index);
			FValues.RemoveAt(Index);
			FTags.RemoveAt(Index);
			FGroups.RemoveAt(Index);
		}

		public void Clear()
		{
			FOIDs.Clear();
			FValues.Clear();
			FTags.Clear();
			FGroups.Clear();
		}

		public void Assign(TElRelativeDistinguishedName Source)
		{
			Clear();
			if (Source == null)
				return;
			for (int i = 0; i < Source.Count; i++)
			{
				FOIDs.Add(SBUtils.__Global.CloneArray(Source.get_OIDs(i)));
				FValues.Add(SBUtils.__Global.CloneArray(Source.get_Values(i)));
				FTags.Add(Source.get_Tags(i));
				FGroups.Add(Source.get_Groups(i));
			}
		}

		public byte[] get_OIDs(int Index) { return (byte[])FOIDs[Index]; }
		public void set_OIDs(int Index, byte[] Value) { FOIDs[Index] = SBUtils.__Global.CloneArray(Value); }
		public byte[] get_Values(int Index) { return (byte[])FValues[Index]; }
		public void set_Values(int Index, byte[] Value) { FValues[Index] = SBUtils.__Global.CloneArray(Value); }
		/// <summary>
		/// The value of attribute Index (the default indexer of the Values property).
		/// </summary>
		public byte[] this[int Index] { get { return get_Values(Index); } set { set_Values(Index, value); } }
		public byte get_Tags(int Index) { return (byte)FTags[Index]; }
		public void set_Tags(int Index, byte Value) { FTags[Index] = Value; }
		public int get_Groups(int Index) { return (int)FGroups[Index]; }
		public void set_Groups(int Index, int Value) { FGroups[Index] = Value; }

		public int IndexOf(byte[] OID)
		{
			for (int i = 0; i < FOIDs.Count; i++)
				if (SBUtils.__Global.CompareContent((byte[])FOIDs[i], OID))
					return i;
			return -1;
		}

		/// <summary>
		/// The first value stored under OID, or an empty buffer.
		/// </summary>
		public byte[] GetFirstValueByOID(byte[] OID)
		{
			int i = IndexOf(OID);
			return (i >= 0) ? (byte[])FValues[i] : SBUtils.__Global.EmptyArray();
		}

		/// <summary>
		/// Replaces the content of Values with every value stored under OID.
		/// </summary>
		public void GetValuesByOID(byte[] OID, ArrayList Values)
		{
			Values.Clear();
			for (int i = 0; i < FOIDs.Count; i++)
				if (SBUtils.__Global.CompareContent((byte[])FOIDs[i], OID))
					Values.Add(FValues[i]);
		}

		/// <summary>
		/// True when every pair of RDN is also here; IgnoreTags compares the values alone, not
		/// their string types.
		/// </summary>
		public bool Contains(TElRelativeDistinguishedName RDN, bool IgnoreTags)
		{
			for (int i = 0; i < RDN.Count; i++)
			{
				bool Found = false;
				for (int j = 0; (j < Count) && !Found; j++)
					Found = SBUtils.__Global.CompareContent(RDN.get_OIDs(i), get_OIDs(j)) &&
						SBUtils.__Global.CompareContent(RDN.get_Values(i), get_Values(j)) &&
						(IgnoreTags || (RDN.get_Tags(i) == get_Tags(j)));
				if (!Found)
					return false;
			}
			return true;
		}

		/// <summary>
		/// Reads a Name: SEQUENCE OF SET OF SEQUENCE { type OID, value }. With IgnoreTopSequence
		/// the tag's own type is not checked (an implicitly tagged name).
		/// </summary>
		public bool LoadFromTag(TElASN1ConstrainedTag Tag, bool IgnoreTopSequence = false)
		{
			Clear();
			if ((Tag == null) || (!IgnoreTopSequence && !Tag.CheckType(SB_ASN1_SEQUENCE, true)))
				return false;
			for (int i = 0; i < Tag.Count; i++)
			{
				TElASN1ConstrainedTag SetTag = Tag.GetField(i) as TElASN1ConstrainedTag;
				if ((SetTag == null) || !SetTag.CheckType(SB_ASN1_SET, true))
					return false;
				for (int j = 0; j < SetTag.Count; j++)
				{
					TElASN1ConstrainedTag Pair = SetTag.GetField(j) as TElASN1ConstrainedTag;
					if ((Pair == null) || !Pair.CheckType(SB_ASN1_SEQUENCE, true) || (Pair.Count != 2) || !Pair.GetField(0).CheckType(SB_ASN1_OBJECT, false))
						return false;
					TElASN1CustomTag ValueTag = Pair.GetField(1);
					byte[] Value;
					if (ValueTag.IsConstrained)
					{
						Value = null;
						int Size = 0;
						ValueTag.SaveToBuffer(ref Value, ref Size);
						Value = new byte[Size];
						ValueTag.SaveToBuffer(ref Value, ref Size);
					}
					else
						Value = ((TElASN1SimpleTag)ValueTag).Content;
					FOIDs.Add(SBUtils.__Global.CloneArray(((TElASN1SimpleTag)Pair.GetField(0)).Content));
					FValues.Add(SBUtils.__Global.CloneArray(Value));
					FTags.Add(ValueTag.TagId);
					FGroups.Add(i);
				}
			}
			return true;
		}

		/// <summary>
		/// Writes the pairs as a Name; pairs of one group share a SET, untagged values are written
		/// as UTF8String, and values of a constructed tag are written as the DER they hold.
		/// </summary>
		public bool SaveToTag(TElASN1ConstrainedTag Tag)
		{
			Tag.Clear();
			Tag.TagId = SB_ASN1_SEQUENCE;
			TElASN1ConstrainedTag SetTag = null;
			for (int i = 0; i < Count; i++)
			{
				if ((SetTag == null) || (get_Groups(i) != get_Groups(i - 1)))
				{
					SetTag = (TElASN1ConstrainedTag)Tag.GetField(Tag.AddField(true));
					SetTag.TagId = SB_ASN1_SET;
				}
				TElASN1ConstrainedTag Pair = (TElASN1ConstrainedTag)SetTag.GetField(SetTag.AddField(true));
				Pair.TagId = SB_ASN1_SEQUENCE;
				TElASN1SimpleTag OIDTag = (TElASN1SimpleTag)Pair.GetField(Pair.AddField(false));
				OIDTag.TagId = SB_ASN1_OBJECT;
				OIDTag.Content = get_OIDs(i);
				byte ValueTagId = (get_Tags(i) == 0) ? SB_ASN1_UTF8STRING : get_Tags(i);
				if ((ValueTagId & 0x20) != 0)
				{
					// a constructed value is kept whole, header included: written as it is
					TElASN1SimpleTag Raw = (TElASN1SimpleTag)Pair.GetField(Pair.AddField(false));
					Raw.WriteHeader = false;
					Raw.Content = get_Values(i);
				}
				else
				{
					TElASN1SimpleTag ValueTag = (TElASN1SimpleTag)Pair.GetField(Pair.AddField(false));
					ValueTag.TagId = ValueTagId;
					ValueTag.Content = get_Values(i);
				}
			}
			return true;
		}

		public bool SaveToBuffer(ref byte[] Buffer, ref int Size)
		{
			TElASN1ConstrainedTag Tag = new TElASN1ConstrainedTag();
			try
			{
				if (!SaveToTag(Tag))
					return false;
				return Tag.SaveToBuffer(ref Buffer, ref Size);
			}
			finally
			{
				Tag.Dispose();
			}
		}

		public bool LoadFromBuffer(byte[] Buffer, int StartIndex, int Size)
		{
			TElASN1ConstrainedTag Tag = new TElASN1ConstrainedTag();
			try
			{
				if (!Tag.LoadFromBuffer(Buffer, StartIndex, Size) || (Tag.Count != 1) || !(Tag.GetField(0) is TElASN1ConstrainedTag))
					return false;
				return LoadFromTag((TElASN1ConstrainedTag)Tag.GetField(0), false);
			}
			finally
			{
				Tag.Dispose();
			}
		}

		public int Count
		{
			get { return GetCount(); }
			set { SetCount(value); }
		}
	}
}
