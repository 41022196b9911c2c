using System;
using System.ComponentModel.DataAnnotations;
using System.Globalization;

namespace SelreLin.MVVM.Attributes
{
    /// <summary>
    /// Validates time text as hours, minutes and seconds, optionally with one tenth digit, and
    /// treats anything that is not a string, including null, as valid.
    /// </summary>
    public class TimeSpanStringAttribute : ValidationAttribute
    {
        /// <summary>
        /// With "hh", hours run from 00 to 23. "01:02:03.4" matches the second format, but
        /// "01:02:03.45" matches neither.
        /// </summary>
        private readonly string[] _formats = ["hh\\:mm\\:ss", @"hh\:mm\:ss\.f"];

        public override bool IsValid(object? value)
        {
            return value is not string str ||
                   TimeSpan.TryParseExact(str, _formats, CultureInfo.InvariantCulture, out _);
        }

        protected override ValidationResult? IsValid(object? value, ValidationContext validationContext)
        {
            if (!IsValid(value))
                return new ValidationResult("Invalid format");

            return ValidationResult.Success;
        }
    }
}
