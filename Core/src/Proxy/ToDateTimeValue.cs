/*
 * Adds a truncated day count to 1 Jan 1900, subtracting one below 32 and two otherwise: 31 and 32
 * both give 31 Jan 1900, and 61 gives 1 Mar 1900.
 */
using System;

namespace Core.Proxy
{
    public static class ToDateTimeValue
    {
        public static DateTime ToDate(decimal tempValue)
        {

            Int32 tempDay = Convert.ToInt32(Math.Truncate(tempValue));
            DateTime tempDate = new DateTime(1900, 1, 1);
            return tempDate.AddDays((tempDay < 32) ? tempDay - 1 : tempDay - 2);
        }
    }

}
