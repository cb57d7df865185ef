/*
 * Keeps a set of PKCS#7 attributes as two lists that line up by index: FAttributes holds each
 * attribute's type bytes, and FValues holds, at the same index, an ArrayList of that attribute's
 * value buffers. Count, Remove, Dispose and Copy change both lists together, so one index names
 * the same attribute in each. SaveToBuffer and RecalculateRawAttributeSequences both encode
 * through SaveAttributes with tag 49, the ASN.1 SET tag.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections;
using SBConstants;
using SBASN1;
using SBUtils;
using SBASN1Tree;

namespace SBPKCS7Utils
{
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public partial class TElPKCS7Attributes 
	{
		internal ArrayList FAttributes;

		internal ArrayList FValues;

		internal byte[] GetAttribute(int Index) 
		{
			// An index past the end returns the shared empty buffer instead of throwing.
			if (Index < FAttributes.Count)
				return FAttributes[Index] as byte[];
			else
				return SBUtils.__Global.EmptyBuffer;
		}

		internal void SetAttribute(int Index, byte[] Value) 
		{
			// An index past the end is ignored, so raise Count before setting a new slot.
			if (Index < FAttributes.Count)
				FAttributes[Index] = Value;
		}

		internal ArrayList GetValues(int Index) 
		{
			if (Index < FValues.Count)
				return FValues[Index] as ArrayList;
			else
				return null;
		}

		internal int GetCount() 
		{
			return FAttributes.Count;
		}

		/// <summary>
		/// Shrinking cuts both lists at Value, and growing pads both up to Value, with each new
		/// attribute getting its own empty value list. For example, setting Count from 3 to 1
		/// removes indexes 1 and 2 from both lists.
		/// </summary>
		internal void SetCount(int Value) 
		{
			if (Value < FAttributes.Count) 
			{
				FValues.RemoveRange(Value, FAttributes.Count - Value);
				FAttributes.RemoveRange(Value, FAttributes.Count - Value);
			}
			else 
				if (Value > FAttributes.Count) 
			{
				while (FAttributes.Count < Value)
					FAttributes.Add("");

				while (FValues.Count < Value)
					FValues.Add(new ArrayList());
			}
		}

		/// <summary>
		/// Drops the attributes and their values.
		/// </summary>
		public void Dispose()
		{
			FAttributes.Clear();
			FValues.Clear();
		}

		public TElPKCS7Attributes() : base()
		{
			FAttributes = new ArrayList();
			FValues = new ArrayList();
		}

		/// <summary>
		/// Removes the entry from both lists so the remaining attributes keep their own values, and
		/// returns false for an index at or past Count.
		/// </summary>
		public bool Remove(int Index)
		{
			if (Index < FAttributes.Count)
			{
				FAttributes.RemoveAt(Index);
				FValues.RemoveAt(Index);
				return true;
			}
			else
				return false;
		}

		/// <summary>
		/// Appends copies to Dest and keeps what Dest already holds. With 2 entries in Dest and 3
		/// here, Dest grows to 5, and slots 2 to 4 get cloned type buffers and cloned value
		/// buffers. A null Dest is ignored.
		/// </summary>
		public void Copy(TElPKCS7Attributes Dest)
		{
			int I;
			int i_v;
			if (Dest == null)
			    return;
			int OldCount = Dest.Count;
			Dest.Count = OldCount + FAttributes.Count;
			int tmp2_v = FAttributes.Count- 1;
			I = 0;
			if (I <= tmp2_v)
			{
				tmp2_v++;
				do 
				{
					Dest.FAttributes[OldCount + I] = SBUtils.__Global.CloneBuffer(FAttributes[I] as byte[]);
					// Values are cloned one by one into the empty list that raising Count gave the
					// new slot.
					int tmp1_v = ((ArrayList)
					get_Values(I)).Count- 1;
					i_v = 0;
					if (i_v <= tmp1_v)
					{
						tmp1_v++;
						do 
						{
							((ArrayList)
							Dest.get_Values(OldCount + I)).Add(SBUtils.__Global.CloneBuffer(get_Values(I)[i_v] as byte[]));
							i_v++;
						}
						while (i_v != tmp1_v);
					}
					I++;
				}
				while (I != tmp2_v);
			}
		}

		internal ArrayList FRawAttributeSequences = new ArrayList();

		/// <summary>
		/// Re-encodes each attribute as its own SEQUENCE { OID, SET { values } }, for hashing
		/// attribute by attribute (the ATS hash index).
		/// </summary>
		public void RecalculateRawAttributeSequences()
		{
			// The list is rebuilt from scratch, so call this again after any change to attributes
			// or values before reading get_RawAttributeSequences.
			FRawAttributeSequences.Clear();
			for (int i = 0; i < Count; i++)
			{
				TElPKCS7Attributes One = new TElPKCS7Attributes();
				One.Count = 1;
				One[0] = this[i];
				One.get_Values(0).AddRange(get_Values(i));
				TElASN1ConstrainedTag Node = new TElASN1ConstrainedTag();
				// Saving as a SET wraps the single attribute, and field 0 of the node is its
				// SEQUENCE, which is what gets stored.
				SBPKCS7Utils.__Global.SaveAttributes(Node, One, 49);
				byte[] Buf = null;
				int Size = 0;
				TElASN1CustomTag Seq = Node.GetField(0);
				// The first pass, with no buffer, only learns Size; the second pass writes into a
				// buffer of exactly that size.
				Seq.SaveToBuffer(ref Buf, ref Size);
				Buf = new byte[Size];
				Seq.SaveToBuffer(ref Buf, ref Size);
				FRawAttributeSequences.Add(SBUtils.__Global.CloneBuffer(Buf, 0, Size));
			}
		}

		public byte[] get_RawAttributeSequences(int Index)
		{
			// Returns null past the end, which includes any call made before the first
			// recalculation.
			return Index < FRawAttributeSequences.Count ? (byte[])FRawAttributeSequences[Index] : null;
		}

		public bool SaveToBuffer(ref byte[] Buffer, ref int Size)
		{
			TElASN1ConstrainedTag tmpNode = new TElASN1ConstrainedTag();
			try
			{
				SBPKCS7Utils.__Global.SaveAttributes(tmpNode, this, 49);
				return tmpNode.SaveToBuffer(ref Buffer, ref Size);
			}
			finally
			{
				// The temporary tree is freed even if encoding throws.
				Object tempAux = tmpNode; SBUtils.__Global.FreeAndNil(ref tempAux); tmpNode = tempAux as TElASN1ConstrainedTag;
			}
		}

		/// <summary>
		/// Returns the index of the first attribute whose type bytes match Name by content, or -1
		/// if none matches, as on an empty list.
		/// </summary>
		public int FindAttribute(byte[] Name)
		{
			int I;
			int Result = -1;
			int tmp1_v = FAttributes.Count - 1;
			I = 0;
			if (I <= tmp1_v)
			{
				tmp1_v++;
				do 
				{
					if (SBUtils.__Global.CompareContent(FAttributes[I] as byte[], Name))
					{
						Result = I;
						return Result;
					}
					I++;
				}
				while (I != tmp1_v);
			}
			return Result;
		}


		public byte[] this[int Index]
		{
			get
			{
				return GetAttribute(Index);
			}
			set
			{
				SetAttribute(Index, value);
			}
		}

		public byte[] get_Attributes(int Index)
		{
			return GetAttribute(Index);
		}

		public void set_Attributes(int Index, byte[] Value)
		{
			SetAttribute(Index, Value);
		}

		public System.Collections.ArrayList get_Values(int Index)
		{
			return GetValues(Index);
		}

		public int Count
		{
			get
			{
				return GetCount();
			}
			set
			{
				SetCount(value);
			}
		}
	}

	
}
