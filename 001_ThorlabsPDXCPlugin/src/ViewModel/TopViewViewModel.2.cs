using Prism.Mvvm;

namespace Thorlabs.PDXC.Plugin.ViewModel
{
    /// <summary>
    /// Placeholder view model with no state.
    /// </summary>
    public class TopViewViewModel : BindableBase
    {
        public TopViewViewModel()
        {
        }
    }
}
