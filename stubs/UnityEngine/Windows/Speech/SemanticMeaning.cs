// Stand-in for UnityEngine.Windows.Speech.SemanticMeaning (the Unity engine is not here): a semantic key and values of a recognised phrase.
namespace UnityEngine.Windows.Speech
{
    public struct SemanticMeaning
    {
        public string key;
        public string[] values;
    }
}
