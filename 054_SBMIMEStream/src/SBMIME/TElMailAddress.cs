using System;
using System.Collections.Generic;

namespace SBMIME
{
	/// <summary>
	/// One mailbox of an address header: "Display Name &lt;user@host&gt;" or a bare address.
	/// </summary>
	public class TElMailAddress : SBUtils.TSBDisposableBase
	{
		protected internal string FAddress;
		protected internal string FDisplayName;

		public TElMailAddress(string DisplayName, string Address)
		{
			FDisplayName = DisplayName ?? "";
			FAddress = Address ?? "";
		}

		/// <summary>
		/// The mailboxes of an address list such as a To field (commas inside quotes or angle
		/// brackets don't split).
		/// </summary>
		public static List<TElMailAddress> ParseList(string Value)
		{
			List<TElMailAddress> Result = new List<TElMailAddress>();
			int Start = 0;
			bool Quoted = false, Angle = false;
			Value = Value ?? "";
			for (int i = 0; i <= Value.Length; i++)
			{
				char C = i < Value.Length ? Value[i] : ',';
				if (C == '"')
					Quoted = !Quoted;
				else if (!Quoted && C == '<')
					Angle = true;
				else if (!Quoted && C == '>')
					Angle = false;
				else if (!Quoted && !Angle && C == ',')
				{
					string Item = Value.Substring(Start, i - Start).Trim();
					Start = i + 1;
					if (Item.Length == 0)
						continue;
					int L = Item.LastIndexOf('<'), R = Item.LastIndexOf('>');
					if (L >= 0 && R > L)
						Result.Add(new TElMailAddress(Item.Substring(0, L).Trim().Trim('"'), Item.Substring(L + 1, R - L - 1).Trim()));
					else
						Result.Add(new TElMailAddress("", Item));
				}
			}
			return Result;
		}

		public string Address
		{
			get { return FAddress; }
			set { FAddress = value; }
		}

		public string DisplayName
		{
			get { return FDisplayName; }
			set { FDisplayName = value; }
		}

		public override string ToString()
		{
			return FDisplayName.Length == 0 ? FAddress : "\"" + FDisplayName + "\" <" + FAddress + ">";
		}
	}
}
