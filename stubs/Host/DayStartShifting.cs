// Stand-in for the host program's day helpers. A day is a day number (DateOnly.DayNumber); a day
// starts at its midnight plus the day start shift, which the settings store holds.
using Finkit.ManicTime.Shared.AppSettings;

namespace Finkit.ManicTime.Shared.DayStartShifting;

public static class DayStartShiftExtensions
{
    public const string DayStartShiftSetting = Constants.RootNamespace + ".DayStartShift";

    public static TimeSpan GetDayStartShift(this IGlobalAppSettingsSnapshot settings) => settings.Get<TimeSpan>(DayStartShiftSetting);

    /// <summary>The day's midnight plus the shift.</summary>
    public static DateTime AsStartDateTime(this int day, TimeSpan dayStartShift) =>
        DateOnly.FromDayNumber(day).ToDateTime(TimeOnly.MinValue) + dayStartShift;

    /// <summary>The start of the shifted day that the time falls in.</summary>
    public static DateTime AsStartDate(this DateTime time, TimeSpan dayStartShift) => (time - dayStartShift).Date + dayStartShift;

    /// <summary>The time on a clock that starts the day at midnight.</summary>
    public static DateTime GetShiftedTime(this DateTime time, TimeSpan dayStartShift) => time - dayStartShift;

    /// <summary>A time read without a day start shift, taken as it is.</summary>
    public static DateTime FromUnshiftedDateTime(this DateTime time) => time;
}
