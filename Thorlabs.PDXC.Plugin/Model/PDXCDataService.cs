/*
 * The plugin's access to the controller. It holds the handle of one opened controller and forwards
 * each call to PDXCCommandProvider with it. markNo is the device index in the daisy chain: 0 is the
 * opened main device, n the secondary at index n. Native codes pass through: 0 or more is success,
 * a negative value a failed call, a positive value from a setter the device's error code. The
 * index-less Get_* and Set_* members are the actions PDXCSDK exposes (GetActions lists them); they
 * address device 0.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using Thorlabs.PDXC.Plugin.Enums;

namespace Thorlabs.PDXC.Plugin.Model
{
    public class PDXCDataService
    {
        /// <summary>
        /// The value Set_Loop takes: 1 is open loop, as CurrentDevicePara.LP reads it.
        /// </summary>
        public enum LoopMode
        {
            CloseLoop = 0,
            OpenLoop = 1,
        }

        private delegate int Getter<T>(int hdl, ref T value, int secondary);
        private delegate void Setter<T>(int hdl, T value, ref int err, int secondary);

        /// <summary>
        /// Size of every reply buffer; the native side writes at most 256 bytes.
        /// </summary>
        private const int ReplySize = 512;

        private int _handle = -1;

        public string SN { get; set; }

        public bool IsConnected => _handle >= 0;

        /// <summary>
        /// The names of type's public Get_* and Set_* members, comma-separated.
        /// </summary>
        public static string GetActions(Type type)
        {
            return string.Join(",", type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                .Select(m => m.Name).Where(n => n.StartsWith("Get_") || n.StartsWith("Set_")).Distinct());
        }

        /// <summary>
        /// Writes the attached controllers as "serial,info,serial,info..." and returns their count.
        /// </summary>
        public int List(ref string devices)
        {
            var b = new byte[4096];
            int result = PDXCCommandProvider.PDXCList(b, b.Length);
            devices = Text(b);
            return result;
        }

        /// <summary>
        /// The List reply as a flat list: a serial at each even index, its info after it.
        /// </summary>
        public List<string> GetPorts()
        {
            string devices = string.Empty;
            List(ref devices);
            return devices.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        /// <summary>
        /// Closes the controller held so far and opens the one with this serial; a negative result
        /// means the open failed and nothing is held.
        /// </summary>
        public int TryOpenDevice(string sn)
        {
            TryCloseDevice();
            int hdl = PDXCCommandProvider.PDXCOpen(sn, 115200, 3);
            if (hdl >= 0)
            {
                _handle = hdl;
                SN = sn;
            }
            return hdl;
        }

        public int TryCloseDevice()
        {
            if (_handle < 0)
                return 0;
            int result = PDXCCommandProvider.PDXCClose(_handle);
            _handle = -1;
            return result;
        }

        /// <summary>
        /// Sends raw chained commands such as "M0:POS=1.5_S1:POS=2\r".
        /// </summary>
        public int Set(string command)
        {
            return PDXCCommandProvider.PDXCSet(_handle, command, command.Length);
        }

        #region Get

        public int GetSpeedStageType(int markNo)
        {
            return Read(PDXCCommandProvider.GetSpeedStageType, out int type, markNo) < 0 ? -1 : type;
        }

        public string GetSN(int markNo) => GetText(PDXCCommandProvider.GetSN, markNo);

        public string GetSN2(int markNo) => GetText(PDXCCommandProvider.GetSN2, markNo);

        /// <summary>
        /// "firmware,hardware".
        /// </summary>
        public string GetFV(int markNo) => GetText(PDXCCommandProvider.GetFV, markNo);

        public int GetDisabled(int markNo) => Read<int>(PDXCCommandProvider.GetDisabled, markNo);

        public bool GetCalibrationIsCompleted(int markNo) => GetText(PDXCCommandProvider.GetCalibrationIsCompleted, markNo) == "1";

        /// <summary>
        /// The chain role as a single flag. Throws when the controller does not answer.
        /// </summary>
        public DaisyChainModeEnum GetDaisyChainStatus(int markNo = 0)
        {
            if (GetText(PDXCCommandProvider.GetDaisyChainStatus, out string status, markNo) < 0)
                throw new InvalidOperationException("Daisy chain status not read");
            return (DaisyChainModeEnum)int.Parse(status, CultureInfo.InvariantCulture);
        }

        public int GetCurrentPosition(out double position, int markNo) => Read(PDXCCommandProvider.GetCurrentPosition, out position, markNo);

        /// <summary>
        /// The status reply, comma-separated: error, channel 1 frequency and jog size, channel 2
        /// frequency and jog size, position, speed, loop (1 open), calibrated, kp, ki, kd, abnormal
        /// move detect, channel 3 frequency and jog size.
        /// </summary>
        public int GetCurrentStatus(out string status, int markNo)
        {
            var b = new StringBuilder(ReplySize);
            int result = PDXCCommandProvider.GetCurrentStatus(_handle, b, markNo);
            status = result < 0 ? string.Empty : b.ToString();
            return result;
        }

        /// <summary>
        /// The status reply read into a CurrentDevicePara; -1 when the reply is short.
        /// </summary>
        public int GetDeviceInfo(out CurrentDevicePara info, int markNo)
        {
            info = new CurrentDevicePara { DeviceIndex = markNo };
            int result = GetCurrentStatus(out string status, markNo);
            var f = status.Split(',');
            if (result < 0 || f.Length < 15)
                return result < 0 ? result : -1;
            Func<int, int> i = k => int.Parse(f[k], CultureInfo.InvariantCulture);
            Func<int, double> d = k => double.Parse(f[k], CultureInfo.InvariantCulture);
            info.Error = i(0);
            info.Ch1Velocity = i(1);
            info.Ch1StepSize = i(2);
            info.Ch2Velocity = i(3);
            info.Ch2StepSize = i(4);
            info.Speed = i(6);
            info.LP = i(7);
            info.IsHome = i(8) == 1;
            info.KP = d(9);
            info.KI = d(10);
            info.KD = d(11);
            info.AMD = i(12);
            info.Velocity = i(13);
            info.StepSize = i(14);
            return result;
        }

        public double GetTargetTriggerPosition(int markNo) => Read<double>(PDXCCommandProvider.GetTargetTriggerPosition, markNo);

        public DeviceErrorMessage GetErrorMessage(int markNo) => (DeviceErrorMessage)Read<int>(PDXCCommandProvider.GetErrorMessage, markNo);

        /// <summary>
        /// "LM:1[min,max]".
        /// </summary>
        public string GetPositionLimit(int markNo) => GetText(PDXCCommandProvider.GetPositionLimit, markNo);

        public double GetAnalogInputGain(int markNo) => Read<double>(PDXCCommandProvider.GetAnalogInputGain, markNo);

        public double GetAnalogInputOffSet(int markNo) => Read<double>(PDXCCommandProvider.GetAnalogInputOffSet, markNo);

        public double GetAnalogOutGain(int markNo) => Read<double>(PDXCCommandProvider.GetAnalogOutGain, markNo);

        public double GetAnalogOutOffSet(int markNo) => Read<double>(PDXCCommandProvider.GetAnalogOutOffSet, markNo);

        public int GetInitPosition(int markNo) => Read<int>(PDXCCommandProvider.GetInitPosition, markNo);

        /// <summary>
        /// "analog,fixed step,fixed position 1,fixed position 2", e.g. "AR,FR[0.5],PR[1],PF[2]".
        /// </summary>
        public int GetAllParametersInExternalTrigger(out string parameters, int markNo) => GetText(PDXCCommandProvider.GetAllParametersInExternalTrigger, out parameters, markNo);

        /// <summary>
        /// The mode named first in the reply: "PR[1],PF[2]" gives PR. ML when nothing is read.
        /// </summary>
        public int GetCurrentStatusInExternalTrigger(out TriggerMode mode, int markNo)
        {
            int result = GetText(PDXCCommandProvider.GetCurrentStatusInExternalTrigger, out string status, markNo);
            mode = TriggerMode.ML;
            if (result >= 0 && !Enum.TryParse(status.Split('[', ',')[0], out mode))
            {
                mode = TriggerMode.ML;
                result = -1;
            }
            return result;
        }

        /// <summary>
        /// The number of joystick knobs assigned.
        /// </summary>
        public int GetJoystickStatus(int markNo = 0) => Read<int>(PDXCCommandProvider.GetJoystickStatus, markNo);

        /// <summary>
        /// "[position,knob position,knob ...]", chain positions counted from 1.
        /// </summary>
        public string GetJoystickConfig(int markNo = 0) => GetText(PDXCCommandProvider.GetJoystickConfig, markNo);

        public int Get_OpenLoopFrequency3(out int value, int markNo) => Read(PDXCCommandProvider.Get_OpenLoopFrequency3, out value, markNo);

        public int Get_OpenLoopJogSize3(out int value, int markNo) => Read(PDXCCommandProvider.Get_OpenLoopJogSize3, out value, markNo);

        #endregion

        #region Set

        public int SetTargetPosition(double value, int markNo) => Apply(PDXCCommandProvider.SetTargetPosition, value, markNo);

        /// <summary>
        /// Moves by value from the current target (a jog).
        /// </summary>
        public int SetStepPulseAndResponse(double value, int markNo)
        {
            int err = -1;
            PDXCCommandProvider.SetStepPulseAndResponse(_handle, ref err, value, markNo);
            return err;
        }

        /// <summary>
        /// value 1 homes the stage.
        /// </summary>
        public int SetPositionCalibration(int value, int markNo)
        {
            int err = -1;
            PDXCCommandProvider.SetPositionCalibration(_handle, ref err, value, markNo);
            return err;
        }

        public int SetTargetSpeed(int value, int markNo) => Apply(PDXCCommandProvider.SetTargetSpeed, value, markNo);

        /// <summary>
        /// value is a LoopMode: 1 open loop, 0 closed loop.
        /// </summary>
        public int SetOpenLoop(int value, int markNo) => Apply(PDXCCommandProvider.SetOpenLoop, value, markNo);

        public int SetPositionLimit(double min, double max, int markNo)
        {
            int err = -1;
            PDXCCommandProvider.SetPositionLimit(_handle, min, max, ref err, markNo);
            return err;
        }

        public int SetAnalogInputGain(double value, int markNo) => Apply(PDXCCommandProvider.SetAnalogInputGain, value, markNo);

        public int SetAnalogInputOffSet(double value, int markNo) => Apply(PDXCCommandProvider.SetAnalogInputOffSet, value, markNo);

        public int SetAnalogOutGain(double value, int markNo) => Apply(PDXCCommandProvider.SetAnalogOutGain, value, markNo);

        public int SetAnalogOutOffSet(double value, int markNo) => Apply(PDXCCommandProvider.SetAnalogOutOffSet, value, markNo);

        public int SetKpOfPidParameters(double value, int markNo) => Apply(PDXCCommandProvider.SetKpOfPidParameters, value, markNo);

        public int SetKiOfPidParameters(double value, int markNo) => Apply(PDXCCommandProvider.SetKiOfPidParameters, value, markNo);

        public int SetKdOfPidParameters(double value, int markNo) => Apply(PDXCCommandProvider.SetKdOfPidParameters, value, markNo);

        public int SetAbnormalMoveDetect(int value, int markNo) => Apply(PDXCCommandProvider.SetAbnormalMoveDetect, value, markNo);

        public int SetInitPosition(int value, int markNo) => Apply(PDXCCommandProvider.SetInitPosition, value, markNo);

        /// <summary>
        /// "ML", or a trigger mode with its settings such as "AR", "FR[0.5]" or "PR[1],PF[2]".
        /// </summary>
        public int SetCurrentStatusInExternalTrigger(string value, int markNo) => Apply(PDXCCommandProvider.SetCurrentStatusInExternalTrigger, value, markNo);

        /// <summary>
        /// 1 disables the device, 0 enables it.
        /// </summary>
        public int SetDisabled(int value, int markNo) => Apply(PDXCCommandProvider.SetDisabled, value, markNo);

        /// <summary>
        /// 1 stores the device's settings.
        /// </summary>
        public int SetAllCustomerData(int value, int markNo) => Apply(PDXCCommandProvider.SetAllCustomerData, value, markNo);

        public int SetOpenLoopJogSize(int value, int markNo) => Apply(PDXCCommandProvider.SetOpenLoopJogSize, value, markNo);

        public int SetOpenLoopJogSize2(int value, int markNo) => Apply(PDXCCommandProvider.SetOpenLoopJogSize2, value, markNo);

        public int SetOpenLoopJogSize3(int value, int markNo) => Apply(PDXCCommandProvider.SetOpenLoopJogSize3, value, markNo);

        public int SetOpenLoopFrequency(int value, int markNo) => Apply(PDXCCommandProvider.SetOpenLoopFrequency, value, markNo);

        public int SetOpenLoopFrequency2(int value, int markNo) => Apply(PDXCCommandProvider.SetOpenLoopFrequency2, value, markNo);

        public int SetOpenLoopFrequency3(int value, int markNo) => Apply(PDXCCommandProvider.SetOpenLoopFrequency3, value, markNo);

        public int SetForwardAmplitude(int value, int markNo) => Apply(PDXCCommandProvider.SetForwardAmplitude, value, markNo);

        public int SetBackwardAmplitude(int value, int markNo) => Apply(PDXCCommandProvider.SetBackwardAmplitude, value, markNo);

        /// <summary>
        /// Open-loop steps on channel (0 is channel 1).
        /// </summary>
        public int SetOpenLoopMoveForward(int step, int channel, int markNo)
        {
            int err = -1;
            PDXCCommandProvider.SetOpenLoopMoveForward(_handle, step, channel, ref err, markNo);
            return err;
        }

        public int SetOpenLoopMoveBack(int step, int channel, int markNo)
        {
            int err = -1;
            PDXCCommandProvider.SetOpenLoopMoveBack(_handle, step, channel, ref err, markNo);
            return err;
        }

        /// <summary>
        /// Sets the opened controller's chain role: 0 stand-alone, 1 main, n + 1 secondary n. Its
        /// status then reads as the flag 1 &lt;&lt; value.
        /// </summary>
        public int SetDaisyChain(int value)
        {
            int err = -1;
            PDXCCommandProvider.SetDaisyChain(_handle, value, ref err);
            return err;
        }

        /// <summary>
        /// Homes the devices at the comma-separated indexes, e.g. "0,1,3".
        /// </summary>
        public int SetAllHome(string indexs) => PDXCCommandProvider.SetAllHome(_handle, indexs);

        /// <summary>
        /// value 1 stores the listed devices' settings, 0 restores their defaults.
        /// </summary>
        public int SetAllStore(string indexs, int value) => PDXCCommandProvider.SetAllStore(_handle, indexs, value);

        #endregion

        #region Actions (device 0)

        public double Get_CurrentPosition() => Read<double>(PDXCCommandProvider.GetCurrentPosition, 0);

        public int Get_OpenLoopFrequency3() => Read<int>(PDXCCommandProvider.Get_OpenLoopFrequency3, 0);

        public int Get_OpenLoopJogSize3() => Read<int>(PDXCCommandProvider.Get_OpenLoopJogSize3, 0);

        public int Get_ForwardAmplitude(int markNo = 0) => Read<int>(PDXCCommandProvider.Get_ForwardAmplitude, markNo);

        public int Get_BackwardAmplitude(int markNo = 0) => Read<int>(PDXCCommandProvider.Get_BackwardAmplitude, markNo);

        public double Get_KpOfPidParameters() => Read<double>(PDXCCommandProvider.GetKpOfPidParameters, 0);

        public double Get_KiOfPidparameters() => Read<double>(PDXCCommandProvider.GetKiOfPidparameters, 0);

        public double Get_KdOfPidparameters() => Read<double>(PDXCCommandProvider.GetKdOfPidparameters, 0);

        /// <summary>
        /// The role's name, e.g. "Main".
        /// </summary>
        public string Get_DaisyChainStatus() => GetDaisyChainStatus(0).ToString();

        public string Get_CalibrationIsCompleted() => GetCalibrationIsCompleted(0).ToString();

        public string Get_CurrentStatus()
        {
            GetCurrentStatus(out string status, 0);
            return status;
        }

        public int Set_TargetPosition(double value) => SetTargetPosition(value, 0);

        public int Set_PositionCalibration() => SetPositionCalibration(1, 0);

        public int Set_KpOfPidParameters(double value) => SetKpOfPidParameters(value, 0);

        public int Set_KiOfPidParameters(double value) => SetKiOfPidParameters(value, 0);

        public int Set_KdOfPidParameters(double value) => SetKdOfPidParameters(value, 0);

        public int Set_TargetSpeed(int value) => SetTargetSpeed(value, 0);

        public int Set_OpenLoopFrequency(int value) => SetOpenLoopFrequency(value, 0);

        public int Set_OpenLoopFrequency2(int value) => SetOpenLoopFrequency2(value, 0);

        public int Set_OpenLoopFrequency3(int value) => SetOpenLoopFrequency3(value, 0);

        public int Set_OpenLoopJogSize(int value) => SetOpenLoopJogSize(value, 0);

        public int Set_OpenLoopJogSize2(int value) => SetOpenLoopJogSize2(value, 0);

        public int Set_OpenLoopJogSize3(int value) => SetOpenLoopJogSize3(value, 0);

        public int Set_ForwardAmplitude(int value) => SetForwardAmplitude(value, 0);

        public int Set_BackwardAmplitude(int value) => SetBackwardAmplitude(value, 0);

        public int Set_OpenLoop(LoopMode mode) => SetOpenLoop((int)mode, 0);

        public int Set_OpenLoopMoveForward(int step, int channel) => SetOpenLoopMoveForward(step, channel, 0);

        public int Set_OpenLoopMoveBack(int step, int channel) => SetOpenLoopMoveBack(step, channel, 0);

        #endregion

        private int Read<T>(Getter<T> get, out T value, int markNo)
        {
            value = default(T);
            return get(_handle, ref value, markNo);
        }

        private T Read<T>(Getter<T> get, int markNo)
        {
            Read(get, out T value, markNo);
            return value;
        }

        private int Apply<T>(Setter<T> set, T value, int markNo)
        {
            int err = -1;
            set(_handle, value, ref err, markNo);
            return err;
        }

        private int GetText(Func<int, byte[], int, int> get, out string text, int markNo)
        {
            var b = new byte[ReplySize];
            int result = get(_handle, b, markNo);
            text = result < 0 ? string.Empty : Text(b);
            return result;
        }

        private string GetText(Func<int, byte[], int, int> get, int markNo)
        {
            GetText(get, out string text, markNo);
            return text;
        }

        /// <summary>
        /// The ANSI text up to the first NUL.
        /// </summary>
        private static string Text(byte[] b)
        {
            int n = Array.IndexOf(b, (byte)0);
            return Encoding.ASCII.GetString(b, 0, n < 0 ? b.Length : n);
        }
    }
}
