using Microsoft.Practices.ServiceLocation;
using Microsoft.Practices.Unity;
using System;
using System.Linq;
using System.Windows;
using Thorlabs.PDXC.Plugin.Model;
using Thorlabs.PDXC.Plugin.Plugin;
using Thorlabs.PDXC.Plugin.View;
using Thorlabs.PDXC.Plugin.ViewModel;
using Thorlabs.PDXC.Shared.Common;
using Thorlabs.PDXC.Shared.Localization;
using Thorlabs.PluginInterfaces;

namespace Thorlabs.PDXC.Plugin.Plugin
{
    public class PDXCPlugin : DevicePlugin
    {
        private PDXCPluginController controller;
        private PDXCPluginUI ui;
        private PDXCSDK sdk;
        public static bool IsStandAlone = true;

        /// <summary>
        /// The container registration has to come before the UI is built, so the views created
        /// below can resolve the data service.
        /// </summary>
        public PDXCPlugin(bool isStandAlone, PDXCDataService dataService)
        {
            // This is a static field, so the last plugin created sets it for every instance.
            IsStandAlone = isStandAlone;
            PluginExtension.Init(isStandAlone);
            var IOC = ServiceLocator.Current.GetInstance<IUnityContainer>();
            IOC?.RegisterInstance(dataService);

            ui = new PDXCPluginUI();
            controller = new PDXCPluginController(ui);
            sdk = new PDXCSDK(dataService);
        }

        public override void Dispose()
        {
            controller.Disconnect();
        }

        public override PluginControler GetControler()
        {
            return controller;
        }

        public override DeviceSDK GetDeviceSDK()
        {
            return sdk;
        }

        public override IPluginUI GetPluginUI()
        {
            return ui;
        }
    }

    public class PDXCPluginController : PluginControler
    {
        private MainContentViewModel mainViewModel;
        private LocalizationManager localizationManager;
        public PDXCPluginController(PDXCPluginUI ui)
        {
            localizationManager = LocalizationManager.GetInstance();
            mainViewModel = ui.GetMainView().DataContext as MainContentViewModel;
            mainViewModel.SetPluginControler(this);
        }


        public override void Connect(string id)
        {
            // A negative result from the view model is turned into an exception for the host.
            if (mainViewModel.Connect(id)<0)
            {
                throw new Exception("connect failed");
            }
            // The serial number is stored only after a successful connect.
            Shared.ThorlabsProduct.SerialNo = id;
        }

        public override void Disconnect()
        {
            mainViewModel.Disconnect();
        }

        public override bool IsConnected()
        {
            return mainViewModel.IsConnected();
        }

        public override void SetLocalization(string lanId)
        {
            if (localizationManager.CurrentLanguage!=lanId)
            {
                localizationManager.SetLanguage(lanId);
            }
        }
    }

    /// <summary>
    /// Every plugin created by this entry shares the one data service built here.
    /// </summary>
    public class PDXCPluginEntry : PluginEntry, Shared.Interfaces.IPluginEntry
    {
        PDXCDataService dataService;
        public PDXCPluginEntry()
        {
            if (dataService == null)
            {
                dataService = new PDXCDataService();
            }
        }


        public override DevicePlugin CreatePlugin()
        {
            return new PDXCPlugin(false, dataService);
        }

        public DevicePlugin CreatePluginStandlone()
        {
            return new PDXCPlugin(true, dataService);
        }


        public override int GetAvailableDevices(out string devices)
        {
            var result = GetAvailableDevices();
            devices = string.Join(",", result.Select(d => d.SerialNumber));
            return result.Length;
        }

