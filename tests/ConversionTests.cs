/*
 * Tests TypeConverterHelper and ExportParameters. Convert maps null, DBNull, empty and whitespace
 * input to the target type's default and throws on text that does not parse. TryConvert returns
 * null where parsing fails. Enum targets parse by name, and ExportParameters returns typed values
 * looked up by name.
 */
using System;
using Newtonsoft.Json.Linq;
using VELVOLIO.AlviRia;
using VELVOLIO.AlviRia.Core;
using Xunit;

namespace Backend.Tests
{
    public class ConversionTests
    {
        [Fact]
        public void Convert_GivesTheTypesDefaultForEmptyValues()
        {
            Assert.Equal(12, TypeConverterHelper.Convert<int>("12"));
            // Whitespace-only text counts as empty, so an int target gives 0.
            Assert.Equal(0, TypeConverterHelper.Convert<int>(" "));
            Assert.Equal(0L, TypeConverterHelper.Convert<long>(DBNull.Value));
            Assert.Equal((short)0, TypeConverterHelper.Convert<short>(null));
            Assert.Equal(0f, TypeConverterHelper.Convert<float>(""));
            // Values that are not strings are converted too; here a decimal becomes a double.
            Assert.Equal(1.5d, TypeConverterHelper.Convert<double>(1.5m));
            Assert.Equal(0m, TypeConverterHelper.Convert<decimal>(null));
            Assert.Equal(false, TypeConverterHelper.Convert<bool>(""));
            Assert.Equal('\0', TypeConverterHelper.Convert<char>(""));
            Assert.Equal(DateTime.MinValue, TypeConverterHelper.Convert<DateTime>(null));
            // A string target gives null for blank text rather than the blank itself.
            Assert.Null(TypeConverterHelper.Convert<string>(" "));
            // A nullable target type converts its text to the underlying value.
            Assert.Equal(7, TypeConverterHelper.Convert(typeof(int?), "7"));
            Assert.Throws<FormatException>(() => TypeConverterHelper.Convert<int>("x"));
        }

        [Fact]
        public void TryConvert_GivesNullForWhatDoesNotParse()
        {
            Assert.Equal(5, TypeConverterHelper.TryConvert<int?>("5"));
            // A fraction is not rounded to an int; the result is null.
            Assert.Null(TypeConverterHelper.TryConvert<int>("5.5"));
            Assert.Null(TypeConverterHelper.TryConvert<long>("x"));
            // 70000 is above short's maximum of 32767, so the result is null rather than an
            // overflow exception.
            Assert.Null(TypeConverterHelper.TryConvert<short>("70000"));
            Assert.Equal(2.5f, TypeConverterHelper.TryConvert<float>("2.5"));
            Assert.Null(TypeConverterHelper.TryConvert<double>(""));
            Assert.Null(TypeConverterHelper.TryConvert<decimal>("1,2,x"));
            // Parsing a bool ignores case, but only true and false are accepted, so "yes" gives
            // null.
            Assert.Equal(true, TypeConverterHelper.TryConvert<bool>("TRUE"));
            Assert.Null(TypeConverterHelper.TryConvert<bool>("yes"));
            Assert.Equal('a', TypeConverterHelper.TryConvert<char>("a"));
            Assert.Null(TypeConverterHelper.TryConvert<DateTime>("not a date"));
            Assert.Equal("x", TypeConverterHelper.TryConvert<string>("x"));
            Assert.Throws<NullReferenceException>(() => TypeConverterHelper.TryConvert<Guid>("x"));
        }

        [Fact]
        public void Enums_ParseByNameOrGiveTheFirstMember()
        {
            Assert.Equal(SmtpProxies.AwsAPI, TypeConverterHelper.Convert<SmtpProxies>("AwsAPI"));
            // Numeric text parses to an enum member too, not only names.
            Assert.Equal(SmtpProxies.SendGridAPI, TypeConverterHelper.TryConvert<SmtpProxies>("1"));
            // Null gives the enum's default, which is the member asserted here.
            Assert.Equal(SmtpProxies.Smtp, TypeConverterHelper.Convert<SmtpProxies>(null));
            // An unknown name throws in Convert but gives null in TryConvert.
            Assert.Throws<ArgumentException>(() => TypeConverterHelper.Convert<SmtpProxies>("Fax"));
            Assert.Null(TypeConverterHelper.TryConvert<SmtpProxies>("Fax"));
            Assert.Equal(SmtpProxies.AwsAPI, TypeConverterHelper.Convert<SmtpProxies?>("AwsAPI"));
            Assert.Equal(SmtpProxies.SendGridAPI, TypeConverterHelper.TryConvert<SmtpProxies?>("SendGridAPI"));
            // EnumConverter on its own, with no target type, refuses Convert.
            Assert.Throws<NotSupportedException>(() => new EnumConverter().Convert("AwsAPI"));
        }

        [Fact]
        public void ExportParameters_MatchNamesIgnoringCaseAndRefuseDuplicates()
        {
            var parameters = new ExportParameters();
            parameters.Add("Qty", "12");
            parameters.Add("Filter", JObject.Parse("{\"Name\":\"Ann\"}"));
            parameters.Add("Empty", null);

            // GetValue matches names without regard to case.
            Assert.Equal(12, parameters.GetValue<int>("qty"));
            // A missing name gives null for a nullable type. The null "Empty" entry gives 0 for
            // int.
            Assert.Null(parameters.GetValue<int?>("missing"));
            Assert.Equal(0, parameters.GetValue<int>("Empty"));
            // A JObject value is turned into the requested type, with Name filled from the JSON.
            Assert.Equal("Ann", parameters.GetValue<Customer>("FILTER").Name);
            // "QTY" clashes with "Qty" when case is ignored, so Add throws.
            Assert.Throws<Exception>(() => parameters.Add("QTY", 1));
            Assert.NotNull(parameters["Qty"]);
            // The indexer, unlike GetValue, needs the exact case.
            Assert.Null(parameters["qty"]);
        }
    }
}
