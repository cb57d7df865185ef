/*
 * Stores a set of the values 0 to 255 as four 64-bit words, where value v sits in word v >> 6 at
 * bit v & 63. Set, Clear and op_In share this mapping. They throw for values outside 0..255, and
 * negatives also throw because they become large unsigned numbers. The array constructor and
 * ToArray use the same word order.
 */
namespace JalroRen {

[System.Serializable]
internal partial struct SetOfByte {
	private ulong FBits0To63;  // bits 0..63
	private ulong FBits64To127;  // bits 64..127
	private ulong FBits128To191;  // bits 128..191
	private ulong FBits192To255;  // bits 192..255
	private const int WordCount = 256/64;

	public SetOfByte(ulong[] aData) {
		// A null array also throws here, because the null-conditional length is null and so is
		// unequal to 4.
		if(aData?.Length != WordCount) throw new System.ArgumentOutOfRangeException();
		FBits0To63 = aData[0];
		FBits64To127 = aData[1];
		FBits128To191 = aData[2];
		FBits192To255 = aData[3]; }

	private SetOfByte(ulong aM, ulong aN, ulong aP, ulong aQ) {
		FBits0To63 = aM;
		FBits64To127 = aN;
		FBits128To191 = aP;
		FBits192To255 = aQ; }

	public ulong[] ToArray() {
		var vArray = new ulong[WordCount];
		vArray[0] = FBits0To63;
		vArray[1] = FBits64To127;
		vArray[2] = FBits128To191;
		vArray[3] = FBits192To255;
		return vArray; } 

	/// <summary>
	/// Changes this value in place, so calling it on a copy of the struct leaves the original
	/// unchanged. For example, 70 sets bit 6 of FBits64To127.
	/// </summary>
	public void Set(int aElement) {
		var vMask = 1ul << unchecked((int)((uint)aElement & 0x3F)); // use only lower 6 bits
		var vIndex = (uint)aElement >> 6;
		switch(vIndex) {
		case 0: FBits0To63 |= vMask; break;
		case 1: FBits64To127 |= vMask; break;
		case 2: FBits128To191 |= vMask; break;
		case 3: FBits192To255 |= vMask; break;
		default: throw new System.ArgumentOutOfRangeException(); } }

	public void SetRange(int aLeft, int aRight) {
		if(aLeft > aRight) return;
		var vRight = aRight + 1;
		// Elements are set one at a time, so a range such as 250..300 throws on reaching 256,
		// after 250..255 are already set.
		for(var vElement = aLeft; vElement != vRight; vElement++) {
			Set(vElement); } }

	public void Clear(int aElement) {
		var vMask = ~(1ul << unchecked((int)((uint)aElement & 0x3F))); // use only lower 6 bits
		var vIndex = (uint)aElement >> 6;
		switch(vIndex) {
		case 0: FBits0To63 &= vMask; break;
		case 1: FBits64To127 &= vMask; break;
		case 2: FBits128To191 &= vMask; break;
		case 3: FBits192To255 &= vMask; break;
		default: throw new System.ArgumentOutOfRangeException(); } }

	[System.Runtime.CompilerServices.SpecialName]
	public static bool op_In(int aElement, SetOfByte aSource) {
		// C# masks a ulong shift count to its low 6 bits, so this gives the same mask as Set and
		// Clear. For example, 130 gives bit 2 of FBits128To191.
		var vMask = 1ul << aElement;
		var vIndex = (uint)aElement >> 6;
		switch(vIndex) {
		case 0: return (aSource.FBits0To63 & vMask) != 0;
		case 1: return (aSource.FBits64To127 & vMask) != 0;
		case 2: return (aSource.FBits128To191 & vMask) != 0;
		case 3: return (aSource.FBits192To255 & vMask) != 0;
		default: throw new System.ArgumentOutOfRangeException(); } }

	/// <summary>
	/// XOR merges the same bit position from every word, so {0} and {64} both hash to 1. Equal sets
	/// still hash alike, because == compares every word.
	/// </summary>
	public override int GetHashCode() {
		var vValue = FBits0To63 ^ FBits64To127 ^ FBits128To191 ^ FBits192To255;
		return (int)(vValue ^ (vValue >> 32)); }

	public static bool operator ==(SetOfByte aFirst, SetOfByte aSecond) {
		return aFirst.FBits0To63 == aSecond.FBits0To63
		    && aFirst.FBits64To127 == aSecond.FBits64To127
		    && aFirst.FBits128To191 == aSecond.FBits128To191
		    && aFirst.FBits192To255 == aSecond.FBits192To255; }

	public static bool operator !=(SetOfByte aFirst, SetOfByte aSecond) {
		return !(aFirst == aSecond); }

	public override bool Equals(object obj) {
		return obj is SetOfByte && this == (SetOfByte)obj; } }

}
