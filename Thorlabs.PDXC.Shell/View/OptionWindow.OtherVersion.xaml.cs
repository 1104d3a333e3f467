/*
 * Runs an options dialog with a language list, a dark/light colour list and a settings tab that
 * hosts OptionSettingContent. The constructor fills the lists from the shared localization manager
 * and Settings.Default, then subscribes to the language-changed event and two aggregator events.
 * Language and colour choices apply immediately and are saved to Settings.Default. Closing the
 * window detaches the language handler and the settings view model's events. If the device at
 * index 0 disconnects, the settings tab is hidden and tab 1 is shown.
 */
using Microsoft.Practices.ServiceLocation;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Telerik.Windows.Controls;
using Thorlabs.PDXC.Plugin.Event;
using Thorlabs.PDXC.Plugin.Model;
using Thorlabs.PDXC.Shared;
using Thorlabs.PDXC.Shared.Common;
using Thorlabs.PDXC.Shared.Enums;
using Thorlabs.PDXC.Shared.Events;
using Thorlabs.PDXC.Shared.Interfaces;
using Thorlabs.PDXC.Shared.Localization;
using Thorlabs.PDXC.Shared.Model;
using Thorlabs.PDXC.Shell.Infrastructure;
using Thorlabs.PDXC.Shell.Localization;
using Thorlabs.PDXC.Shell.Properties;
using Thorlabs.PDXC.Shell.ViewModel;

namespace Thorlabs.PDXC.Shell.View
{
    /// <summary>
    /// OptionWindow.xaml 的交互逻辑
    /// </summary>
    public partial class OptionWindow : RadWindow
    {
        private const string DarkThemeName = "Dark";
        private const string LightThemeName = "Light";
        /// <summary>
        /// These static fields are resolved from the service locator the first time the class is
        /// used and are shared by every OptionWindow instance. The locator must therefore be
        /// configured before any window is created.
        /// </summary>
        private static Thorlabs.PDXC.Shared.Localization.LocalizationManager localizationManager = ServiceLocator.Current.GetInstance<Thorlabs.PDXC.Shared.Localization.LocalizationManager>();
        private static LocalizationService localizationService = LocalizationService.GetInstance();
        private static EventAggregator eventAggregator = ServiceLocator.Current.GetInstance<EventAggregator>();

        /// <summary>
        /// Initializes a new instance of the OptionWindow class.
        /// </summary>
        public OptionWindow()
        {
            this.InitializeComponent();
            // Tab 1 with the settings tab collapsed is the same state the disconnect handler
            // returns to. The end of the constructor reveals the settings tab and selects tab 0.
            OptionTabs.SelectedIndex = 1;
            SettingTab.Visibility = Visibility.Collapsed;
            //Language
            languageListBox.ItemsSource = localizationManager.Languages;
            languageListBox.SelectedItem = localizationManager.CurrentLanguage;
            // The localization manager outlives this window, so this subscription is removed in
            // OptionWindow_Closed. Without that, closed windows would keep handling language
            // changes.
            localizationManager.LanguageChangedEvent += LocalizationManager_LanguageChangedEvent;
            // Hidden, unlike Collapsed, keeps the layout space of the language controls, so the
            // rest of the page does not shift.
            if (!ThorlabsProduct.IsSupportMultiLanguage)
            {
                languageTextBlock.Visibility = Visibility.Hidden;
                languageListBox.Visibility = Visibility.Hidden;
            }
            this.Closed += OptionWindow_Closed;

            //Color style
            colorStyleListBox.ItemsSource = new string[]
            {
                localizationService.GetLocalizationString(ShellLocalizationKey.Dark),
                localizationService.GetLocalizationString(ShellLocalizationKey.Light)
            };
            // Index 0 is Dark and index 1 is Light, matching the item order above. Any stored
            // value other than exactly "Dark", including an empty one, selects Light.
            if (Settings.Default.ColorStyle == DarkThemeName)
            {
                colorStyleListBox.SelectedIndex = 0;
            }
            else
            {
                colorStyleListBox.SelectedIndex = 1;
            }

            //Cancel  Event
            eventAggregator.GetEvent<OptionWindowCancelEvent>().Subscribe(CancelOptionWindow);
            //DisConnect Event
            eventAggregator.GetEvent<SingleDeviceDisConnectedEvent>().Subscribe(OnSingleDeviceDisconnected);
            int deviceNum = 0;
            List<string> portNames = ServiceLocator.Current.GetInstance<PDXCDataService>().GetPorts();
            for (int i = 0; i < portNames.Count - 1; i = i + 2)
            {
                if (portNames[i + 1].ToUpper().Contains("PDXC"))
                {
                    deviceNum += 1;
                }
            }
            SettingTab.Visibility = Visibility.Visible;
            OptionTabs.SelectedIndex = 0;
            // A new settings content is created per window. Its view model's subscriptions are
            // released in OptionWindow_Closed.
            OptionSetting.Content = new OptionSettingContent();
        }

