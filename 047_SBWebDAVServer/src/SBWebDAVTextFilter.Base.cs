/*
 * Turns a text-match collation choice into an object that compares strings, tests prefixes and
 * suffixes, checks equality and finds substrings. CreateInstance picks one of three subclasses.
 * Each subclass stores its collation identifier in FName when constructed and overrides all five
 * operations, while the base class throws for each of them. Destroy releases the name string and
 * then runs the inherited teardown.
 */
using System;
using SBUtils;
using SBStrUtils;
using SBWebDAVCommon;

#pragma warning disable 219
#pragma warning disable 168
namespace SBWebDAVServer
{
    public class TElWebDAVCollation : TSBDisposableBase 
	{
        /// <summary>
        /// Collation identifier written by each subclass constructor; it stays empty on a plain
        /// base instance.
        /// </summary>
        protected internal string FName;

        public TElWebDAVCollation() : base()
		{
			FName = SBStrUtils.__Global.EmptyString;
		}

        /// <summary>
        /// Releases FName first and then chains to the inherited teardown; the subclass overrides
        /// only call back into this method.
        /// </summary>
        public override void Destroy()
		{
			SBUtils.__Global.ReleaseString(ref FName);
			base.Destroy();
		}

		/// <summary>
		/// Any enum value other than the three listed throws EElWebDAVError instead of falling back
		/// to a default; for example, wdfcOctet yields a TElWebDAVOctetCollation, whose Compare is
		/// ordinal.
		/// </summary>
		public static TElWebDAVCollation CreateInstance(TSBWebDAVFilterTextMatchCollation Collation)
		{
			TElWebDAVCollation result;
			if (Collation == TSBWebDAVFilterTextMatchCollation.wdfcAscii)
				result = new TElWebDAVAsciiCollation();
			else if (Collation == TSBWebDAVFilterTextMatchCollation.wdfcUnicode)
				result = new TElWebDAVUnicodeCollation();
			else if (Collation == TSBWebDAVFilterTextMatchCollation.wdfcOctet)
				result = new TElWebDAVOctetCollation();
			else
				throw new EElWebDAVError("Unsupported collation");
			return result;
		}
		
		/// <summary>
		/// Every base operation throws EElWebDAVError, so a plain TElWebDAVCollation fails on first
		/// use, and a new subclass must override all five methods.
		/// </summary>
		public virtual int Compare(String S1, String S2)
		{
			throw new EElWebDAVError("Not implemented");
		}
		
		public virtual bool StartsWith(String S, String SubS)
		{
			throw new EElWebDAVError("Not implemented");
		}
		
		public virtual bool EndsWith(String S, String SubS)
		{
			throw new EElWebDAVError("Not implemented");
		}
		
		public virtual bool Equals(String S1, String S2)
		{
			throw new EElWebDAVError("Not implemented");
		}
		
		public virtual int IndexOf(String S, String SubS)
		{
			throw new EElWebDAVError("Not implemented");
		}
    }

    /// <summary>
    /// All three collations forward to the same SBStrUtils helpers, so in this code they differ
    /// only in the name they report, and in Compare, which is exact for the octet collation.
    /// </summary>
    public class TElWebDAVUnicodeCollation : TElWebDAVCollation 
	{
        public TElWebDAVUnicodeCollation()
            : base()
		{
			FName = "i;unicode-casemap";
		}

        public override void Destroy()
		{
			base.Destroy();
		}
		
		public override int Compare(String S1, String S2)
		{
			return SBStrUtils.__Global.CompareText(S1, S2);
		}
		
		public override bool StartsWith(String S, String SubS)
		{
			return SBStrUtils.__Global.StringStartsWith(S, SubS);
		}
		
		public override bool EndsWith(String S, String SubS)
		{
			return SBStrUtils.__Global.StringEndsWith(S, SubS);
		}
		
		public override bool Equals(String S1, String S2)
		{
			return SBStrUtils.__Global.StringEquals(S1, S2);
		}
		
		public override int IndexOf(String S, String SubS)
		{
			return SBStrUtils.__Global.StringIndexOf(S, SubS);
		}
    }

    public class TElWebDAVAsciiCollation : TElWebDAVCollation 
	{
        public TElWebDAVAsciiCollation()
            : base()
		{
			FName = "i;ascii-casemap";
		}

        public override void Destroy()
		{
			base.Destroy();
		}
		
		public override int Compare(String S1, String S2)
		{
			return SBStrUtils.__Global.CompareText(S1, S2);
		}
		
		public override bool StartsWith(String S, String SubS)
		{
			return SBStrUtils.__Global.StringStartsWith(S, SubS);
		}
		
		public override bool EndsWith(String S, String SubS)
		{
			return SBStrUtils.__Global.StringEndsWith(S, SubS);
		}
		
		public override bool Equals(String S1, String S2)
		{
			return SBStrUtils.__Global.StringEquals(S1, S2);
		}
		
		public override int IndexOf(String S, String SubS)
		{
			return SBStrUtils.__Global.StringIndexOf(S, SubS);
		}
    }

    public class TElWebDAVOctetCollation : TElWebDAVCollation {

        public TElWebDAVOctetCollation()
            : base()
		{
			FName = "i;octet";
		}

        public override void Destroy()
		{
			base.Destroy();
		}

		/// <summary>
		/// Compares UTF-16 code units directly, with no case folding: "B" (66) against "a" (97)
		/// gives a negative result.
		/// </summary>
		public override int Compare(String S1, String S2)
		{
			return String.CompareOrdinal(S1, S2);
		}
		
		public override bool StartsWith(String S, String SubS)
		{
			// Prefix, suffix, equality and index tests still use the shared SBStrUtils helpers, so
			// they match the other two collations.
			return SBStrUtils.__Global.StringStartsWith(S, SubS);
		}
		
		public override bool EndsWith(String S, String SubS)
		{
			return SBStrUtils.__Global.StringEndsWith(S, SubS);
		}
		
		public override bool Equals(String S1, String S2)
		{
			return SBStrUtils.__Global.StringEquals(S1, S2);
		}
		
		public override int IndexOf(String S, String SubS)
		{
			return SBStrUtils.__Global.StringIndexOf(S, SubS);
		}        
    }
}
#pragma warning restore 168
#pragma warning restore 219
