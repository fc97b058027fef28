using System;
using System.IO;
using System.Text;
using UnityEngine;

/// <summary>
/// Writes recorded clips as 16-bit PCM .wav files (the files the learning steps read back), and
/// deletes a folder's recordings.
/// </summary>
public static class SaveAudioRecording
{
    private const int HEADER_SIZE = 44;

    /// <summary>Writes the clip to path/name.wav, replacing a file of that name.</summary>
    public static bool Save(string path, string name, AudioClip saveClip)
    {
        if (saveClip == null)
            return false;
        if (!name.EndsWith(".wav", StringComparison.OrdinalIgnoreCase))
            name += ".wav";
        Directory.CreateDirectory(path);

        float[] samples = new float[saveClip.samples * saveClip.channels];
        saveClip.GetData(samples, 0);

        using FileStream stream = new FileStream(Path.Combine(path, name), FileMode.Create);
        using BinaryWriter writer = new BinaryWriter(stream);
        int dataSize = samples.Length * 2;
        writer.Write(Encoding.ASCII.GetBytes("RIFF"));
        writer.Write(HEADER_SIZE - 8 + dataSize);
        writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
        writer.Write(16);
        writer.Write((short)1);
        writer.Write((short)saveClip.channels);
        writer.Write(saveClip.frequency);
        writer.Write(saveClip.frequency * saveClip.channels * 2);
        writer.Write((short)(saveClip.channels * 2));
        writer.Write((short)16);
        writer.Write(Encoding.ASCII.GetBytes("data"));
        writer.Write(dataSize);
        // Samples outside -1..1 (amplified recordings) are clipped.
        foreach (float sample in samples)
            writer.Write((short)(Mathf.Clamp(sample, -1f, 1f) * short.MaxValue));
        return true;
    }

    public static void DeleteAudioFilesInDirectory(string directory, string extension)
    {
        if (!Directory.Exists(directory))
            return;
        foreach (string file in Directory.GetFiles(directory, "*" + extension))
            File.Delete(file);
    }
}
