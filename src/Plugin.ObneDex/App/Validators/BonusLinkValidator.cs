/*
 * Validates a link string. Null becomes empty and newline characters are removed. The result must
 * contain the fixed host text, compared case-insensitively, must contain a token of 8-4-4-4-12
 * letters or digits anywhere in it, and must not be empty.
 */
using FluentValidation;

using System.Text.RegularExpressions;

namespace Plugin.ObneDex.App.Validators
{
    public class BonusLinkValidator : AbstractValidator<string>
    {
        public BonusLinkValidator()
        {
            RuleFor(item => item)
                .Must(BeAValidHost)
                .Must(BeAValidGuid)
                .NotEmpty()
                .NotNull();
        }

        /// <summary>
        /// This preprocessing applies only when the method is called through this type, because
        /// Validate hides the base method rather than overriding it.
        /// </summary>
        public new FluentValidation.Results.ValidationResult Validate(string context)
        {
            context = context ?? string.Empty;
            context = context.Replace("\n", "");

            return base.Validate(context);
        }

        private bool BeAValidHost(string link)
        {
            return link.ToLower().Contains("premium.obmeno.ru".ToLower());
        }

        private bool BeAValidGuid(string link)
        {
            return Regex.IsMatch(link.ToLower(), "([a-z0-9]{8}-([a-z0-9]{4}-){3}[a-z0-9]{12})");
        }
    }
}
