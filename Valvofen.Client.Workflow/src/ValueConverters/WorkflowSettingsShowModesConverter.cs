/*
 * One-way WPF converter that turns a WorkflowTriggerShowModes value into a boolean: true for any
 * mode other than Show, and false for Show or for a value of another type.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Valvofen.Client.Workflow.Enums;

namespace Valvofen.Client.Workflow.ValueConverters
{
    public class WorkflowSettingsShowModesConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is WorkflowTriggerShowModes showMode) 
                return showMode != WorkflowTriggerShowModes.Show;
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Converting back always throws, so bindings using this converter must be one-way.
            throw new NotSupportedException();
        }
    }
}
