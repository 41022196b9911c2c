/*
 * Validates an entry as a positive whole number, optionally zero, with blank input accepted or
 * rejected by a constructor flag. The framework's context overload delegates to the boolean check.
 */
using System.ComponentModel.DataAnnotations;

namespace SelreLin.MVVM.Attributes
{
    public class BibNumberAttribute : ValidationAttribute
    {
        private readonly bool _allowNull;
        private readonly bool _allowZero;

        public BibNumberAttribute(bool allowNull = true, bool allowZero = false)
        {
            _allowNull = allowNull;
            _allowZero = allowZero;
        }

        public override bool IsValid(object? value)
        {
            // A null value or an empty string returns the allow-null flag. A whitespace string is
            // not empty, so it reaches the parse and fails.
            if (value == null || value as string == "")
                return _allowNull;

            if (!int.TryParse(value.ToString(), out var val))
                return false;

            // With the defaults, "0" is rejected and "7" is accepted. allowZero admits exactly
            // zero, and negatives always fail.
            return val > 0 || (_allowZero && val == 0);
        }

        protected override ValidationResult? IsValid(object? value, ValidationContext validationContext)
        {
            if (!IsValid(value))
                return new ValidationResult("Error");

            return ValidationResult.Success;
        }
    }
}
