/*
 * TElUserNotice holds a notice's organization, explicit text and list of integer notice numbers.
 * The numbers are reached through a bounds-checked indexer named NoticeNumbers and a count
 * property that resizes the list. TElNetscapeComment adds only a constructor to TElNetscapeString.
 */
using SBUtils;
using System;
using SBConstants;
using SBTypes;
using SBASN1;
using SBASN1Tree;
using SBStrUtils;
using SBRDN;
using SBPEM;
using SBStringList;
using SBX509;
using SBMath;
using SBPublicKeyCrypto;
using SBCertValidator;
using SBCRL;
using SBHashFunction;
using SBCryptoProv;
using SBRandom;
using SBMessages;
using SBCustomCertStorage;

namespace SBX509Ext
{
	/// <summary>
	/// The class implements TElUserNotice
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
    public partial class TElUserNotice : System.MarshalByRefObject
    {
		//2.5.29.32 policy qualifier
		//1.3.6.1.5.5.7.2.2

		protected internal string FOrganization;

		/// <summary>
		/// A null array counts as zero entries in every accessor.
		/// </summary>
		protected internal int[] FNoticeNumbers;

		protected internal string FExplicitText;

		protected internal int GetNoticeNumbers(int Index)
		{
			// Only the upper bound is checked here; a negative Index passes and reaches the array
			// access, where .NET throws IndexOutOfRangeException.
			if (Index >= ((FNoticeNumbers != null) ? FNoticeNumbers.Length : 0))
				throw new EElCertificateException("List index out of bounds");
			return FNoticeNumbers[Index];
		}

		protected internal void SetNoticeNumbers(int Index, int Value)
		{
			// Uses the same check as the getter, so with no numbers set, any assignment through
			// the indexer throws.
			if (Index >= ((FNoticeNumbers != null) ? FNoticeNumbers.Length : 0))
				throw new EElCertificateException("List index out of bounds");
			FNoticeNumbers[Index] = Value;
		}

		protected internal int GetNoticeNumbersCount()
		{
			return (FNoticeNumbers != null) ? FNoticeNumbers.Length : 0;
		}

		/// <summary>
		/// Resizes the array through SetLength; afterwards NoticeNumbersCount reports Value.
		/// </summary>
		protected internal void SetNoticeNumbersCount(int Value)
		{
			SBUtils.__Global.SetLength(ref FNoticeNumbers, Value);
		}

		public TElUserNotice()
		{
		}

        public string Organization
        {
            get 
            {
                return FOrganization;
            } 
            set 
            {
                FOrganization = value;
            }
        }


        /// <summary>
        /// Gives the indexer the name NoticeNumbers for other .NET languages, so the numbers read
        /// as a named indexed property.
        /// </summary>
        [System.Runtime.CompilerServices.IndexerName("NoticeNumbers")]
        public int this[int Index]
        {
            get 
            {
                return GetNoticeNumbers(Index);
            } 
            set 
            {
                SetNoticeNumbers(Index, value);
            }
        }


        /// <summary>
        /// Setting this count is the way to make room before writing entries through the indexer.
        /// </summary>
        public int NoticeNumbersCount
        {
            get 
            {
                return GetNoticeNumbersCount();
            } 
            set 
            {
                SetNoticeNumbersCount(value);
            }
        }


        public string ExplicitText
        {
            get 
            {
                return FExplicitText;
            } 
            set 
            {
                FExplicitText = value;
            }
        }

    }

	/// <summary>
	/// The class implements TElNetscapeComment
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
    public partial class TElNetscapeComment : TElNetscapeString
    {
		public TElNetscapeComment()
		{
		}
    }
}
