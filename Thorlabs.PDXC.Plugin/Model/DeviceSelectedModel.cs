/*
 * Carries the connected devices as a model; the list is null until set.
 */
using System.Collections.Generic;
using Thorlabs.PDXC.Shared.Enums;
using Thorlabs.PDXC.Shared.Interfaces;

namespace Thorlabs.PDXC.Plugin.Model
{
    public class DeviceSelectedModel : IBaseModel
    {
        public List<PDXCParas> ConnectedDevices { get; set; }
    }
}
