/*
 * Accepts any decimal of zero or more, or blank input when allowed (the default).
 */
using System.ComponentModel.DataAnnotations;

namespace SelreLin.MVVM.Attributes
{
    public class PositiveDecimalAttribute : ValidationAttribute
    {
        private readonly bool _allowNull;

        public PositiveDecimalAttribute(bool allowNull = true)
        {
            _allowNull = allowNull;
        }

        public override bool IsValid(object? value)
        {
            if (value == null || value as string == "")
                return _allowNull;

            // Text that does not parse, such as "abc", fails. The parse follows the current
            // culture's number format.
            if (!decimal.TryParse(value.ToString(), out var val))
                return false;

            // Zero passes, so "0" and "0.0" are valid, while "-0.5" is not.
            return val >= 0;
        }

        protected override ValidationResult? IsValid(object? value, ValidationContext validationContext)
        {
            if (!IsValid(value))
                return new ValidationResult("Error");

            return ValidationResult.Success;
        }
    }
}
