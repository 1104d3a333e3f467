/*
 * Prepares the plugin's UI and environment, either as its own program or hosted inside another WPF
 * application. Init is the entry point. Standalone mode loads Telerik theme dictionaries for the
 * configured theme, while hosted mode runs the plugin bootstrapper, loads the Material theme and
 * fills its palette. Both paths then add the plugin localization service to the shared
 * localization manager and set the work and install directories on ThorlabsProduct. The resource
 * and palette methods change process-wide WPF state, through Application.Current,
 * dependency-property metadata and static Telerik palettes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Microsoft.Win32;
using MaterialPalette = Telerik.Windows.Controls.MaterialPalette;
using Thorlabs.PDXC.Shared;
using Thorlabs.PDXC.Shared.Common;
using Thorlabs.PDXC.Shared.Localization;

namespace Thorlabs.PDXC.Plugin.Plugin
{
    public class PluginExtension
    {
        public static void Init(bool isStandAlone)
        {
            // True takes the theme named by AppearanceConfiguration.ThemeName; false takes the
            // hosted path, which always uses Material.
            if (isStandAlone)
            {
                // Only the theme dictionaries load here; SetPalette is not called, so palette
                // colors and font defaults stay as they are.
                LoadTelerikResourceForPluginUI(AppearanceConfiguration.ThemeName);
            }
            else
            {
                // Hosted mode runs the plugin's own bootstrapper before any resources are loaded.
                PluginBootstrapper bootstrapper = new PluginBootstrapper();
                bootstrapper.Run();
                LoadTelerikResourceForPluginUI("Material");
                // Passes the same name as the line above; SetPalette acts only on "Material" and
                // "Fluent".
                SetPalette("Material");
            }
            LocalizationManager local = LocalizationManager.GetInstance();
            // Getting the instance runs PluginLocalizationService's static constructor, which
            // registers it with PluginLocalizationShell. After this line, both the shell and the
            // shared manager hold that same instance.
            local.AddListener(Localization.PluginLocalizationService.GetInstance());
            SetWorkDirectory(isStandAlone);
        }

        /// <summary>
        /// WorkDirectory is always the current directory. InstallDirectory comes from the running
        /// executable when standalone, or from the registry when hosted. It is left unchanged if
        /// the registry gives no existing folder.
        /// </summary>
        public static void SetWorkDirectory(bool isStandAlone)
        {
            ThorlabsProduct.WorkDirectory = Environment.CurrentDirectory;
            if (isStandAlone)
            {
                // MainModule.FileName is the full path of the executable, so InstallDirectory
                // becomes the folder that contains it.
                ThorlabsProduct.InstallDirectory = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
                return;
            }
            // Registry32 reads the 32-bit view of HKEY_LOCAL_MACHINE, which on 64-bit Windows is
            // the WOW6432Node branch, whatever the bitness of this process.
            RegistryKey RKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            // The key name follows ThorlabsProduct.ProductName; a product name X gives
            // Software\Thorlabs\X. OpenSubKey returns null when that key does not exist.
            RegistryKey RegKey = RKey.OpenSubKey(@"Software\Thorlabs\"+ThorlabsProduct.ProductName);
            if (RegKey != null)
            {
                // A missing AppPath value gives null, which Convert.ToString turns into an empty
                // string. Directory.Exists then returns false, so InstallDirectory keeps its
                // previous value.
                string path = Convert.ToString(RegKey.GetValue("AppPath"));
                if (Directory.Exists(path))
                {
                    ThorlabsProduct.InstallDirectory = path;
                }
            }
            // RegKey is null when the key was absent, hence the null-conditional close; the base
            // key is always opened and always closed.
            RegKey?.Close();
            RKey.Close();
        }

        /// <summary>
        /// Merges three Telerik theme dictionaries and then the plugin's own style dictionary into
        /// the application resources, so Application.Current must be non-null.
        /// </summary>
        public static void LoadTelerikResourceForPluginUI(string themeName)
        {
            List<string> themes = new List<string>();
            themes.Add("System.Windows.xaml");
            themes.Add("Telerik.Windows.Controls.xaml");
            themes.Add("Telerik.Windows.Controls.Input.xaml");
            foreach (string item in themes)
            {
                // For themeName Material and item System.Windows.xaml, this yields
                // /Telerik.Windows.Themes.Material;component/Themes/System.Windows.xaml, a
                // component path into the theme assembly.
                string uri = string.Format(@"/Telerik.Windows.Themes.{0};component/Themes/" + item, themeName);
                ResourceDictionary Rd = new ResourceDictionary() { Source = new Uri(@uri, UriKind.RelativeOrAbsolute) };
                if (!Application.Current.Resources.MergedDictionaries.Contains(Rd))
                {
                    Application.Current.Resources.MergedDictionaries.Add(Rd);
                }
            }
            // With themeName Material this builds Styles/PluginMaterialStyles.xaml. A
            // Plugin{theme}Styles.xaml resource must exist in this assembly for each theme passed
            // in, or setting Source throws.
            string iconStyleStr = string.Format("{0}/{1}Styles.xaml", "Styles", "Plugin" + themeName);
            ResourceDictionary iconStyleRD = new ResourceDictionary()
            { Source = new Uri(string.Format(@"/Thorlabs.PDXC.Plugin;component/{0}", iconStyleStr), UriKind.RelativeOrAbsolute) };
            // This dictionary is added last, with no presence check, so each call appends it
            // again. WPF lookup lets the last merged dictionary win, so these plugin styles
            // override theme resources with the same key.
            Application.Current.Resources.MergedDictionaries.Add(iconStyleRD);
        }

        /// <summary>
        /// Sets Segoe UI as the default font for text elements and TextBlock, then fills the
        /// Telerik palette for the named theme. Any other name changes only the fonts.
        /// </summary>
        public static void SetPalette(string themeName)
        {
            FontFamily fontFamily = new FontFamily("Segoe UI");
            // The override is attempted only while the property's default value differs from Segoe
            // UI; a second OverrideMetadata for the same type throws.
            if (!TextElement.FontFamilyProperty.DefaultMetadata.DefaultValue.Equals(fontFamily))
            {
                TextElement.FontFamilyProperty.OverrideMetadata(typeof(TextElement),
                    new FrameworkPropertyMetadata(fontFamily));
            }

            if (!TextBlock.FontFamilyProperty.DefaultMetadata.DefaultValue.Equals(fontFamily))
            {
                TextBlock.FontFamilyProperty.OverrideMetadata(typeof(TextBlock),
                    new FrameworkPropertyMetadata(fontFamily));
            }
            if (themeName == "Material")
            {
                // Telerik palettes are static, so these values apply to every Material-themed
                // Telerik control in the process, including the host's controls in hosted mode.
                // Sizes ascend from S at 10 through normal at 12 to L at 14.
                MaterialPalette.Palette.FontSizeS = 10.0;
                MaterialPalette.Palette.FontSize = 12.0;
                MaterialPalette.Palette.FontSizeL = 14.0;
                MaterialPalette.Palette.FontFamily = new FontFamily("Segoe UI");
                // Color strings use #AARRGGBB with alpha first: #FFD1EC3C is fully opaque,
                // #40FFFFFF is white at alpha 0x40 (64 of 255, about 25%), and #00FFFFFF is fully
                // transparent. ConvertFromString returns object, hence the cast, and a malformed
                // string throws.
                MaterialPalette.Palette.AccentNormalColor = (System.Windows.Media.Color)ColorConverter.ConvertFromString("#FFD1EC3C");
                MaterialPalette.Palette.AccentHoverColor = (System.Windows.Media.Color)ColorConverter.ConvertFromString("#FFE4F577");
                MaterialPalette.Palette.AccentPressedColor = (System.Windows.Media.Color)ColorConverter.ConvertFromString("#FF8CBD18");
                MaterialPalette.Palette.DividerColor = (System.Windows.Media.Color)ColorConverter.ConvertFromString("#40FFFFFF");
                MaterialPalette.Palette.IconColor = (System.Windows.Media.Color)ColorConverter.ConvertFromString("#FFF2F2F2");
                MaterialPalette.Palette.MainColor = (System.Windows.Media.Color)ColorConverter.ConvertFromString("#FF252525");
                MaterialPalette.Palette.MarkerColor = (System.Windows.Media.Color)ColorConverter.ConvertFromString("#FFFFFFFF");
                MaterialPalette.Palette.ValidationColor = (System.Windows.Media.Color)ColorConverter.ConvertFromString("#FFD50000");
                MaterialPalette.Palette.ComplementaryColor = (System.Windows.Media.Color)ColorConverter.ConvertFromString("#FF5F5F5F");
                MaterialPalette.Palette.AlternativeColor = (System.Windows.Media.Color)ColorConverter.ConvertFromString("#FF3F3F3F");
                MaterialPalette.Palette.MarkerInvertedColor = (System.Windows.Media.Color)ColorConverter.ConvertFromString("#FFFFFFFF");
                MaterialPalette.Palette.PrimaryColor = (System.Windows.Media.Color)ColorConverter.ConvertFromString("#FF0D0D0D");
                MaterialPalette.Palette.PrimaryNormalColor = (System.Windows.Media.Color)ColorConverter.ConvertFromString("#FF0086AF");
                MaterialPalette.Palette.PrimaryFocusColor = (System.Windows.Media.Color)ColorConverter.ConvertFromString("#FF009fc4");
                MaterialPalette.Palette.PrimaryHoverColor = (System.Windows.Media.Color)ColorConverter.ConvertFromString("#FF006F94");
                MaterialPalette.Palette.PrimaryPressedColor = (System.Windows.Media.Color)ColorConverter.ConvertFromString("#FF005B70");
                MaterialPalette.Palette.RippleColor = (System.Windows.Media.Color)ColorConverter.ConvertFromString("#FF000000");
                MaterialPalette.Palette.ReadOnlyBackgroundColor = (System.Windows.Media.Color)ColorConverter.ConvertFromString("#00FFFFFF");
                MaterialPalette.Palette.ReadOnlyBorderColor = (System.Windows.Media.Color)ColorConverter.ConvertFromString("#FF7F7F7F");
                // Opacity values are fractions from 0 to 1; for example, 0.26 leaves disabled
                // content at about a quarter of full opacity.
                MaterialPalette.Palette.PrimaryOpacity = 0.87;
                MaterialPalette.Palette.SecondaryOpacity = 0.54;
                MaterialPalette.Palette.DisabledOpacity = 0.26;
                MaterialPalette.Palette.DividerOpacity = 0.38;
            }
            else if (themeName == "Fluent")
            {
                // Fluent gets the same font sizes and family as Material but its own colors,
                // several of them translucent white, such as #33FFFFFF at alpha 0x33 (51 of 255,
                // 20%).
                Telerik.Windows.Controls.FluentPalette.Palette.FontSizeS = 10.0;
                Telerik.Windows.Controls.FluentPalette.Palette.FontSize = 12.0;
                Telerik.Windows.Controls.FluentPalette.Palette.FontSizeL = 14.0;
                Telerik.Windows.Controls.FluentPalette.Palette.FontFamily = new FontFamily("Segoe UI");
                Telerik.Windows.Controls.FluentPalette.Palette.AccentColor = (System.Windows.Media.Color)ColorConverter.ConvertFromString("#FF0086AF");
                Telerik.Windows.Controls.FluentPalette.Palette.AccentFocusedColor = (System.Windows.Media.Color)ColorConverter.ConvertFromString("#FF009fc4");
                Telerik.Windows.Controls.FluentPalette.Palette.AccentMouseOverColor = (System.Windows.Media.Color)ColorConverter.ConvertFromString("#FF00BFE8");
                Telerik.Windows.Controls.FluentPalette.Palette.AccentPressedColor = (System.Windows.Media.Color)ColorConverter.ConvertFromString("#FF005B70");
                Telerik.Windows.Controls.FluentPalette.Palette.AlternativeColor = (System.Windows.Media.Color)ColorConverter.ConvertFromString("#FF2B2B2B");
                Telerik.Windows.Controls.FluentPalette.Palette.BasicColor = (System.Windows.Media.Color)ColorConverter.ConvertFromString("#4CFFFFFF");
                Telerik.Windows.Controls.FluentPalette.Palette.BasicSolidColor = (System.Windows.Media.Color)ColorConverter.ConvertFromString("#FF4C4C4C");
                Telerik.Windows.Controls.FluentPalette.Palette.ComplementaryColor = (System.Windows.Media.Color)ColorConverter.ConvertFromString("#FF333333");
                Telerik.Windows.Controls.FluentPalette.Palette.IconColor = (System.Windows.Media.Color)ColorConverter.ConvertFromString("#CCFFFFFF");
                Telerik.Windows.Controls.FluentPalette.Palette.MainColor = (System.Windows.Media.Color)ColorConverter.ConvertFromString("#33FFFFFF");
                Telerik.Windows.Controls.FluentPalette.Palette.MarkerColor = (System.Windows.Media.Color)ColorConverter.ConvertFromString("#FFFFFFFF");
                Telerik.Windows.Controls.FluentPalette.Palette.MarkerInvertedColor = (System.Windows.Media.Color)ColorConverter.ConvertFromString("#FFFFFFFF");
                Telerik.Windows.Controls.FluentPalette.Palette.MarkerMouseOverColor = (System.Windows.Media.Color)ColorConverter.ConvertFromString("#FF000000");
                Telerik.Windows.Controls.FluentPalette.Palette.MouseOverColor = (System.Windows.Media.Color)ColorConverter.ConvertFromString("#4CFFFFFF");
                Telerik.Windows.Controls.FluentPalette.Palette.PressedColor = (System.Windows.Media.Color)ColorConverter.ConvertFromString("#26FFFFFF");
                Telerik.Windows.Controls.FluentPalette.Palette.PrimaryBackgroundColor = (System.Windows.Media.Color)ColorConverter.ConvertFromString("#FF0D0D0D");
                Telerik.Windows.Controls.FluentPalette.Palette.PrimaryColor = (System.Windows.Media.Color)ColorConverter.ConvertFromString("#66FFFFFF");
                Telerik.Windows.Controls.FluentPalette.Palette.PrimaryMouseOverColor = (System.Windows.Media.Color)ColorConverter.ConvertFromString("#FFFFFFFF");
                Telerik.Windows.Controls.FluentPalette.Palette.ReadOnlyBackgroundColor = (System.Windows.Media.Color)ColorConverter.ConvertFromString("#00FFFFFF");
                Telerik.Windows.Controls.FluentPalette.Palette.ReadOnlyBorderColor = (System.Windows.Media.Color)ColorConverter.ConvertFromString("#FF4C4C4C");
                Telerik.Windows.Controls.FluentPalette.Palette.ValidationColor = (System.Windows.Media.Color)ColorConverter.ConvertFromString("#FFE81123");
                // Disabled content is dimmed to 0.3 and read-only content to 0.5, while
                // InputOpacity 1.0 keeps inputs fully opaque.
                Telerik.Windows.Controls.FluentPalette.Palette.DisabledOpacity = 0.3;
                Telerik.Windows.Controls.FluentPalette.Palette.InputOpacity = 1.0;
                Telerik.Windows.Controls.FluentPalette.Palette.ReadOnlyOpacity = 0.5;
            }
        }
    }
}
