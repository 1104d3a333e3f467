/*
 * Stand-in: the maker's update server can't be had, so the check finds no newer version to
 * download; it reports the version that runs.
 */
using Prism.Mvvm;
using Thorlabs.PDXC.Shared;

namespace Thorlabs.PDXC.Shell.ViewModel
{
    public class UpdateWindowViewModel : BindableBase
    {
        private string status;

        public string CurrentVersion => ThorlabsProduct.Version;

        public string Status
        {
            get => status;
            private set => SetProperty(ref status, value);
        }

        public void RefreshCommandExecute()
        {
            Status = CurrentVersion;
        }

        public void CancelDownload()
        {
        }
    }
}
