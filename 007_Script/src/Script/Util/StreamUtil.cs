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
    }
}
