using System.IO;
using System.Text;
using UnityEngine;

namespace Script.Util
{
    public class StreamUtil : MonoBehaviour
    {
        public static void AddText(FileStream fs, string value) {
            // The true flag only affects GetPreamble, so GetBytes never writes a byte-order mark.
            // The bytes go at the stream's current position.
            byte[] info = new UTF8Encoding(true).GetBytes(value);
            fs.Write(info, 0, info.Length);
        }

        /// <summary>
        /// Reads until count bytes are in buffer or the stream ends, since one Read may return
        /// fewer bytes than asked; after an early end the rest of buffer is left as it was.
        /// Returns the number of bytes read.
        /// </summary>
        public static int ReadFully(Stream stream, byte[] buffer, int count) {
            int total = 0, read;
            while (total < count && (read = stream.Read(buffer, total, count - total)) > 0)
                total += read;
            return total;
        }
    }
}
