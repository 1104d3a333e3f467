/*
 * Lists the joystick knob choices, with a localized "None" at index 0 followed by one localized
 * "Knob n" for n from 1 to SyncDevicesInfo.JoystickKnobCount. Each knob's index therefore equals
 * its number: a count of 2 gives None, Knob 1, Knob 2.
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
            LocalizationService localization = LocalizationService.GetInstance();
            this.Add(localization.GetLocalizationString(ShellLocalizationKey.None));

            for (int i = 1; i <= SyncDevicesInfo.JoystickKnobCount; i++)
            {
                this.Add(localization.GetLocalizationString(ShellLocalizationKey.Knob) + " " + i.ToString());
            }
        }
    }
}
