using Thorlabs.PDXC.Plugin.Model;
using Thorlabs.PDXC.Plugin.Plugin;
using Xunit;

namespace PDXC.Tests
{
    /// <summary>
    /// PDXCSDK, the named actions the shell and scripts call, over an opened PD2 unit.
    /// </summary>
    public class SdkTests
    {
        [Fact]
        public void NamedActionsReachTheDeviceAndUnknownNamesOrBadParametersDoNothing()
        {
            var service = new PDXCDataService();
            Assert.True(service.TryOpenDevice(service.GetPorts()[2]) >= 0);
            try
            {
                var sdk = new PDXCSDK(service);
                Assert.Contains("Set_ForwardAmplitude", sdk.GetActions().Split(','));

                sdk.InvokeQueryAction("GetSpeedStageType", out double stageType);
                Assert.Equal((double)StageType.PD2, stageType);
                sdk.InvokeQueryAction("Get_DaisyChainStatus", out string chain);
                Assert.Equal(service.GetDaisyChainStatus(0).ToString(), chain);

                sdk.InvokeNonQueryAction("Set_ForwardAmplitude", 250.0);
                sdk.InvokeQueryAction("Get_ForwardAmplitude", out double forward);
                Assert.Equal(250, forward);

                sdk.InvokeNonQueryAction("Set_ForwardAmplitude", "not a number");
                sdk.InvokeNonQueryAction("Set_OpenLoopMoveForward", "500");
                sdk.InvokeQueryAction("No_Such", out double unknown);
                sdk.InvokeQueryAction("No_Such", out string unknownText);
                Assert.Equal(0, unknown);
                Assert.Equal(string.Empty, unknownText);
                sdk.InvokeQueryAction("Get_ForwardAmplitude", out forward);
                Assert.Equal(250, forward);
            }
            finally
            {
                service.TryCloseDevice();
            }
        }
    }
}
