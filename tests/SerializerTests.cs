/*
 * Round-trips objects through the JSON, encrypted-JSON, XML and binary helpers. The Display name
 * on Customer.Name shows which JSON readers map property names through the attribute and which
 * read plain names only.
 */
using System;
using System.ComponentModel.DataAnnotations;
using VELVOLIO.AlviRia.Configuration;
using VELVOLIO.AlviRia.Configuration.Settings;
using VELVOLIO.AlviRia.Serializer;
using Xunit;

namespace Backend.Tests
{
    public class Customer
    {
        [Display(Name = "Customer Name")]
        public string Name { get; set; }

        public string Note { get; set; }
    }

    public class SerializerTests
    {
        [Fact]
        public void JsonHelper_LeavesOutNullsAndReadsDisplayNames()
        {
            // Note is null and is left out of the output.
            Assert.Equal("{\"Name\":\"Ann\"}", JsonHelper.ObjectToString(new Customer { Name = "Ann" }));
            Assert.Equal("Ann", JsonHelper.StringToObjectByDispalyAttribute<Customer>("{\"Customer Name\":\"Ann\"}").Name);
            // The plain reader ignores Display names, so Customer Name matches nothing and Name
            // stays null.
            Assert.Null(JsonHelper.StringToObject<Customer>("{\"Customer Name\":\"Ann\"}").Name);
            Assert.Equal("Ann", ((Customer)JsonHelper.StringToObject("{\"Name\":\"Ann\"}", typeof(Customer))).Name);
        }

        [Fact]
        public void JsonHelper_EncryptedJsonRoundTrips()
        {
            var text = JsonHelper.ObjectToEncryptString(new Customer { Name = "Ann", Note = "n" });
            // The plaintext value must not appear in the encrypted output.
            Assert.DoesNotContain("Ann", text);
            var customer = (Customer)JsonHelper.EncryptStringToObject(text, typeof(Customer));
            Assert.Equal("Ann", customer.Name);
            Assert.Equal("n", customer.Note);
        }

        [Fact]
        public void XmlAndBinaryHelpers_RoundTrip()
        {
            Assert.Equal("Ann", XmlHelper.StringToObject<Customer>(XmlHelper.ObjectToString(new Customer { Name = "Ann" })).Name);

            var setting = new SmtpSetting { Host = "mail.example.com", Port = 25 };
            Assert.Equal("mail.example.com", BinaryHelper.StringToObject<SmtpSetting>(BinaryHelper.ObjectToString(setting)).Host);
            Assert.Equal(25, BinaryHelper.Deserialize<SmtpSetting>(BinaryHelper.Serialize(setting)).Port);
            // Null passes through as null in both directions.
            Assert.Null(BinaryHelper.Serialize(null));
            Assert.Null(BinaryHelper.Deserialize<SmtpSetting>(null));
            // Customer, which has no Serializable attribute, cannot go through the binary helper.
            Assert.ThrowsAny<Exception>(() => BinaryHelper.ObjectToString(new Customer()));
            // The configured EmailSetting, its nested SmtpApiSetting included, survives a binary
            // round trip.
            Assert.Equal("us-east-1", BinaryHelper.Deserialize<EmailSetting>(BinaryHelper.Serialize(AlviRiaConfig.Email)).SmtpApiSetting.Url);
        }
    }
}
