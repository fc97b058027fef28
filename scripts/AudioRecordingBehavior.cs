/*
 * Records microphone audio into the AudioSource's clip and, on stop, turns the captured samples
 * into a mono clip, optionally amplifies it and saves it under the current step's voice path.
 * StartRecordingAudio only begins when the StepEditionMenu on the same object reports microphone
 * recording. StopRecordingAudio trims and merges the samples, saves them and then clears the clip.
 * The file counter is set or incremented by callers, and its value is appended to the saved file
 * name.
 */
using Script.Learning;
using UnityEngine;
using System.Collections.Generic;

public class AudioRecordingBehavior : MonoBehaviour
{
    public AudioSource m_audioSource;
    private StepEditionMenu m_stepEditionMenu;
    public int maxLengthOfRecording = 600;
    private bool isPlaying;
    private List<float> tempRecording = new List<float>();
    /// <summary>
    /// Starts at -1 and returns to -1 on Clear; saving without an increment first gives the name
    /// VRLearningVoice-1.
    /// </summary>
    private int numberOfAudioFiles = -1;

    [SerializeField]
    private bool m_amplificationEnabled = true;
    [SerializeField]
    private float m_amplificationFactor = 3;

    void Start()
    {
        if (!m_audioSource)
            m_audioSource = GetComponent<AudioSource>();
        if (!m_stepEditionMenu)
            m_stepEditionMenu = GetComponent<StepEditionMenu>();
    }

    public int GetNumberOfAudioFile()
    {
        return numberOfAudioFiles;
    }

    public void Clear()
    {
        tempRecording.Clear();
        numberOfAudioFiles = -1;
        m_audioSource.clip = null;
    }
    
    public void IncrementNumberOfAudioFile()
    {
        numberOfAudioFiles++;
    }

    public void SetNumberOfAudioFile(int number)
    {
        numberOfAudioFiles = number;
    }

    public void StartRecordingAudio()
    {
        if (!m_stepEditionMenu.IsRecordingMicrophone)
            return;
        // A null device selects the default microphone; the clip does not loop and holds at most
        // maxLengthOfRecording seconds at 44100 Hz.
        m_audioSource.clip = Microphone.Start(null, false, maxLengthOfRecording, 44100);

    }

    public void StopRecordingAudio()
    {
        // Read before Microphone.End so it still reports how many samples were captured; the
        // buffer gets exactly that many, which drops the unused tail of the fixed-length clip.
        int position = Microphone.GetPosition(null);
        Microphone.End(null);
        float[] samples = new float[position];
        
        // When StartRecordingAudio returned early there is no clip, so the microphone is still
        // ended but nothing is saved.
        if (!m_audioSource.clip)
            return;

        m_audioSource.clip.GetData(samples, 0);
        // Buffered samples come first and the new ones follow: with 3 buffered and 5 recorded, the
        // result has 8 entries and index 4 reads samples[1].
        float[] samplesWithEnd = new float[samples.Length + tempRecording.Count];
        for (int i = 0; i < samplesWithEnd.Length; i++)
        {
            if (i < tempRecording.Count)
                samplesWithEnd[i] = tempRecording[i];
            else
                samplesWithEnd[i] = samples[i - tempRecording.Count];
        }

        if (m_amplificationEnabled)
            samplesWithEnd = AmplifySoundByFactor(amplificationFactor: m_amplificationFactor, clipBeforeAmplifying: samplesWithEnd);
        
        m_audioSource.clip = AudioClip.Create("temporary clip", samplesWithEnd.Length, 1, 44100, false);
        m_audioSource.clip.SetData(samplesWithEnd, 0);
        SaveAudioRecording.Save(path: m_stepEditionMenu.Step.data.VoicePath,
            name: "VRLearningVoice" + numberOfAudioFiles, saveClip: m_audioSource.clip);
        m_audioSource.clip = null;
        tempRecording.Clear();
    }

    private float[] AmplifySoundByFactor(float amplificationFactor, float[] clipBeforeAmplifying)
    {
        // Scales the array in place and returns the same array, with no clamping: with factor 3, a
        // sample of 0.4 becomes 1.2.
        for (int i = 0; i < clipBeforeAmplifying.Length; i++)
            clipBeforeAmplifying[i] = clipBeforeAmplifying[i] * amplificationFactor;

        return clipBeforeAmplifying;
    }

    private void Update()
    {
    }
}
