namespace JalroRen {

internal partial struct SetOfByte {
	/// <summary>
	/// Union: a value is in the result when it is in either operand, so each word is ORed with its
	/// counterpart.
	/// </summary>
	public static SetOfByte operator +(SetOfByte aFirst, SetOfByte aSecond) {
		return new SetOfByte(aFirst.lm | aSecond.lm,
		                     aFirst.ln | aSecond.ln,
		                     aFirst.lp | aSecond.lp,
		                     aFirst.lq | aSecond.lq); }

	public static SetOfByte operator *(SetOfByte aFirst, SetOfByte aSecond) {
		return new SetOfByte(aFirst.lm & aSecond.lm,
		                     aFirst.ln & aSecond.ln,
		                     aFirst.lp & aSecond.lp,
		                     aFirst.lq & aSecond.lq); }

	/// <summary>
	/// Difference: keeps the values of aFirst that are absent from aSecond; an empty aSecond
	/// returns aFirst unchanged.
	/// </summary>
	public static SetOfByte operator -(SetOfByte aFirst, SetOfByte aSecond) {
		return new SetOfByte(aFirst.lm & ~aSecond.lm,
		                     aFirst.ln & ~aSecond.ln,
		                     aFirst.lp & ~aSecond.lp,
		                     aFirst.lq & ~aSecond.lq); }

	public static bool operator >=(SetOfByte aFirst, SetOfByte aSecond) {
		return (aFirst * aSecond) == aSecond; }

	public static bool operator <=(SetOfByte aFirst, SetOfByte aSecond) {
		return (aSecond * aFirst) == aFirst; } }
			
}
