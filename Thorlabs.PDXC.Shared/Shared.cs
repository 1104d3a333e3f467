/*
 * Holds settings that are static for the whole process, plus a file logger. ThorlabsProduct keeps
 * product values whose defaults are set when the type initialises, and opens a
 * Personalization.config file under WorkDirectory on its first read. AppearanceConfiguration keeps
 * the theme name and the ribbon sizes, which change only through its two setters. LogHelper
 * appends error lines to a file named after the product and serial number, and LogMessageModel
 * prefixes a message with the id of the thread that built it.
 */
using System;
using System.Configuration;
using System.IO;
using System.Reflection;

namespace Thorlabs.PDXC.Shared
{
    /// <summary>
    /// Product-wide values that the shell and the plugin read and set at run time.
    /// </summary>
    public static class ThorlabsProduct
    {
        public static string SerialNo { get; set; } = string.Empty;

        public static string HardwareFilterName { get; set; } = "PDXC";

        public static string ProductName { get; set; } = "PDXC";

        public static string ProductShortDisplayName { get; set; } = "PDXC";

        public static string ProductLongDisplayName { get; set; } = "PDXC Piezo Controller";

        public static string ProductInfoUrl { get; set; } = string.Empty;

        public static string Version { get; set; } = Assembly.GetEntryAssembly()?.GetName().Version?.ToString() ?? "1.0.0.0";

        /// <summary>
        /// The current directory is captured once, when the type initialises, so later changes to
        /// the process directory are not seen here.
        /// </summary>
        public static string WorkDirectory { get; set; } = Environment.CurrentDirectory;

        public static string InstallDirectory { get; set; } = AppDomain.CurrentDomain.BaseDirectory;

        public static bool IsSupportMultiLanguage { get; set; } = true;

        public static bool IsStandardRibbonButton { get; set; } = true;

        public static bool IsShowMenu { get; set; } = false;

        public static bool IsAllowMultiConnection { get; set; } = false;

        /// <summary>
        /// The file is opened on first access and cached, and WorkDirectory is read only then, so
        /// setting WorkDirectory afterwards does not move it.
        /// </summary>
        private static Configuration personalizationConfig;

        /// <summary>
        /// The user's own settings file (for example the last folder used), kept in the work folder.
        /// </summary>
        public static Configuration PersonalizationConfig
        {
            get
            {
                if (personalizationConfig == null)
                {
                    var map = new ExeConfigurationFileMap { ExeConfigFilename = Path.Combine(WorkDirectory, "Personalization.config") };
                    personalizationConfig = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
                }
                return personalizationConfig;
            }
        }
    }
}

namespace Thorlabs.PDXC.Shared.Common
{
    public static class AppearanceConfiguration
    {
        public static string ThemeName { get; set; } = "Material";

        public static bool IsMenuDisplay { get; private set; }

        public static bool IsButtonTextDisplay { get; private set; } = true;

        public static int RibbonHeight { get; private set; } = 120;

        public static int RibbonButtonSize { get; private set; } = 64;

        public static int RibbonIconSize { get; private set; } = 32;

        public static bool IsMaterialTheme()
        {
            // The compare is exact and case-sensitive, so "material", or any other name, makes
            // both IsMaterialTheme and IsFluentTheme false.
            return ThemeName == "Material";
        }

        public static bool IsFluentTheme()
        {
            return ThemeName == "Fluent";
        }

        /// <summary>
        /// Standard buttons show their text under a large icon; otherwise the ribbon is compact.
        /// </summary>
        public static void SetRibbonAppearance(bool isStandard)
        {
            IsButtonTextDisplay = isStandard;
            // Standard gives height 120, button 64 and icon 32, and compact gives 72, 40 and 24.
            // The defaults match the standard set, so before any call the ribbon is standard.
            RibbonHeight = isStandard ? 120 : 72;
            RibbonButtonSize = isStandard ? 64 : 40;
            RibbonIconSize = isStandard ? 32 : 24;
        }

        public static void SetShowHideMenu(bool isShow)
        {
            IsMenuDisplay = isShow;
        }
    }
}

namespace Thorlabs.PDXC.Shared.Helper
{
    /// <summary>
    /// Appends timestamped lines to the log the support window shows:
    /// LocalApplicationData\Thorlabs\PDXC\<ProductName>-<SerialNo>.txt.
    /// </summary>
    public static class LogHelper
    {
        private static readonly object locker = new object();

        /// <summary>
        /// The path is built on each read, so setting SerialNo later moves new lines to another
        /// file; with ProductName PDXC and an empty SerialNo the file is "PDXC-.txt".
        /// </summary>
        public static string LogPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "Thorlabs", "PDXC", ThorlabsProduct.ProductName + "-" + ThorlabsProduct.SerialNo + ".txt");

        public static void Error(string message)
        {
            // The lock keeps lines from threads of this process from interleaving; other processes
            // are not covered.
            lock (locker)
            {
                try
                {
                    string path = LogPath;
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    // The time is local, to the millisecond. Only IOException is swallowed, so a
                    // failed write drops the line silently, while other exceptions, such as
                    // UnauthorizedAccessException, reach the caller.
                    File.AppendAllText(path, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} ERROR {message}{Environment.NewLine}");
                }
                catch (IOException)
                {
                }
            }
        }
    }
}

namespace Thorlabs.PDXC.Shared.Model
{
    public class LogMessageModel
    {
        public LogMessageModel(string message)
        {
            // The thread id is taken when the model is built, so it names the thread that created
            // the message, not the one that shows it.
            LogMessage = $"[{System.Threading.Thread.CurrentThread.ManagedThreadId}] {message}";
        }

        public string LogMessage { get; }
    }
}
