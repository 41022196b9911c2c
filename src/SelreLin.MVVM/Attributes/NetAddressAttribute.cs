/*
 * Validates a host-and-port string through Net.ParseHostPort, discarding its parsed outputs and
 * keeping only the success flag.
 */
using SelreLin.Lib;
using System.ComponentModel.DataAnnotations;

namespace SelreLin.MVVM.Attributes
{
    public class NetAddressAttribute : ValidationAttribute
    {
        private readonly bool _allowNull;

        public NetAddressAttribute(bool allowNull)
        {
            _allowNull = allowNull;
        }

        public override bool IsValid(object? value)
        {
            // Any non-string value makes the cast null, so it is treated like an empty string and
            // returns the allow-null flag.
            if (string.IsNullOrEmpty(value as string))
                return _allowNull;

            return Net.ParseHostPort(value as string ?? "", 0, out _, out _);
        }

        protected override ValidationResult? IsValid(object? value, ValidationContext validationContext)
        {
            if (!IsValid(value))
                return new ValidationResult("Error");

            return ValidationResult.Success;
        }
    }
}
