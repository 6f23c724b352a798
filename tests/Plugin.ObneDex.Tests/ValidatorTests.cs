/*
 * Checks that the link validator accepts a premium link and rejects other input. A trailing
 * newline, as a scanner may send, is accepted, while a plain barcode, another host and null are
 * rejected without an exception.
 */
using Plugin.ObneDex.App.Validators;
using Xunit;

namespace Plugin.ObneDex.Tests
{
    public class ValidatorTests
    {
        [Fact]
        public void PremiumLinkIsAcceptedAndOtherBarcodeIsNot()
        {
            var validator = new BonusLinkValidator();

            Assert.True(validator.Validate("https://premium.obmeno.ru/3f2504e0-4f89-11d3-9a0c-0305e82c3301\n").IsValid);
            Assert.False(validator.Validate("4607001234567").IsValid);
            Assert.False(validator.Validate("https://example.com/3f2504e0-4f89-11d3-9a0c-0305e82c3301").IsValid);
            Assert.False(validator.Validate(null).IsValid);
        }
    }
}