        #region UI  EventHandler

        private void OptionWindow_Closed(object sender, EventArgs e)
        {
            // The null-conditional chain skips the unsubscribe when the content or its DataContext
            // is not of the expected type.
            localizationManager.LanguageChangedEvent -= LocalizationManager_LanguageChangedEvent;
            ((OptionSetting.Content as OptionSettingContent)?.DataContext as OptionSettingContentViewModel)?.UnsubscribeEvents();
        }

        private void LocalizationManager_LanguageChangedEvent(object sender, LanguageChangedEventArgs e)
        {
            // Replacing ItemsSource with names in the new language clears the selection to -1,
            // which the selection handler ignores. The old index is then restored, which fires the
            // handler again and reapplies the same style.
            int colorStyleIndex = colorStyleListBox.SelectedIndex;

            colorStyleListBox.ItemsSource = new string[]
            {
                localizationService.GetLocalizationString(ShellLocalizationKey.Dark),
                localizationService.GetLocalizationString(ShellLocalizationKey.Light)
            };
            colorStyleListBox.SelectedIndex = colorStyleIndex;
            eventAggregator.GetEvent<UpdateStatusEvent>().Publish("");
        }
        private void ColorStyleListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A selection cleared by a new ItemsSource (index -1) applies and saves nothing.
            if ((sender as ListBox).SelectedIndex < 0)
            {
                return;
            }
            // Only Material and Fluent themes get a colour style applied. Under any other theme,
            // nothing changes on screen, but the choice is still stored.
            if ((sender as ListBox).SelectedIndex == 0)
            {
                if (AppearanceConfiguration.IsMaterialTheme())
                {
                    ApplicationTheme.SetMaterialColorStyle(ApplicationTheme.MaterialColorStyle.Dark);
                }
                else if (AppearanceConfiguration.IsFluentTheme())
                {
                    ApplicationTheme.SetFluentColorStyle(ApplicationTheme.FluentColorStyle.Dark);
                }
                // The setting is written only when the stored name differs, so reselecting the
                // current style does not rewrite it here.
                if (Settings.Default.ColorStyle != DarkThemeName)
                {
                    Settings.Default.ColorStyle = DarkThemeName;
                    Settings.Default.Save();
                }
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
                if (Settings.Default.ColorStyle != LightThemeName)
                {
                    Settings.Default.ColorStyle = LightThemeName;
                    Settings.Default.Save();
                }
            }
            Settings.Default.Save();
        }

        private void LanguageListBox_Loaded(object sender, RoutedEventArgs e)
        {
            (sender as ListBox).SelectedItem = LocalizationService.GetInstance().CurrentLanguage;
        }

        private void LanguageListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // AddedItems is empty when the selection is cleared, and in that case the language is
            // left alone.
            if (e.AddedItems.Count != 0)
            {
                localizationManager.SetLanguage((e.AddedItems[0]).ToString());
                // The value compared and stored is the manager's CurrentLanguage after
                // SetLanguage, not the raw item text, so Settings holds whatever language the
                // manager actually accepted.
                if (Settings.Default.Language != localizationManager.CurrentLanguage)
                {
                    Settings.Default.Language = localizationManager.CurrentLanguage;
                    Settings.Default.Save();
                }
            }
        }
        #endregion

        #region Event Handler
        private void CancelOptionWindow(IBaseModel model)
        {
            // Any publish of OptionWindowCancelEvent closes this window; the model argument is not
            // used.
            this.Close();
        }

        /// <summary>
        /// handle the event the single device is disconnected
        /// </summary>
        /// <param name="model"></param>
        private void OnSingleDeviceDisconnected(IBaseModel model)
        {
            // The aggregator may raise this event off the UI thread, so the tab changes are
            // marshalled onto the dispatcher. If there is no current Application, nothing happens.
            // Only a disconnect of the device with Index 0 hides the settings tab.
            Application.Current?.Dispatcher.InvokeAsync(() =>
            {
                BaseDeviceModel disconnectModel = model as BaseDeviceModel;
                if (disconnectModel != null && disconnectModel.Index == 0)
                {
                    OptionTabs.SelectedIndex = 1;
                    SettingTab.Visibility = Visibility.Collapsed;
                }
            });
        }
        #endregion
    }
}
