/*
 * Gives the byte set its set algebra by combining the four 64-bit words pairwise, with the subset
 * tests built on intersection and equality rather than on a loop over elements.
 */
namespace JalroRen {

internal partial struct SetOfByte {
	public static SetOfByte operator +(SetOfByte aFirst, SetOfByte aSecond) {
		return new SetOfByte(aFirst.FBits0To63 | aSecond.FBits0To63,
		                     aFirst.FBits64To127 | aSecond.FBits64To127,
		                     aFirst.FBits128To191 | aSecond.FBits128To191,
		                     aFirst.FBits192To255 | aSecond.FBits192To255); }

	public static SetOfByte operator *(SetOfByte aFirst, SetOfByte aSecond) {
		return new SetOfByte(aFirst.FBits0To63 & aSecond.FBits0To63,
		                     aFirst.FBits64To127 & aSecond.FBits64To127,
		                     aFirst.FBits128To191 & aSecond.FBits128To191,
		                     aFirst.FBits192To255 & aSecond.FBits192To255); }

	/// <summary>
	/// Keeps the bits of the first set that the second set lacks; for example, {1,2} - {2,3} gives
	/// {1}.
	/// </summary>
	public static SetOfByte operator -(SetOfByte aFirst, SetOfByte aSecond) {
		return new SetOfByte(aFirst.FBits0To63 & ~aSecond.FBits0To63,
		                     aFirst.FBits64To127 & ~aSecond.FBits64To127,
		                     aFirst.FBits128To191 & ~aSecond.FBits128To191,
		                     aFirst.FBits192To255 & ~aSecond.FBits192To255); }

	/// <summary>
	/// True when the second set lies inside the first, because intersecting a set with one of its
	/// subsets returns that subset unchanged.
	/// </summary>
	public static bool operator >=(SetOfByte aFirst, SetOfByte aSecond) {
		return (aFirst * aSecond) == aSecond; }

	public static bool operator <=(SetOfByte aFirst, SetOfByte aSecond) {
		return (aSecond * aFirst) == aFirst; } }
			
}
