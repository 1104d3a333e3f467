/*
 * Code-behind for the shell window. The constructor subscribes to device connect events on the UI
 * thread and queues the view model's self-connect through the dispatcher. Each connect or
 * disconnect event swaps the main content between the plugin's main view and nothing, and flips
 * the connect ribbon button's image and text. The language and color-style menu handlers apply a
 * choice through the localization manager or ApplicationTheme, save it in user settings and
 * uncheck the other items sharing the clicked item's Tag. The Loaded handlers set the initial
 * check marks.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using Microsoft.Practices.Unity;
using Telerik.Windows.Controls;
using Thorlabs.PDXC.Plugin;
using Thorlabs.PDXC.Shared.Common;
using Thorlabs.PDXC.Shared.Localization;
using LocalizationManager = Thorlabs.PDXC.Shared.Localization.LocalizationManager;
using Thorlabs.PDXC.Plugin.Event;
using Prism.Events;
using Thorlabs.PDXC.Shared;
using Thorlabs.PDXC.Shell.Localization;
using Thorlabs.PDXC.Shell.ViewModel;
using Microsoft.Practices.ServiceLocation;
using System.Collections.Generic;
using Thorlabs.PDXC.Shell.Infrastructure;
using System.Threading.Tasks;

namespace Thorlabs.PDXC.Shell.View
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    /// 
    public partial class MainWindow : RadWindow
    {
        private MainWindowViewModel vm;
        /// <summary>
        /// Static fields initialize on first use of the type, so the manager has to be registered
        /// in the container beforehand; the bootstrapper does this before resolving the window.
        /// </summary>
        private static LocalizationManager localizationManager = ServiceLocator.Current.GetInstance<LocalizationManager>();
        private static LocalizationService localizationService = LocalizationService.GetInstance();

        private const string DarkThemeName = "Dark";
        private const string LightThemeName = "Light";

        public MainWindow(EventAggregator eventAggregator)
        {
            InitializeComponent();
            // ThreadOption.UIThread delivers the event on the UI thread, so the connect branch
            // touches controls directly.
            eventAggregator.GetEvent<ConnectDeviceEvent>().Subscribe(OnDeviceConnected, ThreadOption.UIThread);

            Header = ThorlabsProduct.ProductShortDisplayName;

            vm = this.DataContext as MainWindowViewModel;
            this.DataContext = vm;

            // The task only posts SelfConnect to the dispatcher; InvokeAsync queues it, so it runs
            // later on the UI thread, after the constructor has returned, rather than during
            // construction.
            Task.Factory.StartNew(() =>
            {
                //we need window load complete then run the command otherwise employee home will start query devices
                // in invalid state
                this.
                Dispatcher.
                InvokeAsync(() =>
                {
                    vm.SelfConnect();
                });
            });

            this.Loaded += MainWindow_Loaded;
            // ClosingCommand runs once the window has closed; the null check covers a DataContext
            // that is not a MainWindowViewModel.
            this.Closed += (sender, e) => vm?.ClosingCommand.Execute(null);
        }

        /// <summary>
        /// The hosting WPF Window is the logical parent; setting SizeToContent to WidthAndHeight
        /// makes it fit the content instead of keeping its minimum size.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            //Telerik.Windows.Controls.RadWindow form 2023.2.710.314 change to inherit from CompactWindow, which
            //has default MinWidth = 385 and MinHeight = 240, trigger window resize
            Window window = LogicalTreeHelper.GetParent(this) as Window;
            if (window != null)
            {
                window.SizeToContent = SizeToContent.WidthAndHeight;
            }
        }

        private void OnDeviceConnected(DeviceDetail device)
        {
            // With multiple connections allowed this handler changes nothing, not even the header,
            // because it returns before the final assignment.
            if (ThorlabsProduct.IsAllowMultiConnection)
            {
                return;
            }
            if (device != null)
            {
                // The plugin's main view replaces the content, and the button switches to the
                // broken-link image and the localized disconnect text.
                MainContent.Content = device.Plugin.GetPluginUI().GetMainView();
                connectButton.LargeImage = (ImageSource)this.Resources["Link_Broken_OutlineDrawingImage"];
                RibbonButtonHelper.SetAttachedSmallImage(connectButton, (ImageSource)this.Resources["Link_Broken_OutlineDrawingImage"]);
                connectButton.Text = localizationService.GetLocalizationString(ShellLocalizationKey.DisconnectRibbonButton);

                // SerialNo holds the connected device's serial number; the disconnect branch
                // resets it to an empty string.
                ThorlabsProduct.SerialNo = device.SerialNumber;
            }
            else
            {
                // A null device means disconnect; Dispatcher.Invoke runs the action synchronously,
                // and inline when the caller is already on the UI thread.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    MainContent.Content = null;
                    connectButton.LargeImage = (ImageSource)this.Resources["Link_OutlineDrawingImage"];
                    RibbonButtonHelper.SetAttachedSmallImage(connectButton, (ImageSource)this.Resources["Link_OutlineDrawingImage"]);
                    connectButton.Text = localizationService.GetLocalizationString(ShellLocalizationKey.ConnectRibbonButton);
                    ThorlabsProduct.SerialNo = "";
                }));
            }


            Header = device == null ? ThorlabsProduct.ProductShortDisplayName : ThorlabsProduct.ProductShortDisplayName;
        }

        private void RadMenuItemExit_Click(object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The clicked item's Header text is passed as the language name. After switching, an
        /// UpdateStatusEvent with an empty string is published, and the manager's current language,
        /// not the header, is saved.
        /// </summary>
        private void MenuItemLanguage_Click(object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            if (sender != null)
            {
                localizationManager.SetLanguage(((sender as RadMenuItem).Header).ToString());
                ServiceLocator.Current.GetInstance<EventAggregator>().GetEvent<Thorlabs.PDXC.Shared.Events.UpdateStatusEvent>().Publish("");
                Thorlabs.PDXC.Shell.Properties.Settings.Default.Language = localizationManager.CurrentLanguage;
                Thorlabs.PDXC.Shell.Properties.Settings.Default.Save();
            }

            // OriginalSource can be a nested item rather than sender; only checkable items with a
            // Tag take part in unchecking their group.
            RadMenuItem originalSource = e.OriginalSource as RadMenuItem;
            if (originalSource.IsCheckable && originalSource.Tag != null)
            {
                List<RadMenuItem> siblingItems = GetSiblingGroupItems(originalSource);
                if (siblingItems != null)
                {
                    foreach (RadMenuItem siblingItem in siblingItems)
                    {
                        if (siblingItem != originalSource)
                        {
                            siblingItem.IsChecked = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each time the menu loads, it checks the item whose Header equals the current language
        /// and unchecks every other item.
        /// </summary>
        private void RadMenuItemLanguage_Loaded(object sender, RoutedEventArgs e)
        {
            RadMenuItem languageParent = sender as RadMenuItem;
            foreach (RadMenuItem lanItem in languageParent.Items)
            {
                if (lanItem.Header.ToString() == localizationManager.CurrentLanguage)
                {
                    lanItem.IsChecked = true;
                }
                else
                {
                    lanItem.IsChecked = false;
                }
            }
        }

        #region telerik theme menu
        /// <summary>
        /// The header is compared with the localized Dark text, so any other item counts as Light.
        /// The stored setting is always "Dark" or "Light", and on a theme that is neither Material
        /// nor Fluent only the setting changes.
        /// </summary>
        private void MenuItemTheme_Click(object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            if (sender != null)
            {
                if (((sender as RadMenuItem).Header).ToString() == localizationService.GetLocalizationString(ShellLocalizationKey.Dark))
                {
                    if (AppearanceConfiguration.IsMaterialTheme())
                    {
                        ApplicationTheme.SetMaterialColorStyle(ApplicationTheme.MaterialColorStyle.Dark);
                    }
                    else if (AppearanceConfiguration.IsFluentTheme())
                    {
                        ApplicationTheme.SetFluentColorStyle(ApplicationTheme.FluentColorStyle.Dark);
                    }
                    //for some reason if put this setting into SetColorStyle in ApplicationTheme.cs, save not work
                    //background light/theme change not work well
                    Thorlabs.PDXC.Shell.Properties.Settings.Default.ColorStyle = DarkThemeName;
                }
                else
                {
                    if (AppearanceConfiguration.IsMaterialTheme())
                    {
                        ApplicationTheme.SetMaterialColorStyle(ApplicationTheme.MaterialColorStyle.Light);
                    }
                    else if (AppearanceConfiguration.IsFluentTheme())
                    {
                        ApplicationTheme.SetFluentColorStyle(ApplicationTheme.FluentColorStyle.Light);
                    }

                    Thorlabs.PDXC.Shell.Properties.Settings.Default.ColorStyle = LightThemeName;
                }

                Thorlabs.PDXC.Shell.Properties.Settings.Default.Save();
            }

            RadMenuItem originalSource = e.OriginalSource as RadMenuItem;
            // Attempt to turn off sibling menu item IsChecked state
            if (originalSource.IsCheckable && originalSource.Tag != null)
            {
                List<RadMenuItem> siblingItems = GetSiblingGroupItems(originalSource);
                if (siblingItems != null)
                {
                    foreach (RadMenuItem siblingItem in siblingItems)
                    {
                        if (siblingItem != originalSource)
                        {
                            siblingItem.IsChecked = false;
                        }
                    }
                }
            }
        }
        private void RadMenuItemTheme_Loaded(object sender, RoutedEventArgs e)
        {
            RadMenuItem themeParent = sender as RadMenuItem;
            // The first child is treated as the Dark item and the second as Light, so any saved
            // value other than "Dark" checks the second; the other item is not unchecked here.
            if (Thorlabs.PDXC.Shell.Properties.Settings.Default.ColorStyle == DarkThemeName)
            {
                (themeParent.Items[0] as RadMenuItem).IsChecked = true;
            }
            else
            {
                (themeParent.Items[1] as RadMenuItem).IsChecked = true;
            }
        }

        // find grouped menu item, and turn off other grouped item's ischecked, prism bug 8856822
        private List<RadMenuItem> GetSiblingGroupItems(RadMenuItem currentItem)
        {
            // A missing parent RadMenuItem returns null, which both callers skip.
            RadMenuItem parentItem = currentItem.ParentOfType<RadMenuItem>();
            if (parentItem == null)
            {
                return null;
            }

            List<RadMenuItem> items = new List<RadMenuItem>();
            // Collects the containers whose Tag equals the current item's Tag, including the
            // current item itself, which callers skip by reference; items without a generated
            // container give null and are left out.
            foreach (var item in parentItem.Items)
            {
                RadMenuItem menuItem = parentItem.ItemContainerGenerator.ContainerFromItem(item) as RadMenuItem;
                if (menuItem != null && menuItem.Tag != null && menuItem.Tag.Equals(currentItem.Tag))
                {
                    items.Add(menuItem);
                }
            }

            return items;
        }
        #endregion
    }
}
