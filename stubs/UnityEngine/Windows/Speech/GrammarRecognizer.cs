// Stand-in for UnityEngine.Windows.Speech.GrammarRecognizer (the Unity engine is not here): a recogniser for a grammar file; no speech engine is here.
namespace UnityEngine.Windows.Speech
{
    public sealed class GrammarRecognizer : PhraseRecognizer
    {
        public GrammarRecognizer(string grammarFilePath) { GrammarFilePath = grammarFilePath; }

        public string GrammarFilePath { get; }
    }
}
