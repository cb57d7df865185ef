using System;
using System.Globalization;
using System.Text;

namespace SBJSON
{
	/// <summary>
	/// A plain JSON value: a string, a number (kept as its text, so large integers stay exact), a
	/// boolean or null.
	/// </summary>
	public partial class TElJsonValue : TElJsonEntity
	{
		enum TKind { Null, String, Number, Boolean }

		readonly TKind FKind;
		readonly string FText;
		readonly bool FBoolean;

		public TElJsonValue() : base()
		{
			FKind = TKind.Null;
		}

		public TElJsonValue(string Value) : base()
		{
			FKind = TKind.String;
			FText = Value ?? "";
		}

		public TElJsonValue(bool Value) : base()
		{
			FKind = TKind.Boolean;
			FBoolean = Value;
		}

		public TElJsonValue(long Value) : base()
		{
			FKind = TKind.Number;
			FText = Value.ToString(CultureInfo.InvariantCulture);
		}

		public TElJsonValue(double Value) : base()
		{
			FKind = TKind.Number;
			FText = Value.ToString("R", CultureInfo.InvariantCulture);
		}

		TElJsonValue(TKind Kind, string Text) : base()
		{
			FKind = Kind;
			FText = Text;
		}

		internal static TElJsonValue FromNumberText(string Text)
		{
			return new TElJsonValue(TKind.Number, Text);
		}

		public bool IsString
		{
			get { return FKind == TKind.String; }
		}

		public bool IsNumber
		{
			get { return FKind == TKind.Number; }
		}

		internal bool IsBoolean
		{
			get { return FKind == TKind.Boolean; }
		}

		internal bool IsNull
		{
			get { return FKind == TKind.Null; }
		}

		/// <summary>
		/// The value as text: a string as it is, a number or boolean in JSON form, null as "".
		/// </summary>
		public string AsString
		{
			get
			{
				switch (FKind)
				{
					case TKind.String:
					case TKind.Number: return FText;
					case TKind.Boolean: return FBoolean ? "true" : "false";
					default: return "";
				}
			}
		}

		public double AsNumber
		{
			get
			{
				double D;
				if (FKind == TKind.Number && double.TryParse(FText, NumberStyles.Float, CultureInfo.InvariantCulture, out D))
					return D;
				throw new EElJsonError("JSON value is not a number");
			}
		}

		internal long AsInteger
		{
			get
			{
				long L;
				// int64 values may come as strings (the drive v2 API writes fileSize so)
				if ((FKind == TKind.Number || FKind == TKind.String) && long.TryParse(FText, NumberStyles.Integer, CultureInfo.InvariantCulture, out L))
					return L;
				return (long)AsNumber;
			}
		}

		internal bool AsBoolean
		{
			get
			{
				if (FKind != TKind.Boolean)
					throw new EElJsonError("JSON value is not a boolean");
				return FBoolean;
			}
		}

		internal override void WriteTo(StringBuilder SB)
		{
			switch (FKind)
			{
				case TKind.String: WriteString(SB, FText); break;
				case TKind.Number: SB.Append(FText); break;
				case TKind.Boolean: SB.Append(FBoolean ? "true" : "false"); break;
				default: SB.Append("null"); break;
			}
		}
	}
}
