using Thorlabs.PDXC.Plugin.Enums;
using Thorlabs.PDXC.Plugin.Localization;
using Thorlabs.PDXC.Plugin.Model;
using Xunit;

namespace PDXC.Tests
{
    public class DeviceErrorTests
    {
        [Fact]
        public void ErrorCodesMapToTheirKeysAndUnlistedCodesShowNothing()
        {
            Assert.Equal(PluginLocalziationKey.STAGENEEDHOME, DeviceErrorMessageHelper.GetErrorMessage(DeviceErrorMessage.STAGENEEDHOME));
            Assert.Equal(PluginLocalziationKey.UNKNOW, DeviceErrorMessageHelper.GetErrorMessage((DeviceErrorMessage)17));
            Assert.Equal(PluginLocalziationKey.Empty, DeviceErrorMessageHelper.GetErrorMessage(DeviceErrorMessage.NONE));
            Assert.Equal(PluginLocalziationKey.Empty, DeviceErrorMessageHelper.GetErrorMessage((DeviceErrorMessage)12));
        }
    }
}
