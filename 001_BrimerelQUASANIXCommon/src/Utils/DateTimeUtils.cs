/*
 * Returns the later or earlier of two DateTime values. On a tie the second argument is returned,
 * and Kind plays no part in the comparison.
 */
using System;


namespace Brimerel.QUASANIX.Common.Utils
{
    public static class DateTimeUtils
    {
        public static DateTime Max(DateTime d1, DateTime d2)
        {
            return d1 > d2 ? d1 : d2;
        }

        public static DateTime Min(DateTime d1, DateTime d2)
        {
            return d1 < d2 ? d1 : d2;
        }
    }
}
