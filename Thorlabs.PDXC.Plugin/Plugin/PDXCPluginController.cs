/*
 * Maps the host's connect, disconnect, status and language calls onto the MainContentViewModel
 * taken from the UI's main view. That DataContext must already be a MainContentViewModel when the
 * controller is constructed, because the controller passes itself to it straight away.
 */
using System;
using Thorlabs.PDXC.Plugin.ViewModel;
using Thorlabs.PDXC.Shared;
using Thorlabs.PDXC.Shared.Common;
using Thorlabs.PDXC.Shared.Interfaces;
using Thorlabs.PDXC.Shared.Localization;
using Thorlabs.PluginInterfaces;
using Prism.Unity;
using Thorlabs.PDXC.Shared.Enums;
using Prism.Events;
using Thorlabs.PDXC.Plugin.Enums;
using Thorlabs.PDXC.Plugin.Properties;
using System.Windows;
using System.Windows.Controls;
using Thorlabs.PDXC.Plugin.Model;
using Thorlabs.PDXC.Plugin.View;
using Thorlabs.PDXC.Shared.Model;
using Thorlabs.PDXC.Shared.Helper;

namespace Thorlabs.PDXC.Plugin.Plugin
{
    public class PDXCPluginController : PluginControler
    {
        private readonly MainContentViewModel mainViewModel;
        private readonly LocalizationManager localizationManager;

        public PDXCPluginController(PDXCPluginUI ui)
        {
            this.localizationManager = LocalizationManager.GetInstance();
            mainViewModel = ui.GetMainView().DataContext as MainContentViewModel;
            mainViewModel.SetPluginControler(this);
        }

        public override void Connect(string id)
        {
            // A negative result from the view model becomes an exception. The serial number is
            // stored on ThorlabsProduct only after a successful connect.
            if (mainViewModel.Connect(id) < 0)
            {
                throw new Exception("connect failed");
            }
            ThorlabsProduct.SerialNo = id;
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
            // The language switches only when it differs from the current one, so repeating the
            // same id does nothing.
            if (this.localizationManager.CurrentLanguage != lanId)
            {
                this.localizationManager.SetLanguage(lanId);
            }
        }
    }
}
