// Stand-in for UnityEngine.Windows.Speech.PhraseRecognizer (the Unity engine is not here): a speech
// recogniser; no speech engine is here, so nothing is ever recognised.
using System;

namespace UnityEngine.Windows.Speech
{
    public abstract class PhraseRecognizer : IDisposable
    {
        public delegate void PhraseRecognizedDelegate(PhraseRecognizedEventArgs args);

        public event PhraseRecognizedDelegate OnPhraseRecognized;

        public bool IsRunning { get; private set; }
        public void Start() => IsRunning = true;
        public void Stop() => IsRunning = false;
        public void Dispose() { IsRunning = false; OnPhraseRecognized = null; }
    }
}
