/*
 * Starts the WPF application on Prism with a Unity container. CreateShell picks and merges a
 * Telerik theme, then subscribes the shell and plugin localization services to the shared
 * localization manager and restores the saved language. It then registers that manager in the
 * container before resolving and showing MainWindow, which reads the manager through the service
 * locator in a static field. After the base module load, a common services entry is created. View
 * models are found by a naming rule tied to each view's namespace and type name.
 */
using System;
using System.Configuration;
using System.Windows;
using Telerik.Windows.Controls;
using Prism.Unity;
using Microsoft.Practices.Unity;
using Thorlabs.PDXC.Shared.Localization;
using LocalizationManager = Thorlabs.PDXC.Shared.Localization.LocalizationManager;
using System.Collections.Generic;
using Thorlabs.PDXC.Shell.View;
using Prism.Mvvm;
using System.Reflection;
using System.Globalization;
using Thorlabs.PDXC.Shell.Infrastructure;
using Thorlabs.PDXC.Shell.Localization;

namespace Thorlabs.PDXC.Shell
{
    class CustomBootstrapper : UnityBootstrapper
    {
        protected override DependencyObject CreateShell()
        {
            // A missing key yields null, which fails both comparisons and so also falls back to
            // Material.
            string theme = ConfigurationManager.AppSettings["TelerikTheme"];
            if (theme != "Material" && theme != "Fluent")
            {
                theme = "Material";
            }
            // The theme is applied before any window is resolved, so the merged dictionaries are
            // already in application resources when MainWindow's XAML loads.
            SetCurrentTheme(theme);

            LocalizationManager manager = LocalizationManager.GetInstance();
            manager.AddListener(LocalizationService.GetInstance());
            // The plugin's texts show before any device connects, so its service follows the
            // language from the start too.
            manager.AddListener(Plugin.Localization.PluginLocalizationService.GetInstance());

            // On first run the saved language is empty, so the manager's current language is
            // stored as the preference and the comparison below then finds them equal.
            if (string.IsNullOrEmpty(Thorlabs.PDXC.Shell.Properties.Settings.Default.Language))
            {
                Thorlabs.PDXC.Shell.Properties.Settings.Default.Language = manager.CurrentLanguage;
                Thorlabs.PDXC.Shell.Properties.Settings.Default.Save();
            }
            // If SetLanguage throws for the saved name, the catch falls back to the first entry of
            // Languages and saves that name, so the next start does not retry the same value.
            if (Thorlabs.PDXC.Shell.Properties.Settings.Default.Language != manager.CurrentLanguage)
            {
                //defensive coding, check language resource file defined.
                try
                {
                    manager.SetLanguage(Thorlabs.PDXC.Shell.Properties.Settings.Default.Language);
                }
                catch
                {
                    manager.SetLanguage(manager.Languages[0]);
                    Thorlabs.PDXC.Shell.Properties.Settings.Default.Language = manager.CurrentLanguage;
                    Thorlabs.PDXC.Shell.Properties.Settings.Default.Save();
                }
            }

            Container.RegisterInstance<LocalizationManager>(manager);

            // Resolving through the container lets Unity supply the EventAggregator that
            // MainWindow's constructor takes.
            MainWindow window = Container.Resolve<MainWindow>();
            window.Show();

            // MainWindow is a RadWindow hosted inside a WPF Window, so the Window found up the
            // parent chain becomes Application.Current.MainWindow.
            Application.Current.MainWindow = window.ParentOfType<Window>();
            return window;
        }

