using System;
using VELVOLIO.AlviRia;
using VELVOLIO.AlviRia.Security;
using Xunit;

namespace Backend.Tests
{
    public class SecurityTests
    {
        [Fact]
        public void ScTokenService_VerifiesItsOwnTokenAndRefusesChangedOrExpiredOnes()
        {
            var service = new ScTokenService();
            var token = service.GenerateTokenString("user-42|admin", DateTime.UtcNow.AddMinutes(5));

            var verified = service.VerifyTokenString(token);
            Assert.Equal("user-42|admin", verified.Value);

            var forged = new ScTokenService().GenerateTokenString("user-43|admin", DateTime.UtcNow.AddMinutes(5));
            var mixed = forged.Split('.')[0] + "." + token.Split('.')[1];
            Assert.Null(service.VerifyTokenString(mixed));
            Assert.Null(service.VerifyTokenString("not a token"));
            Assert.Null(service.VerifyTokenString(service.GenerateTokenString("user-42", DateTime.UtcNow.AddSeconds(-1))));
        }
    }

    public class RetryerTests
    {
        [Fact]
        public void Execute_GivesUpAfterTheGivenTriesAndRethrows()
        {
            int calls = 0;
            var ex = Assert.Throws<InvalidOperationException>(() =>
                new Retryer(3, 1).Execute(() => { calls++; throw new InvalidOperationException("try " + calls); }));
            Assert.Equal(3, calls);
            Assert.Equal("try 3", ex.Message);
        }

        [Fact]
        public void Execute_SucceedsOnALaterTry()
        {
            int calls = 0;
            new Retryer(5, 1).Execute(() => { if (++calls < 3) throw new TimeoutException(); });
            Assert.Equal(3, calls);
        }
    }
}
