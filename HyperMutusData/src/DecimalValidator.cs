/*
 * Accepts a binding value only when it is a string that decimal.TryParse reads as a number, and
 * any other type, null included, fails with the message shown.
 */
using System.Windows.Controls;

namespace HyperMutus.Data
{
    public class DecimalValidator : ValidationRule
    {
        

        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            decimal result;
            if (value is string && decimal.TryParse((string)value, out result))
            {
                return ValidationResult.ValidResult;


            }
            else
            {
                return new ValidationResult(false, "数値を入力しましょう！");
            }
        }
    }
}
