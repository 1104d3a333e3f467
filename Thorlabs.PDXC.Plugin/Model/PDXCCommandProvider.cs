/*
 * Exposes a native PDXC command library to managed code through static P/Invoke declarations and
 * thin static wrappers around them. Each extern binds to an export of the same name in the DLL
 * using the cdecl convention. The wrappers only reorder arguments, add default values, and pass
 * native results back unchanged. Raw I/O goes through PDXCOpen, PDXCRead, PDXCWrite, PDXCSet,
 * PDXCGet and PDXCClose. Typed getters fill caller-owned byte arrays, StringBuilders, ref
 * variables or unmanaged pointers, and typed setters hand the native status back through a ref err
 * argument. The class keeps no state; every call carries the int hdl the caller supplies.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

// ReSharper disable IdentifierTypo
// ReSharper disable InconsistentNaming
#pragma warning disable 1591

namespace Thorlabs.PDXC.Plugin.Model
{
    /// <summary>
    /// Every member is static, and the only field is the library name constant, so there is nothing
    /// to construct. Calls from different threads share nothing on the managed side except the
    /// loaded DLL, and no call here is synchronized.
    /// </summary>
    public class PDXCCommandProvider
    {
        /// <summary>
        /// The runtime looks this file up with its normal native library search when an extern in
        /// this class is first called, not when the class loads. If the file is not found, that
        /// first call throws DllNotFoundException. If a name has no matching export, its own first
        /// call throws EntryPointNotFoundException.
        /// </summary>
        private const string LibraryPath = "PDXC_COMMAND_LIB_win32.dll";

        /// <summary>
        /// No EntryPoint is set on any import, so each C# method name is the exact exported symbol
        /// it binds to, and renaming an extern breaks that binding. Cdecl must match how the
        /// exports were built, or the stack is cleaned up wrongly. Here size tells the native side
        /// how many bytes of b it may fill, so it should not exceed b.Length.
        /// </summary>
        [DllImport( LibraryPath, CallingConvention = CallingConvention.Cdecl )]
        private static extern int List(byte[] b, int size);

        /// <summary>
        /// With no CharSet given, the string is marshaled as a null-terminated ANSI char pointer,
        /// so characters outside the system code page do not survive the trip. nBaud and timeout go
        /// through as plain ints.
        /// </summary>
        [DllImport(LibraryPath, CallingConvention = CallingConvention.Cdecl)]
        private static extern int Open(string b, int nBaud, int timeout);

        /// <summary>
        /// Takes the serial string rather than an int handle, marshaled as ANSI the same way as in
        /// Open.
        /// </summary>
        [DllImport(LibraryPath, CallingConvention = CallingConvention.Cdecl)]
        private static extern int IsOpen(string serialNo);

        [DllImport(LibraryPath, CallingConvention = CallingConvention.Cdecl)]
        private static extern int Close(int hdl);

        /// <summary>
        /// byte[] is blittable, so the marshaler pins the array for the call and native writes land
        /// directly in it. limit is the only bound the native side gets, so it must not be larger
        /// than b.Length.
        /// </summary>
        [DllImport(LibraryPath, CallingConvention = CallingConvention.Cdecl)]
        private static extern int Read(int hdl, byte[] b, int limit);

        /// <summary>
        /// size is the number of bytes from the start of b that the native side reads. The array is
        /// pinned only for the duration of the call.
        /// </summary>
        [DllImport(LibraryPath, CallingConvention = CallingConvention.Cdecl)]
        private static extern int Write(int hdl, byte[] b, int size);

        /// <summary>
        /// The command text is marshaled as ANSI, and size is passed separately. Nothing links size
        /// to the string's length, so the caller keeps the two consistent.
        /// </summary>
        [DllImport(LibraryPath, CallingConvention = CallingConvention.Cdecl)]
        private static extern int Set(int hdl, string b, int size);

        /// <summary>
        /// Unlike Read, no buffer length is passed. b must already be large enough for whatever the
        /// native side writes for the command in str.
        /// </summary>
        [DllImport(LibraryPath , CallingConvention = CallingConvention.Cdecl)]
        private static extern int Get(int hdl, string str, byte[] b);

        [DllImport(LibraryPath, CallingConvention = CallingConvention.Cdecl)]
        private static extern int SetTimeout(int hdl, int time);

        [DllImport(LibraryPath, CallingConvention = CallingConvention.Cdecl)]
        private static extern int Purge(int hdl, int flag);

        [DllImport( LibraryPath , CallingConvention = CallingConvention.Cdecl)]
        private static extern int SetXAxisVoltage(int hdl, double voltage);

        /// <summary>
        /// The ref double is passed as a pointer to the caller's variable, so the native result is
        /// written straight into it.
        /// </summary>
        [DllImport( LibraryPath , CallingConvention = CallingConvention.Cdecl)]
        private static extern int GetXAxisVoltage(int hdl, ref double voltage);

        #region DLL Function Call
        /// <summary>
        /// The StringBuilder is marshaled as an in/out ANSI buffer sized from its Capacity, and the
        /// text is copied back after the call. Because no length is passed to the native side,
        /// Capacity must be set large enough before calling.
        /// </summary>
        [DllImport( LibraryPath, CallingConvention = CallingConvention.Cdecl) ]
        public static extern int Get_Commands(int hdl, int secondary, StringBuilder value);

        [DllImport( LibraryPath , CallingConvention = CallingConvention.Cdecl ) ]
        public static extern int Get_CurrentStatus(int hdl, int secondary, StringBuilder value);

        /// <summary>
        /// This and the other byte[] getters receive only a pointer to the pinned array, with no
        /// length. The caller sizes the array for the reply.
        /// </summary>
        [DllImport( LibraryPath, CallingConvention = CallingConvention.Cdecl ) ]
        public static extern int Get_ID(int hdl, int secondary, byte[] value);

        [DllImport( LibraryPath, CallingConvention = CallingConvention.Cdecl ) ]
        public static extern int Get_SN(int hdl, int secondary, byte[] value);

        [DllImport( LibraryPath, CallingConvention = CallingConvention.Cdecl ) ]
        public static extern int Get_SN2(int hdl, int secondary, byte[] value);

        [DllImport( LibraryPath, CallingConvention = CallingConvention.Cdecl ) ]
        public static extern int Get_FV(int hdl, int secondary, byte[] value);

        [DllImport( LibraryPath, CallingConvention = CallingConvention.Cdecl ) ]
        public static extern int Get_CalibrationIsCompleted(int hdl, int secondary, byte[] value);

        [DllImport( LibraryPath, CallingConvention = CallingConvention.Cdecl ) ]
        public static extern int Get_DaisyChainStatus(int hdl, int secondary, byte[] value);

        [DllImport( LibraryPath, CallingConvention = CallingConvention.Cdecl ) ]
        public static extern int Get_UserDataIsSaved(int hdl, int secondary, byte[] value);

        /// <summary>
        /// The IntPtr is passed as is, with no pinning or copying. The caller owns the unmanaged
        /// memory, must make it large enough, must keep it valid through the call, and frees it
        /// afterward.
        /// </summary>
        [DllImport( LibraryPath, CallingConvention = CallingConvention.Cdecl ) ]
        public static extern int Get_PositionOutputOfStepPulse(int hdl, int secondary, IntPtr value);

        [DllImport( LibraryPath, CallingConvention = CallingConvention.Cdecl ) ]
        public static extern int Get_VoltageOutputOfStepPulse(int hdl, int secondary, IntPtr value);

        /// <summary>
        /// The ref double getters write their result into the caller's variable. The int return
        /// value is a separate status.
        /// </summary>
        [DllImport( LibraryPath, CallingConvention = CallingConvention.Cdecl ) ]
        public static extern int Get_KpOfPidParameters(int hdl, int secondary, ref double value);

        /// <summary>
        /// The lowercase p in Pidparameters must stay, since the export is matched by exact,
        /// case-sensitive name. The setter extern below spells Parameters with a capital P.
        /// </summary>
        [DllImport( LibraryPath, CallingConvention = CallingConvention.Cdecl ) ]
        public static extern int Get_KiOfPidparameters(int hdl, int secondary, ref double value);

        [DllImport( LibraryPath, CallingConvention = CallingConvention.Cdecl ) ]
        public static extern int Get_KdOfPidparameters(int hdl, int secondary, ref double value);

        /// <summary>
        /// Each ref int getter receives a pointer to the caller's int, so the value is only
        /// meaningful once the call returns.
        /// </summary>
        [DllImport( LibraryPath, CallingConvention = CallingConvention.Cdecl ) ]
        public static extern int Get_IoTrigger(int hdl, int secondary, ref int value);

        [DllImport( LibraryPath, CallingConvention = CallingConvention.Cdecl ) ]
        public static extern int Get_CurrentSpeed(int hdl, int secondary, ref int value);

        [DllImport( LibraryPath, CallingConvention = CallingConvention.Cdecl ) ]
        public static extern int Get_OpenLoopFrequency(int hdl, int secondary, ref int value);

        [DllImport( LibraryPath, CallingConvention = CallingConvention.Cdecl ) ]
        public static extern int Get_OpenLoopFrequency3(int hdl, int secondary, ref int value);

        [DllImport( LibraryPath, CallingConvention = CallingConvention.Cdecl ) ]
        public static extern int Get_ForwardAmplitude(int hdl, int secondary, ref int value);

        [DllImport( LibraryPath, CallingConvention = CallingConvention.Cdecl ) ]
        public static extern int Get_BackwardAmplitude(int hdl, int secondary, ref int value);

        [DllImport( LibraryPath, CallingConvention = CallingConvention.Cdecl ) ]
        public static extern int Get_OpenLoopJogSize3(int hdl, int secondary, ref int value);

        [DllImport( LibraryPath, CallingConvention = CallingConvention.Cdecl ) ]
        public static extern int Get_Accelerator(int hdl, int secondary, ref int value);

        [DllImport( LibraryPath, CallingConvention = CallingConvention.Cdecl ) ]
        public static extern int Get_LoopStatus(int hdl, int secondary, ref int value);

        [DllImport( LibraryPath, CallingConvention = CallingConvention.Cdecl ) ]
        public static extern int Get_ErrorMessage(int hdl, int secondary, ref int value);

        [DllImport( LibraryPath, CallingConvention = CallingConvention.Cdecl ) ]
        public static extern int Get_CurrentPosition(int hdl, int secondary, ref double value);

        [DllImport( LibraryPath, CallingConvention = CallingConvention.Cdecl ) ]
        public static extern int Get_TargetTriggerPosition(int hdl, int secondary, ref double value);

        [DllImport( LibraryPath, CallingConvention = CallingConvention.Cdecl ) ]
        public static extern int Get_Disabled(int hdl, int secondary, ref int value);

        [DllImport( LibraryPath, CallingConvention = CallingConvention.Cdecl ) ]
        public static extern int Get_SpeedStageType(int hdl, int secondary, ref int value);

        [DllImport( LibraryPath, CallingConvention = CallingConvention.Cdecl ) ]
        public static extern int Get_AnalogInDistanceVoltage(int hdl, int secondary, byte[] value);

        [DllImport( LibraryPath, CallingConvention = CallingConvention.Cdecl ) ]
        public static extern int Get_AnalogOutDistanceVoltage(int hdl, int secondary, byte[] value);


        [DllImport( LibraryPath, CallingConvention = CallingConvention.Cdecl ) ]
        public static extern int Get_AllParametersInExternalTrigger(int hdl, int secondary, byte[] value);

        [DllImport( LibraryPath, CallingConvention = CallingConvention.Cdecl ) ]
        public static extern int Get_CurrentStatusInExternalTrigger(int hdl, int secondary, byte[] value);

        [DllImport( LibraryPath, CallingConvention = CallingConvention.Cdecl ) ]
        public static extern int Get_AbnormalMoveDetect(int hdl, int secondary, ref int value);

        [DllImport( LibraryPath, CallingConvention = CallingConvention.Cdecl ) ]
        public static extern int Get_AnalogInputGain(int hdl, int secondary, ref double value);

        [DllImport( LibraryPath, CallingConvention = CallingConvention.Cdecl ) ]
        public static extern int Get_AnalogInputOffSet(int hdl, int secondary, ref double value);

        [DllImport( LibraryPath, CallingConvention = CallingConvention.Cdecl ) ]
        public static extern int Get_AnalogOutGain(int hdl, int secondary, ref double value);

        [DllImport( LibraryPath, CallingConvention = CallingConvention.Cdecl ) ]
        public static extern int Get_AnalogOutOffSet(int hdl, int secondary, ref double value);

        /// <summary>
        /// The limits come back as raw bytes whose layout is set by the native side.
        /// Set_PositionLimit takes the same limits as two separate doubles.
        /// </summary>
        [DllImport( LibraryPath, CallingConvention = CallingConvention.Cdecl ) ]
        public static extern int Get_PositionLimit(int hdl, int secondary, byte[] value);

        /// <summary>
        /// Same ref int pattern as the other getters, with the parameter named num.
        /// </summary>
        [DllImport( LibraryPath, CallingConvention = CallingConvention.Cdecl ) ]
        public static extern int Get_JoystickStatus(int hdl, int secondary, ref int num);

        [DllImport( LibraryPath, CallingConvention = CallingConvention.Cdecl ) ]
        public static extern int Get_JoystickConfig(int hdl, int secondary, byte[] value);

        [DllImport( LibraryPath, CallingConvention = CallingConvention.Cdecl ) ]
        public static extern int Get_InitPosition(int hdl, int secondary, ref int value);

        #region[SET-Command]

        /// <summary>
        /// Unlike the other setters, this one has no secondary argument; only the handle and value
        /// are sent.
        /// </summary>
        [DllImport( LibraryPath, CallingConvention = CallingConvention.Cdecl ) ]
        public static extern int Set_DaisyChain(int hdl, int value);

        /// <summary>
        /// Setters take their values by value and return the native status as an int. They do not
        /// validate ranges on the managed side.
        /// </summary>
        [DllImport( LibraryPath, CallingConvention = CallingConvention.Cdecl ) ]
        public static extern int Set_TargetSpeed(int hdl, int secondary, int value);

        [DllImport( LibraryPath, CallingConvention = CallingConvention.Cdecl ) ]
        public static extern int Set_OpenLoopFrequency(int hdl, int secondary, int value);

        [DllImport( LibraryPath, CallingConvention = CallingConvention.Cdecl ) ]
        public static extern int Set_OpenLoopFrequency2(int hdl, int secondary, int value);

        [DllImport( LibraryPath, CallingConvention = CallingConvention.Cdecl ) ]
        public static extern int Set_OpenLoopFrequency3(int hdl, int secondary, int value);

        [DllImport( LibraryPath, CallingConvention = CallingConvention.Cdecl ) ]
        public static extern int Set_OpenLoopJogSize(int hdl, int secondary, int value);

        [DllImport( LibraryPath, CallingConvention = CallingConvention.Cdecl ) ]
        public static extern int Set_OpenLoopJogSize2(int hdl, int secondary, int value);

        [DllImport( LibraryPath, CallingConvention = CallingConvention.Cdecl ) ]
        public static extern int Set_OpenLoopJogSize3(int hdl, int secondary, int value);

        [DllImport( LibraryPath, CallingConvention = CallingConvention.Cdecl ) ]
        public static extern int Set_ForwardAmplitude(int hdl, int secondary, int value);

        [DllImport( LibraryPath, CallingConvention = CallingConvention.Cdecl ) ]
        public static extern int Set_BackwardAmplitude(int hdl, int secondary, int value);

        [DllImport( LibraryPath, CallingConvention = CallingConvention.Cdecl ) ]
        public static extern int Set_PositionCalibration(int hdl, int secondary, int value);

        [DllImport( LibraryPath, CallingConvention = CallingConvention.Cdecl ) ]
        public static extern int Set_IoTrigger(int hdl, int secondary, int value);

        [DllImport( LibraryPath, CallingConvention = CallingConvention.Cdecl ) ]
        public static extern int Set_AbnormalMoveDetect(int hdl, int secondary, int value);

        [DllImport( LibraryPath, CallingConvention = CallingConvention.Cdecl ) ]
        public static extern int Set_Loop(int hdl, int secondary, int value);

        /// <summary>
        /// The double setters pass a 64-bit double by value under cdecl, matching the declared
        /// native parameter type.
        /// </summary>
        [DllImport( LibraryPath, CallingConvention = CallingConvention.Cdecl ) ]
        public static extern int Set_StepPulseAndResponse(int hdl, int secondary, double value);

        [DllImport( LibraryPath, CallingConvention = CallingConvention.Cdecl ) ]
        public static extern int Set_TargetPosition(int hdl, int secondary, double value);

        [DllImport( LibraryPath, CallingConvention = CallingConvention.Cdecl ) ]
        public static extern int Set_Accelerator(int hdl, int secondary, double value);

        [DllImport( LibraryPath, CallingConvention = CallingConvention.Cdecl ) ]
        public static extern int Set_KpOfPidParameters(int hdl, int secondary, double value);

        [DllImport( LibraryPath, CallingConvention = CallingConvention.Cdecl ) ]
        public static extern int Set_KiOfPidParameters(int hdl, int secondary, double value);

        [DllImport( LibraryPath, CallingConvention = CallingConvention.Cdecl ) ]
        public static extern int Set_KdOfPidParameters(int hdl, int secondary, double value);

        [DllImport( LibraryPath, CallingConvention = CallingConvention.Cdecl ) ]
        public static extern int Set_AnalogInputGain(int hdl, int secondary, double value);

        [DllImport( LibraryPath, CallingConvention = CallingConvention.Cdecl ) ]
        public static extern int Set_AnalogInputOffSet(int hdl, int secondary, double value);

        [DllImport( LibraryPath, CallingConvention = CallingConvention.Cdecl ) ]
        public static extern int Set_AnalogOutGain(int hdl, int secondary, double value);

        [DllImport( LibraryPath, CallingConvention = CallingConvention.Cdecl ) ]
        public static extern int Set_AnalogOutOffSet(int hdl, int secondary, double value);

        [DllImport( LibraryPath, CallingConvention = CallingConvention.Cdecl ) ]
        public static extern int Set_AllCustomerData(int hdl, int secondary, int value);

        /// <summary>
        /// Two ints follow secondary, and the wrapper keeps value before value2 in the same order.
        /// </summary>
        [DllImport( LibraryPath, CallingConvention = CallingConvention.Cdecl ) ]
        public static extern int Set_OpenLoopMoveForward(int hdl, int secondary, int value, int value2);

        [DllImport( LibraryPath, CallingConvention = CallingConvention.Cdecl ) ]
        public static extern int Set_OpenLoopMoveBack(int hdl, int secondary, int value, int value2);

        [DllImport( LibraryPath, CallingConvention = CallingConvention.Cdecl ) ]
        public static extern int Set_Disabled(int hdl, int secondary, int value);

        /// <summary>
        /// There is no secondary argument here; the ANSI-marshaled indexs string is the only
        /// selector passed with the handle.
        /// </summary>
        [DllImport( LibraryPath, CallingConvention = CallingConvention.Cdecl) ]
        public static extern int Set_AllHome(int hdl, string indexs);

        /// <summary>
        /// Like Set_AllHome, this takes the indexs string instead of a secondary index, plus one
        /// int value.
        /// </summary>
        [DllImport( LibraryPath, CallingConvention = CallingConvention.Cdecl) ]
        public static extern int Set_AllStore(int hdl, string indexs, int value);

        /// <summary>
        /// The string is marshaled as a null-terminated ANSI char pointer and is read-only from the
        /// managed side's view.
        /// </summary>
        [DllImport( LibraryPath, CallingConvention = CallingConvention.Cdecl ) ]
        public static extern int Set_CurrentStatusInExternalTrigger(int hdl, int secondary, String value );

        /// <summary>
        /// The two doubles are passed in the order given, with value first and value2 second.
        /// </summary>
        [DllImport( LibraryPath, CallingConvention = CallingConvention.Cdecl ) ]
        public static extern int Set_PositionLimit(int hdl, int secondary, double value, double value2);

        [DllImport( LibraryPath, CallingConvention = CallingConvention.Cdecl ) ]
        public static extern int Set_JoystickConfig(int hdl, int secondary, int value, int value2);

        [DllImport( LibraryPath, CallingConvention = CallingConvention.Cdecl ) ]
        public static extern int Set_InitPosition(int hdl, int secondary, int value);
        #endregion
        #endregion

        /// <summary>
        /// Returns the native result without checking it. Calling it does not change any managed
        /// state, since none exists.
        /// </summary>
        public static int PDXCClose(int hdl)
        {
            return Close(hdl);
        }

        /// <summary>
        /// Forwards a command string and a reply buffer to the native Get, after one managed-side
        /// change to the buffer.
        /// </summary>
        public static int PDXCGet(int hdl, string str, byte[] b)
        {
            // b must be non-null with at least one element, or NullReferenceException or
            // IndexOutOfRangeException is thrown before the DLL is reached. Whatever the caller
            // left in that byte is overwritten: a 64-byte buffer holding 0 at index 0 reaches the
            // native Get holding 1 there.
            b[0] = 1;
            return Get(hdl, str, b);
        }

        /// <summary>
        /// length is passed straight through as the size the native side may fill. Nothing compares
        /// it to b.Length, so the caller keeps it within the array.
        /// </summary>
        public static int PDXCList(byte[] b, int length)
        {
            return List(b, length);
        }

        /// <summary>
        /// The returned int is passed back without any check, so the caller alone judges success or
        /// failure.
        /// </summary>
        public static int PDXCOpen(string serialNo, int nBaud, int timeout)
        {
            return Open(serialNo, nBaud, timeout);
        }

        /// <summary>
        /// flag goes through unchanged; this wrapper gives it no meaning of its own.
        /// </summary>
        public static int PDXCPurge(int hdl, int flag)
        {
            return Purge(hdl, flag);
        }

        /// <summary>
        /// Same contract as the private Read: limit must not exceed b.Length, since the native side
        /// is told only limit.
        /// </summary>
        public static int PDXCRead(int hdl, byte[] b, int limit)
        {
            return Read(hdl, b, limit);
        }

        /// <summary>
        /// Forwards the ANSI command string and its separate size unchanged.
        /// </summary>
        public static int PDXCSet(int hdl, string b, int size)
        {
            return Set(hdl, b, size);
        }

        /// <summary>
        /// time is passed through as an int with no unit conversion on the managed side.
        /// </summary>
        public static int PDXCSetTimeout(int hdl, int time)
        {
            return SetTimeout(hdl, time);
        }

        /// <summary>
        /// size is not checked against b.Length before the native side reads that many bytes.
        /// </summary>
        public static int PDXCWrite(int hdl, byte[] b, int size)
        {
            return Write(hdl, b, size);
        }


        #region[DLL Get Command]

        /// <summary>
        /// The getter wrappers move secondary last so it can default to 0, then call the extern in
        /// native order (hdl, secondary, value). For example, GetID(h, buf) calls Get_ID(h, 0,
        /// buf).
        /// </summary>
        public static int GetID(int hdl, byte[] value, int secondary = 0)
        {
            return Get_ID(hdl, secondary, value);
        }

        public static int GetSN(int hdl, byte[] value, int secondary = 0)
        {
            return Get_SN(hdl, secondary, value);
        }

        public static int GetSN2(int hdl, byte[] value, int secondary = 0)
        {
            return Get_SN2(hdl, secondary, value);
        }

        public static int GetFV(int hdl, byte[] value, int secondary = 0)
        {
            return Get_FV(hdl, secondary, value);
        }

        /// <summary>
        /// The StringBuilder's Capacity decides how much text can come back, so callers set it
        /// before the call.
        /// </summary>
        public static int GetCurrentStatus(int hdl, StringBuilder value, int secondary = 0)
        {
            return Get_CurrentStatus(hdl, secondary, value);
        }

        public static int GetDaisyChainStatus(int hdl, byte[] value, int secondary = 0)
        {
            return Get_DaisyChainStatus(hdl, secondary, value);
        }

        /// <summary>
        /// Forwards to the export named Get_PositionOutputOfStepPulse. The caller-owned unmanaged
        /// pointer is passed without copying.
        /// </summary>
        public static int GetPositionOfStepPulse(int hdl, IntPtr value, int secondary = 0)
        {
            return Get_PositionOutputOfStepPulse(hdl, secondary, value);
        }

        /// <summary>
        /// Same pointer contract as GetPositionOfStepPulse, forwarding to
        /// Get_VoltageOutputOfStepPulse.
        /// </summary>
        public static int GetVoltageOfStepPulse(int hdl, IntPtr value, int secondary = 0)
        {
            return Get_VoltageOutputOfStepPulse(hdl, secondary, value);
        }

        /// <summary>
        /// The error value arrives through the ref int, while the return value is the call's own
        /// status.
        /// </summary>
        public static int GetErrorMessage(int hdl, ref int value, int secondary = 0)
        {
            return Get_ErrorMessage(hdl, secondary, ref value);
        }

        public static int GetLoopStatus(int hdl, ref int value, int secondary = 0)
        {
            return Get_LoopStatus(hdl, secondary, ref value);
        }

        public static int GetCalibrationIsCompleted(int hdl, byte[] value, int secondary = 0)
        {
            return Get_CalibrationIsCompleted(hdl, secondary, value);
        }

        /// <summary>
        /// The current position is written into the caller's double through the ref pointer.
        /// </summary>
        public static int GetCurrentPosition(int hdl, ref double value, int secondary = 0)
        {
            return Get_CurrentPosition(hdl, secondary, ref value);
        }

        /// <summary>
        /// This overload shares its name with the extern but takes ref value second. The inner
        /// call, with ref value third, can only bind to the extern, so it does not call itself.
        /// GetX(h, ref v) therefore reaches the export as (h, 0, ref v).
        /// </summary>
        public static int Get_OpenLoopFrequency3(int hdl, ref int value, int secondary = 0)
        {
            return Get_OpenLoopFrequency3(hdl, secondary, ref value);
        }

        /// <summary>
        /// Same overload pattern as Get_OpenLoopFrequency3: the ref in third position selects the
        /// extern.
        /// </summary>
        public static int Get_ForwardAmplitude(int hdl, ref int value, int secondary = 0)
        {
            return Get_ForwardAmplitude(hdl, secondary, ref value);
        }

        /// <summary>
        /// Same overload pattern; the ref value in third position resolves to the extern, not to
        /// this wrapper.
        /// </summary>
        public static int Get_BackwardAmplitude(int hdl, ref int value, int secondary = 0)
        {
            return Get_BackwardAmplitude(hdl, secondary, ref value);
        }

        /// <summary>
        /// Same overload pattern; without the ref in third position, the call would not select the
        /// extern.
        /// </summary>
        public static int Get_OpenLoopJogSize3(int hdl, ref int value, int secondary = 0)
        {
            return Get_OpenLoopJogSize3(hdl, secondary, ref value);
        }

        public static int GetTargetTriggerPosition(int hdl, ref double value, int secondary = 0)
        {
            return Get_TargetTriggerPosition(hdl, secondary, ref value);
        }

        public static int GetKpOfPidParameters(int hdl, ref double value, int secondary = 0)
        {
            return Get_KpOfPidParameters(hdl, secondary, ref value);
        }

        /// <summary>
        /// Keeps the extern's lowercase-p spelling in its own name and forwards with secondary
        /// defaulting to 0.
        /// </summary>
        public static int GetKiOfPidparameters(int hdl, ref double value, int secondary = 0)
        {
            return Get_KiOfPidparameters(hdl, secondary, ref value);
        }

        public static int GetKdOfPidparameters(int hdl, ref double value, int secondary = 0)
        {
            return Get_KdOfPidparameters(hdl, secondary, ref value);
        }

        public static int GetDisabled(int hdl, ref int value, int secondary = 0)
        {
            return Get_Disabled(hdl, secondary, ref value);
        }

        public static int GetSpeedStageType(int hdl, ref int value, int secondary = 0)
        {
            return Get_SpeedStageType(hdl, secondary, ref value);
        }

        /// <summary>
        /// The byte[] receives the reply with no length passed, so the array must be sized for it
        /// beforehand.
        /// </summary>
        public static int GetAllParametersInExternalTrigger(int hdl, byte[] value, int secondary = 0)
        {
            return Get_AllParametersInExternalTrigger(hdl, secondary, value);
        }

        public static int GetCurrentStatusInExternalTrigger(int hdl, byte[] value, int secondary = 0)
        {
            return Get_CurrentStatusInExternalTrigger(hdl, secondary, value);
        }

        public static int GetAnalogInputGain(int hdl, ref double value, int secondary = 0)
        {
            return Get_AnalogInputGain(hdl, secondary, ref value);
        }

        public static int GetAnalogInputOffSet(int hdl, ref double value, int secondary = 0)
        {
            return Get_AnalogInputOffSet(hdl, secondary, ref value);
        }

        public static int GetAnalogOutGain(int hdl, ref double value, int secondary = 0)
        {
            return Get_AnalogOutGain(hdl, secondary, ref value);
        }

        public static int GetAnalogOutOffSet(int hdl, ref double value, int secondary = 0)
        {
            return Get_AnalogOutOffSet(hdl, secondary, ref value);
        }

        /// <summary>
        /// Returns the limits as bytes; decoding them is left to the caller.
        /// </summary>
        public static int GetPositionLimit(int hdl, byte[] value, int secondary = 0)
        {
            return Get_PositionLimit(hdl, secondary, value);
        }

        public static int GetJoystickStatus(int hdl, ref int value, int secondary = 0)
        {
            return Get_JoystickStatus(hdl, secondary, ref value);
        }

        public static int GetJoystickConfig(int hdl, byte[] value, int secondary = 0)
        {
            return Get_JoystickConfig(hdl, secondary, value);
        }

        /// <summary>
        /// The value comes back through the caller's int; secondary defaults to 0.
        /// </summary>
        public static int GetInitPosition(int hdl, ref int value, int secondary = 0)
        {
            return Get_InitPosition(hdl, secondary, ref value);
        }

        public static int GetAbnormalMoveDetect(int hdl, ref int value, int secondary = 0)
        {
            return Get_AbnormalMoveDetect(hdl, secondary, ref value);
        }
        #endregion

        #region[DLL Set Command]

        /// <summary>
        /// Set wrappers return void and put the native status into err. err is always overwritten
        /// and never read first, so its incoming value does not matter, and no status value raises
        /// an exception.
        /// </summary>
        public static void SetDaisyChain(int hdl, int value, ref int err)
        {
            err = Set_DaisyChain(hdl, value);
        }

        /// <summary>
        /// err comes before value so that value and secondary can both have defaults.
        /// SetPositionCalibration(h, ref e) calls Set_PositionCalibration(h, 0, 1).
        /// </summary>
        public static void SetPositionCalibration(int hdl, ref int err, int value = 1, int secondary = 0)
        {
            err = Set_PositionCalibration(hdl, secondary, value);
        }

        /// <summary>
        /// With both defaults, SetStepPulseAndResponse(h, ref e) calls Set_StepPulseAndResponse(h,
        /// 0, 1.0).
        /// </summary>
        public static void SetStepPulseAndResponse(int hdl, ref int err, double value = 1.0, int secondary = 0)
        {
            err = Set_StepPulseAndResponse(hdl, secondary, value);
        }

        /// <summary>
        /// The double is passed unchanged; any range check happens only on the native side, if
        /// anywhere.
        /// </summary>
        public static void SetTargetPosition(int hdl, double value, ref int err, int secondary = 0)
        {
            err = Set_TargetPosition(hdl, secondary, value);
        }

        public static void SetKpOfPidParameters(int hdl, double value, ref int err, int secondary = 0)
        {
            err = Set_KpOfPidParameters(hdl, secondary, value);
        }

        public static void SetKiOfPidParameters(int hdl, double value, ref int err, int secondary = 0)
        {
            err = Set_KiOfPidParameters(hdl, secondary, value);
        }

        public static void SetKdOfPidParameters(int hdl, double value, ref int err, int secondary = 0)
        {
            err = Set_KdOfPidParameters(hdl, secondary, value);
        }

        /// <summary>
        /// Argument order is hdl, value, err and secondary; the extern receives (hdl, secondary,
        /// value).
        /// </summary>
        public static void SetTargetSpeed(int hdl, int value, ref int err, int secondary = 0)
        {
            err = Set_TargetSpeed(hdl, secondary, value);
        }

        public static void SetOpenLoopFrequency(int hdl, int value, ref int err, int secondary = 0)
        {
            err = Set_OpenLoopFrequency(hdl, secondary, value);
        }

        public static void SetOpenLoopFrequency2(int hdl, int value, ref int err, int secondary = 0)
        {
            err = Set_OpenLoopFrequency2(hdl, secondary, value);
        }

        public static void SetOpenLoopFrequency3(int hdl, int value, ref int err, int secondary = 0)
        {
            err = Set_OpenLoopFrequency3(hdl, secondary, value);
        }

        public static void SetOpenLoopJogSize(int hdl, int value, ref int err, int secondary = 0)
        {
            err = Set_OpenLoopJogSize(hdl, secondary, value);
        }

        public static void SetOpenLoopJogSize2(int hdl, int value, ref int err, int secondary = 0)
        {
            err = Set_OpenLoopJogSize2(hdl, secondary, value);
        }

        public static void SetOpenLoopJogSize3(int hdl, int value, ref int err, int secondary = 0)
        {
            err = Set_OpenLoopJogSize3(hdl, secondary, value);
        }

        public static void SetForwardAmplitude(int hdl, int value, ref int err, int secondary = 0)
        {
            err = Set_ForwardAmplitude(hdl, secondary, value);
        }

        public static void SetBackwardAmplitude(int hdl, int value, ref int err, int secondary = 0)
        {
            err = Set_BackwardAmplitude(hdl, secondary, value);
        }

        /// <summary>
        /// Forwards value unchanged, with the status written into err.
        /// </summary>
        public static void SetInitPosition(int hdl, int value, ref int err, int secondary = 0)
        {
            err = Set_InitPosition(hdl, secondary, value);
        }

        /// <summary>
        /// Forwards to the Set_Loop export with value unchanged; the wrapper adds no loop mode of
        /// its own.
        /// </summary>
        public static void SetOpenLoop(int hdl, int value, ref int err, int secondary = 0)
        {
            err = Set_Loop(hdl, secondary, value);
        }

        public static void SetIoTrigger(int hdl, int value, ref int err, int secondary = 0)
        {
            err = Set_IoTrigger(hdl, secondary, value);
        }

        public static void SetAnalogInputGain(int hdl, double value, ref int err, int secondary = 0)
        {
            err = Set_AnalogInputGain(hdl, secondary, value);
        }

        public static void SetAnalogInputOffSet(int hdl, double value, ref int err, int secondary = 0)
        {
            err = Set_AnalogInputOffSet(hdl, secondary, value);
        }

        public static void SetAnalogOutGain(int hdl, double value, ref int err, int secondary = 0)
        {
            err = Set_AnalogOutGain(hdl, secondary, value);
        }

        public static void SetAnalogOutOffSet(int hdl, double value, ref int err, int secondary = 0)
        {
            err = Set_AnalogOutOffSet(hdl, secondary, value);
        }

        public static void SetAbnormalMoveDetect(int hdl, int value, ref int err, int secondary = 0)
        {
            err = Set_AbnormalMoveDetect(hdl, secondary, value);
        }

        /// <summary>
        /// Passes value through unchanged; as with every setter here, err receives the native
        /// status.
        /// </summary>
        public static void SetAllCustomerData(int hdl, int value, ref int err, int secondary = 0)
        {
            err = Set_AllCustomerData(hdl, secondary, value);
        }

        /// <summary>
        /// value and value2 keep their order. SetOpenLoopMoveForward(h, 5, 10, ref e) calls
        /// Set_OpenLoopMoveForward(h, 0, 5, 10).
        /// </summary>
        public static void SetOpenLoopMoveForward(int hdl, int value, int value2, ref int err, int secondary = 0)
        {
            err = Set_OpenLoopMoveForward(hdl, secondary, value, value2);
        }

        /// <summary>
        /// Mirrors SetOpenLoopMoveForward with the same argument order and defaults.
        /// </summary>
        public static void SetOpenLoopMoveBack(int hdl, int value, int value2, ref int err, int secondary = 0)
        {
            err = Set_OpenLoopMoveBack(hdl, secondary, value, value2);
        }

        /// <summary>
        /// Forwards value unchanged to Set_Disabled and stores the status in err.
        /// </summary>
        public static void SetDisabled(int hdl, int value, ref int err, int secondary = 0)
        {
            err = Set_Disabled(hdl, secondary, value);
        }

        /// <summary>
        /// Unlike the other setters, this returns the status directly instead of through err, and
        /// it has no secondary parameter to default.
        /// </summary>
        public static int SetAllHome(int hdl, string indexs)
        {
            return Set_AllHome(hdl, indexs);
        }

        /// <summary>
        /// Returns the native status directly; indexs is marshaled as ANSI and value is passed
        /// unchanged.
        /// </summary>
        public static int SetAllStore(int hdl, string indexs, int value)
        {
            return Set_AllStore(hdl, indexs, value);
        }

        /// <summary>
        /// The string is marshaled as ANSI, so it should hold only characters the system code page
        /// can represent.
        /// </summary>
        public static void SetCurrentStatusInExternalTrigger(int hdl, string value, ref int err, int secondary = 0)
        {
            err = Set_CurrentStatusInExternalTrigger(hdl, secondary, value);
        }

        /// <summary>
        /// value and value2 reach Set_PositionLimit in that order after secondary.
        /// </summary>
        public static void SetPositionLimit(int hdl, double value, double value2, ref int err, int secondary = 0)
        {
            err = Set_PositionLimit(hdl, secondary, value, value2);
        }

        /// <summary>
        /// The two ints keep their order after secondary; the status is written into err.
        /// </summary>
        public static void SetJoystickConfig(int hdl, int value, int value2, ref int err, int secondary = 0)
        {
            err = Set_JoystickConfig(hdl, secondary, value, value2);
        }

        #endregion
    }
};
