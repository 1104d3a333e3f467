using System;
using Prism.Mvvm;

namespace Thorlabs.PDXC.Plugin.Model
{
    /// <summary>
    /// A controller found on a port, as the options window lists it with its daisy-chain mode.
    /// SelectedModeItem is the mode's bit index (StandAlone 0, Main 1, Secondary1 2, ...), and
    /// SelectedMode its DaisyChainModeEnum name.
    /// </summary>
    public class PDXCInfos : BindableBase
    {
        private int _selectedModeItem;

        public string SN { get; set; }

        public string Description { get; set; }

        public string Port { get; set; }

        /// <summary>
        /// Asked with the new mode name and the serial number before a change is kept; false
        /// keeps the old mode.
        /// </summary>
        public event Func<string, string, bool> DaisyChainChangeEvent;

        public int SelectedModeItem
        {
            get => _selectedModeItem;
            set
            {
                if (_selectedModeItem == value)
                {
                    return;
                }
                var handler = DaisyChainChangeEvent;
                if (handler == null || handler(ModeName(value), SN))
                {
                    _selectedModeItem = value;
                }
                OnPropertyChanged(nameof(SelectedModeItem));
                OnPropertyChanged(nameof(SelectedMode));
            }
        }

        public string SelectedMode
        {
            get => ModeName(SelectedModeItem);
            set => SelectedModeItem = (int)Math.Log((int)(DaisyChainModeEnum)Enum.Parse(typeof(DaisyChainModeEnum), value), 2);
        }

        private static string ModeName(int modeItem) => ((DaisyChainModeEnum)(1 << modeItem)).ToString();
    }
}
