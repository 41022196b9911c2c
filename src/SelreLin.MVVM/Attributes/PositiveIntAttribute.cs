/*
 * Accepts a whole number of zero or more, or blank input when allowed (the default).
 */
using System.ComponentModel.DataAnnotations;

namespace SelreLin.MVVM.Attributes
{
    public class PositiveIntAttribute : ValidationAttribute
    {
        private readonly bool _allowNull;

        public PositiveIntAttribute(bool allowNull = true)
        {
            _allowNull = allowNull;
        }

        public override bool IsValid(object? value)
        {
            if (value == null || value as string == "")
                return _allowNull;

            // Decimals such as "1.5" and values beyond the int range fail to parse and are
            // rejected.
            if (!int.TryParse(value.ToString(), out var val))
                return false;

            // Zero is accepted, so only negative numbers fail after a successful parse.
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
