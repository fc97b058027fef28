// Stand-in for UnityEngine.Windows.Speech.PhraseRecognizer (the Unity engine is not here): a speech
// recogniser. No speech engine or microphone is here: what the user says is handed in by the host or a
// test through Hear, and each running recogniser raises what it recognises in it.
using System;
using System.Collections.Generic;

namespace UnityEngine.Windows.Speech
{
    public abstract class PhraseRecognizer : IDisposable
    {
        private static readonly List<PhraseRecognizer> s_running = new List<PhraseRecognizer>();

        public delegate void PhraseRecognizedDelegate(PhraseRecognizedEventArgs args);

        public event PhraseRecognizedDelegate OnPhraseRecognized;

        public bool IsRunning { get; private set; }

        public void Start()
        {
            IsRunning = true;
            if (!s_running.Contains(this)) s_running.Add(this);
        }

        public void Stop()
        {
            IsRunning = false;
            s_running.Remove(this);
        }

        public void Dispose()
        {
            Stop();
            OnPhraseRecognized = null;
        }

        /// <summary>What the user says, heard by every running recogniser.</summary>
        public static void Hear(string spokenText)
        {
            foreach (PhraseRecognizer recognizer in s_running.ToArray())
            {
                PhraseRecognizedEventArgs? phrase = recognizer.Recognize(spokenText);
                if (phrase.HasValue) recognizer.OnPhraseRecognized?.Invoke(phrase.Value);
            }
        }

        /// <summary>The phrase recognised in what was said, or null when nothing is.</summary>
        protected abstract PhraseRecognizedEventArgs? Recognize(string spokenText);
    }
}
