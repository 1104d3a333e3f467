/*
 * Backs a device selection window in which friendly names can be edited. Each refresh takes the
 * shared detail list from CommonServices and binds clones of it, so edits stay local until they
 * are confirmed. Confirming sends each changed name to CommonServices, which saves it to settings,
 * and copies the name onto the shared object.
 */
using Prism.Commands;
using Prism.Mvvm;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Thorlabs.PDXC.Shell.Infrastructure;
using Thorlabs.PDXC.Shared.Common;

namespace Thorlabs.PDXC.Shell.ViewModel
{
    public class SelectSingleDeviceWindowViewModel : BindableBase
    {
        public ICommand RefreshCommand { get; set; }

        public ICommand ConfirmCommand { get; set; }


        ObservableCollection<DeviceDetail> deviceDetailList;

        public ObservableCollection<DeviceDetail> DeviceDetailList
        {
            get { return deviceDetailList; }
            set { SetProperty(ref deviceDetailList, value); }
        }

        CommonServices commonServices = CommonServices.GetInstance();

        /// <summary>
        /// The shared detail objects from CommonServices, kept alongside the clones so that Confirm
        /// can compare the two lists by position.
        /// </summary>
        IReadOnlyList<DeviceDetail> PDXCDetailList;

        public SelectSingleDeviceWindowViewModel()
        {
            RefreshCommand = new DelegateCommand(RefreshCommandExecute);

            ConfirmCommand = new DelegateCommand<string>(ConfirmCommandExecute);

            RefreshCommandExecute();
        }


        public void RefreshCommandExecute()
        {
            PDXCDetailList = commonServices.GetAllDevicesDetailList();
            // The field is set directly and the change is raised by hand. The clones must stay in
            // the same order and count as PDXCDetailList, because Confirm pairs them by index.
            deviceDetailList = new ObservableCollection<DeviceDetail>(PDXCDetailList.Select(d => d.Clone()));
            OnPropertyChanged("DeviceDetailList");
        }

        void ConfirmCommandExecute(string sn)
        {
            var count = deviceDetailList.Count;
            for (int i = 0; i < count; i++)
            {
                // Only names that differ are saved, so confirming without edits writes nothing.
                // For example, if only the clone at index 1 was renamed, only that serial's name
                // is persisted and copied back.
                if (deviceDetailList[i].FriendlyName != PDXCDetailList[i].FriendlyName)
                {
                    commonServices.UpdateFriendlyName(deviceDetailList[i].SerialNumber, deviceDetailList[i].FriendlyName);
                    PDXCDetailList[i].FriendlyName = deviceDetailList[i].FriendlyName;
                }
            }
        }
    }
}
