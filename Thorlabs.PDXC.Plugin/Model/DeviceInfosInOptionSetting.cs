/*
 * Shares one static device collection across the process; null until assigned.
 */
using System.Collections.ObjectModel;

namespace Thorlabs.PDXC.Plugin.Model
{
    public class DeviceInfosInOptionSetting
    {
        public static ObservableCollection<PDXCParas> DevicesCollection;
    }
}