        public DeviceInfo[] GetAvailableDevices()
        {
            var deviceInfos = new System.Collections.Generic.List<DeviceInfo>();
            if (dataService == null)
            {
                dataService = new PDXCDataService();
            }
            string resultStr = "";
            if (dataService.List(ref resultStr) > 0)
            {
                // The list reply is pairs of serial number and descriptor. Trailing NULs and
                // NUL-led entries are dropped first.
                var resultSplit = resultStr.TrimEnd('\0').Split(',').Where(result => !result.StartsWith("\0")).ToList();
                if (resultSplit.Count > 1)
                {
                    // Stepping by 2 reads each serial number at i with its descriptor at i+1. An
                    // unpaired last element is ignored.
                    for (int i = 0; i < resultSplit.Count - 1; i+=2)
                    {
                        var name = resultSplit[i + 1];
                        if (name.ToUpper().Contains(Shared.ThorlabsProduct.HardwareFilterName))
                        {
                            // The descriptor is split on '&'. Fields 2 to 4 give product,
                            // manufacturer and port, so it needs at least five parts.
                            var element = name.Split('&');  //整理传回的字符串，如果包含过滤名，添加这台设备
                            deviceInfos.Add(new DeviceInfo()
                            {//加载出来设备的序列号和名字。
                                SerialNumber = resultSplit[i],
                                Product = element[2],
                                Manufactory = element[3],
                                Port = element[4],
                                CreatePlugin = CreatePluginStandlone,
                            });
                        }
                    }
                }
            }
            return deviceInfos.ToArray();
        }
    }

    public class PDXCPluginUI : IPluginUI
    {
        TopView topContent;
        MainContent mainContent;
        public PDXCPluginUI()
        {

        }

        public FrameworkElement GetMainView()
        {
            if (mainContent == null)
            {
                mainContent = new MainContent();
            }
            return mainContent;
        }

        public FrameworkElement GetTopView()
        {
            if (topContent == null)
            {
                topContent = new TopView();
            }
            // The top view is created but never returned, so the host always gets null.
            return null;
        }
    }


    public class PDXCSDK : DeviceSDK
    {
        private PDXCDataService PDXCdataService;
        public PDXCSDK(PDXCDataService dataService)
        {
            PDXCdataService = dataService;
        }

        public override string GetActions()
        {
            return PDXCDataService.GetActions(typeof(PDXCDataService));
        }

        /// <summary>
        /// Unknown names and any exception leave returnValue at 0. Failures are never reported to
        /// the caller.
        /// </summary>
        public override void InvokeQueryAction(string actionName, out double returnValue)
        {
            returnValue = 0;
            try
            {
                switch (actionName)
                {
                    case "Get_CurrentPosition":
                        returnValue = PDXCdataService.Get_CurrentPosition();
                        break;
                    case "Get_OpenLoopFrequency3":
                        returnValue = PDXCdataService.Get_OpenLoopFrequency3();
                        break;
                    case "Get_ForwardAmplitude":
                        returnValue =PDXCdataService.Get_ForwardAmplitude();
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
                        returnValue =  PDXCdataService.Get_KiOfPidparameters();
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

        /// <summary>
        /// Unknown names and any exception leave returnValue empty.
        /// </summary>
        public override void InvokeQueryAction(string actionName, out string returnValue)
        {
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

        /// <summary>
        /// An unknown name throws, but the catch below swallows it. Convert.ToInt32 rounds half to
        /// even, so 2.5 becomes 2.
        /// </summary>
        public override void InvokeNonQueryAction(string actionName, double paramValue)
        {
            try
            {
                switch (actionName)
                {
                    case "Set_TargetPosition":
                        PDXCdataService.Set_TargetPosition(paramValue);
                        break;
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
                        PDXCdataService.Set_OpenLoop((PDXCDataService.LoopMode)paramValue);
                        break;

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
                    case "Set_PositionCalibration":
                        PDXCdataService.Set_PositionCalibration();
                        break;
                    case "Set_OpenLoopMoveForward":
                        // strParams must be "mask,group", both within short range. A malformed
                        // value is silently ignored.
                        var paramSplit = strParams.Split(',');
                        short masksForward = Convert.ToInt16(paramSplit[0]);
                        short groupIndex = Convert.ToInt16(paramSplit[1]);
                        PDXCdataService.Set_OpenLoopMoveForward(masksForward, groupIndex);
                        break;
                    case "Set_OpenLoopMoveBack":
                        var paramSplitBack = strParams.Split(',');
                        short masksBack = Convert.ToInt16(paramSplitBack[0]);
                        short groupIndexBack = Convert.ToInt16(paramSplitBack[1]);
                        PDXCdataService.Set_OpenLoopMoveBack(masksBack,groupIndexBack);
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
