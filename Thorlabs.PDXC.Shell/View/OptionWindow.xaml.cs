/*
 * Lets the user choose a dark or light colour style and a UI language, and hosts an
 * OptionSettingContent page in its first tab. The constructor fills both list boxes from the
 * static localization objects and the saved settings, then subscribes to language changes and to
 * two event-aggregator events. The selection handlers apply the theme or language at once and
 * write the choice to Settings.Default. A language change rebuilds the translated colour-style
 * names and keeps the selected index. Closing the window detaches the language handler and asks
 * the settings view model to drop its subscriptions.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Practices.ServiceLocation;
using Prism.Events;
using Telerik.Windows.Controls;
using Thorlabs.PDXC.Shared;
using Thorlabs.PDXC.Shared.Common;
using Thorlabs.PDXC.Shared.Enums;
using Thorlabs.PDXC.Shared.Events;
using Thorlabs.PDXC.Shared.Interfaces;
using Thorlabs.PDXC.Shared.Localization;
using Thorlabs.PDXC.Shared.Model;
using Thorlabs.PDXC.Plugin.Event;
using Thorlabs.PDXC.Plugin.Model;
using Thorlabs.PDXC.Shell.Localization;
using Thorlabs.PDXC.Shell.Properties;
using Thorlabs.PDXC.Shell.ViewModel;

namespace Thorlabs.PDXC.Shell.View
{
    /// <summary>
    ///     OptionWindow.xaml 的交互逻辑
    /// </summary>
    public partial class OptionWindow : RadWindow
    {
        #region Static Fields

        /// <summary>
        /// Stored in Settings.Default.ColorStyle. Only "Dark" is tested when reading, so any other
        /// stored value shows as Light.
        /// </summary>
        private const string DarkThemeName = "Dark";

        private const string LightThemeName = "Light";

        /// <summary>
        /// These are static, so they are resolved once through the service locator and shared by
        /// every OptionWindow. The handler added to this manager must be removed on close, because
        /// the manager outlives the window.
        /// </summary>
        private static readonly LocalizationManager localizationManager = ServiceLocator.Current.GetInstance<LocalizationManager>();

        private static readonly LocalizationService localizationService = LocalizationService.GetInstance();

        private static readonly EventAggregator eventAggregator = ServiceLocator.Current.GetInstance<EventAggregator>();

        #endregion

        #region Constructors and Destructors

        public OptionWindow()
        {
            this.InitializeComponent();

            this.OptionTabs.SelectedIndex = 1;
            this.SettingTab.Visibility = Visibility.Collapsed;
            this.languageListBox.ItemsSource = localizationManager.Languages;
            this.languageListBox.SelectedItem = localizationManager.CurrentLanguage;
            localizationManager.LanguageChangedEvent += this.LocalizationManager_LanguageChangedEvent;
            // Hidden rather than Collapsed, so the language controls keep their layout space when
            // only one language is offered.
            if (!ThorlabsProduct.IsSupportMultiLanguage)
            {
                this.languageTextBlock.Visibility = Visibility.Hidden;
                this.languageListBox.Visibility = Visibility.Hidden;
            }
            
            
            this.Closed += this.OptionWindow_Closed;
            // The item order is fixed: index 0 is Dark and index 1 is Light, and
            // ColorStyleListBox_SelectionChanged relies on that order.
            this.colorStyleListBox.ItemsSource = new string[]
                                              {
                                                  localizationService.GetLocalizationString(ShellLocalizationKey.Dark),
                                                  localizationService.GetLocalizationString(ShellLocalizationKey.Light)
                                              };
            this.colorStyleListBox.SelectedIndex = (Settings.Default.ColorStyle == DarkThemeName) ? 0 : 1;
            eventAggregator.GetEvent<OptionWindowCancelEvent>().Subscribe(this.CancelOptionWindow);
            eventAggregator.GetEvent<SingleDeviceDisConnectedEvent>().Subscribe(this.OnSingleDeviceDisconnected);
            
            int count = 0;
            var ports = ServiceLocator.Current.GetInstance<PDXCDataService>().GetPorts();
            for(int i = 0; i < ports.Count - 1; i += 2)
            {
                if (ports[i + 1].ToUpper().Contains("PDXC"))
                {
                    count++;
                }
            }

            // The constructor ends with the settings tab shown and selected and holding a new
            // OptionSettingContent. OnSingleDeviceDisconnected can hide this tab again.
            this.SettingTab.Visibility = Visibility.Visible;
            this.OptionTabs.SelectedIndex = 0;
            this.OptionSetting.Content = new OptionSettingContent();
            
        }
        #endregion

        #region Methods

        private void OptionWindow_Closed(object sender, EventArgs e)
        {
            // Detaching from the static manager stops later language changes from reaching this
            // closed window. The null-conditional chain skips the unsubscribe if the content or
            // its DataContext is of another type.
            localizationManager.LanguageChangedEvent -= this.LocalizationManager_LanguageChangedEvent;

            ((this.OptionSetting.Content as OptionSettingContent)?.DataContext as OptionSettingContentViewModel)?.UnsubscribeEvents();
            
        }

        private void LocalizationManager_LanguageChangedEvent(object sender, LanguageChangedEventArgs e)
        {
            // Assigning a new ItemsSource resets the selection, so the index is saved first and
            // put back afterwards. Putting it back reapplies and saves the same theme.
            int index = this.colorStyleListBox.SelectedIndex;
            this.colorStyleListBox.ItemsSource = new string[]
                                              {
                                                  localizationService.GetLocalizationString(ShellLocalizationKey.Dark),
                                                  localizationService.GetLocalizationString(ShellLocalizationKey.Light)
                                              };
            this.colorStyleListBox.SelectedIndex = index;//colorstyle -> selectchanged
            eventAggregator.GetEvent<UpdateStatusEvent>().Publish("");
        }

        /// <summary>
        /// Index 0 (Dark) passes Dark to the active theme's colour-style setter, and index 1 (Light)
        /// passes Light; a cleared selection (-1) changes nothing. For example, picking Light under
        /// Fluent calls SetFluentColorStyle(FluentColorStyle.Light) and stores "Light". Only
        /// Material and Fluent change colours, but the setting is saved for either pick.
        /// </summary>
        private void ColorStyleListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A selection cleared by a new ItemsSource (index -1) applies and saves nothing.
            if ((sender as ListBox).SelectedIndex < 0)
            {
                return;
            }
            if ((sender as ListBox).SelectedIndex == 0)
            {
                if (AppearanceConfiguration.IsMaterialTheme())
                {
                    Shell.Infrastructure.ApplicationTheme.SetMaterialColorStyle(Shell.Infrastructure.ApplicationTheme.MaterialColorStyle.Dark);
                }
                else if (AppearanceConfiguration.IsFluentTheme())
                {
                    Shell.Infrastructure.ApplicationTheme.SetFluentColorStyle(Shell.Infrastructure.ApplicationTheme.FluentColorStyle.Dark);
                }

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
                    Shell.Infrastructure.ApplicationTheme.SetMaterialColorStyle(Shell.Infrastructure.ApplicationTheme.MaterialColorStyle.Light);
                }
                else if (AppearanceConfiguration.IsFluentTheme())
                {
                    Shell.Infrastructure.ApplicationTheme.SetFluentColorStyle(Shell.Infrastructure.ApplicationTheme.FluentColorStyle.Light);
                }
                if (Settings.Default.ColorStyle != LightThemeName)
                {
                    Settings.Default.ColorStyle = LightThemeName;
                    Settings.Default.Save();
                }
            }
            Settings.Default.Save();
        }

        /// <summary>
        /// Reselects the current language each time the list box loads. The value is read from
        /// LocalizationService, not from the manager used in the constructor.
        /// </summary>
        private void LanguageListBox_Loaded(object sender, RoutedEventArgs e)
        {
            (sender as ListBox).SelectedItem = LocalizationService.GetInstance().CurrentLanguage;
        }

        /// <summary>
        /// Events with no added item, such as a cleared selection, are ignored. The item's
        /// ToString() is passed as the language name. The saved value is read back from the
        /// manager, so Settings.Default.Language holds whatever the manager reports after
        /// SetLanguage.
        /// </summary>
        private void LanguageListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                localizationManager.SetLanguage(e.AddedItems[0].ToString());
                if (Settings.Default.Language != localizationManager.CurrentLanguage)
                {
                    Settings.Default.Language = localizationManager.CurrentLanguage;
                    Settings.Default.Save();
                }
                
            }
        }

        /// <summary>
        /// Closes on any OptionWindowCancelEvent; the payload is not read.
        /// </summary>
        void CancelOptionWindow(IBaseModel model)
        {
            this.Close();
        }

        /// <summary>
        /// The body is queued on the application dispatcher, so the tab changes run on the UI
        /// thread whichever thread publishes the event, and nothing happens when
        /// Application.Current is null. Only a BaseDeviceModel with Index 0 switches to the
        /// colour/language tab and collapses the settings tab.
        /// </summary>
        void OnSingleDeviceDisconnected(IBaseModel model)
        {
            Application.Current?.Dispatcher.InvokeAsync(() =>
            {
                var deviceModel = model as BaseDeviceModel;
                if(deviceModel != null && deviceModel.Index == 0)
                {
                    this.OptionTabs.SelectedIndex = 1;
                    this.SettingTab.Visibility = Visibility.Collapsed;
                }
            });
        }

        #endregion
    }
}
