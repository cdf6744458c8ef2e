// Stand-in for the maker's eroStandComm.dateTimeDiff: a child's age between two dates (birth date and the day of a
// check), in the forms of diffResultFormat, and the day of the week.
using System;
using System.Globalization;

namespace eroStandComm
{
    public static partial class dateTimeDiff
    {
        /// <summary>Full years, months and days from one date to the next (days borrowed from the month before the later
        /// date); formatAll: full years, all full months and all days (0s when the later date comes first).</summary>
        public static int[] toResult(DateTime from, DateTime to, diffResultFormat format)
        {
            if (format == diffResultFormat.formatAll && to.Date < from.Date) return new[] { 0, 0, 0 };
            int sign = to < from ? -1 : 1;
            if (sign < 0) { DateTime t = from; from = to; to = t; }
            from = from.Date; to = to.Date;
            int years = to.Year - from.Year, months = to.Month - from.Month, days = to.Day - from.Day;
            if (days < 0)
            {
                DateTime prev = to.AddMonths(-1);
                days += DateTime.DaysInMonth(prev.Year, prev.Month);
                months--;
            }
            if (months < 0) { months += 12; years--; }
            if (format == diffResultFormat.formatAll) return new[] { years, years * 12 + months, (to - from).Days };
            return new[] { sign * years, sign * months, sign * days };
        }

        public static string getAge(DateTime from, DateTime to, diffResultFormat format)
        {
            int[] ymd = toResult(from, to, diffResultFormat.ymd);
            int months = ymd[0] * 12 + ymd[1];
            switch (format)
            {
                case diffResultFormat.月数:
                case diffResultFormat.format60YearMonth:
                    return months.ToString(CultureInfo.InvariantCulture);
                case diffResultFormat.formatYear:
                    return ymd[0].ToString(CultureInfo.InvariantCulture) + "岁";
                case diffResultFormat.format30Year:
                    return ymd[0].ToString(CultureInfo.InvariantCulture);
                case diffResultFormat.format60YearMonthDay_d:
                    return Math.Round(months + ymd[2] / 30m, 2).ToString("0.00", CultureInfo.InvariantCulture);
                case diffResultFormat.ymd:
                    return ymd[0] + "," + ymd[1] + "," + ymd[2];
                default:
                    string text = string.Empty;
                    if (ymd[0] != 0) text += ymd[0] + "岁";
                    if (ymd[0] != 0 || ymd[1] != 0) text += ymd[1] + "月";
                    return text + ymd[2] + "天";
            }
        }

        /// <summary>dayWeek: the day of the week of rq in Chinese (星期一 ... 星期日).</summary>
        public static object getweek(DateTime rq, weekKind dayWeek)
        {
            return "星期" + "日一二三四五六"[(int)rq.DayOfWeek];
        }
    }
}
