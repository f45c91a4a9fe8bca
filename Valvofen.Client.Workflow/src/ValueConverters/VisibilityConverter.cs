/*
 * Maps a boolean binding to WPF Visibility and back: true shows the element, while false or null
 * hides it with Hidden, which keeps its layout space unlike Collapsed.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Valvofen.Client.Workflow.ValueConverters
{
    public class VisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
                return (bool)value ? Visibility.Visible : Visibility.Hidden;
            return Visibility.Hidden;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only Visible converts back to true; Hidden and Collapsed both give false.
            if (value != null)
                return (Visibility)value == Visibility.Visible;
            return false;
        }
    }
}
