using System;
using System.IO;
using Thorlabs.PDXC.Plugin.Localization;
using Thorlabs.PDXC.Shared.Localization;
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
}
