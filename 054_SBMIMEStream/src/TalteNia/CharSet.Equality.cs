/*
 * Inequality and object equality for CharSet both defer to its == operator.
 */
using System;

namespace TalteNia {
    
    internal partial struct CharSet {
        public static bool operator !=(CharSet aFirst, CharSet aSecond) {
            return !(aFirst == aSecond);
        }

        public override bool Equals(object obj) {
            // Null or non-CharSet objects return false before the cast runs.
            return (obj is CharSet && this == (CharSet)obj);
        }
    }
}
