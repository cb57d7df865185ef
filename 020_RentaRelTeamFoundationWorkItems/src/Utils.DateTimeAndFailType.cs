/*
 * Turns a Delphi date-time number, counted in days with the fraction as time of day, into a .NET
 * DateTime.
 */
using System;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using RentaRel.CustomActionApi.Interop;
using TF = Microsoft.TeamFoundation;


namespace RentaRel.TeamFoundation.WorkItems
{
    internal class Utils 
    {
        public static DateTime DelphiDateTimeConvert(double delphitime)
        {
            DateTime ReferenceDate = new DateTime(1899, 12, 30);    // Delphi Datetimes are based on 30/12/1899

            // For example, 1.5 adds 1.5 × 864,000,000,000 ticks, which gives 31/12/1899 at 12:00;
            // the cast to long cuts off sub-tick fractions.
            ReferenceDate = new DateTime(ReferenceDate.Ticks + (long)(delphitime * TimeSpan.TicksPerDay));

            return ReferenceDate;
        }
    }

    internal enum TFailType
    {
        foGreaterThan,
        foLessThan,
        foEquals,
        foNotEquals
    }
}
