/*
 * Resolves time zones from the operating system's time zone data: a fixed list of three zones to
 * choose from, and lookup by id that falls back to the machine's local zone when the id is blank.
 */
using VELVOLIO.AlviRia.Configuration;
using VELVOLIO.AlviRia.Extensions;
using System;
using System.Collections.Generic;

namespace VELVOLIO.AlviRia.Core
{
    public static class DateTimeHelper
    {
        #region Methods

        /// <summary>
        /// 取得可用時區清單
        /// </summary>
        public static List<TimeZoneInfo> GetAvailableTimeZones()
        {
            List<TimeZoneInfo> zones = new List<TimeZoneInfo>();
            zones.Add(TimeZoneInfo.FindSystemTimeZoneById("Taipei Standard Time"));
            zones.Add(TimeZoneInfo.FindSystemTimeZoneById("China Standard Time"));
            zones.Add(TimeZoneInfo.FindSystemTimeZoneById("South Africa Standard Time"));
            return zones;
        }

        /// <summary>
        /// 根據時區Id找出時區
        /// </summary>
        public static TimeZoneInfo FindTimeZoneById(string id)
        {
            // Null, empty or whitespace ids give the local zone. An unknown non-blank id makes
            // FindSystemTimeZoneById throw.
            if (StringExtensions.IsNullOrWhiteSpace(id)) return TimeZoneInfo.Local;

            return TimeZoneInfo.FindSystemTimeZoneById(id);
        }

        #endregion Methods
    }
}
