/*
 * Builds a bindable list of knob choices: a localized "none" entry first, then one localized "Knob
 * N" entry for each N from 1 to SyncDevicesInfo.JoystickKnobCount, so index i stands for knob i.
 */
using System.Collections.ObjectModel;
using Thorlabs.PDXC.Plugin.Model;
using Thorlabs.PDXC.Shell.Localization;

namespace Thorlabs.PDXC.Shell.Model
{
    public class JoystickKnobs : ObservableCollection<string>
    {
        public JoystickKnobs()
        {
            var localization = LocalizationService.GetInstance();
            Add(localization.GetLocalizationString(ShellLocalizationKey.None));
            for (int i = 1; i <= SyncDevicesInfo.JoystickKnobCount; ++i)
            {
                Add(localization.GetLocalizationString(ShellLocalizationKey.Knob) + " " + i);
            }
        }
    }
}
