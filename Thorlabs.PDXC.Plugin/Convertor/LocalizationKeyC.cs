using System;
using System.Windows.Data;
using Thorlabs.PDXC.Plugin.Localization;

namespace Thorlabs.PDXC.Plugin.Convertor
{
    /// <summary>
    /// Shows a bound PluginLocalziationKey as its text from the plugin's localization service.
    /// </summary>
    public class LocalizationKeyC : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value is PluginLocalziationKey key ? PluginLocalizationService.GetInstance().GetLocalizationString(key) : value;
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