        /// <summary>
        /// Merges the six Telerik theme dictionaries, then the application's own style dictionary,
        /// then sets the font family and a color style from the saved ColorStyle, where any value
        /// other than "Dark" gives Light.
        /// </summary>
        private void SetCurrentTheme(string themeName)
        {
            Shared.Common.AppearanceConfiguration.ThemeName = themeName;
            List<string> themeTelerikKeys = new List<string>();
            themeTelerikKeys.Add("System.Windows.xaml");
            themeTelerikKeys.Add("Telerik.Windows.Controls.xaml");
            themeTelerikKeys.Add("Telerik.Windows.Controls.Input.xaml");
            themeTelerikKeys.Add("Telerik.Windows.Controls.Navigation.xaml");
            themeTelerikKeys.Add("Telerik.Windows.Controls.RibbonView.xaml");
            themeTelerikKeys.Add("Telerik.Windows.Controls.GridView.xaml");

            foreach (string themeTelerikKey in themeTelerikKeys)
            {
                // For example, themeName "Fluent" and key "Telerik.Windows.Controls.xaml" give
                // "/Telerik.Windows.Themes.Fluent;component/Themes/Telerik.Windows.Controls.xaml".
                string themePath = string.Format("/Telerik.Windows.Themes.{0};component/Themes/" + themeTelerikKey, themeName);
                ResourceDictionary resourceDict = new ResourceDictionary { Source = new Uri(themePath, UriKind.RelativeOrAbsolute) };

                if (!Application.Current.Resources.MergedDictionaries.Contains(resourceDict))
                {
                    Application.Current.Resources.MergedDictionaries.Add(resourceDict);
                }
            }

            // The style dictionary is merged after the Telerik ones, so for duplicate keys its
            // resources win over theirs.
            string stylePath = string.Format("/PDXC;component/{0}/{1}Styles.xaml", "Styles", "Thorlabs" + themeName);
            ResourceDictionary style = new ResourceDictionary { Source = new Uri(stylePath, UriKind.RelativeOrAbsolute) };
            Application.Current.Resources.MergedDictionaries.Add(style);

            if (themeName == "Material")
            {
                ApplicationTheme.SetMaterialFontFamily();
                if (Thorlabs.PDXC.Shell.Properties.Settings.Default.ColorStyle == "Dark")
                {
                    ApplicationTheme.SetMaterialColorStyle(ApplicationTheme.MaterialColorStyle.Dark);
                }
                else
                {
                    ApplicationTheme.SetMaterialColorStyle(ApplicationTheme.MaterialColorStyle.Light);
                }
            }
            else if (themeName == "Fluent")
            {
                //Fluent no injected font family in xaml resource columns header shows small font size not match with row font family
                ApplicationTheme.SetFluentFontFamily();
                if (Thorlabs.PDXC.Shell.Properties.Settings.Default.ColorStyle == "Dark")
                {
                    ApplicationTheme.SetFluentColorStyle(ApplicationTheme.FluentColorStyle.Dark);
                }
                else
                {
                    ApplicationTheme.SetFluentColorStyle(ApplicationTheme.FluentColorStyle.Light);
                }
            }
        }

        protected override void InitializeShell()
        {

        }
        
        /// <summary>
        /// Base module loading runs first, so the common services entry is created only after Prism
        /// has initialized the modules.
        /// </summary>
        protected override void InitializeModules()
        {
            base.InitializeModules();

            CommonServices.GetInstance().CreateEntry();
        }

        protected override void ConfigureViewModelLocator()
        {
            base.ConfigureViewModelLocator();

            // For example "A.View.FooView" maps to "A.ViewModel.FooViewModel" (suffix "Model"
            // because the name ends in View), and "A.View.Foo" maps to "A.ViewModel.FooViewModel".
            ViewModelLocationProvider.SetDefaultViewTypeToViewModelTypeResolver((viewType) =>
            {
                var viewIdentity = viewType.FullName;

                viewIdentity = viewIdentity.Replace(".View.", ".ViewModel.");
                String assemblyName = viewType.GetTypeInfo().Assembly.FullName;
                String suffix = viewIdentity.EndsWith("View") ? "Model" : "ViewModel";

                var viewModelFullName = String.Format(CultureInfo.InvariantCulture, "{0}{1}", viewIdentity, suffix);
                
                // Lookup stays in the view's own assembly, and throwOnError true makes a missing
                // view model type throw instead of returning null.
                return viewType.GetTypeInfo().Assembly.GetType(viewModelFullName, true);
            });
        }
    }
}
