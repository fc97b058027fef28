/*
 * Builds a locator cache file byte by byte with the Java-compatible writer and reads it back
 * through LocatorsManager.LoadCache. The file is a 20-byte header, a project-info block, and
 * deflated string and locator blocks. The test checks that locator "A17" resolves its properties,
 * and that another project id or a missing path yields null.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;
using Script.Ink;
using UnityEngine;
using ViSuSerializing;
using Xunit;

namespace Tests
{
    /// <summary>The locator cache, as the Java side writes it, read back by LocatorsManager.LoadCache.</summary>
    public class LocatorsCacheTests
    {
        /// <summary>
        /// The BinaryWriter leaves its target open and the deflater does not own memory, so
        /// disposing both flushes every byte while memory stays readable for ToArray.
        /// </summary>
        private static byte[] Block(Action<RvBinaryWriterToJava> write, bool deflate = false)
        {
            var memory = new MemoryStream();
            Stream target = deflate ? new DeflaterOutputStream(memory) { IsStreamOwner = false } : memory;
            var writer = new RvBinaryWriterToJava(new BinaryWriter(target, System.Text.Encoding.UTF8, true));
            write(writer);
            writer.Dispose();
            // Disposing the deflater writes its final compressed bytes; without this step the
            // block would be cut short.
            if (deflate) target.Dispose();
            return memory.ToArray();
        }

        private static void Signature(RvBinaryWriterToJava w, string s)
        {
            // Each char is written as one byte with no length prefix, unlike w.Write(string), so a
            // four-letter signature takes exactly four bytes.
            foreach (var c in s) w.Write((byte)c);
        }

        private static string WriteCache(string projectId)
        {
            var info = Block(w => { Signature(w, "PINF"); w.Write(projectId); });
            var strings = Block(w =>
            {
                Signature(w, "SDAT");
                // The string table is written as a count followed by that many strings: first two
                // names, then two values.
                w.Write((short)2); w.Write("Tag"); w.Write("Room");
                w.Write((short)2); w.Write("P-101"); w.Write("R2");
            }, deflate: true);
            var locators = Block(w =>
            {
                Signature(w, "LINF");
                w.Write((short)1); w.Write((short)0);
                w.Write(1234); w.Write("A17");
                w.Write((byte)1); w.Write((byte)1); w.Write((byte)1);
                w.Write((byte)0); w.Write((byte)0);            // Tag = P-101
                w.Write((short)1); w.Write((short)1);          // Room = R2
                w.Write((short)0); w.Write("P-102");           // Tag overwritten by a plain string
            }, deflate: true);
            var header = Block(w =>
            {
                Signature(w, "LOCS");
                w.Write((byte)1); w.Write((byte)0);
                // The header records the byte lengths of the info block (as a short) and of the
                // deflated strings block, and these place the blocks that follow it.
                w.Write((short)1); w.Write((short)3); w.Write((short)info.Length);
                w.Write(strings.Length); w.Write(0);
            });
            // 4 signature bytes + 2 bytes + 3 shorts (6) + 2 ints (8) = 20.
            Assert.Equal(20, header.Length);
            var path = Path.Combine(Path.GetTempPath(), $"locators-{Guid.NewGuid():N}.bin");
            using (var file = File.Create(path))
                foreach (var part in new[] { header, info, strings, locators }) file.Write(part, 0, part.Length);
            return path;
        }

        [Fact]
        public void ADeflatedJavaWrittenCacheIsReadPerProjectAndRefusedForAnotherProject()
        {
            EngineLoop.Reset();
            var path = WriteCache("site-7");
            try
            {
                var cache = new LocatorsManager("site-7").LoadCache(path);
                Assert.NotNull(cache);
                var a17 = cache["A17"];
                Assert.Equal("P-102", a17["Tag"]);
                Assert.Equal("R2", a17["Room"]);

                // The same file is refused for "other" because its info block holds "site-7", and
                // a missing path gives null rather than an exception.
                Assert.Null(new LocatorsManager("other").LoadCache(path));
                Assert.Null(new LocatorsManager("site-7").LoadCache(path + ".missing"));
            }
            finally { File.Delete(path); }
        }
    }
}
