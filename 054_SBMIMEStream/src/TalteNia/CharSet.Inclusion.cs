/*
 * Defines the >= and <= comparisons on CharSet using only its * and == operators.
 */
namespace TalteNia
{
	// SET CHARACTER
	internal partial struct CharSet
	{
		public static bool operator >= ( CharSet aFirst, CharSet aSecond )
		{
			// Holds when applying * to aFirst and aSecond gives back aSecond unchanged.
			return aFirst * aSecond == aSecond;
		}
			
		public static bool operator <= (CharSet aFirst, CharSet aSecond )
		{
			// The operand roles are swapped, so a <= b holds exactly when b >= a.
			return aSecond * aFirst == aFirst;
		}
	} // CharSet
}
