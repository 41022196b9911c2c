using System;
using System.ComponentModel.DataAnnotations;

namespace SelreLin.MVVM.Attributes
{
    /// <summary>
    /// Validates a string of numbers separated by spaces or commas, checking each piece with a
    /// BibNumberAttribute that has default settings, so zero is rejected.
    /// </summary>
    public class BibNumberListAttribute : ValidationAttribute
    {
        public override bool IsValid(object? value)
        {
            try
            {
                if (value is null or "")
                    return true;

                BibNumberAttribute attr = new BibNumberAttribute(true);

                // Splitting "1, 2" yields "1", "" and "2". The empty piece passes because the
                // inner attribute allows null. A non-string value makes the forced cast null, and
                // the resulting exception is caught and returns false.
                foreach (var sub in (value as string)!.Split(' ', ','))
                {
                    if (!attr.IsValid(sub))
                        return false;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        protected override ValidationResult? IsValid(object? value, ValidationContext validationContext)
        {
            if (!IsValid(value))
                return new ValidationResult("Error");

            return ValidationResult.Success;
        }
    }
}
