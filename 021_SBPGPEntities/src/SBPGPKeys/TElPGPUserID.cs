using SBUtils;

namespace SBPGPKeys
{
	/// <summary>
	/// A user ID of a key (RFC 4880, 5.11), by convention "Name (comment) &lt;e-mail&gt;".
	/// </summary>
	public class TElPGPUserID : TSBDisposableBase
	{
		protected internal string FName;

		public TElPGPUserID(string Name)
		{
			FName = Name;
		}

		/// <summary>
		/// The e-mail address between angle brackets, or the whole ID when it has none.
		/// </summary>
		public string EmailAddress
		{
			get
			{
				int L = FName.LastIndexOf('<'), R = FName.LastIndexOf('>');
				return (L >= 0 && R > L) ? FName.Substring(L + 1, R - L - 1).Trim() : FName.Trim();
			}
		}

		public string Name
		{
			get { return FName; }
			set { FName = value; }
		}
	}
}
