/*
 * Unit tests for validation and grid filter attributes. Each test builds its attributes directly,
 * with no shared state, and checks IsValid on sample strings, the text that FormatErrorMessage
 * produces for a field name, or the dictionary returned by GetCustomParameters.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using VELVOLIO.AlviRia.DataAnnotations;
using Xunit;

namespace Backend.Tests
{
    public class AttributeTests
    {
        [Fact]
        public void DecimalFamily_AcceptsNumbersAndNamesItselfInTheMessage()
        {
            var price = new PriceAttribute();
            // Null counts as valid here, so an empty field passes. Text that is not a number, or
            // that carries a minus sign, fails.
            Assert.True(price.IsValid(null));
            Assert.True(price.IsValid("12.345"));
            Assert.False(price.IsValid("12x"));
            Assert.False(price.IsValid("-1"));
            Assert.Equal("The Cost field is not a valid Price", price.FormatErrorMessage("Cost"));
            // A custom ErrorMessage replaces the default text, and the field name fills its {0}
            // placeholder.
            Assert.Equal("Bad Cost", new CostAttribute { ErrorMessage = "Bad {0}" }.FormatErrorMessage("Cost"));
        }

        [Fact]
        public void IntegerAndQuantity_RefuseFractions()
        {
            var quantity = new QuantityAttribute();
            Assert.True(quantity.IsValid(null));
            Assert.False(quantity.IsValid("-12"));
            // Negative values fail unless AllowNegative is set on the attribute.
            Assert.True(new QuantityAttribute { AllowNegative = true }.IsValid("-12"));
            Assert.False(quantity.IsValid("1.5"));
            Assert.Equal("The Qty field is not a valid Quantity", quantity.FormatErrorMessage("Qty"));
        }

        [Fact]
        public void YesNoMultiEmailAndUnvisualCharacter()
        {
            var yesNo = new YesNoAttribute();
            Assert.True(yesNo.IsValid("y"));
            Assert.False(yesNo.IsValid("x"));
            // Unlike the numeric attributes, YesNo rejects null.
            Assert.False(yesNo.IsValid(null));
            // The default message ends with a trailing space, and the assertion compares it
            // exactly.
            Assert.Equal("The Active field must be Y or N ", yesNo.FormatErrorMessage("Active"));

            var email = new MultiEmailAttribute();
            Assert.True(email.IsValid("ann.lee@mail.example.co.uk"));
            Assert.False(email.IsValid("ann@example"));
            // Several addresses may be joined by semicolons. A single address without a dotted
            // domain fails the whole value, as the next assertion shows.
            Assert.True(email.IsValid("ann@example.com;bo@example.org"));
            Assert.False(email.IsValid("ann@example.com;bo@example"));
            Assert.Equal("Please enter the correct email and separated by a semicolon.", email.FormatErrorMessage("Mail"));

            var unvisual = new UnvisualCharacterAttribute();
            Assert.True(unvisual.IsValid("a b"));
            // A tab fails while a plain space passes.
            Assert.False(unvisual.IsValid("a\tb"));
            Assert.Equal("Please enter the correct value.", unvisual.FormatErrorMessage("Name"));
        }

        [Fact]
        public void FilterAttributes_GiveTheirCustomParameters()
        {
            // Boolean flags become "Y" under hyphenated keys, and ITEMTYPE is sent as "item-type".
            Assert.Equal(new Dictionary<string, object> { ["ce-include-disable"] = "Y", ["ce-filter-item-type"] = "Y", ["item-type"] = "FG" },
                new CeStockTaGridFilterAttribute { CeIncludeDisable = true, CeFilterItemType = true, ITEMTYPE = "FG" }.GetCustomParameters());
            Assert.Equal(new Dictionary<string, object> { ["ce-account-type"] = "" },
                new CeAccountTaGridFilterAttribute { CeAccountType = "" }.GetCustomParameters());
            // A property set to an empty string still produces its key, as the line above shows.
            // One left unset produces no key at all.
            Assert.Empty(new CeAccountTaGridFilterAttribute().GetCustomParameters());
            Assert.Equal("Y", new CeCustomTaGridFilterAttribute { CeLogisticDeliveryCustom = true }.GetCustomParameters()["ce-logistic-delivery-custom"]);
        }
    }
}
