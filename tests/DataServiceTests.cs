using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Thorlabs.PDXC.Plugin.Enums;
using Thorlabs.PDXC.Plugin.Model;
using Xunit;

namespace PDXC.Tests
{
    /// <summary>
    /// PDXCDataService over the controller stand-in (stubs/PDXCNative); each test uses its own unit.
    /// </summary>
    public class DataServiceTests : IDisposable
    {
        private readonly PDXCDataService _service = new PDXCDataService();

        public void Dispose()
        {
            _service.TryCloseDevice();
        }

        private string Serial(int unit)
        {
            return _service.GetPorts()[2 * unit];
        }

        [Fact]
        public void ListsTheControllersAsSerialAndInfoPairs()
        {
            string list = "";
            Assert.Equal(4, _service.List(ref list));
            var ports = _service.GetPorts();
            Assert.Equal(8, ports.Count);
            Assert.Equal(list, string.Join(",", ports));
            Assert.All(Enumerable.Range(0, 4), i => Assert.Contains("PDXC", ports[2 * i + 1].ToUpper()));
            Assert.Equal("PDXC", ports[1].Split('&')[2]);
        }

        [Fact]
        public void OpeningAnUnknownSerialFails()
        {
            Assert.True(_service.TryOpenDevice("00000000") < 0);
            Assert.False(_service.IsConnected);
            Assert.Equal(string.Empty, _service.GetSN(0));
        }

        [Fact]
        public void MovesToTheTargetOnlyAfterHoming()
        {
            var serial = Serial(0);
            Assert.True(_service.TryOpenDevice(serial) >= 0);
            Assert.True(_service.IsConnected);
            Assert.Equal(serial, _service.GetSN(0));
            Assert.Equal("StandAlone", _service.Get_DaisyChainStatus());

            Assert.Equal((int)DeviceErrorMessage.STAGENEEDHOME, _service.SetTargetPosition(1.5, 0));
            Assert.Equal(DeviceErrorMessage.STAGENEEDHOME, _service.GetErrorMessage(0));
            Assert.False(_service.GetCalibrationIsCompleted(0));

            Assert.Equal(0, _service.SetPositionCalibration(1, 0));
            Assert.True(WaitFor(() => _service.GetCalibrationIsCompleted(0)));
            Assert.Equal(0, _service.SetTargetPosition(1.5, 0));
            Assert.True(WaitFor(() => _service.GetCurrentPosition(out double p, 0) >= 0 && Math.Abs(p - 1.5) < 1e-9));
            Assert.Equal(DeviceErrorMessage.NONE, _service.GetErrorMessage(0));
        }

        [Fact]
        public void PidAndOpenLoopValuesReadBackAsWritten()
        {
            Assert.True(_service.TryOpenDevice(Serial(1)) >= 0);
            Assert.Equal(0, _service.SetKpOfPidParameters(2.5, 0));
            Assert.Equal(0, _service.SetKiOfPidParameters(0.25, 0));
            Assert.Equal(0, _service.Set_KdOfPidParameters(0.125));
            Assert.Equal(0, _service.Set_OpenLoopFrequency3(321));
            Assert.Equal(0, _service.Set_OpenLoop(PDXCDataService.LoopMode.OpenLoop));

            Assert.True(_service.GetDeviceInfo(out CurrentDevicePara info, 0) >= 0);
            Assert.Equal(new[] { 2.5, 0.25, 0.125 }, new[] { info.KP, info.KI, info.KD });
            Assert.Equal(1, info.LP);
            Assert.Equal(321, info.Velocity);
            Assert.Equal(2.5, _service.Get_KpOfPidParameters());
            Assert.True(_service.Get_OpenLoopFrequency3(out int frequency, 0) >= 0);
            Assert.Equal(321, frequency);
        }

        [Fact]
        public void DaisyChainModeSavedAsItsBitIndexLoadsBackToTheSameMode()
        {
            Assert.True(_service.TryOpenDevice(Serial(2)) >= 0);
            Assert.Equal(0, _service.SetDaisyChain(2));
            var saved = (int)Math.Log((int)_service.GetDaisyChainStatus(0), 2);
            Assert.Equal(0, _service.SetDaisyChain(saved));
            Assert.Equal(DaisyChainModeEnum.Secondary1, _service.GetDaisyChainStatus(0));
            Assert.Equal(0, _service.SetDaisyChain(0));
        }

        [Fact]
        public void HomeAllFinishesAtOnceAndAChainedJogMovesEachStageByItsScaledStep()
        {
            Assert.True(_service.TryOpenDevice(Serial(2)) >= 0);
            Assert.Equal(0, _service.SetDaisyChain(2));
            Assert.True(_service.TryOpenDevice(Serial(3)) >= 0);
            Assert.Equal(0, _service.SetDaisyChain(1));
            try
            {
                Assert.Equal(0, _service.SetAllHome("0,1"));
                Assert.True(_service.GetCalibrationIsCompleted(0) && _service.GetCalibrationIsCompleted(1));

                // JogStep 0.01 and 0.02 times the PDX1 JogStepMultiple 100000, as GetDaisychainCommand sends them.
                Assert.Equal(0, _service.Set("M0:SPR=1000_S1:SPR=-2000\r"));
                Assert.True(WaitFor(() => Position(0) == 0.01 && Position(1) == -0.02));
            }
            finally
            {
                _service.SetDaisyChain(0);
                _service.TryOpenDevice(Serial(2));
                _service.SetDaisyChain(0);
            }
        }

        [Fact]
        public void AnOpenLoopStepMovesTheStageByTheStep()
        {
            Assert.True(_service.TryOpenDevice(Serial(3)) >= 0);
            Assert.Equal(0, _service.Set_OpenLoop(PDXCDataService.LoopMode.OpenLoop));
            try
            {
                var before = Position(0);
                Assert.Equal(0, _service.SetStepPulseAndResponse(0.5, 0));
                Assert.Equal(before + 0.5, Position(0), 9);
            }
            finally
            {
                _service.Set_OpenLoop(PDXCDataService.LoopMode.CloseLoop);
            }
        }

        private double Position(int markNo)
        {
            _service.GetCurrentPosition(out double position, markNo);
            return Math.Round(position, 9);
        }

        private static bool WaitFor(Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            while (!done())
            {
                if (watch.Elapsed > TimeSpan.FromSeconds(10))
                    return false;
                Thread.Sleep(20);
            }
            return true;
        }
    }
}
