/*
 * Exposes the product version, long display name and info URL for binding, reading each from
 * ThorlabsProduct on every get.
 */
using Prism.Commands;
using Prism.Mvvm;
using System.Windows;
using Thorlabs.PDXC.Shared;

namespace Thorlabs.PDXC.Shell.ViewModel
{
    public class HelpWindowViewModel : BindableBase
    {
        public string CurrentVersion => ThorlabsProduct.Version;

        public string ProductLongDisplayName => ThorlabsProduct.ProductLongDisplayName;

        public string ProductInfoUrl => ThorlabsProduct.ProductInfoUrl;

        public HelpWindowViewModel()
        {
        }
    }
}
