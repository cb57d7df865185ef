using System.Linq;

namespace PELSANIA.RALSAVEL.RD.Entity
{
	/// <summary>
	/// Polish personal identification number: 11 digits, the last a check digit over weights
	/// 1, 3, 7, 9 (repeated); spaces and dashes of the input are dropped.
	/// </summary>
	public class PESEL
	{
		public PESEL(string value)
		{
			BasePlain = new string((value ?? "").Where(c => c != ' ' && c != '-').ToArray());
			if (BasePlain.Length != 11 || !BasePlain.All(char.IsDigit))
				return;
			int[] weights = { 1, 3, 7, 9, 1, 3, 7, 9, 1, 3 };
			int sum = 0;
			for (int i = 0; i < 10; i++)
				sum += weights[i] * (BasePlain[i] - '0');
			Valid = (10 - sum % 10) % 10 == BasePlain[10] - '0';
		}

		/// <summary>The digits alone.</summary>
		public string BasePlain { get; }
		public bool Valid { get; }
	}
}
