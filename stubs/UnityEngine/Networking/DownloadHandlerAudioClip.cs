// Stand-in for UnityEngine.Networking.DownloadHandlerAudioClip (the Unity engine is not here): makes an
// AudioClip of the received file. RIFF/WAVE files of 8, 16 or 32 bit PCM or 32 bit float samples are
// decoded here; no decoder for other encodings (MPEG…) is here, and those end in a data processing error.
using System;
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
    public class DownloadHandlerAudioClip : DownloadHandler
    {
        private readonly AudioType m_type;
        private readonly string m_name;

        public DownloadHandlerAudioClip(string url, AudioType audioType)
        {
            m_type = audioType;
            m_name = Path.GetFileNameWithoutExtension(url);
        }

        public AudioClip audioClip { get; private set; }

        public static AudioClip GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerAudioClip)?.audioClip;

        internal override string Receive(byte[] bytes)
        {
            base.Receive(bytes);
            // Only WAV data is decoded in this stub. Any other audio type leaves audioClip null
            // and ends the request in a data processing error, whereas Unity also decodes formats
            // such as Ogg Vorbis and MPEG.
            if (m_type != AudioType.WAV) return "Audio type " + m_type + " can't be decoded here";
            try { audioClip = ReadWave(bytes); }
            catch (Exception e) when (e is EndOfStreamException || e is InvalidDataException) { return e.Message; }
            return null;
        }

        private AudioClip ReadWave(byte[] bytes)
        {
            using (var reader = new BinaryReader(new MemoryStream(bytes)))
            {
                if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "RIFF") throw new InvalidDataException("Not a RIFF file");
                reader.ReadInt32();
                if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "WAVE") throw new InvalidDataException("Not a WAVE file");
                int format = 0, channels = 0, rate = 0, bits = 0;
                while (true)
                {
                    string id = Encoding.ASCII.GetString(reader.ReadBytes(4));
                    int size = reader.ReadInt32();
                    if (id == "fmt ")
                    {
                        format = reader.ReadInt16(); channels = reader.ReadInt16(); rate = reader.ReadInt32();
                        reader.ReadInt32(); reader.ReadInt16(); bits = reader.ReadInt16();
                        reader.ReadBytes(size - 16);
                    }
                    else if (id == "data")
                    {
                        if (channels <= 0) throw new InvalidDataException("No format before the data");
                        // Only 8, 16 and 32 bit samples are read here, so 24 bit PCM, which
                        // Unity's loader reads, fails as an unsupported sample size.
                        int bytesPerSample = bits / 8;
                        int count = size / bytesPerSample;
                        var samples = new float[count];
                        for (int i = 0; i < count; i++)
                        {
                            if (format == 3 && bits == 32) samples[i] = reader.ReadSingle();
                            else if (bits == 8) samples[i] = (reader.ReadByte() - 128) / 128f;
                            else if (bits == 16) samples[i] = reader.ReadInt16() / 32768f;
                            else if (bits == 32) samples[i] = reader.ReadInt32() / 2147483648f;
                            else throw new InvalidDataException("Unsupported sample size " + bits);
                        }
                        var clip = AudioClip.Create(m_name, count / channels, channels, rate, false);
                        clip.SetData(samples, 0);
                        return clip;
                    }
                    else reader.ReadBytes(size + (size & 1));
                }
            }
        }
    }
}
