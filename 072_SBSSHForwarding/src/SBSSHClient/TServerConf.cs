using System;

namespace SBSSHClient {
	
	[Serializable]
	internal struct TServerConf {
		
		/// <summary>
		/// The four fields together hold 256 bits: element n lives in field n/64 at bit n%64, so
		/// element 0 is bit 0 of FState_1 and element 255 is bit 63 of FState_4.
		/// </summary>
		private ulong FState_1;
		private ulong FState_2;
		private ulong FState_3;
		private ulong FState_4;
		
		private const int StateArraySize = 4;
		
		/// <summary>
		/// A null array makes aData?.Length null, which is not 4, so a null array throws, as does
		/// any length other than four. The order matches ToArray, so an array returned by ToArray
		/// rebuilds an equal value.
		/// </summary>
		public TServerConf(ulong[] aData) { 
			if (aData?.Length != 4) 
				throw new System.ArgumentOutOfRangeException();
			FState_1 = aData[0];
			FState_2 = aData[1];
			FState_3 = aData[2];
			FState_4 = aData[3];
		}
		
		public ulong[] ToArray() {
			ulong[] result = new ulong[4];
			result[0] = FState_1;
			result[1] = FState_2;
			result[2] = FState_3;
			result[3] = FState_4;
			return result;
		}
		
		public void Set(int aElement) {
			// Example: element 130 gives index 130/64 = 2 and bit 130 & 63 = 2, so bit 2 of
			// FState_3 is set. A negative element casts to a large uint, its index exceeds 3, and
			// the default case throws.
			ulong value = (ulong)1 << (int)((uint)aElement & 0x3F);
			ulong index = ((uint)aElement/0x40);
			
			switch((int)index) {
				case 0:
					FState_1 |= value;
					break;
				case 1:
					FState_2 |= value;
					break;
				case 2:
					FState_3 |= value;
					break;
				case 3:
					FState_4 |= value;
					break;
				default:
					throw new System.ArgumentOutOfRangeException();
			}
			
		}
		
		/// <summary>
		/// Sets every element from aLeft to aRight inclusive; for example, (3,5) sets 3, 4 and 5.
		/// When aLeft exceeds aRight, nothing changes. An element outside 0..255 throws from Set,
		/// and the elements before it stay set.
		/// </summary>
		public void SetRange(int aLeft, int aRight) {
			int i, to_;
			
			to_= aRight;
			i = aLeft;
			if (i <= to_) {
				to_= to_ + 1;
				do {
					Set(i);
					i= i + 1;
				}  while (!(i == to_));
			}
		}
		
		public void Clear(int aElement) {
			// The mask has every bit on except the chosen one, so the AND clears only that
			// element.
			ulong value = ~((ulong)1 << (int)((uint)aElement & 0x3F));
			ulong index = ((uint)aElement/0x40);
			
			switch((int)index) {
				case 0:
					FState_1 &= value;
					break;
				case 1:
					FState_2 &= value;
					break;
				case 2:
					FState_3 &= value;
					break;
				case 3:
					FState_4 &= value;
					break;
				default:
					throw new System.ArgumentOutOfRangeException();
			}
		}
		
		[System.Runtime.CompilerServices.SpecialName]
		public static bool op_In(int aElement, TServerConf aSource) {
			bool result;
			// No explicit mask is needed, because C# uses only the low six bits of the shift count
			// for a ulong. Element 130 therefore tests bit 2, the same bit Set uses.
			ulong value = ((ulong)1 << aElement);
			ulong index = ((uint)aElement/0x40);
			
			switch((int)index) {
				case 0:
					result = ((aSource.FState_1 & value) != 0);
					break;
				case 1:
					result = ((aSource.FState_2 & value) != 0);
					break;
				case 2:
					result = ((aSource.FState_3 & value) != 0);
					break;
				case 3:
					result = ((aSource.FState_4 & value) != 0);
					break;
				default:
					throw new System.ArgumentOutOfRangeException();
			}
			return result;
		}
		
		public override int GetHashCode() { 
			// XOR folds the four words into one, then folds the high half onto the low half, so
			// equal values always get equal hashes.
			ulong r = (FState_1 ^ FState_2 ^ FState_3 ^ FState_4);
			return (int)(r ^ (r>>32));
		}

		public static bool operator == (TServerConf aFirst, TServerConf aSecond)
		{
			return aFirst.FState_1 == aSecond.FState_1
				&& aFirst.FState_2 == aSecond.FState_2
				&& aFirst.FState_3 == aSecond.FState_3
				&& aFirst.FState_4 == aSecond.FState_4;
		}

		public static bool operator != (TServerConf aFirst, TServerConf aSecond) { 
			 return !(aFirst == aSecond);
		}

		public override bool Equals(object obj) {
			return obj is TServerConf && this == (TServerConf)obj;
		}
		
		/// <summary>
		/// Union: an element is in the result when either operand has it.
		/// </summary>
		public static TServerConf operator +(TServerConf aFirst, TServerConf aSecond) {
			TServerConf result;
			result.FState_1 = aFirst.FState_1 | aSecond.FState_1;
			result.FState_2 = aFirst.FState_2 | aSecond.FState_2;
			result.FState_3 = aFirst.FState_3 | aSecond.FState_3;
			result.FState_4 = aFirst.FState_4 | aSecond.FState_4;
			return result;
		}
		
		/// <summary>
		/// Intersection; the comparison operators below build on it.
		/// </summary>
		public static TServerConf operator *(TServerConf aFirst, TServerConf aSecond) {
			TServerConf result;
			result.FState_1 = aFirst.FState_1 & aSecond.FState_1;
			result.FState_2 = aFirst.FState_2 & aSecond.FState_2;
			result.FState_3 = aFirst.FState_3 & aSecond.FState_3;
			result.FState_4 = aFirst.FState_4 & aSecond.FState_4;
			return result;
		}
		
		/// <summary>
		/// Difference: keeps the elements of aFirst that aSecond lacks.
		/// </summary>
		public static TServerConf operator -(TServerConf aFirst, TServerConf aSecond) {
			TServerConf result;
			result.FState_1 = aFirst.FState_1 & ~aSecond.FState_1;
			result.FState_2 = aFirst.FState_2 & ~aSecond.FState_2;
			result.FState_3 = aFirst.FState_3 & ~aSecond.FState_3;
			result.FState_4 = aFirst.FState_4 & ~aSecond.FState_4;
			return result;
		}
		
		public static bool operator >= (TServerConf aFirst, TServerConf aSecond) { 
			// True when aFirst contains every element of aSecond, because intersecting with aFirst
			// then leaves aSecond unchanged.
			return (aFirst * aSecond == aSecond);
		}
		
		public static bool operator <= (TServerConf aFirst, TServerConf aSecond) { 
			// True when aFirst is a subset of aSecond.
			return (aSecond * aFirst == aFirst);
		}
	}
}
