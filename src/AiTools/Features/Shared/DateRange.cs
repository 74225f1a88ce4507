/*
 * Value-type pair of dates with equality over both ends, usable as a dictionary or set key.
 */
using System;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;

public struct DateRange : IEquatable<DateRange>
{
    public DateRange(DateTime from, DateTime to)
    {
        FromDate = from;
        ToDate = to;
    }

    public DateTime FromDate { get; set; }
    public DateTime ToDate { get; set; }

    public bool Equals(DateRange other)
    {
        return FromDate == other.FromDate && ToDate == other.ToDate;
    }

    public override bool Equals(object obj)
    {
        if (obj is DateRange dateRange)
        {
            return Equals(dateRange);
        }
        return false;
    }

    public override int GetHashCode()
    {
        // Combines the two hashes with seed 17 and factor 23, so swapping FromDate and ToDate
        // usually changes the hash.
        return ((17 * 23) + FromDate.GetHashCode()) * 23 + ToDate.GetHashCode();
    }

    public static bool operator ==(DateRange left, DateRange right) => left.Equals(right);
    public static bool operator !=(DateRange left, DateRange right) => !left.Equals(right);
}
