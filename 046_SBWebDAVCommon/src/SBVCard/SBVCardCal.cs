/*
 * Holds the shared numeric codes and text constants for vCard and vCalendar handling: error codes,
 * integer version codes with their string forms, BEGIN/END keywords with the full VCARD and
 * VCALENDAR header and footer lines, and error message texts. Unit inherits from __Global, so the
 * public constants can also be reached through it.
 */
namespace SBVCard
{
    public class __Global
    {
        public const int SB_VCARDCAL_ERROR_VERSION = 1;
        public const int SB_VCARDCAL_ERROR_FORMAT = 2;
        public const int SB_VCARDCAL_ERROR_INTERNAL = 3;
        public const int SB_VCARDCAL_ERROR_NON_EXPANDABLE = 4;
        public const int SB_VCARDCAL_ERROR_UNSUPPORTED_VERSION = 5;

        /// <summary>
        /// Integer version codes: the three known versions count up from 0, and -1 is kept apart
        /// from them; their text forms follow as internal strings.
        /// </summary>
        public const int SB_VCARDCAL_VERSION_UNKNOWN = -1;
        public const int SB_VCARDCAL_VERSION_2_1 = 0;
        public const int SB_VCARDCAL_VERSION_3_0 = 1;
        public const int SB_VCARDCAL_VERSION_4_0 = 2;

        internal const string SB_VCARDCAL_S_VERSION_2_1 = "2.1";
        internal const string SB_VCARDCAL_S_VERSION_3_0 = "3.0";
        internal const string SB_VCARDCAL_S_VERSION_4_0 = "4.0";

        internal const string SB_VCAL_VERSION_2_0 = "2.0";

        internal const string SB_DIRINFO_BEGIN = "BEGIN";
        internal const string SB_DIRINFO_END = "END";

        internal const string SB_VCARDCAL_HEADER = "BEGIN:VCARD";
        internal const string SB_VCARDCAL_FOOTER = "END:VCARD";

        internal const string SB_VCAL_HEADER = "BEGIN:VCALENDAR";
        internal const string SB_VCAL_FOOTER = "END:VCALENDAR";

        internal const string SWrongFormat = "Wrong vCard format";
        internal const string SWrongVersion = "Wrong vCard version";
        internal const string SInsertToEmptyListError = "Can not insert an item to empty list";
        internal const string SNonExpandableComponent = "Component is not expandable";
        internal const string SUnsupportedVersion = "Unsupported version";

        public __Global()
        {
        }
    }

    public class Unit : __Global
    {
        public Unit()
        {
        }
    }
}
