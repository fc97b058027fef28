// Stand-in for UnityEngine.Localization.Settings.LocalesProvider (Unity Localization package, not
// here): the list of available locales.
using System.Collections.Generic;

namespace UnityEngine.Localization.Settings
{
    public class LocalesProvider
    {
        public LocalesProvider(params Locale[] locales)
        {
            Locales = new List<Locale>(locales);
        }

        public List<Locale> Locales { get; }
    }
}
