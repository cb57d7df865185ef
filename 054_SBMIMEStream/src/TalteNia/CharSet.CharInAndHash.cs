namespace TalteNia
{
	internal partial struct CharSet
	{
		public static bool op_In(char aElement, CharSet aSource)
		{
			// Widens the char to int and defers to the int overload.
			return op_In((int)aElement, aSource);
		}

		public override int GetHashCode()
		{
			ulong combined = aq ^ ar ^ at ^ au ^ av ^ aw ^ ax ^ ay ^ az ^ ba ^ bb ^ bc ^ bd ^ be ^ bf ^ bg ^ bh ^ bi ^ bj ^ bk ^ bl ^ bm ^ bn ^ bo ^ bp ^ bq ^ br ^ bs ^ bt ^ bu ^ bv ^ bw;
			// Folds the high 32 bits into the low 32, so bits stored above bit 31 still affect the
			// hash.
			return (int)(combined ^ (combined >> 32));
		}
	}
}
