/*
 * Tests formatting and string helpers: date and number display extensions, string extensions
 * including enums stored as single characters, ShortIdGenerator, and user-local time taken from
 * Thread.CurrentPrincipal. Grade gives ToCharEnum and CharEnumToString an enum whose values are
 * character codes. The time zone test replaces the current principal and restores it in a finally
 * block.
 */
using System;
using System.Security.Principal;
using System.Threading;
using VELVOLIO.AlviRia.Core;
using VELVOLIO.AlviRia.Extensions;
using VELVOLIO.AlviRia.Security;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// Each member's value is its letter's character code, so one character maps to one member.
    /// </summary>
    public enum Grade : ushort
    {
        A = 'A',
        B = 'B'
    }

    public class FormattingTests
    {
        [Fact]
        public void Dates_FormatWithFixedSeparators()
        {
            var time = new DateTime(2024, 3, 5, 14, 7, 9, 500);
            Assert.Equal("2024/03/05", time.ToDateDisplay());
            // The displays use fixed separators, and the milliseconds are dropped.
            Assert.Equal("2024/03/05 14:07:09", time.ToDateTimeDisplay());
            Assert.Equal("2024-03-05T14:07:09", time.ToDateTimeEditor());
            Assert.Equal("2024-03-05", ((DateTime?)time).ToDateEditor());
            Assert.Null(((DateTime?)null).ToDateTimeDisplay());
            Assert.Equal(new DateTime(2024, 3, 5), time.ToDateTimeBegin());
            // Begin gives midnight of the same day. End gives 23:59:59 of that day, with no
            // fraction.
            Assert.Equal(new DateTime(2024, 3, 5, 23, 59, 59), ((DateTime?)time).ToDateTimeEnd());
        }

        [Fact]
        public void Numbers_FormatInEnUsAndRandByDefault()
        {
            // By default numbers get thousands grouping and two decimals, rounded. A precision of
            // -1 keeps every digit without grouping.
            Assert.Equal("1,234.57", 1234.567m.ToNumbericString());
            Assert.Equal("1234.567", 1234.567d.ToNumbericString(-1));
            Assert.Equal("1,234,567", 1234567.ToNumbericString());
            Assert.Null(((decimal?)null).ToNumbericString());
            // The default currency format puts R before the amount. The English numeric culture
            // gives a dollar sign instead.
            Assert.Equal("R1,234.50", 1234.5m.ToCurrencyString());
            Assert.Equal("$12.00", 12.ToCurrencyString(LanguageHelper.EnglishNumbericCulture));
        }

        [Fact]
        public void StringExtensions_Rules()
        {
            Assert.Equal(Grade.B, "B".ToCharEnum<Grade>());
            // Empty text gives default(Grade), which is 0 and not one of the members.
            Assert.Equal(default(Grade), "".ToCharEnum<Grade>());
            // Text longer than one character throws.
            Assert.Throws<ArgumentException>(() => "AB".ToCharEnum<Grade>());
            Assert.Equal("A", Grade.A.CharEnumToString());
            Assert.True(DBNull.Value.IsNullOrEmpty());
            Assert.True(" ".IsNullOrEmpty());
            Assert.Null(" ".ObjectToString());
            Assert.True(((string)null).EqualIgnoreCase(null));
            Assert.False(((string)null).EqualIgnoreCase("a"));
            Assert.True("Label".EqualIgnoreCase("LABEL"));
            Assert.Equal("ab", " a b ".WithoutSpace());
            Assert.True("*".IsSearchSymbol());
            // The slash is replaced by a space. Whitespace-only input throws.
            Assert.Equal("a b", StringExtensions.MakeFilenameValid("a/b"));
            Assert.Throws<ArgumentNullException>(() => StringExtensions.MakeFilenameValid(" "));
        }

        [Fact]
        public void ShortIdGenerator_GivesNewLowercaseBase36Ids()
        {
            // An id is the current Ticks written in base 36, so decoding it lands between the
            // ticks read before and after.
            long before = DateTime.Now.Ticks;
            var first = ShortIdGenerator.NewId();
            var second = ShortIdGenerator.NewId();
            Assert.NotEqual(first, second);
            Assert.Matches("^[0-9a-z]+$", first);
            Assert.InRange(ToBase10(first), before, DateTime.Now.Ticks);
        }

        /// <summary>
        /// Reads a lowercase base-36 string: "1z" gives 1 × 36 + 35 = 71.
        /// </summary>
        static long ToBase10(string id)
        {
            long value = 0;
            foreach (char c in id)
                value = value * 36 + "0123456789abcdefghijklmnopqrstuvwxyz".IndexOf(c);
            return value;
        }

        [Fact]
        public void TimeZones_AndTheUsersLocalTime()
        {
            // A blank id gives the local time zone.
            Assert.Same(TimeZoneInfo.Local, DateTimeHelper.FindTimeZoneById(" "));
            var principal = Thread.CurrentPrincipal;
            try
            {
                Thread.CurrentPrincipal = new GenericPrincipal(new GenericIdentity("ann"), new string[0]);
                // A plain principal gets UTC plus 2 hours. The 5-second tolerance covers the time
                // between the two reads of UtcNow.
                Assert.Equal(DateTime.UtcNow.AddHours(2), DateTimeExtensions.GetCurrentUserDateTime(), TimeSpan.FromSeconds(5));

                // An AlviRiaPrincipal supplies its own TimeZoneHour, here 8.
                Thread.CurrentPrincipal = new AlviRiaPrincipal(new GenericIdentity("ann"), new string[0]) { TimeZoneHour = 8 };
                Assert.Equal(DateTime.UtcNow.AddHours(8), DateTimeExtensions.GetCurrentUserDateTime(), TimeSpan.FromSeconds(5));
                // An explicit offset takes precedence over the principal's 8.
                Assert.Equal(DateTime.UtcNow.AddHours(-5), DateTimeExtensions.GetCurrentUserDateTime(-5), TimeSpan.FromSeconds(5));
            }
            finally
            {
                Thread.CurrentPrincipal = principal;
            }
        }
    }
}
