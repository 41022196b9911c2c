/*
 * Validates a non-negative distance in steps of one half, with blank input governed by the
 * constructor flag.
 */
using System.ComponentModel.DataAnnotations;

namespace SelreLin.MVVM.Attributes
{
    public class DistanceAttribute : ValidationAttribute
    {
        private readonly bool _allowNull;

        public DistanceAttribute(bool allowNull)
        {
            _allowNull = allowNull;
        }

        public override bool IsValid(object? value)
        {
            if (value == null || value as string == "")
                return _allowNull;

            // The value's ToString is parsed as a decimal, so the current culture's decimal
            // separator applies.
            if (!decimal.TryParse(value.ToString(), out var val))
                return false;

            // Doubling must leave no fraction: 2.5 gives 5 and passes, while 2.3 gives 4.6, whose
            // remainder of 0.6 fails it.
            if (val < 0 || (val * 2 % 1) != 0)
                return false;

            return true;
        }

        protected override ValidationResult? IsValid(object? value, ValidationContext validationContext)
        {
            if (!IsValid(value))
                return new ValidationResult("Error");

            return ValidationResult.Success;
        }
    }
}
