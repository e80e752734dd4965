/*
 * Validates WPF bound input as required: a value fails with a required-field message when its text
 * is empty, and any other value passes.
 */
using System.Globalization;
using System.Windows.Controls;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class RequiredValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var result = new ValidationResult(true, null);
            object testValue = value;
            // Null is replaced by an empty string so that ToString is never called on null; for
            // example, null and "" both fail, while 0 passes as "0".
            if (value == null)
            {
                testValue = string.Empty;
            }

            if (testValue.ToString().Length <= 0)
            {
                result = new ValidationResult(false, "Field is required");
            }

            return result;
        }
    }
}
