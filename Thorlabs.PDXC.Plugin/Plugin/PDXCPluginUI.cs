/*
 * Hands out the plugin's views. The main content is created on first request and the same instance
 * is returned afterwards.
 */
using System.Windows;
using Prism.Events;
using Prism.Unity;
using Thorlabs.PDXC.Plugin.ViewModel;
using Thorlabs.PDXC.Shared.Enums;
using Thorlabs.PDXC.Shared.Interfaces;
using Thorlabs.PDXC.Shared.Model;
using Thorlabs.PluginInterfaces;

namespace Thorlabs.PDXC.Plugin.Plugin
{
    public class PDXCPluginUI : IPluginUI
	{
        private View.TopView topContent;
        private View.MainContent mainContent;

		public PDXCPluginUI()
		{
		}

		public FrameworkElement GetMainView()
		{
			if (this.mainContent == null)
			{
				this.mainContent = new View.MainContent();
			}
			return this.mainContent;
		}

		public FrameworkElement GetTopView()
		{
            if (this.topContent == null)
            {
                this.topContent = new View.TopView();
            }
			// Returns null in every case; the TopView built above is kept in the field but not
			// handed out.
			return null;
		}
	}
}
