using System;
using System.IO;

namespace Crypto
{
    /// <summary>
    /// Decryption of the encrypted project files (locators, site structure), whose key comes from
    /// the licence. No decoder is shipped here: encrypted projects can't be opened, and Decrypt
    /// refuses.
    /// </summary>
    public static class RvCrypt
    {
        public static void Decrypt(string key, Stream input, Stream output)
        {
            throw new NotSupportedException("Encrypted project data can't be opened in this build");
        }
    }
}
