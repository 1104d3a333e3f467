/*
 * Supplies an empty bindable view model for the top view; it holds no state and defines no
 * commands.
 */
using Prism.Commands;
using Prism.Mvvm;
using Thorlabs.PDXC.Plugin.View;
using Thorlabs.PDXC.Shared.Helper;
using Thorlabs.PDXC.Shared.Interfaces;
using Thorlabs.PDXC.Shared.Localization;

namespace Thorlabs.PDXC.Plugin.ViewModel
{
    public class TopViewViewModel : BindableBase
    {
        public TopViewViewModel()
        {
        }

    }
}
