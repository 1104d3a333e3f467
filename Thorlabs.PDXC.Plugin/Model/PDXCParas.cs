using Microsoft.Practices.ServiceLocation;
using Prism.Mvvm;

namespace Thorlabs.PDXC.Plugin.Model
{
    /// <summary>
    /// One slot of the daisy chain (index 0 is the main unit) as the options window lists it:
    /// whether it is selected, and what Init read from the unit at that index.
    /// </summary>
    public class PDXCParas : BindableBase
    {
        private bool _isSelected;
        private bool _initPosition;

        public int DeviceIndex { get; set; }

        public string DeviceName { get; set; }

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        public StageType StageType { get; private set; } = StageType.Unknown;

        /// <summary>
        /// PD2, PD3 and SMC units take forward and backward amplitudes.
        /// </summary>
        public bool IsAmplitudeSettable => StageType == StageType.PD2 || StageType == StageType.PD3 || StageType == StageType.SMC;

        /// <summary>
        /// The closed-loop stages keep an initial position; the others have none.
        /// </summary>
        public bool IsInitPositionSettable => StageType != StageType.Unknown && !IsAmplitudeSettable;

        /// <summary>
        /// A change is written to the unit at once (1 on, 0 off).
        /// </summary>
        public bool InitPosition
        {
            get => _initPosition;
            set
            {
                if (SetProperty(ref _initPosition, value))
                {
                    ServiceLocator.Current.GetInstance<PDXCDataService>().SetInitPosition(value ? 1 : 0, DeviceIndex);
                }
            }
        }

        public int JoyKnobIndex { get; set; }

        /// <summary>
        /// Reads the unit's stage type and initial position.
        /// </summary>
        public void Init()
        {
            var dataService = ServiceLocator.Current.GetInstance<PDXCDataService>();
            StageType = (StageType)dataService.GetSpeedStageType(DeviceIndex);
            _initPosition = IsInitPositionSettable && dataService.GetInitPosition(DeviceIndex) == 1;
            OnPropertyChanged(nameof(InitPosition));
            OnPropertyChanged(nameof(IsAmplitudeSettable));
            OnPropertyChanged(nameof(IsInitPositionSettable));
        }
    }
}
