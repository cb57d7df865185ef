using System.Linq;

namespace PELSANIA.RALSAVEL.RD.Entity
{
	/// <summary>
	/// Polish tax identification number: 10 digits, the last a check digit (weights 6, 5, 7, 2, 3,
	/// 4, 5, 6, 7, modulo 11); an optional two-letter country prefix ("PL"), spaces and dashes.
	/// </summary>
	public class NIP
	{
		public NIP(string value)
		{
			string plain = new string((value ?? "").Where(c => c != ' ' && c != '-').ToArray()).ToUpperInvariant();
			if (plain.Length == 12 && char.IsLetter(plain[0]) && char.IsLetter(plain[1]))
			{
				CountryCode = plain.Substring(0, 2);
				plain = plain.Substring(2);
			}
			BasePlain = plain;
			if (plain.Length != 10 || !plain.All(char.IsDigit) || (CountryCode != null && CountryCode != "PL"))
				return;
			int[] weights = { 6, 5, 7, 2, 3, 4, 5, 6, 7 };
			int sum = 0;
			for (int i = 0; i < 9; i++)
				sum += weights[i] * (plain[i] - '0');
			Valid = sum % 11 != 10 && sum % 11 == plain[9] - '0';
			if (Valid && CountryCode == null)
				CountryCode = "PL";
		}

		/// <summary>The ten digits, without country prefix or separators.</summary>
		public string BasePlain { get; }
		public string CountryCode { get; }
		public bool Valid { get; }
	}
}
