/*
 * A fixed set of integers 0 to 127, stored as a bitmap in two 64-bit words. Elements 0–63 live in
 * fLowBits and 64–127 in fHighBits. Set, Clear and op_In pick the word from element / 64 and the
 * bit from element mod 64. The operators combine the two sets word by word, and the constructor
 * and ToArray convert to and from a two-element ulong array.
 */
using System;

namespace SBSSHTerm {
    [System.Serializable]
    public struct TLEGAL_OPCODES {
        /// <summary>
        /// Set a range of elements, [left, right]. Bounds are inclusive.
        /// </summary>
        public void SetRange(int aLeft, int aRight) {
            int lElement;

            lElement = aLeft;
            // When left is greater than right, nothing is set. The loop stops at right + 1, so
            // right itself is included. Each element goes through Set, so a value outside 0–127
            // throws partway through and leaves the earlier elements set. For example,
            // SetRange(60, 66) sets bits 60–63 of the low word and bits 0–2 of the high word.
            if (lElement <= aRight) {
                int lIter;
                lIter = (aRight + 1);
                do {
                    Set(lElement);
                    lElement++;
                } while (lElement != lIter);
            }
        }

        public TLEGAL_OPCODES(ulong[] aData) {
            // The array must hold exactly two words, with index 0 as the low word and index 1 as
            // the high word. ToArray uses the same layout, so the two round-trip.
            if (aData == null || aData.Length != cArraySize)
                throw new ArgumentOutOfRangeException();
            this.fLowBits = aData[0];
            this.fHighBits = aData[1];
        }

        public ulong[] ToArray() {
            ulong[] lRetVal = new ulong[cArraySize];

            lRetVal[0] = this.fLowBits;
            lRetVal[1] = this.fHighBits;

            return lRetVal;
        }

        public void Set(Int32 aElement) {
            // For element 70, 70 & 63 = 6 and 70 / 64 = 1, so bit 6 of fHighBits is set. A
            // negative element cast to uint is at least 2^31, so it falls to default and throws.
            ulong lElementInUlong = 0x01ul << (aElement & 63);
            switch ((uint)aElement / 64) {
                case 0x00:
                    this.fLowBits |= lElementInUlong;
                    break;

                case 0x01:
                    this.fHighBits |= lElementInUlong;
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public void Clear(Int32 aElement) {
            // The mask has every bit except the target, so the AND leaves all other elements
            // unchanged.
            ulong lElementInUlong = ~(0x01ul << (aElement & 63));
            switch ((uint)aElement / 64) {
                case 0x00:
                    this.fLowBits &= lElementInUlong;
                    break;

                case 0x01:
                    this.fHighBits &= lElementInUlong;
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        [System.Runtime.CompilerServices.SpecialName]
        public static bool op_In(Int32 aElement, TLEGAL_OPCODES aSource) {
            // C# uses only the low 6 bits of a ulong shift count, so this matches the explicit &
            // 63 in Set.
            UInt64 lElementInUlong = 0x01ul << aElement;
            switch ((uint)aElement / 64) {
                case 0x00:
                    return (((aSource.fLowBits & lElementInUlong) == 0x0ul) ? false : true);
                case 0x01:
                    return (((aSource.fHighBits & lElementInUlong) == 0x0ul) ? false : true);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public override int GetHashCode() {
            UInt64 lRetVal;
            // Folds both words, then their upper and lower halves, into 32 bits. Equal sets
            // therefore get equal hashes.
            lRetVal = fLowBits ^ fHighBits;
            return (int)(lRetVal ^ (lRetVal >> 32));
        }

        public static bool operator ==(TLEGAL_OPCODES aFirst, TLEGAL_OPCODES aSecond) {
            return (aFirst.fLowBits == aSecond.fLowBits && aFirst.fHighBits == aSecond.fHighBits);
        }

        public static bool operator !=(TLEGAL_OPCODES aFirst, TLEGAL_OPCODES aSecond) {
            return !(aFirst == aSecond);
        }

        [System.Runtime.CompilerServices.SpecialName]
        public override bool Equals(Object obj) {
            // Returns false for null or for a boxed value of another type.
            return (obj is TLEGAL_OPCODES && this == ((TLEGAL_OPCODES)obj));
        }

        public static TLEGAL_OPCODES operator +(TLEGAL_OPCODES aFirst, TLEGAL_OPCODES aSecond) {
            TLEGAL_OPCODES lTmp;

            // Union: an element is in the result if it is in either set.
            lTmp.fLowBits = (aFirst.fLowBits | aSecond.fLowBits);
            lTmp.fHighBits = (aFirst.fHighBits | aSecond.fHighBits);

            return lTmp;
        }

        public static TLEGAL_OPCODES operator *(TLEGAL_OPCODES aFirst, TLEGAL_OPCODES aSecond) {
            TLEGAL_OPCODES lTmp;

            // Intersection: an element is in the result only if it is in both sets.
            lTmp.fLowBits = (aFirst.fLowBits & aSecond.fLowBits);
            lTmp.fHighBits = (aFirst.fHighBits & aSecond.fHighBits);

            return lTmp;
        }

        public static TLEGAL_OPCODES operator -(TLEGAL_OPCODES aFirst, TLEGAL_OPCODES aSecond) {
            TLEGAL_OPCODES lTmp;

            // Difference: the elements of the second set are removed from the first.
            lTmp.fLowBits = (aFirst.fLowBits & ~(aSecond.fLowBits));
            lTmp.fHighBits = (aFirst.fHighBits & ~(aSecond.fHighBits));

            return lTmp;
        }

        public static bool operator >=(TLEGAL_OPCODES aFirst, TLEGAL_OPCODES aSecond) {
            // True when every element of the second set is also in the first.
            return (((aFirst * aSecond) == aSecond));
        }

        public static bool operator <=(TLEGAL_OPCODES aFirst, TLEGAL_OPCODES aSecond) {
            // True when every element of the first set is also in the second.
            return ((aSecond * aFirst) == aFirst);
        }

        private const Int32 cArraySize = 2;

        private UInt64 fLowBits;

        private UInt64 fHighBits;

    }

}
