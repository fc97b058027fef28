// Stand-in for UnityEngine.Windows.Speech.PhraseRecognizedEventArgs (the Unity engine is not here): a recognised phrase.
namespace UnityEngine.Windows.Speech
{
    public struct PhraseRecognizedEventArgs
    {
        public ConfidenceLevel confidence;
        public SemanticMeaning[] semanticMeanings;
        public string text;
    }
}
