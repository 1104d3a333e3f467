using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Practices.ServiceLocation;
using Microsoft.Practices.Unity;
using Prism.Events;
using Prism.Unity;
using Thorlabs.PDXC.Plugin.Localization;
using Thorlabs.PDXC.Plugin.ViewModel;
using Thorlabs.PDXC.Shared.Events;
using Thorlabs.PDXC.Shared.Localization;
using Thorlabs.PDXC.Shell.Localization;
using Xunit;

public class LocalizationTests
{
    [Fact]
    public void SwitchingLanguageChangesPluginStringsAndUnknownLanguageThrows()
    {
        string dir = Path.Combine(Path.GetTempPath(), "pdxc-lang-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(dir, "en-US"));
        Directory.CreateDirectory(Path.Combine(dir, "de-DE"));
        File.WriteAllText(Path.Combine(dir, "en-US", "PluginLocalziationKey.txt"), "OK=OK\nStop=Stop\n");
        File.WriteAllText(Path.Combine(dir, "de-DE", "PluginLocalziationKey.txt"), "OK=Gut\n");
        LocalizationManager.LanguageDirectory = dir;
        var manager = LocalizationManager.GetInstance();
        var service = PluginLocalizationService.GetInstance();
        manager.AddListener(service);
        string raised = null;
        manager.LanguageChangedEvent += (s, e) => raised = e.Language;

        manager.SetLanguage("de-DE");
        Assert.Equal("Gut", service.GetLocalizationString(PluginLocalziationKey.OK));
        Assert.Equal("Stop", service.GetLocalizationString(PluginLocalziationKey.Stop));
        Assert.Equal("de-DE", raised);

        Assert.Throws<ArgumentException>(() => manager.SetLanguage("xx-XX"));
        Assert.Equal("de-DE", manager.CurrentLanguage);
        manager.SetLanguage("en-US");
        Assert.Equal("OK", service.GetLocalizationString(PluginLocalziationKey.OK));
    }

    /// <summary>
    /// The menu and the options window publish UpdateStatusEvent after a switch: a panel's status
    /// key is raised again, so its converter looks the text up in the new language. (The ribbon's
    /// view model holds WPF fields, which Mono can't load.)
    /// </summary>
    [Fact]
    public void ASwitchRaisesThePanelsStatusKeyAgainInTheNewLanguage()
    {
        var container = new UnityContainer();
        var aggregator = new EventAggregator();
        container.RegisterInstance(aggregator);
        ServiceLocator.SetLocatorProvider(() => new UnityServiceLocatorAdapter(container));
        LocalizationManager.LanguageDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Languages");
        var manager = LocalizationManager.GetInstance();
        manager.AddListener(LocalizationService.GetInstance());
        manager.AddListener(PluginLocalizationService.GetInstance());

        var panel = new SMCViewModel(1) { ErrorMessage = PluginLocalziationKey.HomeCompleted };
        var raised = new List<string>();
        panel.PropertyChanged += (s, e) => raised.Add(e.PropertyName);

        manager.SetLanguage("Chinese");
        aggregator.GetEvent<UpdateStatusEvent>().Publish("");
        Assert.Contains("ErrorMessage", raised);
        Assert.Equal("回零完成。", PluginLocalizationService.GetInstance().GetLocalizationString(panel.ErrorMessage));
        Assert.Equal("保存", LocalizationService.GetInstance().GetLocalizationString(ShellLocalizationKey.Save));

        manager.SetLanguage("English");
        Assert.Equal("Home completed.", PluginLocalizationService.GetInstance().GetLocalizationString(panel.ErrorMessage));
        panel.UnsubscribeEvent();
    }
}
