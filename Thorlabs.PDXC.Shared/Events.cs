/*
 * Prism pub/sub events that panels and the shell share for connecting, selecting, homing, storing,
 * profiles and status. Nine carry an IBaseModel, such as BaseDeviceModel or DeviceDetail, three a
 * bool and five a string. Two sit in the Enums and Event namespaces, so subscribers must import
 * those.
 */
using Prism.Events;
using Thorlabs.PDXC.Shared.Interfaces;

namespace Thorlabs.PDXC.Shared.Events
{
    /// <summary>
    /// The result of a daisy-chain connect for one serial number.
    /// </summary>
    public class DaisyChainConnectEventArgs
    {
        public string SerialNumber { get; set; }

        public bool IsDaisyConnectSucceed { get; set; }
    }

    public class DaisyChainConnectEvent : PubSubEvent<DaisyChainConnectEventArgs> { }

    public class DeviceSelectedEvent : PubSubEvent<IBaseModel> { }

    public class OptionWindowCancelEvent : PubSubEvent<IBaseModel> { }

    public class PDXCConnectSuccessEvent : PubSubEvent<IBaseModel> { }

    public class PDXCDisConnectedEvent : PubSubEvent<IBaseModel> { }


    public class AllDeviceHomeEvent : PubSubEvent<IBaseModel> { }

    public class AllDeviceHomeDoneEvent : PubSubEvent<IBaseModel> { }

    public class AllDeviceStoreEvent : PubSubEvent<IBaseModel> { }

    /// <summary>
    /// Carries a bool, unlike AllDeviceStoreEvent's IBaseModel payload.
    /// </summary>
    public class AllDeviceStoreDoneEvent : PubSubEvent<bool> { }

    public class LoadProfileEvent : PubSubEvent<bool> { }

    public class LoadProfileFinishedEvent : PubSubEvent<bool> { }

    public class SaveProfileEvent : PubSubEvent<string> { }

    public class UpdateHomeAllAccordingEachDisableEvent : PubSubEvent<string> { }

    public class UpdateSingleMultiTagEvent : PubSubEvent<string> { }

    public class UpdateJoystickStatusEvent : PubSubEvent<string> { }

    public class UpdateStatusEvent : PubSubEvent<string> { }
}

namespace Thorlabs.PDXC.Shared.Enums
{
    public class SingleDeviceDisConnectedEvent : PubSubEvent<IBaseModel> { }
}

namespace Thorlabs.PDXC.Shared.Event
{
    public class MainOfflineEvent : PubSubEvent<IBaseModel> { }
}
