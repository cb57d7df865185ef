using System;
using System.Collections.Generic;
using System.Text;
using SBStringList;

namespace SBJSON
{
	/// <summary>
	/// A JSON array.
	/// </summary>
	public partial class TElJsonArray : TElJsonEntity
	{
		readonly List<TElJsonEntity> FItems = new List<TElJsonEntity>();

		public TElJsonArray() : base()
		{
		}

		/// <summary>
		/// An array of the list's strings.
		/// </summary>
		public TElJsonArray(TElStringList Strings) : this()
		{
			for (int i = 0; i < Strings.Count; i++)
				Append(new TElJsonValue(Strings.get_Strings(i)));
		}

		public int Length
		{
			get { return FItems.Count; }
		}

		public TElJsonEntity this[int Index]
		{
			get { return FItems[Index]; }
		}

		public int Append(TElJsonEntity Value)
		{
			FItems.Add(Value);
			return FItems.Count - 1;
		}

		/// <summary>
		/// The object at Index, or null when the item isn't an object.
		/// </summary>
		public TElJsonObject GetObjectIfExists(int Index)
		{
			return Index >= 0 && Index < FItems.Count ? FItems[Index] as TElJsonObject : null;
		}

		public TElJsonObject GetObject(int Index)
		{
			TElJsonObject O = FItems[Index] as TElJsonObject;
			if (O == null)
				throw new EElJsonError("JSON array item " + Index + " is not an object");
			return O;
		}

		/// <summary>
		/// The item at Index as text, or Default when it is null or not a plain value.
		/// </summary>
		public string GetStringValue(int Index, string Default = "")
		{
			TElJsonValue V = Index >= 0 && Index < FItems.Count ? FItems[Index] as TElJsonValue : null;
			return V == null || V.IsNull ? Default : V.AsString;
		}

		internal override void WriteTo(StringBuilder SB)
		{
			SB.Append('[');
			for (int i = 0; i < FItems.Count; i++)
			{
				if (i > 0)
					SB.Append(',');
				if (FItems[i] == null)
					SB.Append("null");
				else
					FItems[i].WriteTo(SB);
			}
			SB.Append(']');
		}
	}
}
