/*
 * Declares an empty Unity bootstrapper that adds nothing to UnityBootstrapper.
 */
using Prism.Unity;


namespace Thorlabs.PDXC.Plugin.Plugin
{
    class PluginBootstrapper : UnityBootstrapper
    {
        public PluginBootstrapper()
        {
        }

    }
}
