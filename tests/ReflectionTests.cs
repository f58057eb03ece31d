/*
 * Tests the reflection helpers: building dotted column paths from expressions, reading display
 * names and formatted values, finding attributes and derived types, projecting query rows into
 * other or proxy types, and the RalreviaParameter value override. Shipment nests Company and Dept
 * so that the path tests have depth. CurrentUserParameterAttribute is the derived parameter type
 * used by both the type search and the parameter test.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using VELVOLIO.AlviRia;
using VELVOLIO.AlviRia.Core;
using VELVOLIO.AlviRia.DataAnnotations;
using VELVOLIO.AlviRia.Extensions;
using Xunit;

namespace Backend.Tests
{
    public class Dept
    {
        public int Id { get; set; }
    }

    public class Company
    {
        public Dept Dept { get; set; }
        public Dept[] Depts { get; set; }
    }

    public class Shipment
    {
        public Company Company { get; set; }

        [Display(Name = "Label kind")]
        public LabelKind Kind { get; set; }

        [Sortable]
        public int? Qty { get; set; }

        public string Note { get; set; }

        /// <summary>
        /// Set on construction, which lets the proxy test tell a column that kept its default apart
        /// from one that was left null.
        /// </summary>
        public string Unit { get; set; } = "PCS";
    }

    public class ShipmentRow
    {
        public LabelKind Kind { get; set; }
        public int? Qty { get; set; }
    }

    public class CurrentUserParameterAttribute : RalreviaParameterAttribute
    {
        /// <summary>
        /// Static and never reset, so it counts calls across every instance and test; the values
        /// can only be compared with each other, not pinned.
        /// </summary>
        public static int Calls;

        public CurrentUserParameterAttribute() : base("USER_NO")
        {
        }

        /// <summary>
        /// The increment comes first, so the first call returns U1, the next U2, and so on.
        /// </summary>
        public override object GetImplementParameterValue() => "U" + ++Calls;
    }

    public class ReflectionTests
    {
        [Fact]
        public void ColumnNames_ComeFromMemberExpressions()
        {
            // Member accesses are joined with dots from the root parameter outward.
            Assert.Equal("Company.Dept.Id", PropertiesHelper.BuildColumnNameFromModel<Shipment, int>(s => s.Company.Dept.Id));
            // An array index is written with its constant value in brackets.
            Assert.Equal("Company.Depts[0].Id", PropertiesHelper.BuildColumnNameFromModel<Shipment, int>(s => s.Company.Depts[0].Id));
            // A method call in the expression is not a member path and is refused with
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => PropertiesHelper.BuildColumnNameFromModel<Shipment, string>(s => s.Note.Trim()));
        }

        [Fact]
        public void DisplayNamesStringsAndAttributes()
        {
            var shipment = new Shipment { Kind = LabelKind.FillUp };
            Assert.Equal("Label kind", PropertiesHelper.GetPropertyDisplayName<Shipment>("Kind"));
            // Without a Display attribute the property name itself is returned.
            Assert.Equal("Note", PropertiesHelper.GetPropertyDisplayName<Shipment>("Note"));
            Assert.Equal("Label kind", PropertiesHelper.GetDisplayNameByExpression(() => shipment.Kind));
            // An enum value is shown by its Display name; the format argument is null here.
            Assert.Equal("In-store refill", PropertiesHelper.GetDisplayString<object>(shipment.Kind, typeof(LabelKind), null));
            // The Date format keeps year, month and day separated by slashes and drops the time of
            // day.
            Assert.Equal("2024/03/05", PropertiesHelper.GetDisplayString<object>(new DateTime(2024, 3, 5, 8, 0, 0), typeof(DateTime), "Date"));
            // The expected strings fix the output under the culture the test process runs in:
            // Currency puts R before the grouped amount, and a plain int is grouped with no
            // decimals.
            Assert.Equal("R1,234.50", PropertiesHelper.GetDisplayString(1234.5m, typeof(decimal), "Currency"));
            Assert.Equal("1,234", PropertiesHelper.GetDisplayString(1234, typeof(int), null));
            // A null value gives null rather than an empty string.
            Assert.Null(PropertiesHelper.GetDisplayString<string>(null, typeof(string), null));

            Assert.NotNull(typeof(Shipment).GetAttributeByPropertyName<SortableAttribute>("Qty"));
            // Property names are matched case-sensitively, so qty misses Qty.
            Assert.Null(typeof(Shipment).GetAttributeByPropertyName<SortableAttribute>("qty"));
            // A nullable int counts as numeric, while an enum does not.
            Assert.True(PropertiesHelper.IsNumericType(typeof(int?)));
            Assert.False(PropertiesHelper.IsNumericType(typeof(LabelKind)));
            Assert.Equal(LabelKind.FillUp, PropertiesHelper.GetPropertyValue(shipment, "Kind"));
            // An unknown property name throws ApplicationException rather than returning null.
            Assert.Throws<ApplicationException>(() => PropertiesHelper.GetPropertyValue(shipment, "Missing"));
        }

        [Fact]
        public void FindDerivedTypes_LooksInThePrefixedAssemblies()
        {
            var types = AssemblyHelper.FindDerivedTypes(typeof(RalreviaParameterAttribute)).ToList();
            Assert.Contains(typeof(CurrentUserParameterAttribute), types);
            // The base type itself is left out of the results.
            Assert.DoesNotContain(typeof(RalreviaParameterAttribute), types);
            // A Type has one runtime object, so this checks that a second search lists the same
            // type first.
            Assert.Same(types.First(), AssemblyHelper.FindDerivedTypes(typeof(RalreviaParameterAttribute)).First());
            Assert.Equal(typeof(OrderDto), AssemblyHelper.GetTypeByName(typeof(OrderDto).Assembly.FullName, typeof(OrderDto).FullName));
        }

        [Fact]
        public void SelectDynamic_CopiesOnlyTheNamedColumns()
        {
            var shipments = new[] { new Shipment { Kind = LabelKind.Issue, Qty = 3, Note = "n" } }.AsQueryable();

            // Only the named columns are copied, matched by name, into a new ShipmentRow.
            var row = shipments.SelectDynamic<Shipment, ShipmentRow>("Kind", "Qty").Single();
            Assert.Equal(LabelKind.Issue, row.Kind);
            Assert.Equal(3, row.Qty);

            var proxy = shipments.SelectDynamicProxy("Qty").Single();
            Assert.Equal(3, proxy.Qty);
            // Note was not named, so it stays null, while Unit keeps its initialiser value.
            Assert.Null(proxy.Note);
            Assert.Equal("PCS", proxy.Unit);
            // Different column lists still yield the same proxy type.
            Assert.Same(proxy.GetType(), shipments.SelectDynamicProxy("Note").Single().GetType());
            // The non-generic overload returns objects that cast to Shipment and carry the named
            // column.
            Assert.Equal("n", DynamicQueryByAlviRiaExtension.SelectDynamicProxy((IQueryable)shipments, "Note").Cast<Shipment>().Single().Note);
        }

        [Fact]
        public void RalreviaParameter_SetValueWinsEvenWhenNull()
        {
            var parameter = new CurrentUserParameterAttribute();
            // With no value set, each read calls GetImplementParameterValue again, so two reads
            // differ.
            Assert.NotEqual(parameter.GetParameterValue(), parameter.GetParameterValue());

            parameter.SetParameterValue(null);
            // A value set explicitly is returned even when it is null, instead of falling back to
            // the implementation.
            Assert.Null(parameter.GetParameterValue());
        }
    }
}
