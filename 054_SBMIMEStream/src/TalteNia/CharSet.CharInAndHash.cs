/*
 * Adds char membership testing and a hash that XOR-folds all thirty-two words of the set.
 */
namespace TalteNia
{
	internal partial struct CharSet
	{
		public static bool op_In(char aElement, CharSet aSource)
		{
			return op_In((int)aElement, aSource);
		}

		public override int GetHashCode()
		{
			ulong combined = Word0 ^ Word1 ^ Word2 ^ Word3 ^ Word4 ^ Word5 ^ Word6 ^ Word7 ^ Word8 ^ Word9 ^ Word10 ^ Word11 ^ Word12 ^ Word13 ^ Word14 ^ Word15 ^ Word16 ^ Word17 ^ Word18 ^ Word19 ^ Word20 ^ Word21 ^ Word22 ^ Word23 ^ Word24 ^ Word25 ^ Word26 ^ Word27 ^ Word28 ^ Word29 ^ Word30 ^ Word31;
			// Folding the high half onto the low half lets bits above 32 still affect the
			// truncated int.
			return (int)(combined ^ (combined >> 32));
		}
	}
}
