/*
 * A WPF validation rule that accepts text only if it is blank or parses as a module configuration.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using Valvofen.Client.Base.ModuleConf;

namespace Valvofen.Client.Conf.DORTEZA.Validations
{
    public class ModuleConfigurationValidation : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // Null, empty or whitespace input counts as valid, so an empty settings value is not
            // flagged.
            if (string.IsNullOrWhiteSpace(value?.ToString()))
                return new ValidationResult(true, null);

            try
            {
                ModuleConf.Deserialize(value.ToString());
            }
            catch (Exception exception)
            {
                // The parse exception's message becomes the error text shown to the user.
                return new ValidationResult(false, exception.Message);
            }

            return new ValidationResult(true, null);
        }
    }
}
