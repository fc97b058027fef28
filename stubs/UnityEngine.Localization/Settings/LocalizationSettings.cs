// Stand-in for UnityEngine.Localization.Settings.LocalizationSettings (Unity Localization package,
// not here): the available locales, the selected one, and the string database. The project's
// settings list English first and French second (ConfigurationMenu.ApplyLocaleOption relies on
// that order); English is selected at start. Selecting another locale raises SelectedLocaleChanged.
using System;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.Localization.Settings
{
    public class LocalizationSettings : ScriptableObject
    {
        private static LocalizationSettings s_instance;
        private Locale m_selectedLocale;

        public static LocalizationSettings Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = new LocalizationSettings();
                    s_instance.m_selectedLocale = AvailableLocales.Locales[0];
                }
                return s_instance;
            }
        }

        public static LocalesProvider AvailableLocales { get; } = new LocalesProvider(
            new Locale { LocaleName = "English (en)" },
            new Locale { LocaleName = "French (fr)" });

        public static LocalizedStringDatabase StringDatabase { get; } = new LocalizedStringDatabase();

        /// <summary>Nothing is loaded, so initialization is done at once.</summary>
        public static AsyncOperationHandle<LocalizationSettings> InitializationOperation =>
            default;

        public static event Action<Locale> SelectedLocaleChanged;

        public static Locale SelectedLocale
        {
            get => Instance.GetSelectedLocale();
            set => Instance.SetSelectedLocale(value);
        }

        public Locale GetSelectedLocale() => m_selectedLocale;

        public void SetSelectedLocale(Locale locale)
        {
            if (m_selectedLocale == locale)
                return;
            m_selectedLocale = locale;
            SelectedLocaleChanged?.Invoke(locale);
        }
    }
}
