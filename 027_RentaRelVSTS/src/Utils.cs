using System;

namespace RentaRel.VSTS
{
    /// <summary>
    /// Converts day counts with the 1899-12-30 origin used by Delphi TDateTime values.
    /// </summary>
    class Utils
    {
        /// <summary>
        /// The whole part counts days and the fraction is time of day, so 1.5 gives 1899-12-31
        /// 12:00. The result has unspecified kind.
        /// </summary>
        public static DateTime DelphiDateTimeConvert(double delphitime)
        {
            // Convert a delphidatetime to a cs date time
            DateTime origin = new DateTime(1899, 12, 30);

            // Add the delphitime as days
            origin = new DateTime(origin.Ticks + (long)(delphitime * TimeSpan.TicksPerDay));

            return origin;
        }
    }
}
