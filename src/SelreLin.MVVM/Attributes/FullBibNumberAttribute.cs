/*
 * Validates a complete bib value by passing string input to DataHelpers.IsValidBib. Blank input is
 * governed by the constructor flag.
 */
using SelreLin.Lib;
using System.ComponentModel.DataAnnotations;

namespace SelreLin.MVVM.Attributes
{
    public class FullBibNumberAttribute : ValidationAttribute
    {
        private readonly bool _allowNull;

        public FullBibNumberAttribute(bool allowNull)
        {
            _allowNull = allowNull;
        }

        public override bool IsValid(object? value)
        {
            if (value == null || value as string == "")
                return _allowNull;

            // Any non-null value that is not a string fails here without reaching the helper.
            return value is string s && DataHelpers.IsValidBib(s);
        }

        protected override ValidationResult? IsValid(object? value, ValidationContext validationContext)
        {
            if (!IsValid(value))
                return new ValidationResult("Error");

            return ValidationResult.Success;
        }
    }
}
