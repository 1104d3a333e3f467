/*
 * Picks one of four settable brushes for a DeviceStatus value so a WPF binding can colour a status
 * display. The brushes are plain properties, usually set where the converter is declared, and they
 * stay null until then.
 */
using System;
using System.Windows.Data;
using Thorlabs.PDXC.Plugin.Enums;
using System.Windows.Media;

namespace Thorlabs.PDXC.Plugin.Convertor
{
    public class StatusToBrushC : IValueConverter
    {
        public SolidColorBrush NormalBrush { get; set; }
        public SolidColorBrush WarningBrush { get; set; }
        public SolidColorBrush ErrorBrush { get; set; }
        public SolidColorBrush DisconnectedBrush { get; set; }
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A value that is not a DeviceStatus, including null, skips the switch and gets
            // NormalBrush.
            if (value is DeviceStatus tStatus)
            {
                switch (tStatus)
                {
                    // INITIAL and any undefined number, such as (DeviceStatus)9, break out of the
                    // switch and also get NormalBrush.
                    case DeviceStatus.INITIAL:
                        break;
                    case DeviceStatus.NORMAL:
                        return NormalBrush;
                    case DeviceStatus.ERROR:
                        return ErrorBrush;
                    case DeviceStatus.WARNING:
                        return WarningBrush;
                    case DeviceStatus.DISCONNECTED:
                        return DisconnectedBrush;
                    default:
                        break;
                }
            }
            return NormalBrush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Converting back always gives null, so a two-way binding receives nothing back.
            return null;
        }
    }
}
