/*
 * Keeps an ordered list of general names and converts it to and from an ASN.1 SEQUENCE:
 * LoadFromTag replaces the contents with one entry per field, SaveToTag writes one field per
 * entry, and Assign copies through Add and each entry's own Assign. Lookups scan linearly by name
 * type from a start index.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using SBASN1Tree;

namespace SBX509Ext
{
	public partial class TElGeneralNames : MarshalByRefObject
	{
		private ArrayList FNames;

		protected int GetCount()
		{
			return FNames.Count;
		}

		protected TElGeneralName GetNames(int Index)
		{
			return FNames[Index] as TElGeneralName;
		}

		/// <summary>
		/// Releases the names of the list.
		/// </summary>
		public void Dispose()
		{
			Clear();
		}

		public TElGeneralNames()
		{
			FNames = new ArrayList();
		}

		public void Assign(TElGeneralNames Source)
		{
			// The type test also fails for null, so a null source throws here.
			if (!(Source is TElGeneralNames))
				throw new EElCertificateException("Invalid type cast");
			Clear();

			for (int i = 0; i < Source.Count; i++)
			{
				Add();
				this[i].Assign(Source[i]);
			}
		}

		public void AssignTo(TElGeneralNames Dest)
		{
			if (!(Dest is TElGeneralNames))
				throw new EElCertificateException("Invalid type cast");

			Dest.Assign(this);
		}

		public int Add()
		{
			return FNames.Add(new TElGeneralName());
		}

		public void Remove(int Index)
		{
			if ((Index < 0) || (Index >= FNames.Count))
				throw new EElCertificateException("List index out of bounds");
			FNames.RemoveAt(Index);
		}

		public void Clear()
		{
			FNames.Clear();
		}

		/// <summary>
		/// Compares case-insensitively through ToLower, resuming FindNameByType one past each
		/// non-matching RFC822 name until it returns -1.
		/// </summary>
		public bool ContainsEmailAddress(string Addr)
		{
			int i = -1;
			bool result = false;
			do
			{
				i = FindNameByType(TSBGeneralName.gnRFC822Name, i + 1);
				if ((i >= 0) && (string.Compare(this[i].RFC822Name.ToLower(), Addr.ToLower()) == 0))
				{
					result = true;
					break;
				}
			} while (i >= 0);
			return result;
		}

		/// <summary>
		/// Returns -1 when no name of that type sits at or after StartIndex.
		/// </summary>
		public int FindNameByType(TSBGeneralName NameType, int StartIndex = 0)
		{
			int result = StartIndex;
			while ((result < Count) && (this[result].NameType != NameType))
				result++;
			if (result >= Count)
				result = -1;
			return result;
		}

		public bool LoadFromTag(TElASN1ConstrainedTag Tag, bool AllowRDN = false)
		{
			int idx;
			Clear();
			bool result = true;

			for (int i = 0; i < Tag.Count; i++)
			{
				idx = Add();
				// A field that fails to load is kept as a directory name only when AllowRDN is set
				// and it is tagged 0x30; otherwise the new last entry is removed and the result
				// becomes false, while later fields still load.
				if (!this[idx].LoadFromTag(Tag.GetField(i)))
				{
					if (AllowRDN && Tag.GetField(i).CheckType((byte)0x30, true))
					{
						this[idx].DirectoryName.LoadFromTag(Tag.GetField(i) as TElASN1ConstrainedTag, false);
						this[idx].NameType = TSBGeneralName.gnDirectoryName;
					}
					else
					{
						Remove(idx);
						result = false;
					}
				}
			}
			return result;
		}

		public bool SaveToTag(TElASN1ConstrainedTag Tag)
		{
			int tmp;
			TElASN1SimpleTag tag2;
			for (int i = 0; i < Count; i++)
			{
				tmp = Tag.AddField(false);
				tag2 = Tag.GetField(tmp) as TElASN1SimpleTag;
				// A name that fails to save has its field removed, and the result is true
				// regardless.
				if (!this[i].SaveToTag(tag2))
					Tag.RemoveField(tmp);
			}
			Tag.TagId = (byte)0x30;
			return true;
		}

		[IndexerName("Names")]
		public TElGeneralName this[int Index]
		{
			get { return GetNames(Index); }
		}

		public int Count
		{
			get { return GetCount(); }
		}
	}
}
