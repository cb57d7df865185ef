using System;
using System.Collections.Generic;
using System.Text;

namespace SBJSON
{
	/// <summary>
	/// A JSON object: named values in the order they were set. The typed getters give the
	/// default when the name is missing or null; a value of another kind raises EElJsonError.
	/// </summary>
	public partial class TElJsonObject : TElJsonEntity
	{
		readonly List<string> FNames = new List<string>();
		readonly List<TElJsonEntity> FValues = new List<TElJsonEntity>();

		public TElJsonObject() : base()
		{
		}

		public int Length
		{
			get { return FNames.Count; }
		}

		/// <summary>
		/// The index of Name, or -1.
		/// </summary>
		public int IndexOf(string Name)
		{
			return FNames.IndexOf(Name);
		}

		public bool ValueExists(string Name)
		{
			return IndexOf(Name) >= 0;
		}

		public TElJsonEntity ValueAtIndex(int Index)
		{
			return FValues[Index];
		}

		public TElJsonEntity get_Value(string Name)
		{
			int I = IndexOf(Name);
			if (I < 0)
				throw new EElJsonError("JSON value \"" + Name + "\" not found");
			return FValues[I];
		}

		/// <summary>
		/// Sets Name to Value, replacing a value of that name in its place or adding it at the end.
		/// </summary>
		public void set_Value(string Name, TElJsonEntity Value)
		{
			int I = IndexOf(Name);
			if (I >= 0)
				FValues[I] = Value;
			else
			{
				FNames.Add(Name);
				FValues.Add(Value);
			}
		}

		public TElJsonEntity GetValueIfExists(string Name)
		{
			int I = IndexOf(Name);
			return I < 0 ? null : FValues[I];
		}

		TElJsonValue Plain(string Name)
		{
			TElJsonEntity E = GetValueIfExists(Name);
			if (E == null || (E is TElJsonValue && ((TElJsonValue)E).IsNull))
				return null;
			TElJsonValue V = E as TElJsonValue;
			if (V == null)
				throw new EElJsonError("JSON value \"" + Name + "\" is not a plain value");
			return V;
		}

		public string GetStringValue(string Name, string Default = "")
		{
			TElJsonValue V = Plain(Name);
			return V == null ? Default : V.AsString;
		}

		public long GetIntegerValue(string Name, long Default = 0)
		{
			TElJsonValue V = Plain(Name);
			return V == null ? Default : V.AsInteger;
		}

		public double GetDoubleValue(string Name, double Default = 0)
		{
			TElJsonValue V = Plain(Name);
			return V == null ? Default : V.AsNumber;
		}

		public bool GetBooleanValue(string Name, bool Default = false)
		{
			TElJsonValue V = Plain(Name);
			return V == null ? Default : V.AsBoolean;
		}

		public void SetStringValue(string Name, string Value)
		{
			set_Value(Name, new TElJsonValue(Value));
		}

		public void SetIntegerValue(string Name, long Value)
		{
			set_Value(Name, new TElJsonValue(Value));
		}

		public void SetBooleanValue(string Name, bool Value)
		{
			set_Value(Name, new TElJsonValue(Value));
		}

		public void SetObject(string Name, TElJsonObject Value)
		{
			set_Value(Name, Value);
		}

		public void SetArray(string Name, TElJsonArray Value)
		{
			set_Value(Name, Value);
		}

		public void SetArray(string Name, SBStringList.TElStringList Value)
		{
			set_Value(Name, new TElJsonArray(Value));
		}

		/// <summary>
		/// The object of that name, or null when it is missing or not an object.
		/// </summary>
		public TElJsonObject GetObjectIfExists(string Name)
		{
			return GetValueIfExists(Name) as TElJsonObject;
		}

		public TElJsonArray GetArrayIfExists(string Name)
		{
			return GetValueIfExists(Name) as TElJsonArray;
		}

		public TElJsonObject GetObject(string Name)
		{
			TElJsonObject O = get_Value(Name) as TElJsonObject;
			if (O == null)
				throw new EElJsonError("JSON value \"" + Name + "\" is not an object");
			return O;
		}

		public TElJsonArray GetArray(string Name)
		{
			TElJsonArray A = get_Value(Name) as TElJsonArray;
			if (A == null)
				throw new EElJsonError("JSON value \"" + Name + "\" is not an array");
			return A;
		}

		/// <summary>
		/// The object as JSON text; setting parses the text, which must be an object, into this one.
		/// </summary>
		public string Text
		{
			get { return GetText(); }
			set
			{
				TElJsonObject O = Read(value) as TElJsonObject;
				if (O == null)
					throw new EElJsonError("JSON text is not an object");
				FNames.Clear();
				FValues.Clear();
				FNames.AddRange(O.FNames);
				FValues.AddRange(O.FValues);
			}
		}

		internal override void WriteTo(StringBuilder SB)
		{
			SB.Append('{');
			for (int i = 0; i < FNames.Count; i++)
			{
				if (i > 0)
					SB.Append(',');
				WriteString(SB, FNames[i]);
				SB.Append(':');
				if (FValues[i] == null)
					SB.Append("null");
				else
					FValues[i].WriteTo(SB);
			}
			SB.Append('}');
		}
	}
}
