// Stand-in for UnityEngine.Localization.Locale (Unity Localization package, not here): a language,
// named like the project's locale assets ("English (en)", "French (fr)").
namespace UnityEngine.Localization
{
    public class Locale : ScriptableObject
    {
        public string LocaleName
        {
            get => name;
            set => name = value;
        }
    }
}
