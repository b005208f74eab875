using System;

namespace Primary.ViewModels.FM
{
    /// <summary>
    /// Payment-term dates of a bill period. Primary cannot reference SYS, whose SYS.Utils.DateUtils
    /// holds the same AddWeekdays; this is that method for the change-period window.
    /// </summary>
    public class DateUtils
    {
        /// <summary>
        /// Steps one day at a time and counts only Monday to Friday. Friday plus 1 gives Monday.
        /// Zero returns the input unchanged, even on a weekend.
        /// </summary>
        public static DateTime AddWeekdays(DateTime time, int days)
        {
            var retdate = time;
            var count = days;
            if (days < 0)
            {
                count = days * -1;
            }
            for (int i = 0; i < count;)
            {
                if (days > 0)
                {
                    retdate = retdate.AddDays(1);
                }
                else if (days < 0)
                {
                    retdate = retdate.AddDays(-1);
                }
                if (retdate.DayOfWeek == DayOfWeek.Sunday || retdate.DayOfWeek == DayOfWeek.Saturday)
                {
                }
                else
                {
                    i++;
                }
            }
            return retdate;
        }
    }
}
