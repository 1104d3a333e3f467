/*
 * Keeps one language for the whole process and pushes it into text tables, one per key enum, that
 * XAML bindings read. LocalizationManager treats the names of the sub-folders of LanguageDirectory
 * as the installed languages. Its SetLanguage checks the name against that list, stores it, calls
 * SetLanguage on each registered listener in the order they were added, and then raises
 * LanguageChangedEvent. Each LocalizationServiceTemplate listener rebuilds its table from its own
 * text file and raises LanguageChanged. Every LocalizedText made by the markup extension turns
 * that into a PropertyChanged for Text, so its one-way binding reads the string again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Markup;

namespace Thorlabs.PDXC.Shared.Localization
{
    public interface ILocalizationService
    {
        string CurrentLanguage { get; }

        void SetLanguage(string language);
    }

    public class LanguageChangedEventArgs : EventArgs
    {
        public LanguageChangedEventArgs(string language)
        {
            Language = language;
        }

        public string Language { get; }
    }

    /// <summary>
    /// Holds the languages found in the Languages folder (one sub-folder per language) and passes
    /// every change to its listeners, then raises LanguageChangedEvent.
    /// </summary>
    public class LocalizationManager
    {
        private static readonly LocalizationManager instance = new LocalizationManager();
        /// <summary>
        /// Listeners are called in the order they were added; AddListener keeps duplicates out.
        /// </summary>
        private readonly List<ILocalizationService> listeners = new List<ILocalizationService>();

        /// <summary>
        /// This is a mutable public static field, read on every Languages access and by every
        /// service when it loads a file, so changing it affects only later calls.
        /// </summary>
        public static string LanguageDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Languages");

        public event EventHandler<LanguageChangedEventArgs> LanguageChangedEvent;

        public static LocalizationManager GetInstance()
        {
            return instance;
        }

        /// <summary>
        /// The folder is scanned again on every read and the sub-folder names are sorted with the
        /// default comparer, so folders English and Chinese give [Chinese, English]; a missing
        /// folder gives an empty list, and then SetLanguage rejects every name.
        /// </summary>
        public List<string> Languages => Directory.Exists(LanguageDirectory)
            ? Directory.GetDirectories(LanguageDirectory).Select(Path.GetFileName).OrderBy(l => l).ToList()
            : new List<string>();

        /// <summary>
        /// The start value is not checked against the folder, so AddListener passes English to new
        /// listeners before any SetLanguage call, even when no English folder exists.
        /// </summary>
        public string CurrentLanguage { get; private set; } = "English";

        public void AddListener(ILocalizationService service)
        {
            // A service that is already registered is neither added again nor given the language
            // again.
            if (!listeners.Contains(service))
            {
                listeners.Add(service);
                // A newcomer is brought to the current language at once, so it never shows texts
                // of a stale language.
                service.SetLanguage(CurrentLanguage);
            }
        }

        /// <summary>
        /// An unknown language throws and leaves the current one in place.
        /// </summary>
        public void SetLanguage(string language)
        {
            // The match is exact and case-sensitive: with a folder named English, "english"
            // throws, and so does null, since no folder name is null.
            if (!Languages.Contains(language))
            {
                throw new ArgumentException($"Language '{language}' is not installed.", nameof(language));
            }
            // The new value is stored before any listener runs, so if a listener throws,
            // CurrentLanguage has already changed while the later listeners and the event are
            // skipped.
            CurrentLanguage = language;
            foreach (var listener in listeners)
            {
                listener.SetLanguage(language);
            }
            LanguageChangedEvent?.Invoke(this, new LanguageChangedEventArgs(language));
        }
    }

    /// <summary>
    /// Reads the strings of one key enum from Languages/{language}/{enum name}.txt, one
    /// "Key=Text" line each. A key without a line reads as its own name.
    /// </summary>
    public abstract class LocalizationServiceTemplate<TKey> : ILocalizationService where TKey : struct
    {
        /// <summary>
        /// The table is swapped whole by SetLanguage rather than edited, so a lookup sees either
        /// the old table or the new one.
        /// </summary>
        private Dictionary<string, string> strings = new Dictionary<string, string>();

        public event EventHandler LanguageChanged;

        protected LocalizationServiceTemplate()
        {
        }

        public string CurrentLanguage { get; private set; }

        public void SetLanguage(string language)
        {
            var table = new Dictionary<string, string>();
            // The file name comes from the key type's simple name: TKey ShellLocalizationKey with
            // English gives LanguageDirectory\English\ShellLocalizationKey.txt. The language is
            // not checked here, and a missing file leaves the table empty, so every key reads as
            // its own name.
            string file = Path.Combine(LocalizationManager.LanguageDirectory, language, typeof(TKey).Name + ".txt");
            if (File.Exists(file))
            {
                foreach (var line in File.ReadAllLines(file))
                {
                    // Only the first '=' splits, and split > 0 skips lines with no '=' and lines
                    // whose key would be empty. The key is trimmed but the text is not, so "Save =
                    // Store=now" maps "Save" to " Store=now". A literal \n becomes a line break,
                    // and a repeated key keeps its last line.
                    int split = line.IndexOf('=');
                    if (split > 0)
                    {
                        table[line.Substring(0, split).Trim()] = line.Substring(split + 1).Replace("\\n", "\n");
                    }
                }
            }
            strings = table;
            CurrentLanguage = language;
            // This is raised even when no file was found, so bound texts still refresh, to the key
            // names.
            LanguageChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The same lookup in the form that names the key type.
        /// </summary>
        public string GetLocalizationString<T>(TKey key) => GetLocalizationString(key);

        /// <summary>
        /// For an enum key, ToString gives the member name, so ShellLocalizationKey.LoadAll looks
        /// up "LoadAll".
        /// </summary>
        public string GetLocalizationString(TKey key)
        {
            return GetLocalizationString(key.ToString());
        }

        /// <summary>
        /// Looks a text up by its key's name.
        /// </summary>
        public string GetLocalizationString(string key)
        {
            // A miss returns the key itself, so a missing line shows as "LoadAll" rather than as
            // an empty string or an exception.
            return strings.TryGetValue(key, out string text) ? text : key;
        }
    }

    /// <summary>
    /// A static front for the service a part registers.
    /// </summary>
    public class LocalizationClassTemplate<TKey> where TKey : struct
    {
        protected static ILocalizationService serviceInstance;
    }

    /// <summary>
    /// {local:LocalString Kind=...} in XAML: a text that follows the language.
    /// </summary>
    public abstract class LocalizationExtensionTemplate<TKey> : MarkupExtension where TKey : struct
    {
        private readonly LocalizationServiceTemplate<TKey> service;

        protected LocalizationExtensionTemplate(ILocalizationService service)
        {
            // A service that does not derive from LocalizationServiceTemplate<TKey> throws
            // InvalidCastException here, when the extension is built.
            this.service = (LocalizationServiceTemplate<TKey>)service;
        }

        public TKey Kind { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Each ProvideValue call makes a new LocalizedText, and the service's LanguageChanged
            // event then holds a reference to it.
            var text = new LocalizedText<TKey>(service, Kind);
            var binding = new System.Windows.Data.Binding(nameof(LocalizedText<TKey>.Text)) { Source = text, Mode = System.Windows.Data.BindingMode.OneWay };
            // The value handed back is what Binding gives for this target, so the property follows
            // Text rather than keeping one fixed string.
            return binding.ProvideValue(serviceProvider);
        }
    }

    public class LocalizedText<TKey> : System.ComponentModel.INotifyPropertyChanged where TKey : struct
    {
        private readonly LocalizationServiceTemplate<TKey> service;
        private readonly TKey key;

        public LocalizedText(LocalizationServiceTemplate<TKey> service, TKey key)
        {
            this.service = service;
            this.key = key;
            // Text holds no copy of the string: each PropertyChanged makes the binding call
            // GetLocalizationString again with the new table.
            service.LanguageChanged += (s, e) => PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(Text)));
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public string Text => service.GetLocalizationString(key);
    }
}
