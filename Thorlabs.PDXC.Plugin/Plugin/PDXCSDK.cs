/*
 * Exposes the data service to scripting as named actions. GetActions lists them from the service
 * type. Each of the four Invoke methods maps an action name to one service call: reading a number,
 * reading a string, writing a number, or writing a comma-separated parameter string. Every Invoke
 * catches all exceptions, so a failing or unknown action returns the default value or does
 * nothing, and no error reaches the caller.
 */
using System;
using Thorlabs.PDXC.Plugin.Model;
using static Thorlabs.PDXC.Plugin.Model.PDXCDataService;

namespace Thorlabs.PDXC.Plugin.Plugin
{
    public class PDXCSDK: Thorlabs.PluginInterfaces.DeviceSDK
    {
        private readonly PDXCDataService PDXCdataService;

        public PDXCSDK(PDXCDataService dataService) 
        {     

            this.PDXCdataService = dataService;
        }

        public override string GetActions()
        {
            return PDXCDataService.GetActions(typeof(PDXCDataService));
        }

        public override void InvokeQueryAction(string actionName, out double returnValue)
        {
            // Set before the try block, so an unknown name or a failing call still returns 0.
            returnValue = 0;
            try
            {
                switch (actionName)
                {
                    case "Get_CurrentPosition":
                        returnValue = PDXCdataService.Get_CurrentPosition();
                        break;
                    case "GetSpeedStageType":
                        returnValue = PDXCdataService.GetSpeedStageType(0);
                        break;
                    case "Get_OpenLoopFrequency3":
                        returnValue = PDXCdataService.Get_OpenLoopFrequency3();
                        break;
                    case "Get_ForwardAmplitude":
                        returnValue = PDXCdataService.Get_ForwardAmplitude();
                        break;
                    case "Get_BackwardAmplitude":
                        returnValue = PDXCdataService.Get_BackwardAmplitude();
                        break;
                    case "Get_OpenLoopJogSize3":
                        returnValue = PDXCdataService.Get_OpenLoopJogSize3();
                        break;
                    case "Get_KpOfPidParameters":
                        returnValue = PDXCdataService.Get_KpOfPidParameters();
                        break;
                    case "Get_KiOfPidparameters":
                        returnValue = PDXCdataService.Get_KiOfPidparameters();
                        break;
                    case "Get_KdOfPidparameters":
                        returnValue = PDXCdataService.Get_KdOfPidparameters();
                        break;
                    default:
                        returnValue = 0;
                        break;
                }
            }
            catch (Exception)
            {
            }
        }

        public override void InvokeQueryAction(string actionName, out string returnValue)
        {
            // Set before the try block, so an unknown name or a failing call still returns an
            // empty string.
            returnValue = string.Empty;
            try
            {
                switch (actionName)
                {
                    case "Get_DaisyChainStatus":
                        returnValue = PDXCdataService.Get_DaisyChainStatus();
                        break;

                    case "Get_CalibrationIsCompleted":
                        returnValue = PDXCdataService.Get_CalibrationIsCompleted();
                        break;
                    case "Get_CurrentStatus":
                        returnValue = PDXCdataService.Get_CurrentStatus();
                        break;

                    default:
                        returnValue = string.Empty;
                        break;
                }
            }
            catch (Exception)
            {
            }
        }


        public override void InvokeNonQueryAction(string actionName, double paramValue)
        {
            try
            {
                switch (actionName)
                {
                    case "Set_TargetPosition":
                        PDXCdataService.Set_TargetPosition(paramValue);
                        break;
                    // Calibration ignores paramValue.
                    case "Set_PositionCalibration":
                        PDXCdataService.Set_PositionCalibration();
                        break;
                    case "Set_KpOfPidParameters":
                        PDXCdataService.Set_KpOfPidParameters(paramValue);
                        break;
                    case "Set_KdOfPidParameters":
                        PDXCdataService.Set_KdOfPidParameters(paramValue);
                        break;
                    case "Set_KiOfPidParameters":
                        PDXCdataService.Set_KiOfPidParameters(paramValue);
                        break;
                    case "Set_TargetSpeed":
                        // Integer settings use Convert.ToInt32, which rounds to the nearest
                        // integer with halves going to even: 2.5 becomes 2 and 3.5 becomes 4.
                        PDXCdataService.Set_TargetSpeed(Convert.ToInt32(paramValue));
                        break;
                    case "Set_OpenLoopFrequency":
                        PDXCdataService.Set_OpenLoopFrequency(Convert.ToInt32(paramValue));
                        break;
                    case "Set_OpenLoopFrequency2":
                        PDXCdataService.Set_OpenLoopFrequency2(Convert.ToInt32(paramValue));
                        break;
                    case "Set_OpenLoopFrequency3":
                        PDXCdataService.Set_OpenLoopFrequency3(Convert.ToInt32(paramValue));
                        break;
                    case "Set_OpenLoopJogSize":
                        PDXCdataService.Set_OpenLoopJogSize(Convert.ToInt32(paramValue));
                        break;
                    case "Set_OpenLoopJogSize2":
                        PDXCdataService.Set_OpenLoopJogSize2(Convert.ToInt32(paramValue));
                        break;
                    case "Set_OpenLoopJogSize3":
                        PDXCdataService.Set_OpenLoopJogSize3(Convert.ToInt32(paramValue));
                        break;
                    case "Set_ForwardAmplitude":
                        PDXCdataService.Set_ForwardAmplitude(Convert.ToInt32(paramValue));
                        break;
                    case "Set_BackwardAmplitude":
                        PDXCdataService.Set_BackwardAmplitude(Convert.ToInt32(paramValue));
                        break;
                    case "Set_OpenLoop":
                        // This cast truncates instead of rounding, so 1.9 selects loop mode 1.
                        PDXCdataService.Set_OpenLoop((LoopMode)(int)paramValue);
                        break;

                    // An unknown name throws into the catch below, so the call is silently
                    // ignored.
                    default:
                        throw new Exception();
                }
            }
            catch (Exception)
            {
            }
        }

        public override void InvokeNonQueryAction(string actionName, string strParams)
        {
            try
            {
                switch (actionName)
                {
                    // Calibration takes no parameters, so strParams is not read.
                    case "Set_PositionCalibration":
                        PDXCdataService.Set_PositionCalibration();
                        break;
                    case "Set_OpenLoopMoveForward":
                        // strParams must be "stepSize,channel"; for example, "500,1" moves 500 on
                        // channel 1. Both parts parse as 16-bit values, so a missing comma,
                        // non-numeric text or a value above 32767 throws, and the move is skipped.
                        var strs1 = strParams.Split(',');
                        var stepSize1 = Convert.ToInt16(strs1[0]);
                        var channel1 = Convert.ToInt16(strs1[1]);
                        PDXCdataService.Set_OpenLoopMoveForward(stepSize1, channel1);
                        break;
                    case "Set_OpenLoopMoveBack":
                        var strs2 = strParams.Split(',');
                        var stepSize2 = Convert.ToInt16(strs2[0]);
                        var channel2 = Convert.ToInt16(strs2[1]);
                        PDXCdataService.Set_OpenLoopMoveBack(stepSize2, channel2);
                        break;
                    default:
                        throw new Exception();
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
