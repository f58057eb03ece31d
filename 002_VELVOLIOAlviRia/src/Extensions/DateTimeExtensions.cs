/*
 * Converts DateTime values to fixed display and editor strings and clamps a date to the first or
 * last second of its day. It also computes a user's current wall-clock time as UTC plus a
 * whole-hour offset. Nullable overloads return null when there is no value and otherwise call the
 * non-nullable ones. The Get*Format methods hand out the same format constants so other code can
 * use the same patterns.
 */
using VELVOLIO.AlviRia.Core;
using VELVOLIO.AlviRia.Security;
using System;

namespace VELVOLIO.AlviRia.Extensions
{
    public static class DateTimeExtensions
    {
        #region Constants

        /// <summary>
        /// The backslash makes / a literal, so the date separator is always a slash; an unescaped /
        /// would take the current culture's date separator. The colons are not escaped and follow
        /// the current culture's time separator.
        /// </summary>
        private const string DateDisplayFormat = @"yyyy\/MM\/dd";
        private const string DateTimeDisplayFormat = @"yyyy\/MM\/dd HH:mm:ss";
        private const string DateTimeToMinuteDisplayFormat = @"yyyy\/MM\/dd HH:mm";
        private const string DateTimeToTimeDisplayFormat = @"HH:mm";

        #endregion Constants

        #region Variables

        /// <summary>
        /// Whole-hour offset from UTC, used when neither the current principal nor the caller
        /// supplies one.
        /// </summary>
        private static readonly int _defaultTimeZoneHour = 2;

        #endregion Variables

        #region Methods

        /// <summary>
        /// 回傳西元年/月/日 時:分:秒
        /// </summary>
        public static string ToDateTimeDisplay(this DateTime value)
        {
            return value.ToString(DateTimeDisplayFormat);
        }

        /// <summary>
        /// 回傳西元年/月/日 時:分:秒
        /// </summary>
        public static string ToDateTimeDisplay(this DateTime? value)
        {
            if (value.HasValue) return value.Value.ToDateTimeDisplay();
            return null;
        }

        /// <summary>
        /// 回傳西元年/月/日
        /// </summary>
        public static string ToDateDisplay(this DateTime value)
        {
            return value.ToString(DateDisplayFormat);
        }

        /// <summary>
        /// 回傳西元年/月/日
        /// </summary>
        public static string ToDateDisplay(this DateTime? value)
        {
            if (value.HasValue) return value.Value.ToDateDisplay();
            return null;
        }

        /// <summary>
        /// 回傳西元年-月-日 時:分:秒
        /// </summary>
        public static string ToDateTimeEditor(this DateTime value)
        {
            // T is not a format specifier and is copied literally between the date and time parts,
            // giving an ISO 8601 style value with no offset.
            return value.ToString(@"yyyy-MM-ddTHH:mm:ss");
        }

        /// <summary>
        /// 回傳西元年-月-日 時:分:秒
        /// </summary>
        public static string ToDateTimeEditor(this DateTime? value)
        {
            if (value.HasValue) return value.Value.ToDateTimeEditor();
            return null;
        }

        /// <summary>
        /// 回傳西元年-月-日
        /// </summary>
        public static string ToDateEditor(this DateTime value)
        {
            return value.ToString(@"yyyy-MM-dd");
        }

        /// <summary>
        /// 回傳西元年-月-日
        /// </summary>
        public static string ToDateEditor(this DateTime? value)
        {
            if (value.HasValue) return value.Value.ToDateEditor();
            return null;
        }

        /// <summary>
        /// 取得User的本地時間
        /// </summary>
        public static DateTime GetCurrentUserDateTime(int? customTimeZoneHour = null)
        {
            // Precedence, from lowest to highest: the default of 2, then the principal's
            // TimeZoneHour, then customTimeZoneHour. E.g. UTC 23:30 with a principal offset of 8
            // gives 07:30 on the next day, and passing 0 gives UTC itself. Offsets are whole hours
            // only.
            int userTimeZoneHour = _defaultTimeZoneHour;
            if (AlviRiaPrincipal.CurrentPrincipal != null && AlviRiaPrincipal.CurrentPrincipal.TimeZoneHour.HasValue)
                userTimeZoneHour = AlviRiaPrincipal.CurrentPrincipal.TimeZoneHour.Value;

            if (customTimeZoneHour.HasValue) userTimeZoneHour = customTimeZoneHour.Value;

            // AddHours keeps the Kind of UtcNow, so the result is still marked Utc although it
            // holds shifted time. ToLocalTime or ToUniversalTime called on it treat it as UTC.
            return DateTime.UtcNow.AddHours(userTimeZoneHour);
        }

        /// <summary>
        /// 只取當天的最開始的時間
        /// </summary>
        public static DateTime ToDateTimeBegin(this DateTime value)
        {
            DateTime dateOnly = value;
            // The new value has Kind Unspecified, whatever the Kind of the input.
            return new DateTime(dateOnly.Year, dateOnly.Month, dateOnly.Day, 0, 0, 0);
        }

        /// <summary>
        /// 只取當天的最開始的時間
        /// </summary>
        public static DateTime? ToDateTimeBegin(this DateTime? value)
        {
            if (!value.HasValue) return null;
            DateTime dateOnly = value.Value;
            return new DateTime(dateOnly.Year, dateOnly.Month, dateOnly.Day, 0, 0, 0);
        }

        /// <summary>
        /// 只取當天最後的時間
        /// </summary>
        public static DateTime ToDateTimeEnd(this DateTime value)
        {
            DateTime dateOnly = value;
            // The end is 23:59:59 with zero milliseconds, so later times within that last second,
            // e.g. 23:59:59.5, compare greater than it.
            return new DateTime(dateOnly.Year, dateOnly.Month, dateOnly.Day, 23, 59, 59);
        }

        /// <summary>
        /// 只取當天最後的時間
        /// </summary>
        public static DateTime? ToDateTimeEnd(this DateTime? value)
        {
            if (!value.HasValue) return null;
            DateTime dateOnly = value.Value;
            return new DateTime(dateOnly.Year, dateOnly.Month, dateOnly.Day, 23, 59, 59);
        }

        /// <summary>
        /// 取得前端頁面顯示的時間格式
        /// </summary>
        public static string GetDateDisplayFormat()
        {
            return DateDisplayFormat;
        }

        /// <summary>
        /// 取得前端頁面顯示的時間+毫秒格式
        /// </summary>
        public static string GetDateTimeDisplayFormat()
        {
            return DateTimeDisplayFormat;
        }

        /// <summary>
        /// 取得前端頁面顯示的時間到分鐘格式
        /// </summary>
        public static string GetDateTimeToMinuteDisplayFormat()
        {
            return DateTimeToMinuteDisplayFormat;
        }

        /// <summary>
        /// 取得前端顯示的時間到分鐘格式
        /// </summary>
        public static string GetDateTimeToTimeDisplayFormat()
        {
            return DateTimeToTimeDisplayFormat;
        }

        #endregion Methods
    }
}
