/*
 * Prism pub/sub events for the plugin's connect requests, polling ticks and sync-state refreshes.
 */
using Prism.Events;
using Thorlabs.PDXC.Shared.Common;
using Thorlabs.PDXC.Shared.Interfaces;
using Thorlabs.PDXC.Shared.PollingService;

namespace Thorlabs.PDXC.Plugin.Event
{
    public class ConnectDeviceEvent : PubSubEvent<DeviceDetail> { }

    public class PollingBroadcastEvent : PubSubEvent<PollingExecuteEventArgs> { }

    /// <summary>
    /// Has no members, so the event itself is the whole message.
    /// </summary>
    public class UpdateSyncEnableStateArgs { }

    public class UpdateSyncEnableState : PubSubEvent<UpdateSyncEnableStateArgs> { }
}
