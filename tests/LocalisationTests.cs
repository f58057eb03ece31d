/*
 * Checks how LanguageHelper and the enum helpers pick culture names and translated strings. With
 * multi-language off, each call hands back the fallback text it was given. With it on, rows
 * written to dbo.SYSLANGSTRING answer for the current UI culture. The thread cultures and the
 * EnabledMultiLang flag are process-wide state, so the fixture records both cultures when it is
 * built for a test and restores them, with the flag off again, in Dispose.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Threading;
using VELVOLIO.AlviRia;
using VELVOLIO.AlviRia.Configuration;
using VELVOLIO.AlviRia.Core;
using VELVOLIO.AlviRia.Extensions;
using Xunit;

namespace Backend.Tests
{
    public enum LabelKind
    {
        [Display(Name = "In-store refill")]
        FillUp,
        Issue
    }

    public class LocalisationTests : IDisposable
    {
        /// <summary>
        /// xUnit constructs the class once per test, so these are the thread's cultures before that
        /// one test changes them.
        /// </summary>
        readonly CultureInfo _culture = Thread.CurrentThread.CurrentCulture;
        readonly CultureInfo _uiCulture = Thread.CurrentThread.CurrentUICulture;

        public void Dispose()
        {
            Thread.CurrentThread.CurrentCulture = _culture;
            Thread.CurrentThread.CurrentUICulture = _uiCulture;
            // The multi-language test switches this global flag on; turning it off here keeps the
            // other tests seeing the original strings.
            AlviRiaConfig.Product.EnabledMultiLang = false;
        }

        [Fact]
        public void ChangeCurrentCulture_FormatsEnglishAsEnUs()
        {
            // An English UI culture still formats as en-US: asking for en-GB leaves CurrentCulture
            // at en-US while the UI culture name stays en-GB.
            LanguageHelper.ChangeCurrentCulture("en-GB");
            Assert.Equal("en-US", Thread.CurrentThread.CurrentCulture.Name);
            Assert.Equal("en-GB", LanguageHelper.GetCurrentUICultureName());

            // zh-TW is taken as is for both cultures, and the available list has the two names in
            // the same order as Product.Languages in SettingsTests.
            LanguageHelper.ChangeCurrentCulture("zh-TW");
            Assert.Equal("zh-TW", Thread.CurrentThread.CurrentCulture.Name);
            Assert.Equal(new[] { "en-US", "zh-TW" }, LanguageHelper.GetAvailableCultureInfos().Select(c => c.Name));
        }

        [Fact]
        public void WithMultiLanguageOff_StringsAreTheOriginals()
        {
            // Even under zh-TW, with the flag off each getter returns the text it was given, and
            // GetFrontEndResources has no dictionary to offer.
            LanguageHelper.ChangeCurrentCulture("zh-TW");
            Assert.Equal("Active (Y/N)", LanguageHelper.GetModelString("Active (Y/N)", typeof(OrderDto), "ACTIVEYN"));
            Assert.Equal("KG", LanguageHelper.GetCodeString("KG", "Unit", "KG"));
            Assert.Equal("{0} is required", LanguageHelper.GetValidationBuiltInMessage(new RequiredAttribute(), "{0} is required", "Required"));
            Assert.Null(LanguageHelper.GetFrontEndResources());
        }

        [Fact]
        public void EnumLists_UseTheDisplayNames()
        {
            // A member with a Display attribute shows its Name, one without (Issue) shows the
            // member name, and IntKey is the underlying value, 1 for the second member.
            var list = EnumInfo.GetEnumList<LabelKind>();
            Assert.Equal(new[] { "In-store refill", "Issue" }, list.Select(e => e.DisplayText));
            Assert.Equal(new object[] { LabelKind.FillUp, LabelKind.Issue }, list.Select(e => (object)e.EnumKey));
            Assert.Equal(1, list[1].IntKey);
            Assert.Equal("In-store refill", LabelKind.FillUp.ToEnumDisplayString());
            // The static StringExtensions call and the extension-method form give the same display
            // text.
            Assert.Equal("In-store refill", StringExtensions.ToEnumDisplayString(LabelKind.FillUp));
            Assert.Equal(new[] { LabelKind.FillUp, LabelKind.Issue }, EnumExtensions.ToEnumList<LabelKind>().ToArray());
        }

        [Fact]
        public void WithMultiLanguageOn_DatabaseStringsAnswerForTheUiCulture()
        {
            // Keys follow a prefix scheme (Model, Enums, Code, Common, Program) and each row
            // belongs to one culture; the en-US KG row stores NULL as its value.
            foreach (var (lang, key, value) in new[]
            {
                ("zh-TW", "Model.BaseDto.ACTIVEYN", "有效"), ("zh-TW", "Model.OrderDto.CODE", "代碼"),
                ("zh-TW", "Enums.LabelKind.FillUp", "補貨"), ("zh-TW", "Code.Unit.KG", "公斤"),
                ("zh-TW", "Common.Save", "儲存"), ("zh-TW", "Program.LSM001", "標籤列印"), ("en-US", "Common.Save", "Save now"),
                ("en-US", "Code.Unit.KG", null)
            })
                TestDatabase.Execute("INSERT INTO dbo.SYSLANGSTRING (LANG, RS_KEY, RS_VALUE) VALUES (@lang, @key, @value)",
                    new SqlParameter("@lang", lang), new SqlParameter("@key", key), new SqlParameter("@value", (object)value ?? DBNull.Value));
            // The rows are already in the table when the flag is turned on and the provider
            // initialised.
            AlviRiaConfig.Product.EnabledMultiLang = true;
            LanguageHelper.InitLocalizedStringProvider();

            LanguageHelper.ChangeCurrentCulture("zh-TW");
            // The ACTIVEYN row is keyed under BaseDto, yet it answers for OrderDto, which inherits
            // that property; ID has no row, so its fallback text comes back.
            Assert.Equal("有效", LanguageHelper.GetModelString("Active (Y/N)", typeof(OrderDto), "ACTIVEYN"));
            Assert.Equal("代碼", LanguageHelper.GetModelString("Code", typeof(OrderDto), "CODE"));
            Assert.Equal("Id", LanguageHelper.GetModelString("Id", typeof(OrderDto), "ID"));
            Assert.Equal("補貨", LabelKind.FillUp.ToEnumDisplayString());
            Assert.Equal("公斤", LanguageHelper.GetCodeString("KG", "Unit", "KG"));
            Assert.Equal("儲存", LanguageHelper.GetCommonString("Save", "Save"));
            Assert.Equal("標籤列印", LanguageHelper.GetProgramString("Labels", "LSM001"));
            // The front-end dictionary is keyed by the full RS_KEY and holds the current UI
            // culture's values.
            Assert.Equal("公斤", LanguageHelper.GetFrontEndResources()["Code.Unit.KG"]);

            LanguageHelper.ChangeCurrentCulture("en-US");
            Assert.Equal("Save now", LanguageHelper.GetCommonString("Save", "Save"));
            // The en-US row for KG holds NULL, so the fallback text is returned, and Issue, with
            // no row, keeps its member name.
            Assert.Equal("KG", LanguageHelper.GetCodeString("KG", "Unit", "KG"));
            Assert.Equal("Issue", LabelKind.Issue.ToEnumDisplayString());
        }
    }
}
