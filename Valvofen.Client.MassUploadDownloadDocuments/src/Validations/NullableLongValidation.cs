/*
 * Validates input for an optional whole number: null, blank text or a value already boxed as long
 * pass, and other values must parse with long.Parse. Valid and invalid results alike are reported
 * through ValidationResultCallback, tagged with a Guid created once per rule instance.
 */
using System;
using System.Globalization;
using System.Windows.Controls;

namespace Valvofen.Client.MassUploadDownloadDocuments.Validations
{
    public class NullableLongValidation : ValidationRule
    {
        public delegate void ValidationResultCallbackEventHandler(bool isValid, Guid id);

        public event ValidationResultCallbackEventHandler ValidationResultCallback;

        private readonly Guid _guid = Guid.NewGuid();

        protected virtual void OnValidationResultCallback(bool isValid) =>
            ValidationResultCallback?.Invoke(isValid, _guid);

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (value == null || value is long || string.IsNullOrWhiteSpace($"{value}"))
                return NewValidationResult(true, null);

            try
            {
                // Only whole numbers in the Int64 range pass: "12.5" throws a format error and
                // "9223372036854775808" throws an overflow error, and either message is returned
                // as the error content.
                long.Parse(value.ToString());
            }
            catch (Exception ex)
            {
                return NewValidationResult(false, ex.Message);
            }

            return NewValidationResult(true, null);
        }

        private ValidationResult NewValidationResult(bool isValid, object errorContent)
        {
            OnValidationResultCallback(isValid);

            return new ValidationResult(isValid, errorContent);
        }
    }
}
