// Stand-in for the maker's eroStandComm.diffResultFormat: the forms dateTimeDiff gives an age in (the members the
// handlers name), and weekKind, the forms of a day of the week.
namespace eroStandComm
{
    public enum diffResultFormat
    {
        /// <summary>"1岁2月3天" (years, months, days; the zero parts of the front left out).</summary>
        年月日,
        /// <summary>Whole months.</summary>
        月数,
        /// <summary>Years, months and days as numbers (dateTimeDiff.toResult).</summary>
        ymd,
        /// <summary>As 年月日.</summary>
        age,
        /// <summary>As 年月日; for dateTimeDiff.toResult whole years, all whole months and all days.</summary>
        formatAll,
        /// <summary>Whole years as the app shows them ("3岁").</summary>
        formatYear,
        /// <summary>Whole years.</summary>
        format30Year,
        /// <summary>Whole months.</summary>
        format60YearMonth,
        /// <summary>As 年月日.</summary>
        format60YearMonthDay,
        /// <summary>Months with the days as a fraction of a 30-day month, two decimals ("14.50").</summary>
        format60YearMonthDay_d
    }

    public enum weekKind
    {
        /// <summary>星期一 ... 星期日.</summary>
        dayWeek
    }
}
