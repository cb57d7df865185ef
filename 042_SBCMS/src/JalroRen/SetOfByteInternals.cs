namespace JalroRen {

[System.Serializable]
internal partial struct SetOfByte {
	private ulong lm;  // bits 0..63
	private ulong ln;  // bits 64..127
	private ulong lp;  // bits 128..191
	private ulong lq;  // bits 192..255
	private const int lr = 256/64;

	public SetOfByte(ulong[] aData) {
		// A null array or any length other than 4 is rejected before indexing.
		if(aData?.Length != lr) throw new System.ArgumentOutOfRangeException();
		lm = aData[0];
		ln = aData[1];
		lp = aData[2];
		lq = aData[3]; }

	private SetOfByte(ulong aM, ulong aN, ulong aP, ulong aQ) {
		lm = aM;
		ln = aN;
		lp = aP;
		lq = aQ; }

	public ulong[] ToArray() {
		var vArray = new ulong[lr];
		vArray[0] = lm;
		vArray[1] = ln;
		vArray[2] = lp;
		vArray[3] = lq;
		return vArray; } 

	public void Set(int aElement) {
		var vMask = 1ul << unchecked((int)((uint)aElement & 0x3F)); // use only lower 6 bits
		// A negative element becomes a huge unsigned value here, so it gets an index above 3 and
		// throws instead of wrapping.
		var vIndex = (uint)aElement >> 6;
		switch(vIndex) {
		case 0: lm |= vMask; break;
		case 1: ln |= vMask; break;
		case 2: lp |= vMask; break;
		case 3: lq |= vMask; break;
		default: throw new System.ArgumentOutOfRangeException(); } }

	public void SetRange(int aLeft, int aRight) {
		// An empty or reversed range leaves the set unchanged. An out-of-range element throws
		// after the earlier elements are already set.
		if(aLeft > aRight) return;
		var vRight = aRight + 1;
		for(var vElement = aLeft; vElement != vRight; vElement++) {
			Set(vElement); } }

	public void Clear(int aElement) {
		var vMask = ~(1ul << unchecked((int)((uint)aElement & 0x3F))); // use only lower 6 bits
		var vIndex = (uint)aElement >> 6;
		switch(vIndex) {
		case 0: lm &= vMask; break;
		case 1: ln &= vMask; break;
		case 2: lp &= vMask; break;
		case 3: lq &= vMask; break;
		default: throw new System.ArgumentOutOfRangeException(); } }

	[System.Runtime.CompilerServices.SpecialName]
	public static bool op_In(int aElement, SetOfByte aSource) {
		// C# masks a ulong shift count to its low 6 bits, so this gives the same mask as Set and
		// Clear. For example, 130 gives bit 2 of lp.
		var vMask = 1ul << aElement;
		var vIndex = (uint)aElement >> 6;
		switch(vIndex) {
		case 0: return (aSource.lm & vMask) != 0;
		case 1: return (aSource.ln & vMask) != 0;
		case 2: return (aSource.lp & vMask) != 0;
		case 3: return (aSource.lq & vMask) != 0;
		default: throw new System.ArgumentOutOfRangeException(); } }

	public override int GetHashCode() {
		// Folds all 256 bits into 32, so equal sets always hash equally.
		var vValue = lm ^ ln ^ lp ^ lq;
		return (int)(vValue ^ (vValue >> 32)); }

	public static bool operator ==(SetOfByte aFirst, SetOfByte aSecond) {
		return aFirst.lm == aSecond.lm
		    && aFirst.ln == aSecond.ln
		    && aFirst.lp == aSecond.lp
		    && aFirst.lq == aSecond.lq; }

	public static bool operator !=(SetOfByte aFirst, SetOfByte aSecond) {
		return !(aFirst == aSecond); }

	public override bool Equals(object obj) {
		return obj is SetOfByte && this == (SetOfByte)obj; } }

}
