using Microsoft.Practices.ServiceLocation;
using Microsoft.Practices.Unity;
using Prism.Unity;
using Thorlabs.PDXC.Plugin.ViewModel;
using Thorlabs.PDXC.Shared.Interfaces;
using Thorlabs.PDXC.Shared.Common;
using Thorlabs.PDXC.Shared.Helper;
using Thorlabs.PDXC.Shared.Base;

namespace Thorlabs.PDXC.Plugin.Plugin
{
    /// <summary>
    /// Bootstrapper with no overrides; it uses the UnityBootstrapper defaults.
    /// </summary>
    class PluginBootstrapper : UnityBootstrapper
    {
        public PluginBootstrapper()
        {
        }
    }
}
