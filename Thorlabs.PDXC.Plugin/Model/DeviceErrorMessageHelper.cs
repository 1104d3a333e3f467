/*
 * Maps each device error code to the plugin localization key of the same name, so a translated
 * message can be looked up for it. NONE maps to Empty, meaning there is no message to show.
 */
using Thorlabs.PDXC.Plugin.Enums;
using Thorlabs.PDXC.Plugin.Localization;

namespace Thorlabs.PDXC.Plugin.Model
{
    public static class DeviceErrorMessageHelper
    {
        public static PluginLocalziationKey GetErrorMessage(DeviceErrorMessage deviceMessageError)
        {
            // Empty is both the starting value and the fallback, so NONE yields Empty. So does any
            // value without a case below, such as an arbitrary integer cast to DeviceErrorMessage.
            PluginLocalziationKey result = PluginLocalziationKey.Empty;
            switch (deviceMessageError)
            {
                case DeviceErrorMessage.NONE:
                    result = PluginLocalziationKey.Empty;
                    break;
                case DeviceErrorMessage.NOTDEFINED:
                    result = PluginLocalziationKey.NOTDEFINED;
                    break;
                case DeviceErrorMessage.OUTOFRANGE:
                    result = PluginLocalziationKey.OUTOFRANGE;
                    break;
                case DeviceErrorMessage.FAILEXC:
                    result = PluginLocalziationKey.FAILEXC;
                    break;
                case DeviceErrorMessage.NOWAVEFORM:
                    result = PluginLocalziationKey.NOWAVEFORM;
                    break;
                case DeviceErrorMessage.STAGENEEDHOME:
                    result = PluginLocalziationKey.STAGENEEDHOME;
                    break;
                case DeviceErrorMessage.WORKINWRONGMODE:
                    result = PluginLocalziationKey.WORKINWRONGMODE;
                    break;
                case DeviceErrorMessage.EXCESSIVE:
                    result = PluginLocalziationKey.EXCESSIVE;
                    break;
                case DeviceErrorMessage.TEMPERATURE:
                    result = PluginLocalziationKey.TEMPERATURE;
                    break;
                case DeviceErrorMessage.STAGEMOVEABNORMAL:
                    result = PluginLocalziationKey.STAGEMOVEABNORMAL;
                    break;
                case DeviceErrorMessage.WRONGSTAGEDETECTED:
                    result = PluginLocalziationKey.WRONGSTAGEDETECTED;
                    break;
                case DeviceErrorMessage.UNKNOW:
                    result = PluginLocalziationKey.UNKNOW;
                    break;
                // Any enum member not listed above lands here and keeps Empty. Showing a message
                // for such a member needs both a matching case and a localization key of its own.
                default:
                    break;
            }
            return result;
        }
    }
}
