using System;
using System.Windows.Data;
using Thorlabs.PDXC.Shell.Localization;

namespace Thorlabs.PDXC.Shell.Converter
{
    /// <summary>
    /// Shows a bound ShellLocalizationKey as its text from the shell's localization service.
    /// </summary>
    public class LocalizationKeyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value is ShellLocalizationKey key ? LocalizationService.GetInstance().GetLocalizationString(key) : value;
        }

        /// <summary>
        /// One-way only: converting back always yields null.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
