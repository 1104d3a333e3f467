/*
 * Exposes the product's version, long display name and information URL from ThorlabsProduct as
 * read-only properties for binding in the help window.
 */
using Prism.Mvvm;
using Thorlabs.PDXC.Shared;

namespace Thorlabs.PDXC.Shell.ViewModel
{
    public class HelpWindowViewModel : BindableBase
    {
        public string CurrentVersion
        {
            get { return ThorlabsProduct.Version; }
        }

        public string ProductLongDisplayName
        {
            get { return ThorlabsProduct.ProductLongDisplayName; }
        }

        public string ProductInfoUrl
        {
            get { return ThorlabsProduct.ProductInfoUrl; }
        }
    }
}
