/*
 * Shows the shared device list so the user can edit friendly names without changing the shared
 * objects until they confirm. Refresh takes the list from CommonServices and binds a collection
 * built from each entry's Clone(). Confirm saves every edited name through CommonServices and
 * writes it back to the shared entry.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Thorlabs.PDXC.Shared.Common;
using System.Windows.Input;
using Thorlabs.PDXC.Plugin.Model;
using Microsoft.Practices.ServiceLocation;
using Thorlabs.PDXC.Shell.Infrastructure;

namespace Thorlabs.PDXC.Shell.ViewModel
{
    public class SelectSingleDeviceWindowViewModel : BindableBase
    {
        public ICommand RefreshCommand { get; set; }

        public ICommand ConfirmCommand { get; set; }

        private ObservableCollection<DeviceDetail> deviceDetailList = null;
        public ObservableCollection<DeviceDetail> DeviceDetailList
        {
            get { return deviceDetailList; }
            set { this.SetProperty<ObservableCollection<DeviceDetail>>(ref deviceDetailList, value); }
        }

        /// <summary>
        /// Holds the list instance owned by CommonServices, in the same order as DeviceDetailList.
        /// </summary>
        private IReadOnlyList<DeviceDetail> PDXCDetailList = null;

        private readonly CommonServices commonServices = CommonServices.GetInstance();

        public SelectSingleDeviceWindowViewModel()
        {
            this.RefreshCommand = new DelegateCommand(this.RefreshCommandExecute);

            this.ConfirmCommand = new DelegateCommand<string>(this.ConfirmCommandExecute);

            this.RefreshCommandExecute();
        }

        /// <summary>
        /// The sn argument is not used. Entries are paired by index, which holds only while both
        /// lists come from the same refresh.
        /// </summary>
        private void ConfirmCommandExecute(string sn)
        {
            // Only handle friendly name to commonservice

            for (int i = deviceDetailList.Count, j = 0; j < i; j++)
            {
                if (deviceDetailList[j].FriendlyName != PDXCDetailList[j].FriendlyName)
                {
                    commonServices.UpdateFriendlyName(deviceDetailList[j].SerialNumber, deviceDetailList[j].FriendlyName);
                    PDXCDetailList[j].FriendlyName = deviceDetailList[j].FriendlyName;
                }
            }
        }


        /// <summary>
        /// Assigns the field directly and then raises the change by name, so the new collection
        /// reaches the view.
        /// </summary>
        public void RefreshCommandExecute()
        {
            this.PDXCDetailList = commonServices.GetAllDevicesDetailList();

            this.deviceDetailList = new ObservableCollection<DeviceDetail>(this.PDXCDetailList.Select(d => d.Clone()));

            OnPropertyChanged("DeviceDetailList");
        }
    }
}
